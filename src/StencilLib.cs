/*
 * Turns shape keys into small SVG fragments, draws those fragments as WPF shapes on a Canvas, and
 * exports diagrams as draw.io XML. ShapeSvg takes a key and a box size and returns one or more
 * sibling SVG elements whose coordinates start at the box's top-left corner. Render wraps such a
 * fragment in a single element, parses it, and hands each child element to RenderEl, which builds
 * a WPF Shape or TextBlock and places it at the given offset. ToDrawio builds mxCell markup from
 * node and edge lists and uses the DIO table to choose each vertex style. Numbers are written with
 * invariant formatting and read back with the invariant culture, so both sides of the round trip
 * agree on '.' as the decimal separator under any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace FiniteDraw
{
    /// <summary>
    /// Every member is static, and the only fields are readonly references to lookup tables, so
    /// callers need no instance and no setup before calling any method.
    /// </summary>
    public static class StencilLib
    {
        // Built-in catalogue: (shape key, display name)
        public static readonly List<(string, (string, string)[])> Categories = new()
        {
            ("Flowchart", new[] { ("rect","Process"), ("round","Rounded"), ("stadium","Terminator"), ("diamond","Decision"),
                ("parallelogram","Data"), ("document","Document"), ("predefined","Predefined"), ("manualinput","Manual"),
                ("cylinder","Database"), ("hexagon","Prepare"), ("triangle","Triangle"), ("card","Card"),
                ("delay","Delay"), ("display","Display"), ("or","Or"), ("summing","Summing"), ("step","Step"), ("tape","Stored") }),
            ("General", new[] { ("ellipse","Ellipse"), ("circle","Circle"), ("cloud","Cloud"), ("note","Note"),
                ("callout","Callout"), ("cube","Cube"), ("actor","Actor"), ("text","Text") }),
            ("UML", new[] { ("class","Class"), ("interface","Interface"), ("usecase","Use case"), ("package","Package"),
                ("component","Component"), ("node3d","Node"), ("artifact","Artifact"), ("entity","Entity") }),
            ("Electrical", new[] { ("resistor","Resistor"), ("capacitor","Capacitor"), ("inductor","Inductor"), ("diode","Diode"),
                ("battery","Battery"), ("ground","Ground"), ("sourcedc","DC source"), ("sourceac","AC source"), ("lamp","Lamp"),
                ("switch","Switch"), ("transistor","Transistor"), ("andgate","AND"), ("orgate","OR"), ("notgate","NOT") }),
            ("Mechanical", new[] { ("gear","Gear"), ("spring","Spring"), ("motorm","Motor"), ("valve","Valve"), ("pulley","Pulley"), ("bearing","Bearing") }),
            ("Civil", new[] { ("ibeam","I-beam"), ("column","Column"), ("footing","Footing"), ("door","Door"), ("window","Window"), ("dimension","Dimension"), ("northarrow","North") }),
            ("Devices", new[] { ("computer","Computer"), ("keyboard","Keyboard"), ("ram","RAM"), ("workstation","Workstation"), ("cpu","CPU"), ("motherboard","Motherboard"),
                ("gpu","GPU"), ("vlsi","VLSI chip"), ("router","Router"), ("datacenter","Datacenter"), ("server","Server") }),
            ("Basic", new[] { ("star5","Star"), ("pentagon","Pentagon"), ("octagon","Octagon"), ("trapezoid","Trapezoid"),
                ("cross","Cross"), ("arrowR","Arrow →"), ("arrowL","Arrow ←"), ("arrowU","Arrow ↑"), ("arrowD","Arrow ↓"), ("arrowH","Double") }),
            ("Network", new[] { ("firewall","Firewall"), ("switchnet","Switch"), ("hub","Hub"), ("loadbalancer","Balancer"), ("wifi","Wi-Fi AP"),
                ("laptop","Laptop"), ("mobile","Mobile"), ("printer","Printer"), ("user","User") }),
            ("BPMN", new[] { ("bpmnStart","Start"), ("bpmnEnd","End"), ("bpmnInter","Intermediate"),
                ("bpmnGateway","Gateway ×"), ("bpmnGatewayP","Gateway +"), ("bpmnData","Data"), ("bpmnAnnotation","Annotation") }),
            ("Cloud / AWS", new[] { ("awsEc2","Compute"), ("awsS3","Bucket"), ("awsLambda","Function"), ("awsRds","Database"),
                ("queue","Queue"), ("vpc","Container") })
        };

        /// <summary>
        /// Maps a shape key to the draw.io shape name that ToDrawio writes into a style. Several
        /// keys share a target: ellipse, circle and usecase all become draw.io "ellipse", diamond
        /// becomes "rhombus" and stadium becomes "terminator". Keys missing from this table, such
        /// as "rect", "gear" or "server", fall back to a plain unrounded rectangle style. The
        /// dictionary uses the default comparer, so lookups are case-sensitive.
        /// </summary>
        static readonly Dictionary<string, string> DIO = new()
        {
            ["ellipse"] = "ellipse", ["circle"] = "ellipse", ["usecase"] = "ellipse", ["diamond"] = "rhombus",
            ["parallelogram"] = "parallelogram", ["hexagon"] = "hexagon", ["triangle"] = "triangle", ["cylinder"] = "cylinder",
            ["document"] = "document", ["note"] = "note", ["cloud"] = "cloud", ["step"] = "step", ["card"] = "card",
            ["callout"] = "callout", ["stadium"] = "terminator"
        };

        /// <summary>
        /// The culture D and SW use to parse attribute numbers, matching the
        /// FormattableString.Invariant output of ShapeSvg, so "0.5" is read as one half even where
        /// the local decimal separator is a comma.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Builds markup for a shape sized w by h with its origin at the top-left corner. The
        /// result is a fragment with no root element, often several siblings, and each later
        /// element is drawn over the earlier ones. fill and stroke are inserted into the attributes
        /// as given. Most outlines are inset by one unit from the box edges, so half of the 2-unit
        /// stroke lies inside the box. Keys with no case fall to the default branch, a rectangle
        /// with corner radius 3; "rect" is one such key.
        /// </summary>
        public static string ShapeSvg(string shape, double w, double h, string fill, string stroke)
        {
            // cx and cy are the box centre, and sw is the stroke width for main outlines; some
            // detail strokes use a literal 1 or 1.5 instead. For example, a 120×60 box gives cx=60
            // and cy=30.
            double cx = w / 2, cy = h / 2, sw = 2;

            // Returns the points of an n-pointed star as "x,y" pairs separated by spaces. It
            // produces 2n points, alternating between outer radius R and inner radius r, each a
            // step of π/n from the previous one and starting straight up. For n=5 that is ten
            // points 36° apart, with the first point at (cx2, cy2−R).
            string StarPts(double cx2, double cy2, double R, double r, int n)
            {
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < n * 2; i++)
                {
                    // Starts at −π/2 because screen y grows downward, so the first point sits
                    // directly above the centre.
                    double a = -Math.PI / 2 + i * Math.PI / n;
                    // Even indices are tips on the outer radius and odd indices are notches on the
                    // inner radius, so the loop has to run an even number of times to close on a
                    // notch.
                    double rad = i % 2 == 0 ? R : r;
                    // The "0.#" format keeps at most one decimal, so 12.34 becomes "12.3" and 12.0
                    // becomes "12". Each pair ends with a space.
                    sb.Append(FormattableString.Invariant($"{cx2 + rad * Math.Cos(a):0.#},{cy2 + rad * Math.Sin(a):0.#} "));
                }
                // Trim removes the space left after the final pair.
                return sb.ToString().Trim();
            }
            // Returns the n vertices of a regular polygon on radius R, each 2π/n apart and
            // starting at the top. With n=5 this gives a pentagon whose vertices are 72° apart and
            // which has one vertex pointing up.
            string RegPts(double cx2, double cy2, double R, int n)
            {
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < n; i++)
                {
                    double a = -Math.PI / 2 + i * 2 * Math.PI / n;
                    sb.Append(FormattableString.Invariant($"{cx2 + R * Math.Cos(a):0.#},{cy2 + R * Math.Sin(a):0.#} "));
                }
                return sb.ToString().Trim();
            }
            // Poly and PathD wrap point lists and path data in a polygon or path element that uses
            // the captured fill, stroke and sw. Every filled outline below that goes through them
            // therefore shares the same paint attributes.
            string Poly(string pts) => FormattableString.Invariant($"<polygon points=\"{pts}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
            string PathD(string d) => FormattableString.Invariant($"<path d=\"{d}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");

            // Vertical radius of the elliptical caps on "cylinder" and "awsRds": 18% of the
            // height, but never more than 16. A height of 60 gives 10.8, and a height of 200 would
            // give 36, which is limited to 16.
            double cap = Math.Min(h * 0.18, 16);
            // Radius of the largest circle centred in the box, used by the round icons. A 120×60
            // box gives rr=30.
            double rr = Math.Min(cx, cy);
            // Exact, case-sensitive match on the key; any key without a case gets the default
            // rectangle.
            switch (shape)
            {
                // The corner radius stays at 12 whatever the box size. Render passes rx to both
                // RadiusX and RadiusY.
                case "round": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" rx=\"12\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The corner radius equals half the height, so when w ≥ h both ends become
                // semicircles. A 120×40 box gets rx=20.
                case "stadium": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" rx=\"{cy}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "ellipse": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{cx - 1}\" ry=\"{cy - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Takes the smaller half-dimension so the shape stays a true circle in a box that
                // is not square. For 120×60 the radius is 29, centred at (60,30).
                case "circle": { double rc = Math.Min(cx, cy) - 1; return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{rc}\" ry=\"{rc}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"); }
                // The four vertices sit at the midpoints of the box edges, each pulled in by one
                // unit.
                case "diamond": return Poly(FormattableString.Invariant($"{cx},1 {w - 1},{cy} {cx},{h - 1} 1,{cy}"));
                // The top edge runs from 24% of the width to the right edge and the bottom edge
                // runs from the left edge to 76%, so the shape leans to the right.
                case "parallelogram": return Poly(FormattableString.Invariant($"{w * 0.24},1 {w - 1},1 {w * 0.76},{h - 1} 1,{h - 1}"));
                case "hexagon": return Poly(FormattableString.Invariant($"{w * 0.24},1 {w * 0.76},1 {w - 1},{cy} {w * 0.76},{h - 1} {w * 0.24},{h - 1} 1,{cy}"));
                case "triangle": return Poly(FormattableString.Invariant($"{cx},1 {w - 1},{h - 1} 1,{h - 1}"));
                // The top-left corner is cut off by a diagonal running from (0.18w,1) to
                // (1,0.22h).
                case "card": return Poly(FormattableString.Invariant($"{w * 0.18},1 {w - 1},1 {w - 1},{h - 1} 1,{h - 1} 1,{h * 0.22}"));
                // The bottom edge is wavy. Two quadratic curves run from the right side at 0.82h
                // through (cx,0.85h) to the left side at 0.9h, and Z closes the shape up the left
                // edge.
                case "document": return PathD(FormattableString.Invariant($"M1 1 H {w - 1} V {h * 0.82} Q {w * 0.75} {h} {cx} {h * 0.85} Q {w * 0.25} {h * 0.72} 1 {h * 0.9} Z"));
                // A plain rectangle with two full-height vertical bars at 10% and 90% of the
                // width.
                case "predefined": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.1}\" y1=\"0\" x2=\"{w * 0.1}\" y2=\"{h}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.9}\" y1=\"0\" x2=\"{w * 0.9}\" y2=\"{h}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The top edge slopes from 0.28h on the left up to y=1 on the right.
                case "manualinput": return Poly(FormattableString.Invariant($"1,{h * 0.28} {w - 1},1 {w - 1},{h - 1} 1,{h - 1}"));
                // Made of two paths, drawn in order. The filled body runs along the front half of
                // the top ellipse, down the right side, along the bottom curve and back up. The
                // unfilled second path arcs the other way between the same two points and adds the
                // back rim, so the top reads as a full ellipse drawn over the body.
                case "cylinder": return FormattableString.Invariant($"<path d=\"M1 {cap} A {cx - 1} {cap} 0 0 0 {w - 1} {cap} L {w - 1} {h - cap} A {cx - 1} {cap} 0 0 1 1 {h - cap} Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M1 {cap} A {cx - 1} {cap} 0 0 1 {w - 1} {cap}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Four cubic Bézier lobes whose control points are all fractions of w and h, so
                // the cloud scales with the box; one control point reaches x=w.
                case "cloud": return PathD(FormattableString.Invariant($"M {w * 0.25} {h * 0.9} C {w * 0.02} {h * 0.9} {w * 0.02} {h * 0.5} {w * 0.2} {h * 0.45} C {w * 0.16} {h * 0.15} {w * 0.5} {h * 0.08} {w * 0.56} {h * 0.3} C {w * 0.7} {h * 0.1} {w * 0.95} {h * 0.25} {w * 0.86} {h * 0.5} C {w} {h * 0.6} {w * 0.9} {h * 0.92} {w * 0.72} {h * 0.9} Z"));
                // The folded corner is a fixed 14×14 units and does not scale. The second,
                // unfilled path draws the crease. "artifact" produces the same markup.
                case "note": return FormattableString.Invariant($"<path d=\"M1 1 H {w - 14} L {w - 1} 15 V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w - 14} 1 V 15 H {w - 1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A stick figure in which hr is 22% of the height. The head has radius hr−2 and is
                // centred at y=hr, the body runs from 2hr to 0.72h, the arms lie at 0.45h, and the
                // two legs spread to a quarter of the width on each side of the centre. For h=80:
                // hr=17.6, the head radius is 15.6 and the body runs from 35.2 to 57.6.
                case "actor": { double hr = h * 0.22, px = cx; return FormattableString.Invariant($"<circle cx=\"{px}\" cy=\"{hr}\" r=\"{hr - 2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{px}\" y1=\"{hr * 2}\" x2=\"{px}\" y2=\"{h * 0.72}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.2}\" y1=\"{h * 0.45}\" x2=\"{w * 0.8}\" y2=\"{h * 0.45}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{px}\" y1=\"{h * 0.72}\" x2=\"{w * 0.25}\" y2=\"{h - 1}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{px}\" y1=\"{h * 0.72}\" x2=\"{w * 0.75}\" y2=\"{h - 1}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"); }
                // The first divider is fixed at y=24 and the second is at 55% of the height, which
                // gives a name band, an attribute band and a method band.
                case "class": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"24\" x2=\"{w}\" y2=\"24\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.55}\" x2=\"{w}\" y2=\"{h * 0.55}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The circle is centred at 0.35h with radius 0.22h, so its bottom lies at 0.57h,
                // exactly where the stem starts.
                case "interface": return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{h * 0.35}\" r=\"{h * 0.22}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx}\" y1=\"{h * 0.57}\" x2=\"{cx}\" y2=\"{h}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "usecase": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{w / 2 - 1}\" ry=\"{h / 2 - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A rounded rectangle with a header line fixed at y=26.
                case "entity": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" rx=\"6\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"26\" x2=\"{w}\" y2=\"26\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The top edge sits at y=10 over the left 40% and at y=1 from there to the right
                // edge, forming a raised tab.
                case "package": return FormattableString.Invariant($"<path d=\"M1 10 H {w * 0.4} V 1 H {w - 1} V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The body starts at x=8, and two 14×10 lugs at x=1 straddle its left edge at 0.2h
                // and 0.55h. The lugs come later in the fragment and are drawn over the body.
                case "component": return FormattableString.Invariant($"<rect x=\"8\" width=\"{w - 8}\" height=\"{h}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"1\" y=\"{h * 0.2}\" width=\"14\" height=\"10\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"1\" y=\"{h * 0.55}\" width=\"14\" height=\"10\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // dd is 16% of the smaller side. Three filled paths give the front face, the top
                // face and the right face. For a 100×60 box, dd is 9.6. "cube" uses the same
                // construction with 18%.
                case "node3d": { double dd = Math.Min(w, h) * 0.16; return FormattableString.Invariant($"<path d=\"M1 {dd} H {w - dd} V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M1 {dd} L {dd} 1 H {w - 1} L {w - dd} {dd}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w - dd} {dd} L {w - 1} 1 V {h - dd} L {w - dd} {h - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"); }
                case "artifact": return FormattableString.Invariant($"<path d=\"M1 1 H {w - 14} L {w - 1} 15 V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w - 14} 1 V 15 H {w - 1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Flat on the left. The top edge ends at 0.6w, and an arc of radius cy then bulges
                // right back down to the bottom edge.
                case "delay": return PathD(FormattableString.Invariant($"M1 1 H {w * 0.6} A {cy} {cy} 0 0 1 {w * 0.6} {h - 1} H 1 Z"));
                // Comes to a point on the left at (1,cy) and has an arc of radius cy on the right,
                // starting at 0.8w.
                case "display": return PathD(FormattableString.Invariant($"M1 {cy} L {w * 0.15} 1 H {w * 0.8} A {cy} {cy} 0 0 1 {w * 0.8} {h - 1} H {w * 0.15} Z"));
                // An ellipse crossed by one vertical and one horizontal line through the centre.
                case "or": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{cx - 1}\" ry=\"{cy - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx}\" y1=\"1\" x2=\"{cx}\" y2=\"{h - 1}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"1\" y1=\"{cy}\" x2=\"{w - 1}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // An ellipse crossed by two diagonals running from 15% to 85% of each dimension.
                case "summing": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{cx - 1}\" ry=\"{cy - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.15}\" y1=\"{h * 0.15}\" x2=\"{w * 0.85}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.85}\" y1=\"{h * 0.15}\" x2=\"{w * 0.15}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A chevron with a fixed 20-unit point on the right and a matching 20-unit notch
                // on the left, whatever the width.
                case "step": return Poly(FormattableString.Invariant($"1,1 {w - 20},1 {w - 1},{cy} {w - 20},{h - 1} 1,{h - 1} 20,{cy}"));
                // The top and bottom edges are quadratic curves with control points at (cx,0.3h)
                // and (cx,h); the straight sides run from 0.15h to 0.85h.
                case "tape": return PathD(FormattableString.Invariant($"M1 {h * 0.15} Q {cx} {h * 0.3} {w - 1} {h * 0.15} V {h * 0.85} Q {cx} {h} 1 {h * 0.85} Z"));
                // o2 is the depth offset, 18% of the smaller side; the front, top and side faces
                // are drawn in that order.
                case "cube": { double o2 = Math.Min(w, h) * 0.18; return FormattableString.Invariant($"<path d=\"M1 {o2} H {w - o2} V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M1 {o2} L {o2} 1 H {w - 1} L {w - o2} {o2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w - o2} {o2} L {w - 1} 1 V {h - o2} L {w - o2} {h - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"); }
                // The body fills the top 62% and has small quadratic rounded corners on the left.
                // The tail leaves the bottom edge at 0.35w, reaches the point (0.2w,h−1) and
                // returns at 0.24w.
                case "callout": return FormattableString.Invariant($"<path d=\"M8 1 H {w - 1} V {h * 0.62} H {w * 0.35} L {w * 0.2} {h - 1} L {w * 0.24} {h * 0.62} H 8 Q1 {h * 0.62} 1 {h * 0.5} V 9 Q1 1 8 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Two bay lines inset 8 units from each side at 0.32h and 0.6h, plus an indicator
                // dot of radius 2.5 at (w−16,0.16h) that is filled with the stroke colour.
                case "server": return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" rx=\"4\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"8\" y1=\"{h * 0.32}\" x2=\"{w - 8}\" y2=\"{h * 0.32}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"8\" y1=\"{h * 0.6}\" x2=\"{w - 8}\" y2=\"{h * 0.6}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w - 16}\" cy=\"{h * 0.16}\" r=\"2.5\" fill=\"{stroke}\"/>");
                // amp is the horizontal step, 10% of the width. The relative l commands climb half
                // a step, make three full alternating swings of 0.56h, and return half a step to
                // the centre line, which is 4×amp=0.4w in all. The zigzag runs from 0.2w to 0.6w,
                // and H w finishes the lead; for w=100 that is x=20 to x=60.
                case "resistor": { double amp = w * 0.1; return FormattableString.Invariant($"<path d=\"M0 {cy} H {w * 0.2} l {amp / 2} -{h * 0.28} l {amp} {h * 0.56} l {amp} -{h * 0.56} l {amp} {h * 0.56} l {amp / 2} -{h * 0.28} H {w}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"); }
                // Leads from each side meet two plates at 0.42w and 0.58w, each spanning 0.2h to
                // 0.8h.
                case "capacitor": return FormattableString.Invariant($"<line x1=\"0\" y1=\"{cy}\" x2=\"{w * 0.42}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.42}\" y1=\"{h * 0.2}\" x2=\"{w * 0.42}\" y2=\"{h * 0.8}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.58}\" y1=\"{h * 0.2}\" x2=\"{w * 0.58}\" y2=\"{h * 0.8}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.58}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Three relative semicircles, each 0.15w wide with radius 0.075w, run from 0.2w to
                // 0.65w and bulge upward. M then restarts at 0.65w for the right-hand lead.
                case "inductor": return FormattableString.Invariant($"<path d=\"M0 {cy} H {w * 0.2} a {w * 0.075} {w * 0.075} 0 0 1 {w * 0.15} 0 a {w * 0.075} {w * 0.075} 0 0 1 {w * 0.15} 0 a {w * 0.075} {w * 0.075} 0 0 1 {w * 0.15} 0 M {w * 0.65} {cy} H {w}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The triangle points right from 0.35w to 0.65w, and the cathode bar sits at its
                // tip.
                case "diode": return FormattableString.Invariant($"<line x1=\"0\" y1=\"{cy}\" x2=\"{w * 0.35}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><polygon points=\"{w * 0.35},{h * 0.25} {w * 0.65},{cy} {w * 0.35},{h * 0.75}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.65}\" y1=\"{h * 0.2}\" x2=\"{w * 0.65}\" y2=\"{h * 0.8}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.65}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Long plates (0.15h to 0.85h) alternate with short plates (0.32h to 0.68h) at
                // 0.35w, 0.45w, 0.55w and 0.65w.
                case "battery": return FormattableString.Invariant($"<line x1=\"0\" y1=\"{cy}\" x2=\"{w * 0.35}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.35}\" y1=\"{h * 0.15}\" x2=\"{w * 0.35}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.45}\" y1=\"{h * 0.32}\" x2=\"{w * 0.45}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.55}\" y1=\"{h * 0.15}\" x2=\"{w * 0.55}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.65}\" y1=\"{h * 0.32}\" x2=\"{w * 0.65}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.65}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A stem from the top to 0.45h, then three bars that narrow toward the bottom at
                // 0.45h, 0.65h and 0.85h.
                case "ground": return FormattableString.Invariant($"<line x1=\"{cx}\" y1=\"0\" x2=\"{cx}\" y2=\"{h * 0.45}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.25}\" y1=\"{h * 0.45}\" x2=\"{w * 0.75}\" y2=\"{h * 0.45}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.34}\" y1=\"{h * 0.65}\" x2=\"{w * 0.66}\" y2=\"{h * 0.65}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.42}\" y1=\"{h * 0.85}\" x2=\"{w * 0.58}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A circle with a plus sign centred at 0.4h and a minus sign at 0.62h; both signs
                // are a fixed 16 units wide.
                case "sourcedc": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{rr - 1}\" ry=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 8}\" y1=\"{h * 0.4}\" x2=\"{cx + 8}\" y2=\"{h * 0.4}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx}\" y1=\"{h * 0.32}\" x2=\"{cx}\" y2=\"{h * 0.48}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 8}\" y1=\"{h * 0.62}\" x2=\"{cx + 8}\" y2=\"{h * 0.62}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // One sine period made of two relative quadratic segments, a fixed 24 units wide
                // and centred on the circle.
                case "sourceac": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{rr - 1}\" ry=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {cx - 12} {cy} q 6 -10 12 0 q 6 10 12 0\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A circle crossed by an X whose arms reach 10 units from the centre in each
                // direction.
                case "lamp": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{cy}\" rx=\"{rr - 1}\" ry=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 10}\" y1=\"{cy - 10}\" x2=\"{cx + 10}\" y2=\"{cy + 10}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx + 10}\" y1=\"{cy - 10}\" x2=\"{cx - 10}\" y2=\"{cy + 10}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Terminal dots at 0.2w and 0.8w, filled with the stroke colour. The blade runs
                // from the left terminal up to (0.7w,0.25h) without reaching the right terminal,
                // which shows an open switch.
                case "switch": return FormattableString.Invariant($"<circle cx=\"{w * 0.2}\" cy=\"{cy}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{w * 0.8}\" cy=\"{cy}\" r=\"2.5\" fill=\"{stroke}\"/><line x1=\"0\" y1=\"{cy}\" x2=\"{w * 0.2}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.2}\" y1=\"{cy}\" x2=\"{w * 0.7}\" y2=\"{h * 0.25}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.8}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The body is straight from 0.15w to 0.5w and then closes with an arc of radius
                // 0.4h between (0.5w,0.1h) and (0.5w,0.9h). Those points are 0.8h apart, so the
                // arc is an exact semicircle that reaches x=0.5w+0.4h. Inputs enter at 0.32h and
                // 0.68h.
                case "andgate": return FormattableString.Invariant($"<path d=\"M {w * 0.15} {h * 0.1} H {w * 0.5} A {h * 0.4} {h * 0.4} 0 0 1 {w * 0.5} {h * 0.9} H {w * 0.15} Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.32}\" x2=\"{w * 0.15}\" y2=\"{h * 0.32}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.68}\" x2=\"{w * 0.15}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.9}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Three quadratic curves: a concave back edge whose control point is at 0.4w, and
                // two sides that meet at the tip (0.85w,cy). The input leads run to 0.2w so that
                // they reach the curved back.
                case "orgate": return FormattableString.Invariant($"<path d=\"M {w * 0.12} {h * 0.1} Q {w * 0.4} {cy} {w * 0.12} {h * 0.9} Q {w * 0.55} {h * 0.9} {w * 0.85} {cy} Q {w * 0.55} {h * 0.1} {w * 0.12} {h * 0.1} Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.32}\" x2=\"{w * 0.2}\" y2=\"{h * 0.32}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.68}\" x2=\"{w * 0.2}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.85}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The triangle ends at 0.7w. The bubble is centred at 0.77w with radius 0.06w, so
                // it spans 0.71w to 0.83w, and the output lead starts at 0.83w.
                case "notgate": return FormattableString.Invariant($"<polygon points=\"{w * 0.15},{h * 0.15} {w * 0.7},{cy} {w * 0.15},{h * 0.85}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w * 0.77}\" cy=\"{cy}\" r=\"{w * 0.06}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{cy}\" x2=\"{w * 0.15}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.83}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The base lead stops at a vertical bar at cx−8, and two diagonals from that bar
                // run to (0.8w,0.15h) and (0.8w,0.85h).
                case "transistor": return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{cy}\" x2=\"{cx - 8}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 8}\" y1=\"{h * 0.28}\" x2=\"{cx - 8}\" y2=\"{h * 0.72}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 8}\" y1=\"{h * 0.38}\" x2=\"{w * 0.8}\" y2=\"{h * 0.15}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx - 8}\" y1=\"{h * 0.62}\" x2=\"{w * 0.8}\" y2=\"{h * 0.85}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The body circle has radius 0.6rr and the unfilled hub has radius 0.22rr. Eight
                // teeth are radial lines from 0.6rr out to 0.82rr, drawn at twice the outline
                // width.
                case "gear":
                {
                    var gs = new System.Text.StringBuilder();
                    gs.Append(FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr * 0.6}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr * 0.22}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    double rri = rr * 0.6, rro = rr * 0.82;
                    for (int i = 0; i < 8; i++)
                    {
                        // The angle starts at 0, pointing right, and steps 45°, so the eight teeth
                        // are evenly spaced around the circle.
                        double a = i * Math.PI / 4;
                        gs.Append(FormattableString.Invariant($"<line x1=\"{cx + Math.Cos(a) * rri}\" y1=\"{cy + Math.Sin(a) * rri}\" x2=\"{cx + Math.Cos(a) * rro}\" y2=\"{cy + Math.Sin(a) * rro}\" stroke=\"{stroke}\" stroke-width=\"{sw * 2}\"/>"));
                    }
                    return gs.ToString();
                }
                case "spring":
                    // Leads run to 0.15w and from 0.85w. Between them the line zigzags between
                    // 0.2h and 0.8h, with a vertex every tenth of the width.
                    return FormattableString.Invariant($"<path d=\"M0 {cy} H {w * 0.15} L {w * 0.25} {h * 0.2} L {w * 0.35} {h * 0.8} L {w * 0.45} {h * 0.2} L {w * 0.55} {h * 0.8} L {w * 0.65} {h * 0.2} L {w * 0.75} {h * 0.8} L {w * 0.85} {cy} H {w}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "motorm":
                    // A circle with the letter M. The font size equals rr, and y=cy+5 is used as
                    // the text baseline, which Render converts to a top position.
                    return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><text x=\"{cx}\" y=\"{cy + 5}\" text-anchor=\"middle\" font-size=\"{rr}\" fill=\"{stroke}\">M</text>");
                case "valve":
                    // Two triangles whose tips meet at the centre, forming a bow-tie.
                    return FormattableString.Invariant($"<polygon points=\"{w * 0.15},{h * 0.2} {w * 0.15},{h * 0.8} {cx},{cy}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><polygon points=\"{w * 0.85},{h * 0.2} {w * 0.85},{h * 0.8} {cx},{cy}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "pulley":
                    // A wheel of radius rr−2 with a solid axle dot of radius 3.
                    return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy}\" r=\"3\" fill=\"{stroke}\"/>");
                case "bearing":
                    // An outer ring, an unfilled inner race at half of rr, and four balls of
                    // radius 2.5 on the axes at 0.75rr from the centre.
                    return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr * 0.5}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy - rr * 0.75}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{cx}\" cy=\"{cy + rr * 0.75}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{cx - rr * 0.75}\" cy=\"{cy}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{cx + rr * 0.75}\" cy=\"{cy}\" r=\"2.5\" fill=\"{stroke}\"/>");
                case "ibeam":
                    // The top flange runs from 0.1h to 0.25h and the bottom flange from 0.75h to
                    // 0.9h; the web fills the 0.25h to 0.75h gap exactly.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.1}\" y=\"{h * 0.1}\" width=\"{w * 0.8}\" height=\"{h * 0.15}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.4}\" y=\"{h * 0.25}\" width=\"{w * 0.2}\" height=\"{h * 0.5}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.1}\" y=\"{h * 0.75}\" width=\"{w * 0.8}\" height=\"{h * 0.15}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "column":
                    // A full-height shaft 36% of the width wide, with a joint line at mid-height.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.32}\" y=\"0\" width=\"{w * 0.36}\" height=\"{h}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.32}\" y1=\"{h * 0.5}\" x2=\"{w * 0.68}\" y2=\"{h * 0.5}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "footing":
                    // A stem over the top 60%, then a wider base from 0.6h to 0.95h.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.4}\" y=\"0\" width=\"{w * 0.2}\" height=\"{h * 0.6}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.15}\" y=\"{h * 0.6}\" width=\"{w * 0.7}\" height=\"{h * 0.35}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "door":
                    // A jamb at 0.15w spanning the full height, a leaf along the top to 0.85w, and
                    // an arc of radius 0.7w from the top of the jamb to the bottom right.
                    return FormattableString.Invariant($"<line x1=\"{w * 0.15}\" y1=\"{h - 1}\" x2=\"{w * 0.15}\" y2=\"1\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w * 0.15} 1 A {w * 0.7} {w * 0.7} 0 0 1 {w * 0.85} {h - 1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.15}\" y1=\"1\" x2=\"{w * 0.85}\" y2=\"1\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "window":
                    // The pane occupies a band from 0.35h to 0.65h across the width, split by a
                    // central mullion.
                    return FormattableString.Invariant($"<rect x=\"1\" y=\"{h * 0.35}\" width=\"{w - 2}\" height=\"{h * 0.3}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{cx}\" y1=\"{h * 0.35}\" x2=\"{cx}\" y2=\"{h * 0.65}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "dimension":
                    // A line at mid-height with end ticks at x=0 and x=w, and filled arrowheads a
                    // fixed 10 units long and 8 units tall pointing outward.
                    return FormattableString.Invariant($"<line x1=\"0\" y1=\"{cy}\" x2=\"{w}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{h * 0.3}\" x2=\"0\" y2=\"{h * 0.7}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w}\" y1=\"{h * 0.3}\" x2=\"{w}\" y2=\"{h * 0.7}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><polygon points=\"0,{cy} 10,{cy - 4} 10,{cy + 4}\" fill=\"{stroke}\"/><polygon points=\"{w},{cy} {w - 10},{cy - 4} {w - 10},{cy + 4}\" fill=\"{stroke}\"/>");
                case "northarrow":
                    // A four-point arrowhead with its notch at 0.55h, over the letter N, whose
                    // baseline is at 0.95h and whose font size is 0.28h.
                    return FormattableString.Invariant($"<polygon points=\"{cx},2 {w * 0.7},{h * 0.7} {cx},{h * 0.55} {w * 0.3},{h * 0.7}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><text x=\"{cx}\" y=\"{h * 0.95}\" text-anchor=\"middle\" font-size=\"{h * 0.28}\" fill=\"{stroke}\">N</text>");
                // A small base block below three concentric arcs, all centred on (cx,0.7h).
                case "wifi":
                {
                    var ws = new System.Text.StringBuilder();
                    ws.Append(FormattableString.Invariant($"<rect x=\"{cx - w * 0.06}\" y=\"{h * 0.7}\" width=\"{w * 0.12}\" height=\"{h * 0.2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    for (int i = 1; i <= 3; i++)
                    {
                        // Radii grow in steps of 0.28rr, so rr=30 gives 8.4, 16.8 and 25.2. Each
                        // arc goes over the top from the left point to the right point at a fixed
                        // width of 1.5 rather than sw.
                        double rad = i * rr * 0.28;
                        ws.Append(FormattableString.Invariant($"<path d=\"M {cx - rad} {h * 0.7} A {rad} {rad} 0 0 1 {cx + rad} {h * 0.7}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>"));
                    }
                    return ws.ToString();
                }
                case "computer":
                    // A monitor frame with an inner screen, a neck from 0.64h to 0.8h, and a base
                    // line at 0.92h.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.12}\" y=\"{h * 0.08}\" width=\"{w * 0.76}\" height=\"{h * 0.56}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.17}\" y=\"{h * 0.14}\" width=\"{w * 0.66}\" height=\"{h * 0.42}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.42}\" y=\"{h * 0.64}\" width=\"{w * 0.16}\" height=\"{h * 0.16}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.3}\" y1=\"{h * 0.92}\" x2=\"{w * 0.7}\" y2=\"{h * 0.92}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "keyboard":
                {
                    var ks = new System.Text.StringBuilder();
                    // The case spans 0.06w to 0.94w and 0.25h to 0.75h.
                    ks.Append(FormattableString.Invariant($"<rect x=\"{w * 0.06}\" y=\"{h * 0.25}\" width=\"{w * 0.88}\" height=\"{h * 0.5}\" rx=\"4\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    // Three rows of nine keys, 0.086w apart. The last key spans 0.798w to 0.848w.
                    for (int row = 0; row < 3; row++)
                    {
                        for (int col = 0; col < 9; col++)
                        {
                            // Key rows start at 0.32h, 0.45h and 0.58h, and each key is 0.08h
                            // tall, so the last row ends at 0.66h, inside the case's bottom edge
                            // at 0.75h.
                            ks.Append(FormattableString.Invariant($"<rect x=\"{w * (0.11 + col * 0.086)}\" y=\"{h * (0.32 + row * 0.13)}\" width=\"{w * 0.05}\" height=\"{h * 0.08}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                        }
                    }
                    return ks.ToString();
                }
                case "ram":
                {
                    // The module board spans 0.05w to 0.95w and 0.2h to 0.7h.
                    var rs = new System.Text.StringBuilder(FormattableString.Invariant($"<rect x=\"{w * 0.05}\" y=\"{h * 0.2}\" width=\"{w * 0.9}\" height=\"{h * 0.5}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    for (int i = 0; i < 6; i++)
                    {
                        // Six chips, each 0.1w wide, start every 0.14w; the last one spans 0.8w to
                        // 0.9w.
                        rs.Append(FormattableString.Invariant($"<rect x=\"{w * (0.1 + i * 0.14)}\" y=\"{h * 0.28}\" width=\"{w * 0.1}\" height=\"{h * 0.24}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    }
                    for (int i = 0; i < 14; i++)
                    {
                        // Fourteen contact pins hang below the board from 0.7h to 0.82h, 0.062w
                        // apart, with the first at 0.08w and the last at 0.886w.
                        rs.Append(FormattableString.Invariant($"<line x1=\"{w * (0.08 + i * 0.062)}\" y1=\"{h * 0.7}\" x2=\"{w * (0.08 + i * 0.062)}\" y2=\"{h * 0.82}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>"));
                    }
                    return rs.ToString();
                }
                case "workstation":
                    // A tall tower from 0.28w to 0.72w with two drive bays and a round button near
                    // the bottom at (0.4w,0.8h).
                    return FormattableString.Invariant($"<rect x=\"{w * 0.28}\" y=\"{h * 0.06}\" width=\"{w * 0.44}\" height=\"{h * 0.88}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.34}\" y=\"{h * 0.14}\" width=\"{w * 0.32}\" height=\"{h * 0.06}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.34}\" y=\"{h * 0.24}\" width=\"{w * 0.32}\" height=\"{h * 0.06}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><circle cx=\"{w * 0.4}\" cy=\"{h * 0.8}\" r=\"3\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>");
                case "cpu":
                {
                    // The package spans 0.24w to 0.76w and 0.18h to 0.82h, and the die is an
                    // unfilled inner rectangle.
                    var cs = new System.Text.StringBuilder(FormattableString.Invariant($"<rect x=\"{w * 0.24}\" y=\"{h * 0.18}\" width=\"{w * 0.52}\" height=\"{h * 0.64}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.34}\" y=\"{h * 0.3}\" width=\"{w * 0.32}\" height=\"{h * 0.4}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    for (int i = 0; i < 5; i++)
                    {
                        // Top and bottom pins sit at 0.3w through 0.7w in tenths, touching the
                        // package edges at 0.18h and 0.82h.
                        double x = w * (0.3 + i * 0.1);
                        cs.Append(FormattableString.Invariant($"<line x1=\"{x}\" y1=\"{h * 0.08}\" x2=\"{x}\" y2=\"{h * 0.18}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/><line x1=\"{x}\" y1=\"{h * 0.82}\" x2=\"{x}\" y2=\"{h * 0.92}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>"));
                        // Side pins step 0.09h from 0.28h to 0.64h, sticking out 0.1w on both
                        // sides.
                        double y = h * (0.28 + i * 0.09);
                        cs.Append(FormattableString.Invariant($"<line x1=\"{w * 0.14}\" y1=\"{y}\" x2=\"{w * 0.24}\" y2=\"{y}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/><line x1=\"{w * 0.76}\" y1=\"{y}\" x2=\"{w * 0.86}\" y2=\"{y}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>"));
                    }
                    return cs.ToString();
                }
                case "vlsi":
                {
                    // The die spans 0.2 to 0.8 in both directions, and a dot at (0.28w,0.28h)
                    // marks one corner.
                    var vs = new System.Text.StringBuilder(FormattableString.Invariant($"<rect x=\"{w * 0.2}\" y=\"{h * 0.2}\" width=\"{w * 0.6}\" height=\"{h * 0.6}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w * 0.28}\" cy=\"{h * 0.28}\" r=\"2\" fill=\"{stroke}\"/>"));
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight pins per side, 0.072 apart from 0.24 to 0.744 of the dimension.
                        // The same offsets are used for x on the top and bottom edges and for y on
                        // the left and right edges.
                        double x = w * (0.24 + i * 0.072);
                        vs.Append(FormattableString.Invariant($"<line x1=\"{x}\" y1=\"{h * 0.1}\" x2=\"{x}\" y2=\"{h * 0.2}\" stroke=\"{stroke}\" stroke-width=\"1\"/><line x1=\"{x}\" y1=\"{h * 0.8}\" x2=\"{x}\" y2=\"{h * 0.9}\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                        double y = h * (0.24 + i * 0.072);
                        vs.Append(FormattableString.Invariant($"<line x1=\"{w * 0.1}\" y1=\"{y}\" x2=\"{w * 0.2}\" y2=\"{y}\" stroke=\"{stroke}\" stroke-width=\"1\"/><line x1=\"{w * 0.8}\" y1=\"{y}\" x2=\"{w * 0.9}\" y2=\"{y}\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    }
                    return vs.ToString();
                }
                case "motherboard":
                    // A board inset one unit from the box, with a socket, two slots, a long slot
                    // and a round outline, all at fixed fractions of the box.
                    return FormattableString.Invariant($"<rect x=\"1\" y=\"1\" width=\"{w - 2}\" height=\"{h - 2}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.1}\" y=\"{h * 0.12}\" width=\"{w * 0.28}\" height=\"{h * 0.28}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.6}\" y=\"{h * 0.15}\" width=\"{w * 0.3}\" height=\"{h * 0.1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.6}\" y=\"{h * 0.3}\" width=\"{w * 0.3}\" height=\"{h * 0.1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.12}\" y=\"{h * 0.55}\" width=\"{w * 0.5}\" height=\"{h * 0.08}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><circle cx=\"{w * 0.8}\" cy=\"{h * 0.7}\" r=\"{h * 0.14}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>");
                case "router":
                    // The body spans 0.45h to 0.85h. Two antennas run from the top of the body
                    // outward to tipped dots at 0.1h, and two status dots sit at 0.65h.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.1}\" y=\"{h * 0.45}\" width=\"{w * 0.8}\" height=\"{h * 0.4}\" rx=\"6\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.3}\" y1=\"{h * 0.45}\" x2=\"{w * 0.2}\" y2=\"{h * 0.1}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.7}\" y1=\"{h * 0.45}\" x2=\"{w * 0.8}\" y2=\"{h * 0.1}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w * 0.2}\" cy=\"{h * 0.1}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{w * 0.8}\" cy=\"{h * 0.1}\" r=\"2.5\" fill=\"{stroke}\"/><circle cx=\"{w * 0.28}\" cy=\"{h * 0.65}\" r=\"2\" fill=\"{stroke}\"/><circle cx=\"{w * 0.42}\" cy=\"{h * 0.65}\" r=\"2\" fill=\"{stroke}\"/>");
                case "datacenter":
                {
                    // Three racks are drawn, each followed by its bays.
                    var dc = new System.Text.StringBuilder();
                    for (int i = 0; i < 3; i++)
                    {
                        // The racks are 0.22w wide and start at 0.1w, 0.38w and 0.66w, so the last
                        // one ends at 0.88w.
                        double x2 = w * (0.1 + i * 0.28);
                        dc.Append(FormattableString.Invariant($"<rect x=\"{x2}\" y=\"{h * 0.12}\" width=\"{w * 0.22}\" height=\"{h * 0.76}\" rx=\"2\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                        // Four bays per rack start at 0.2h, 0.37h, 0.54h and 0.71h, each 0.1h tall
                        // and inset 0.03w from the rack's left edge.
                        for (int j = 0; j < 4; j++)
                            dc.Append(FormattableString.Invariant($"<rect x=\"{x2 + w * 0.03}\" y=\"{h * (0.2 + j * 0.17)}\" width=\"{w * 0.16}\" height=\"{h * 0.1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    }
                    return dc.ToString();
                }
                case "gpu":
                    // A card from 0.28h to 0.72h with two fans of radius 0.16h on the centre line
                    // and a connector strip along the bottom edge.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.06}\" y=\"{h * 0.28}\" width=\"{w * 0.88}\" height=\"{h * 0.44}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w * 0.3}\" cy=\"{cy}\" r=\"{h * 0.16}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><circle cx=\"{w * 0.6}\" cy=\"{cy}\" r=\"{h * 0.16}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><rect x=\"{w * 0.1}\" y=\"{h * 0.72}\" width=\"{w * 0.5}\" height=\"{h * 0.08}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>");
                // The outer radius is rr−1 and the inner radius is 42% of it; in a 60×60 box that
                // gives 29 and 12.18.
                case "star5": return Poly(StarPts(cx, cy, rr - 1, (rr - 1) * 0.42, 5));
                // A regular pentagon on radius rr−1, so it does not stretch with a non-square box.
                case "pentagon": return Poly(RegPts(cx, cy, rr - 1, 5));
                // Corners are cut at 29% and 71% of each dimension, so the octagon stretches with
                // the box.
                case "octagon": return Poly(FormattableString.Invariant($"{w * 0.29},1 {w * 0.71},1 {w - 1},{h * 0.29} {w - 1},{h * 0.71} {w * 0.71},{h - 1} {w * 0.29},{h - 1} 1,{h * 0.71} 1,{h * 0.29}"));
                case "trapezoid": return Poly(FormattableString.Invariant($"{w * 0.2},1 {w * 0.8},1 {w - 1},{h - 1} 1,{h - 1}"));
                // Twelve vertices make a plus sign whose arms span 0.34 to 0.66 of each dimension.
                case "cross": return Poly(FormattableString.Invariant($"{w * 0.34},1 {w * 0.66},1 {w * 0.66},{h * 0.34} {w - 1},{h * 0.34} {w - 1},{h * 0.66} {w * 0.66},{h * 0.66} {w * 0.66},{h - 1} {w * 0.34},{h - 1} {w * 0.34},{h * 0.66} 1,{h * 0.66} 1,{h * 0.34} {w * 0.34},{h * 0.34}"));
                // The shaft spans 0.3h to 0.7h up to 0.6w, and the head widens to 0.1h–0.9h before
                // meeting the tip at (w−1,cy). The next three cases mirror or rotate these same
                // fractions.
                case "arrowR": return Poly(FormattableString.Invariant($"1,{h * 0.3} {w * 0.6},{h * 0.3} {w * 0.6},{h * 0.1} {w - 1},{cy} {w * 0.6},{h * 0.9} {w * 0.6},{h * 0.7} 1,{h * 0.7}"));
                case "arrowL": return Poly(FormattableString.Invariant($"{w - 1},{h * 0.3} {w * 0.4},{h * 0.3} {w * 0.4},{h * 0.1} 1,{cy} {w * 0.4},{h * 0.9} {w * 0.4},{h * 0.7} {w - 1},{h * 0.7}"));
                case "arrowU": return Poly(FormattableString.Invariant($"{w * 0.3},{h - 1} {w * 0.3},{h * 0.4} {w * 0.1},{h * 0.4} {cx},1 {w * 0.9},{h * 0.4} {w * 0.7},{h * 0.4} {w * 0.7},{h - 1}"));
                case "arrowD": return Poly(FormattableString.Invariant($"{w * 0.3},1 {w * 0.3},{h * 0.6} {w * 0.1},{h * 0.6} {cx},{h - 1} {w * 0.9},{h * 0.6} {w * 0.7},{h * 0.6} {w * 0.7},1"));
                // Heads at both ends take the outer 22% of the width and are joined by a shaft
                // from 0.36h to 0.64h.
                case "arrowH": return Poly(FormattableString.Invariant($"1,{cy} {w * 0.22},{h * 0.2} {w * 0.22},{h * 0.36} {w * 0.78},{h * 0.36} {w * 0.78},{h * 0.2} {w - 1},{cy} {w * 0.78},{h * 0.8} {w * 0.78},{h * 0.64} {w * 0.22},{h * 0.64} {w * 0.22},{h * 0.8}"));
                case "firewall":
                {
                    // A filled backing rectangle, with three mortar lines at quarter heights added
                    // below it.
                    var fw = new System.Text.StringBuilder(FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    for (int i = 1; i < 4; i++)
                        fw.Append(FormattableString.Invariant($"<line x1=\"0\" y1=\"{h * i / 4}\" x2=\"{w}\" y2=\"{h * i / 4}\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    // Vertical joints for each of the four brick rows are offset by half a brick
                    // on alternate rows, using steps of 0.5w.
                    for (int row = 0; row < 4; row++)
                    {
                        // Even rows start at 0 and odd rows at 0.25w; the loop stops before w−1 so
                        // no joint lands on the right edge. For w=100, row 0 yields 50 and rows 1
                        // and 3 yield 25 and 75.
                        for (double bx = row % 2 != 0 ? w * 0.25 : 0; bx < w - 1; bx += w * 0.5)
                        {
                            // Skips x=0, where the outline already provides the left edge.
                            if (bx > 0)
                                fw.Append(FormattableString.Invariant($"<line x1=\"{bx}\" y1=\"{h * row / 4}\" x2=\"{bx}\" y2=\"{h * (row + 1) / 4}\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                        }
                    }
                    return fw.ToString();
                }
                case "switchnet":
                    // A flat box with two opposing arrows: the upper one points right at 0.42h and
                    // the lower one points left at 0.58h.
                    return FormattableString.Invariant($"<rect x=\"1\" y=\"{h * 0.28}\" width=\"{w - 2}\" height=\"{h * 0.44}\" rx=\"5\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M{w * 0.2} {h * 0.42} H {w * 0.75} M {w * 0.68} {h * 0.36} L {w * 0.78} {h * 0.42} L {w * 0.68} {h * 0.48}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1.5\"/><path d=\"M{w * 0.8} {h * 0.58} H {w * 0.25} M {w * 0.32} {h * 0.52} L {w * 0.22} {h * 0.58} L {w * 0.32} {h * 0.64}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>");
                case "hub":
                {
                    var hs = new System.Text.StringBuilder(FormattableString.Invariant($"<rect x=\"1\" y=\"{h * 0.3}\" width=\"{w - 2}\" height=\"{h * 0.4}\" rx=\"5\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    // Five port dots on the centre line from 0.18w to 0.82w, 0.16w apart.
                    for (int i = 0; i < 5; i++)
                        hs.Append(FormattableString.Invariant($"<circle cx=\"{w * (0.18 + i * 0.16)}\" cy=\"{cy}\" r=\"2.5\" fill=\"{stroke}\"/>"));
                    return hs.ToString();
                }
                case "loadbalancer":
                {
                    // lr is the circle radius, rr−2. The input line runs from the left edge to the
                    // circle's left side at cx−lr.
                    double lr = rr - 2;
                    var lb = new System.Text.StringBuilder(FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{lr}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"0\" y1=\"{cy}\" x2=\"{cx - lr}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    // Three output lines fan out from the circle's right side to the right edge at
                    // 0.25h, 0.5h and 0.75h.
                    foreach (double f in new[] { 0.25, 0.5, 0.75 })
                        lb.Append(FormattableString.Invariant($"<line x1=\"{cx + lr}\" y1=\"{cy}\" x2=\"{w}\" y2=\"{h * f}\" stroke=\"{stroke}\" stroke-width=\"1.5\"/>"));
                    // The label's font size is 70% of the radius, and its baseline sits 4 units
                    // below the centre.
                    lb.Append(FormattableString.Invariant($"<text x=\"{cx}\" y=\"{cy + 4}\" text-anchor=\"middle\" font-size=\"{lr * 0.7}\" fill=\"{stroke}\">LB</text>"));
                    return lb.ToString();
                }
                case "laptop":
                    // A lid with an inner screen and a base polygon from 0.82h to 0.92h that is
                    // wider at the bottom.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.15}\" y=\"{h * 0.12}\" width=\"{w * 0.7}\" height=\"{h * 0.52}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.19}\" y=\"{h * 0.17}\" width=\"{w * 0.62}\" height=\"{h * 0.4}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><polygon points=\"{w * 0.05},{h * 0.82} {w * 0.95},{h * 0.82} {w - 1},{h * 0.92} 1,{h * 0.92}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "mobile":
                    // A narrow phone body of 0.36w with rounded corners, a screen, and a
                    // home-button circle at 0.87h.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.32}\" y=\"{h * 0.05}\" width=\"{w * 0.36}\" height=\"{h * 0.9}\" rx=\"6\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.36}\" y=\"{h * 0.14}\" width=\"{w * 0.28}\" height=\"{h * 0.66}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/><circle cx=\"{cx}\" cy=\"{h * 0.87}\" r=\"{w * 0.02}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>");
                case "printer":
                    // A paper tray on top, a body from 0.35h to 0.7h, and an output tray in front
                    // of the body; they are drawn in that order, so the later parts cover the
                    // earlier ones.
                    return FormattableString.Invariant($"<rect x=\"{w * 0.25}\" y=\"{h * 0.1}\" width=\"{w * 0.5}\" height=\"{h * 0.28}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.12}\" y=\"{h * 0.35}\" width=\"{w * 0.76}\" height=\"{h * 0.35}\" rx=\"4\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.28}\" y=\"{h * 0.62}\" width=\"{w * 0.44}\" height=\"{h * 0.28}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{w * 0.75}\" cy=\"{h * 0.46}\" r=\"2.5\" fill=\"{stroke}\"/>");
                case "user":
                {
                    // The head radius is the smaller of 22% of the width and 20% of the height, so
                    // the head stays round in a narrow box. A 60×80 box gives 13.2, with the head
                    // centred at y=22.4.
                    double head = h * 0.28, hr = Math.Min(w * 0.22, h * 0.2);
                    // The shoulders are two quadratic curves from the bottom corners 0.3w either
                    // side of the centre, rising to the top point (cx,0.55h).
                    return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{head}\" r=\"{hr}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {cx - w * 0.3} {h - 1} Q {cx - w * 0.3} {h * 0.55} {cx} {h * 0.55} Q {cx + w * 0.3} {h * 0.55} {cx + w * 0.3} {h - 1} Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                }
                // BPMN start event: one thin circle of radius rr−2.
                case "bpmnStart": return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The end event's stroke is 2.2 times sw, i.e. 4.4, and its radius is rr−3, which
                // keeps most of the thicker stroke inside the box.
                case "bpmnEnd": return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 3}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw * 2.2}\"/>");
                // The intermediate event is two rings, at rr−2 and rr−6, giving a double border.
                case "bpmnInter": return FormattableString.Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 2}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr - 6}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The same diamond as "diamond", with an X between 32% and 68% of each dimension
                // drawn over it.
                case "bpmnGateway": return Poly(FormattableString.Invariant($"{cx},1 {w - 1},{cy} {cx},{h - 1} 1,{cy}")) + FormattableString.Invariant($"<line x1=\"{w * 0.32}\" y1=\"{h * 0.32}\" x2=\"{w * 0.68}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.68}\" y1=\"{h * 0.32}\" x2=\"{w * 0.32}\" y2=\"{h * 0.68}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // The same diamond with a plus sign from 28% to 72% of each dimension.
                case "bpmnGatewayP": return Poly(FormattableString.Invariant($"{cx},1 {w - 1},{cy} {cx},{h - 1} 1,{cy}")) + FormattableString.Invariant($"<line x1=\"{cx}\" y1=\"{h * 0.28}\" x2=\"{cx}\" y2=\"{h * 0.72}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><line x1=\"{w * 0.28}\" y1=\"{cy}\" x2=\"{w * 0.72}\" y2=\"{cy}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Like "note", but the fold scales with the box, starting at 0.72w and 0.2h.
                case "bpmnData": return FormattableString.Invariant($"<path d=\"M1 1 H {w * 0.72} L {w - 1} {h * 0.2} V {h - 1} H 1 Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {w * 0.72} 1 V {h * 0.2} H {w - 1}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // Only an open bracket on the left with no fill, so the annotation's text area
                // stays unpainted.
                case "bpmnAnnotation": return FormattableString.Invariant($"<path d=\"M {w * 0.12} 1 H 1 V {h - 1} H {w * 0.12}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                case "awsEc2":
                {
                    // An outer square from 0.16 to 0.84 of each dimension, with an unfilled inner
                    // square from 0.3 to 0.7.
                    var aws = new System.Text.StringBuilder(FormattableString.Invariant($"<rect x=\"{w * 0.16}\" y=\"{h * 0.16}\" width=\"{w * 0.68}\" height=\"{h * 0.68}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><rect x=\"{w * 0.3}\" y=\"{h * 0.3}\" width=\"{w * 0.4}\" height=\"{h * 0.4}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    // Three pins at 0.36w, 0.5w and 0.64w stick out 0.08h above and below the
                    // outer square.
                    for (int i = 0; i < 3; i++) aws.Append(FormattableString.Invariant($"<line x1=\"{w * (0.36 + i * 0.14)}\" y1=\"{h * 0.08}\" x2=\"{w * (0.36 + i * 0.14)}\" y2=\"{h * 0.16}\" stroke=\"{stroke}\" stroke-width=\"1\"/><line x1=\"{w * (0.36 + i * 0.14)}\" y1=\"{h * 0.84}\" x2=\"{w * (0.36 + i * 0.14)}\" y2=\"{h * 0.92}\" stroke=\"{stroke}\" stroke-width=\"1\"/>"));
                    return aws.ToString();
                }
                // An elliptical rim at 0.18h, then a tapered body that is drawn later. The body's
                // open outline is filled up to the straight line between its ends, so it covers
                // the lower half of the rim and leaves the upper half visible as the opening.
                case "awsS3": return FormattableString.Invariant($"<ellipse cx=\"{cx}\" cy=\"{h * 0.18}\" rx=\"{w * 0.34}\" ry=\"{h * 0.1}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M {cx - w * 0.34} {h * 0.18} L {cx - w * 0.22} {h * 0.9} Q {cx} {h} {cx + w * 0.22} {h * 0.9} L {cx + w * 0.34} {h * 0.18}\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
                // A rounded card with a λ glyph at half the height, whose baseline is at cy+0.16h.
                case "awsLambda": return FormattableString.Invariant($"<rect x=\"{w * 0.16}\" y=\"{h * 0.14}\" width=\"{w * 0.68}\" height=\"{h * 0.72}\" rx=\"4\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><text x=\"{cx}\" y=\"{cy + h * 0.16}\" text-anchor=\"middle\" font-size=\"{h * 0.5}\" fill=\"{stroke}\">λ</text>");
                case "awsRds":
                    // The same two-path cylinder as "cylinder", plus an unfilled circle of radius
                    // 0.28rr at the centre.
                    return FormattableString.Invariant($"<path d=\"M1 {cap} A {cx - 1} {cap} 0 0 0 {w - 1} {cap} L {w - 1} {h - cap} A {cx - 1} {cap} 0 0 1 1 {h - cap} Z\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><path d=\"M1 {cap} A {cx - 1} {cap} 0 0 1 {w - 1} {cap}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/><circle cx=\"{cx}\" cy=\"{cy}\" r=\"{rr * 0.28}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"1\"/>");
                case "queue":
                {
                    var qs = new System.Text.StringBuilder();
                    // Draws from i=2 down to 0, so the rectangle offset furthest right and down
                    // comes first and the one at (0.1w,0.2h) lands on top. Each step shifts 0.08w
                    // and 0.05h.
                    for (int i = 2; i >= 0; i--)
                        qs.Append(FormattableString.Invariant($"<rect x=\"{w * 0.1 + i * w * 0.08}\" y=\"{h * 0.2 + i * h * 0.05}\" width=\"{w * 0.6}\" height=\"{h * 0.5}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>"));
                    return qs.ToString();
                }
                case "vpc":
                    // A dashed border with dashes 6 units on and 4 off; Render converts these
                    // lengths into WPF's dash units.
                    return FormattableString.Invariant($"<rect x=\"1\" y=\"1\" width=\"{w - 2}\" height=\"{h - 2}\" rx=\"8\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\" stroke-dasharray=\"6 4\"/>");
                case "text":
                    // Br treats "transparent" as no brush, so Render gives this rectangle no fill
                    // and no stroke, only a box-sized area.
                    return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" fill=\"transparent\"/>");
                default:
                    return FormattableString.Invariant($"<rect width=\"{w}\" height=\"{h}\" rx=\"3\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"{sw}\"/>");
            }
        }

        // ---------- drawio export ----------
        public static string ToDrawio(string title, List<ApiClient.Node> nodes, List<ApiClient.Edge> edges)
        {
            // Escapes the characters that would break the surrounding double-quoted attributes. &
            // is replaced first so that the entities added afterwards are not escaped a second
            // time. Replace is called directly on its argument, so the title, node texts and edge
            // labels must not be null.
            string Esc(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
            var sb = new System.Text.StringBuilder();
            // Writes the two cells an mxGraph model starts with: cell 0 is the root and cell 1 is
            // the default layer under it. Every vertex and edge added below names parent="1".
            sb.Append("<mxCell id=\"0\"/><mxCell id=\"1\" parent=\"0\"/>");
            foreach (var n in nodes)
            {
                // Known keys get a shape= style taken from DIO. Any other key is exported as a
                // plain rectangle, so a gear or server comes out as a box that keeps its text and
                // colours.
                string dio = DIO.TryGetValue(n.shape, out var map) ? $"shape={map};whiteSpace=wrap;html=1;" : "rounded=0;whiteSpace=wrap;html=1;";
                // Geometry is cast to int, which truncates toward zero, so x=12.7 is written as 12
                // and x=−3.5 as −3.
                sb.Append(FormattableString.Invariant($"<mxCell id=\"{n.id}\" value=\"{Esc(n.text)}\" style=\"{dio}fillColor={n.fill};strokeColor={n.stroke};\" vertex=\"1\" parent=\"1\"><mxGeometry x=\"{(int)n.x}\" y=\"{(int)n.y}\" width=\"{(int)n.w}\" height=\"{(int)n.h}\" as=\"geometry\"/></mxCell>"));
            }
            foreach (var e in edges)
            {
                // Only "both" adds an arrowhead at the start.
                string dir = e.arrow == "both" ? "startArrow=classic;" : "";
                // The end arrowhead is removed only for exactly "none"; any other value, null
                // included, gets a classic arrowhead.
                string end = e.arrow == "none" ? "none" : "classic";
                // dashed=0 only when dash is exactly "solid"; every other value, null included,
                // exports as dashed. source and target carry the node ids, which attach the edge
                // to the vertex cells written above.
                sb.Append($"<mxCell id=\"{e.id}\" value=\"{Esc(e.label)}\" style=\"endArrow={end};{dir}dashed={(e.dash == "solid" ? 0 : 1)};strokeColor={e.color};html=1;\" edge=\"1\" parent=\"1\" source=\"{e.from}\" target=\"{e.to}\"><mxGeometry relative=\"1\" as=\"geometry\"/></mxCell>");
            }
            // The cells go into an uncompressed diagram whose name is the escaped title.
            return $"<mxfile host=\"FiniteDraw\"><diagram name=\"{Esc(title)}\"><mxGraphModel><root>{sb}</root></mxGraphModel></diagram></mxfile>";
        }

        // ---------- render shape fragment into a Canvas ----------
        static Brush Br(string c)
        {
            // A null or empty colour, "none" and "transparent" all give a null brush, which WPF
            // treats as painting nothing for that fill or stroke.
            if (string.IsNullOrEmpty(c) || c == "none" || c == "transparent") return null;
            // BrushConverter accepts named colours and # hex forms; any string it rejects falls
            // back to black instead of throwing.
            try { return (Brush)new BrushConverter().ConvertFromString(c); } catch { return Brushes.Black; }
        }

        /// <summary>
        /// Draws a fragment from ShapeSvg, or any markup limited to the element names RenderEl
        /// handles, with its origin moved to (ox, oy). strokeScale multiplies every stroke width,
        /// and dash applies to elements that have a stroke but no dash pattern of their own.
        /// </summary>
        public static void Render(Canvas canvas, string svgFragment, double ox, double oy, double strokeScale = 1, DoubleCollection dash = null)
        {
            var doc = new XmlDocument();
            // The wrapper element lets several sibling elements parse as one document. A malformed
            // fragment, such as a colour containing an unescaped &, makes LoadXml throw an
            // XmlException.
            doc.LoadXml("<g>" + svgFragment + "</g>");
            // Only direct children are visited, in document order; nested elements inside them are
            // not drawn.
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                // Text, whitespace and comment nodes are skipped, because only elements become
                // shapes.
                if (n is XmlElement el) RenderEl(canvas, el, ox, oy, strokeScale, dash);
            }
        }

        /// <summary>
        /// A missing or empty attribute yields def. Anything else is parsed with the invariant
        /// culture, so "12.5" reads as 12.5 in any locale, while a non-number throws a
        /// FormatException.
        /// </summary>
        static double D(XmlElement e, string a, double def = 0) => string.IsNullOrEmpty(e.GetAttribute(a)) ? def : double.Parse(e.GetAttribute(a), Inv);
        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, which Br turns into a null
        /// brush.
        /// </summary>
        static Brush Fill(XmlElement e) => Br(e.GetAttribute("fill"));
        static Brush Stroke(XmlElement e) => Br(e.GetAttribute("stroke"));
        /// <summary>
        /// A missing stroke-width counts as 1 before scaling; stroke-width 2 with a scale of 1.5
        /// gives a thickness of 3.
        /// </summary>
        static double SW(XmlElement e, double ss) { var s = e.GetAttribute("stroke-width"); return (string.IsNullOrEmpty(s) ? 1 : double.Parse(s, Inv)) * ss; }

        /// <summary>
        /// Adds the offset to the element's local position for Canvas.Left and Canvas.Top. Children
        /// are added in fragment order, so later elements draw on top.
        /// </summary>
        static void Place(FrameworkElement fe, double x, double y, Canvas c, double ox, double oy) { Canvas.SetLeft(fe, ox + x); Canvas.SetTop(fe, oy + y); c.Children.Add(fe); }

        /// <summary>
        /// Copies fill, stroke, thickness and dashes from the element onto a WPF shape. Thickness
        /// is set only when there is a stroke brush.
        /// </summary>
        static void ApplyShapeAttrs(System.Windows.Shapes.Shape sh, XmlElement e, Canvas cv, double ss, DoubleCollection dash)
        {
            sh.Fill = Fill(e);
            var st = Stroke(e);
            if (st != null) { sh.Stroke = st; sh.StrokeThickness = SW(e, ss); }
            var da = e.GetAttribute("stroke-dasharray");
            if (!string.IsNullOrEmpty(da))
            {
                // SVG dash lengths are absolute, but WPF measures StrokeDashArray in multiples of
                // StrokeThickness, so each length is divided by the thickness. The 0.5 floor
                // avoids dividing by zero or by a tiny width. For "vpc", "6 4" at width 2 and
                // scale 1 becomes 3 and 2. The dash argument is used only when the element has a
                // stroke and no dash pattern of its own, and the same collection is then shared by
                // every such shape.
                double w = Math.Max(SW(e, ss), 0.5);
                sh.StrokeDashArray = new DoubleCollection(da.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Inv) / w));
            }
            else if (dash != null && st != null) sh.StrokeDashArray = dash;
        }

        /// <summary>
        /// Turns one element into a WPF element by its local name. Names without a case, such as g
        /// or tspan, add nothing.
        /// </summary>
        static void RenderEl(Canvas c, XmlElement el, double ox, double oy, double ss, DoubleCollection dash)
        {
            switch (el.LocalName)
            {
                case "rect":
                    // Width and height are clamped at zero because WPF rejects negative sizes; a
                    // "window" in a 1-unit-wide box would otherwise ask for width −1. rx sets both
                    // corner radii, and any ry attribute is ignored.
                    var r = new System.Windows.Shapes.Rectangle { Width = Math.Max(0, D(el, "width")), Height = Math.Max(0, D(el, "height")), RadiusX = D(el, "rx"), RadiusY = D(el, "rx") };
                    // x and y default to 0, which matches rectangles from ShapeSvg that omit them.
                    ApplyShapeAttrs(r, el, c, ss, dash); Place(r, D(el, "x"), D(el, "y"), c, ox, oy); break;
                case "circle":
                    double rr = D(el, "r");
                    var ci = new System.Windows.Shapes.Ellipse { Width = rr * 2, Height = rr * 2 };
                    // A WPF Ellipse is positioned by its top-left corner, so it is placed at the
                    // centre minus the radius; r=10 at (30,30) lands at (20,20).
                    ApplyShapeAttrs(ci, el, c, ss, dash); Place(ci, D(el, "cx") - rr, D(el, "cy") - rr, c, ox, oy); break;
                case "ellipse":
                    double erx = D(el, "rx"), ery = D(el, "ry");
                    var e2 = new System.Windows.Shapes.Ellipse { Width = erx * 2, Height = ery * 2 };
                    // Same conversion as a circle, but with separate horizontal and vertical
                    // radii.
                    ApplyShapeAttrs(e2, el, c, ss, dash); Place(e2, D(el, "cx") - erx, D(el, "cy") - ery, c, ox, oy); break;
                case "line":
                    // The line keeps its coordinates and is placed at local (0,0), so only the
                    // offset moves it.
                    var ln = new System.Windows.Shapes.Line { X1 = D(el, "x1"), Y1 = D(el, "y1"), X2 = D(el, "x2"), Y2 = D(el, "y2") };
                    // Lines do not use ApplyShapeAttrs: a missing stroke falls back to black, and
                    // any stroke-dasharray attribute is not read; only the dash argument is
                    // applied.
                    ln.Stroke = Stroke(el) ?? Brushes.Black; ln.StrokeThickness = SW(el, ss);
                    if (dash != null) ln.StrokeDashArray = dash;
                    Place(ln, 0, 0, c, ox, oy); break;
                case "polygon":
                    // Replacing commas turns "x,y x,y" into a flat list of numbers that
                    // PointCollection.Parse reads in pairs. The absolute points are then placed at
                    // the offset alone.
                    var pg = new System.Windows.Shapes.Polygon { Points = PointCollection.Parse(el.GetAttribute("points").Replace(",", " ")) };
                    ApplyShapeAttrs(pg, el, c, ss, dash); Place(pg, 0, 0, c, ox, oy); break;
                case "polyline":
                    var pl = new System.Windows.Shapes.Polyline { Points = PointCollection.Parse(el.GetAttribute("points").Replace(",", " ")) };
                    // Fill is forced to null so a polyline is never filled, and it gets no dash
                    // pattern.
                    pl.Fill = null; pl.Stroke = Stroke(el) ?? Brushes.Black; pl.StrokeThickness = SW(el, ss); Place(pl, 0, 0, c, ox, oy); break;
                case "path":
                    // Geometry.Parse reads WPF path markup, which uses the same M, L, H, V, A, Q,
                    // C and Z commands, relative lower-case forms included, that ShapeSvg writes.
                    var p = new System.Windows.Shapes.Path { Data = Geometry.Parse(el.GetAttribute("d")) };
                    ApplyShapeAttrs(p, el, c, ss, dash); Place(p, 0, 0, c, ox, oy); break;
                case "text":
                    // The font size defaults to 12 when the attribute is missing.
                    double fs = D(el, "font-size", 12);
                    // The foreground uses stroke first, then fill, then black. ShapeSvg's text
                    // elements set only fill, so their fill colour is what shows.
                    var tb = new TextBlock { Text = el.InnerText, FontSize = fs, Foreground = Stroke(el) ?? Fill(el) ?? Brushes.Black };
                    // Measuring with unlimited space gives the text's natural width, which is
                    // needed before it can be centred.
                    tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // For text-anchor="middle", x marks the centre, so half the measured width is
                    // subtracted; otherwise x is the left edge.
                    double tx = D(el, "x") - (el.GetAttribute("text-anchor") == "middle" ? tb.DesiredSize.Width / 2 : 0);
                    // The y attribute is a baseline, but the TextBlock is placed by its top, so
                    // 0.9 of the font size is subtracted. For "motorm" with rr=30 the top lands at
                    // cy+5−27, which is cy−22.
                    Place(tb, tx, D(el, "y") - fs * 0.9, c, ox, oy); break;
            }
        }
    }
}
