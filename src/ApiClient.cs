/*
 * Wraps the backend's HTTP API for diagrams: listing, creating, loading, saving, deleting, Visio
 * export and import, and Google Drive transfers, plus identity and update checks. Each public
 * method takes a fresh client from Http(), sends one request to a relative path and disposes the
 * client when it returns. Responses are read through the Str, Int and Dbl helpers, which fall back
 * to defaults when a key is missing or has the wrong JSON kind. Parse rebuilds a Diagram using the
 * same defaults as the Node and Edge field initializers, and SaveAsync writes the full node and
 * edge lists back. MeAsync and CheckUpdateAsync catch every exception and return null, while the
 * diagram methods have no catch of their own.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FiniteDraw;

/// <summary>Finite Draw backend client.</summary>
public sealed class ApiClient
{
    public sealed record UpdateManifest(string version, string notes);

    /// <summary>
    /// Every method disposes the client it gets, so Http() must return one the caller may dispose.
    /// </summary>
    private HttpClient Http() => App.Http();

    /// <summary>Current user from /api/me (identity + plan). Null when signed out / unreachable.</summary>
    public async Task<MeInfo?> MeAsync()
    {
        try
        {
            using var c = Http();
            var root = JsonDocument.Parse(await c.GetStringAsync("api/me")).RootElement;
            // When "user" is absent, u is a default JsonElement with ValueKind Undefined, so the
            // Object checks below yield a null name and email rather than throwing.
            var u = root.TryGetProperty("user", out var uu) ? uu : default;
            return new MeInfo(
                u.ValueKind == JsonValueKind.Object && u.TryGetProperty("name", out var nm) ? nm.GetString() : null,
                u.ValueKind == JsonValueKind.Object && u.TryGetProperty("email", out var em) ? em.GetString() : null,
                root.TryGetProperty("plan_label", out var plan) ? plan.GetString() : null);
        }
        catch { return null; }
    }
    public sealed record MeInfo(string? name, string? email, string? plan);

    /// <summary>Platform update check.</summary>
    public async Task<UpdateManifest?> CheckUpdateAsync()
    {
        try
        {
            using var c = Http();
            var json = await c.GetStringAsync("api/updates?client=wpf&app=" + App.AppSlug);
            var doc = JsonDocument.Parse(json);
            // A missing "version" makes GetProperty throw, which the catch turns into a null
            // result. A missing or non-string "notes" becomes an empty string.
            return new UpdateManifest(doc.RootElement.GetProperty("version").GetString()!,
                                      Str(doc.RootElement, "notes", ""));
        }
        catch { return null; }
    }

    public sealed class Node
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and the id keeps only the first 8 of
        /// them.
        /// </summary>
        public string id = Guid.NewGuid().ToString("N")[..8];
        /// <summary>
        /// A new node is 120 by 64 at (0, 0) with no rotation. Parse applies the same values when
        /// keys are missing.
        /// </summary>
        public double x, y, w = 120, h = 64, rot;
        public string shape = "rect", text = "", fill = "#ffffff", stroke = "#334155", dash = "solid";
        public double fontSize = 14, lineWidth = 2;
    }
    public sealed class Edge
    {
        public string id = Guid.NewGuid().ToString("N")[..8];
        public string from = "", to = "", label = "", arrow = "end", dash = "solid", color = "#334155";
        public double width = 2;
    }
    public sealed class Diagram
    {
        public string id = "", title = "";
        public List<Node> nodes = new();
        public List<Edge> edges = new();
    }
    public sealed record DiagramMeta(string id, string title, int node_count);

    public async Task<List<DiagramMeta>> ListAsync()
    {
        using var c = Http();
        var doc = JsonDocument.Parse(await c.GetStringAsync("api/diagrams"));
        var list = new List<DiagramMeta>();
        foreach (var d in doc.RootElement.GetProperty("diagrams").EnumerateArray())
            list.Add(new DiagramMeta(Str(d, "id", ""), Str(d, "title", "Untitled diagram"), Int(d, "node_count")));
        return list;
    }

    public async Task<Diagram> CreateAsync(string title)
    {
        using var c = Http();
        var r = await c.PostAsync("api/diagrams", JsonBody(new JsonObject { ["title"] = title }));
        // A non-success status throws here, before the body is parsed as a diagram.
        r.EnsureSuccessStatusCode();
        var json = await r.Content.ReadAsStringAsync();
        return Parse(JsonDocument.Parse(json).RootElement);
    }

    public async Task<Diagram> GetAsync(string id)
    {
        using var c = Http();
        // GetStringAsync throws on a non-success status, so a failed request never reaches Parse.
        var json = await c.GetStringAsync("api/diagrams/" + id);
        return Parse(JsonDocument.Parse(json).RootElement);
    }

    /// <summary>Full save — diagrams are modest, so replace-all simplicity beats diffing.</summary>
    public async Task SaveAsync(Diagram d)
    {
        using var c = Http();
        // Position, size, font size and line width are truncated to whole numbers toward zero,
        // while rot stays a double. For example, x = 10.7 is sent as 10 and x = -3.9 as -3, so
        // reloading returns the truncated values.
        var nodes = new JsonArray();
        foreach (var n in d.nodes)
            nodes.Add(new JsonObject {
                ["id"] = n.id, ["x"] = (int)n.x, ["y"] = (int)n.y, ["w"] = (int)n.w, ["h"] = (int)n.h, ["rot"] = n.rot,
                ["shape"] = n.shape, ["text"] = n.text, ["fill"] = n.fill, ["stroke"] = n.stroke,
                ["fontSize"] = (int)n.fontSize, ["lineWidth"] = (int)n.lineWidth, ["dash"] = n.dash });
        var edges = new JsonArray();
        foreach (var e in d.edges)
            edges.Add(new JsonObject {
                ["id"] = e.id, ["from"] = e.from, ["to"] = e.to, ["label"] = e.label,
                ["arrow"] = e.arrow, ["dash"] = e.dash, ["width"] = (int)e.width, ["color"] = e.color });
        (await c.PutAsync("api/diagrams/" + d.id, JsonBody(new JsonObject {
            ["title"] = d.title, ["nodes"] = nodes, ["edges"] = edges }))).EnsureSuccessStatusCode();
    }

    public async Task DeleteAsync(string id)
    {
        using var c = Http();
        (await c.DeleteAsync("api/diagrams/" + id)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Returns the response body unchanged as file bytes. A non-success status throws.
    /// </summary>
    public async Task<byte[]> ExportVsdxAsync(string id)
    {
        using var c = Http();
        return await c.GetByteArrayAsync("api/diagrams/" + id + "/export.vsdx");
    }

    // --- Google Drive ---
    public async Task<List<(string id, string title)>> DriveFilesAsync()
    {
        using var c = Http();
        var json = await c.GetStringAsync("api/diagrams/drive/files");
        var root = JsonDocument.Parse(json).RootElement;
        var list = new List<(string, string)>();
        // If "files" is missing or not an array, the result is an empty list. Each entry must have
        // an "id", but a missing title becomes "Untitled".
        if (root.TryGetProperty("files", out var files) && files.ValueKind == JsonValueKind.Array)
            foreach (var f in files.EnumerateArray())
                list.Add((f.GetProperty("id").GetString()!, Str(f, "title", "Untitled")));
        return list;
    }
    public async Task DriveSaveAsync(string id)
    {
        // The POST has no body, because the diagram id in the path is all the request carries.
        using var c = Http();
        (await c.PostAsync("api/diagrams/drive/save/" + id, null)).EnsureSuccessStatusCode();
    }
    public async Task<(string id, string title)> DriveImportAsync(string fileId)
    {
        using var c = Http();
        // The status code is not checked here. The body is parsed whatever the status, and a body
        // without an "id" makes GetProperty throw.
        var r = await c.PostAsync("api/diagrams/drive/import", JsonBody(new JsonObject { ["file_id"] = fileId }));
        var root = JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement;
        return (root.GetProperty("id").GetString()!, Str(root, "title", "Imported"));
    }

    /// <summary>Import a local Visio file into a NEW diagram.</summary>
    public async Task<(string id, string title)> ImportVsdxAsync(string filePath)
    {
        using var c = Http();
        using var form = new MultipartFormDataContent();
        // The whole file is read into memory before the upload starts.
        var bytes = await File.ReadAllBytesAsync(filePath);
        var part = new ByteArrayContent(bytes);
        part.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-visio.drawing");
        // The part is sent under the form field "file", and only the file name is sent, not the
        // local directory path.
        form.Add(part, "file", Path.GetFileName(filePath));
        var r = await c.PostAsync("api/diagrams/import/vsdx", form);
        r.EnsureSuccessStatusCode();
        var root = JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement;
        return (root.GetProperty("id").GetString()!, Str(root, "title", "Imported diagram"));
    }

    /// <summary>
    /// Serializes the object to UTF-8 JSON with an application/json content type.
    /// </summary>
    private static StringContent JsonBody(JsonObject o) =>
        new(o.ToJsonString(), Encoding.UTF8, "application/json");

    private static Diagram Parse(JsonElement r)
    {
        // A missing id or title becomes an empty string. Nodes and edges are read only when their
        // key holds an array, so a diagram without them parses as empty.
        var d = new Diagram { id = Str(r, "id", ""), title = Str(r, "title", "") };
        if (r.TryGetProperty("nodes", out var ns) && ns.ValueKind == JsonValueKind.Array)
            foreach (var n in ns.EnumerateArray())
                d.nodes.Add(new Node {
                    id = Str(n, "id", Guid.NewGuid().ToString("N")[..8]),
                    x = Dbl(n, "x"), y = Dbl(n, "y"), w = Dbl(n, "w", 120), h = Dbl(n, "h", 64), rot = Dbl(n, "rot"),
                    shape = Str(n, "shape", "rect"), text = Str(n, "text", ""),
                    fill = Str(n, "fill", "#ffffff"), stroke = Str(n, "stroke", "#334155"),
                    fontSize = Dbl(n, "fontSize", 14), lineWidth = Dbl(n, "lineWidth", 2),
                    dash = Str(n, "dash", "solid") });
        if (r.TryGetProperty("edges", out var es) && es.ValueKind == JsonValueKind.Array)
            foreach (var e in es.EnumerateArray())
                d.edges.Add(new Edge {
                    id = Str(e, "id", Guid.NewGuid().ToString("N")[..8]),
                    from = Str(e, "from", ""), to = Str(e, "to", ""), label = Str(e, "label", ""),
                    arrow = Str(e, "arrow", "end"), dash = Str(e, "dash", "solid"),
                    width = Dbl(e, "width", 2), color = Str(e, "color", "#334155") });
        return d;
    }

    /// <summary>
    /// Returns the default for a missing key, a JSON null or any non-string value.
    /// </summary>
    private static string Str(JsonElement e, string k, string d) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : d;
    /// <summary>
    /// GetInt32 throws when a number has a fraction or falls outside the int range, so 3.5 throws
    /// instead of returning 3.
    /// </summary>
    private static int Int(JsonElement e, string k) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
    /// <summary>
    /// A non-number value falls back to d, so "x": "5" reads as 0, and a missing "w" reads as 120
    /// in Parse.
    /// </summary>
    private static double Dbl(JsonElement e, string k, double d = 0) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : d;
}
