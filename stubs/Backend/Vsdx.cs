// Stands in for the real backend's Visio conversion: writes and reads the plainest .vsdx, an OPC
// zip whose page 1 holds each node as a rectangle and each edge as a 1-D connector glued to both.
using System.Globalization;
using System.IO.Compression;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Backend;

public static class Vsdx
{
    /// <summary>The client draws in pixels at 96 an inch; Visio's cells are in inches.</summary>
    const double Dpi = 96;
    static readonly XNamespace V = "http://schemas.microsoft.com/office/visio/2012/main";
    static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    static readonly XNamespace Pr = "http://schemas.openxmlformats.org/package/2006/relationships";
    static readonly XNamespace Ct = "http://schemas.openxmlformats.org/package/2006/content-types";
    const string RelType = "http://schemas.microsoft.com/visio/2010/relationships/";

    public static byte[] Write(JsonArray nodes, JsonArray edges)
    {
        // Visio's y axis points up from the page's bottom edge, so y is flipped against a page
        // at least as tall as the lowest node.
        double pageW = 8.5, pageH = 11;
        foreach (var n in nodes)
        {
            pageW = Math.Max(pageW, (Num(n, "x") + Num(n, "w", 120)) / Dpi);
            pageH = Math.Max(pageH, (Num(n, "y") + Num(n, "h", 64)) / Dpi);
        }
        var shapes = new XElement(V + "Shapes");
        var connects = new XElement(V + "Connects");
        var sheets = new Dictionary<string, (int Id, double X, double Y)>();
        int next = 1;
        foreach (var n in nodes)
        {
            double w = Num(n, "w", 120) / Dpi, h = Num(n, "h", 64) / Dpi;
            double x = Num(n, "x") / Dpi + w / 2, y = pageH - Num(n, "y") / Dpi - h / 2;
            int id = next++;
            sheets[Str(n, "id")] = (id, x, y);
            shapes.Add(Shape(id, Str(n, "text"), Geometry(w, h, false),
                ("PinX", x), ("PinY", y), ("Width", w), ("Height", h), ("LocPinX", w / 2), ("LocPinY", h / 2)));
        }
        foreach (var e in edges)
        {
            if (!sheets.TryGetValue(Str(e, "from"), out var a) || !sheets.TryGetValue(Str(e, "to"), out var b)) continue;
            int id = next++;
            double len = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            shapes.Add(Shape(id, Str(e, "label"), Geometry(len, 0, true),
                ("BeginX", a.X), ("BeginY", a.Y), ("EndX", b.X), ("EndY", b.Y), ("PinX", (a.X + b.X) / 2), ("PinY", (a.Y + b.Y) / 2),
                ("Width", len), ("Height", 0), ("LocPinX", len / 2), ("LocPinY", 0), ("Angle", Math.Atan2(b.Y - a.Y, b.X - a.X)), ("ObjType", 2)));
            // FromPart 9 and 12 are the connector's begin and end; ToPart 3 glues to the whole shape.
            connects.Add(Connect(id, "BeginX", 9, a.Id), Connect(id, "EndX", 12, b.Id));
        }

        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        {
            Add(zip, "[Content_Types].xml", new XElement(Ct + "Types",
                new XElement(Ct + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                new XElement(Ct + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                Override("/visio/document.xml", "drawing.main"), Override("/visio/pages/pages.xml", "pages"), Override("/visio/pages/page1.xml", "page")));
            Add(zip, "_rels/.rels", Rels("document", "visio/document.xml"));
            Add(zip, "visio/document.xml", new XElement(V + "VisioDocument", new XAttribute(XNamespace.Xmlns + "r", R)));
            Add(zip, "visio/_rels/document.xml.rels", Rels("pages", "pages/pages.xml"));
            Add(zip, "visio/pages/pages.xml", new XElement(V + "Pages", new XAttribute(XNamespace.Xmlns + "r", R),
                new XElement(V + "Page", new XAttribute("ID", 0), new XAttribute("Name", "Page-1"), new XAttribute("NameU", "Page-1"),
                    new XElement(V + "PageSheet", Cells(("PageWidth", pageW), ("PageHeight", pageH))),
                    new XElement(V + "Rel", new XAttribute(R + "id", "rId1")))));
            Add(zip, "visio/pages/_rels/pages.xml.rels", Rels("page", "page1.xml"));
            Add(zip, "visio/pages/page1.xml", new XElement(V + "PageContents", shapes, connects.HasElements ? connects : null));
        }
        return ms.ToArray();
    }

    /// <summary>
    /// Reads page 1: shapes with no BeginX cell are 2-D and become nodes; a connector whose begin
    /// and end are both glued to nodes in Connects becomes an edge. Anything unreadable throws.
    /// </summary>
    public static (JsonArray Nodes, JsonArray Edges) Read(byte[] vsdx)
    {
        using var zip = new ZipArchive(new MemoryStream(vsdx), ZipArchiveMode.Read);
        XElement Load(string name)
        {
            using var s = (zip.GetEntry(name) ?? throw new InvalidDataException("it has no " + name + ".")).Open();
            return XDocument.Load(s).Root!;
        }
        double pageH = Cell(Load("visio/pages/pages.xml").Element(V + "Page")?.Element(V + "PageSheet"), "PageHeight") ?? 11;
        var page = Load("visio/pages/page1.xml");

        var nodes = new JsonArray();
        var nodeIds = new Dictionary<string, string>();
        var labels = new Dictionary<string, string>();
        foreach (var s in page.Element(V + "Shapes")?.Elements(V + "Shape") ?? Enumerable.Empty<XElement>())
        {
            var sheet = (string?)s.Attribute("ID") ?? "";
            var text = s.Element(V + "Text")?.Value ?? "";
            if (Cell(s, "BeginX") != null) { labels[sheet] = text; continue; }
            double w = Cell(s, "Width") ?? 0, h = Cell(s, "Height") ?? 0;
            double left = (Cell(s, "PinX") ?? 0) - (Cell(s, "LocPinX") ?? w / 2);
            double top = (Cell(s, "PinY") ?? 0) - (Cell(s, "LocPinY") ?? h / 2) + h;
            var id = NewId();
            nodeIds[sheet] = id;
            nodes.Add(new JsonObject { ["id"] = id, ["x"] = Px(left), ["y"] = Px(pageH - top), ["w"] = Px(w), ["h"] = Px(h), ["text"] = text });
        }

        var ends = new Dictionary<string, (string? From, string? To)>();
        foreach (var c in page.Element(V + "Connects")?.Elements(V + "Connect") ?? Enumerable.Empty<XElement>())
        {
            var connector = (string?)c.Attribute("FromSheet") ?? "";
            if (!labels.ContainsKey(connector) || !nodeIds.TryGetValue((string?)c.Attribute("ToSheet") ?? "", out var node)) continue;
            var end = ends.GetValueOrDefault(connector);
            ends[connector] = (string?)c.Attribute("FromCell") switch { "BeginX" => (node, end.To), "EndX" => (end.From, node), _ => end };
        }
        var edges = new JsonArray();
        foreach (var (connector, (from, to)) in ends)
            if (from != null && to != null)
                edges.Add(new JsonObject { ["id"] = NewId(), ["from"] = from, ["to"] = to, ["label"] = labels[connector] });
        return (nodes, edges);
    }

    static string NewId() => Guid.NewGuid().ToString("N")[..8];
    static double Px(double inches) => Math.Round(inches * Dpi, 2);

    static double Num(JsonNode? o, string k, double d = 0) =>
        (o as JsonObject)?[k] is JsonValue v && v.TryGetValue(out double x) ? x : d;
    static string Str(JsonNode? o, string k) =>
        (o as JsonObject)?[k] is JsonValue v && v.TryGetValue(out string? s) ? s : "";

    static double? Cell(XElement? sheet, string name) =>
        sheet?.Elements(V + "Cell").FirstOrDefault(c => (string?)c.Attribute("N") == name)?.Attribute("V") is { } v
            ? double.Parse(v.Value, CultureInfo.InvariantCulture) : null;

    static IEnumerable<XElement> Cells(params (string Name, double Value)[] cells) =>
        cells.Select(c => new XElement(V + "Cell", new XAttribute("N", c.Name), new XAttribute("V", c.Value)));

    static XElement Shape(int id, string text, XElement geometry, params (string, double)[] cells) =>
        new(V + "Shape", new XAttribute("ID", id), new XAttribute("Type", "Shape"), Cells(cells), geometry, new XElement(V + "Text", text));

    /// <summary>A closed rectangle in the shape's own box, or for a connector one line along it.</summary>
    static XElement Geometry(double w, double h, bool line)
    {
        var pts = line ? new[] { (0.0, 0.0), (w, 0.0) } : new[] { (0.0, 0.0), (w, 0.0), (w, h), (0.0, h), (0.0, 0.0) };
        return new XElement(V + "Section", new XAttribute("N", "Geometry"), new XAttribute("IX", 0),
            pts.Select((p, i) => new XElement(V + "Row", new XAttribute("T", i == 0 ? "MoveTo" : "LineTo"), new XAttribute("IX", i + 1),
                Cells(("X", p.Item1), ("Y", p.Item2)))));
    }

    static XElement Connect(int from, string cell, int part, int to) =>
        new(V + "Connect", new XAttribute("FromSheet", from), new XAttribute("FromCell", cell), new XAttribute("FromPart", part),
            new XAttribute("ToSheet", to), new XAttribute("ToCell", "PinX"), new XAttribute("ToPart", 3));

    static XElement Override(string part, string kind) =>
        new(Ct + "Override", new XAttribute("PartName", part), new XAttribute("ContentType", "application/vnd.ms-visio." + kind + "+xml"));

    static XElement Rels(string type, string target) =>
        new(Pr + "Relationships", new XElement(Pr + "Relationship",
            new XAttribute("Id", "rId1"), new XAttribute("Type", RelType + type), new XAttribute("Target", target)));

    static void Add(ZipArchive zip, string name, XElement root)
    {
        using var s = zip.CreateEntry(name).Open();
        new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(s);
    }
}
