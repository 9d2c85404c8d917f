/*
 * Tests StencilLib.ToDrawio by loading its output into an XmlDocument and looking up mxCell
 * elements by the ids of the nodes and the edge passed in. The fact checks the style per shape,
 * label escaping, the edge's source and target and a node's x; the theory checks how arrow and
 * dash start the edge's style.
 */
using System.Xml;
using FiniteDraw;
using Xunit;

namespace FiniteDraw.Tests;

/// <summary>The draw.io file that Export → Draw.io writes.</summary>
public class DrawioTests
{
    static XmlDocument Export(ApiClient.Node a, ApiClient.Node b, ApiClient.Edge e)
    {
        var doc = new XmlDocument();
        doc.LoadXml(StencilLib.ToDrawio("Flow", new() { a, b }, new() { e }));
        return doc;
    }

    static XmlElement Cell(XmlDocument doc, string id) =>
        (XmlElement)doc.SelectSingleNode($"//mxCell[@id='{id}']")!;

    [Fact]
    public void TwoNodesAndAnEdgeExportAsWellFormedCellsJoinedByNodeIds()
    {
        var a = new ApiClient.Node { shape = "diamond", text = "Tom & \"Jerry\" <b>" };
        var b = new ApiClient.Node { shape = "rect", x = 200 };
        // Only default node ids are used, so these lookups rely on each new ApiClient.Node
        // carrying its own distinct id.
        var e = new ApiClient.Edge { from = a.id, to = b.id };
        var doc = Export(a, b, e);

        Assert.Contains("shape=rhombus;", Cell(doc, a.id).GetAttribute("style"));
        Assert.Contains("rounded=0;", Cell(doc, b.id).GetAttribute("style"));
        // LoadXml in Export would throw if the &, quotes or < reached the attribute unescaped, and
        // reading back the raw text shows they were escaped only once.
        Assert.Equal("Tom & \"Jerry\" <b>", Cell(doc, a.id).GetAttribute("value"));
        Assert.Equal(a.id, Cell(doc, e.id).GetAttribute("source"));
        Assert.Equal(b.id, Cell(doc, e.id).GetAttribute("target"));
        // The position is read from the cell's first child, and x = 200 must be written as "200"
        // with no decimal part.
        Assert.Equal("200", ((XmlElement)Cell(doc, b.id).FirstChild!).GetAttribute("x"));
    }

    [Theory]
    [InlineData("both", "solid", "endArrow=classic;startArrow=classic;dashed=0;")]
    [InlineData("none", "dashed", "endArrow=none;dashed=1;")]
    public void ArrowAndDashShapeTheEdgeStyle(string arrow, string dash, string style)
    {
        // Both nodes keep their defaults, since only the edge's style is checked here.
        var a = new ApiClient.Node(); var b = new ApiClient.Node();
        var e = new ApiClient.Edge { from = a.id, to = b.id, arrow = arrow, dash = dash };
        // Only the start of the style is pinned, so other keys may follow it.
        Assert.StartsWith(style, Cell(Export(a, b, e), e.id).GetAttribute("style"));
    }
}
