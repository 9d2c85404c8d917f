/*
 * Tests StencilLib.ShapeSvg. Every id in every category must give a fragment that parses inside a
 * <g> wrapper and has at least one child. Numbers must be written with a point under a comma
 * culture, and the inductor's lead must begin where its coil ends.
 */
using System.Globalization;
using System.Xml;
using FiniteDraw;
using Xunit;

namespace FiniteDraw.Tests;

/// <summary>The stencil markup that the palette and the canvas hand to StencilLib.Render.</summary>
public class StencilTests
{
    [Fact]
    public void EveryCatalogueKeyGivesMarkupThatLoadsAsRenderWrapsIt()
    {
        foreach (var (_, shapes) in StencilLib.Categories)
            foreach (var (id, _) in shapes)
            {
                var doc = new XmlDocument();
                doc.LoadXml("<g>" + StencilLib.ShapeSvg(id, 120, 64, "#ffffff", "#334155") + "</g>");
                Assert.True(doc.DocumentElement!.ChildNodes.Count > 0, id);
            }
    }

    [Fact]
    public void FractionalSizesAreWrittenWithAPointUnderACommaCulture()
    {
        // The culture is restored in finally so that a failed assertion does not leave de-DE set
        // for later tests on this thread.
        var before = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var svg = StencilLib.ShapeSvg("ellipse", 40.5, 26, "#ffffff", "#334155");
            // cx is half of the width 40.5, which is 20.25.
            Assert.Contains("cx=\"20.25\"", svg);
            Assert.DoesNotContain("20,25", svg);
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void InductorLeadStartsWhereTheCoilEnds()
    {
        // Three half-circle arcs 0.15w across from 0.2w end at 0.65w.
        var svg = StencilLib.ShapeSvg("inductor", 100, 40, "#ffffff", "#334155");
        // With w 100 and h 40, the lead starts at x 65 at mid-height 20 and runs to the right edge
        // at 100.
        Assert.Contains("0 M 65 20 H 100\"", svg);
    }
}
