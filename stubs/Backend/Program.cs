// Stands in for the real FiniteDraw backend, which can't be had here: sign-in, the diagrams, Visio
// export and import, the Drive and the update check, kept in memory, in the shapes the client reads.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Backend;

// Accounts come from the "Accounts" configuration section, and tokens, diagrams and Drive files
// sit in concurrent dictionaries that last only as long as the process. The middleware turns away
// any request but native-login that lacks a token issued by that route, and stores the token's
// account in ctx.Items for api/me. Diagrams are JSON objects keyed by a GUID. A Drive save copies
// one under "drive-" plus its id, and a Drive import copies it back under a new id.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var accounts = app.Configuration.GetSection("Accounts").Get<List<Account>>() ?? new();
var tokens = new ConcurrentDictionary<string, Account>();
var diagrams = new ConcurrentDictionary<string, JsonObject>();
var drive = new ConcurrentDictionary<string, JsonObject>();

// Every route but sign-in needs a bearer token that this server issued.
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path != "/api/auth/native-login")
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ") || !tokens.TryGetValue(auth["Bearer ".Length..], out var who))
        {
            ctx.Response.StatusCode = 401;
            return;
        }
        ctx.Items["account"] = who;
    }
    await next();
});

app.MapPost("api/auth/native-login", (JsonObject body) =>
{
    var email = (string?)body["email"]; var password = (string?)body["password"];
    var who = accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);
    if (who == null) return Results.Json(new { detail = "Wrong email or password." }, statusCode: 401);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = who;
    return Results.Json(new { token });
});

app.MapGet("api/me", (HttpContext ctx) =>
{
    var who = (Account)ctx.Items["account"]!;
    return Results.Json(new { user = new { name = who.Name, email = who.Email }, plan_label = who.Plan });
});

app.MapGet("api/updates", () => Results.Json(new
{
    version = app.Configuration["Update:Version"] ?? "0.1.0",
    notes = app.Configuration["Update:Notes"] ?? ""
}));

// ---- diagrams ----
JsonObject NewDiagram(string title, JsonNode? nodes, JsonNode? edges)
{
    var id = Guid.NewGuid().ToString("N");
    var d = new JsonObject { ["id"] = id, ["title"] = title, ["nodes"] = nodes ?? new JsonArray(), ["edges"] = edges ?? new JsonArray() };
    diagrams[id] = d;
    return d;
}
IResult Meta(JsonObject d) => Results.Json(new { id = (string?)d["id"], title = (string?)d["title"] });

app.MapGet("api/diagrams", () => Results.Json(new
{
    diagrams = diagrams.Values.Select(d => new { id = (string?)d["id"], title = (string?)d["title"], node_count = (d["nodes"] as JsonArray)?.Count ?? 0 })
}));

app.MapPost("api/diagrams", (JsonObject body) => Results.Json(NewDiagram((string?)body["title"] ?? "Untitled diagram", null, null)));

app.MapGet("api/diagrams/{id}", (string id) => diagrams.TryGetValue(id, out var d) ? Results.Json(d) : Results.NotFound());

app.MapPut("api/diagrams/{id}", (string id, JsonObject body) =>
{
    if (!diagrams.ContainsKey(id)) return Results.NotFound();
    var d = new JsonObject { ["id"] = id, ["title"] = body["title"]?.DeepClone() ?? "",
        ["nodes"] = body["nodes"]?.DeepClone() ?? new JsonArray(), ["edges"] = body["edges"]?.DeepClone() ?? new JsonArray() };
    diagrams[id] = d;
    return Results.Json(d);
});

app.MapDelete("api/diagrams/{id}", (string id) => diagrams.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());

// ---- Visio ----
app.MapGet("api/diagrams/{id}/export.vsdx", (string id) => diagrams.TryGetValue(id, out var d)
    ? Results.File(Vsdx.Write((JsonArray)d["nodes"]!, (JsonArray)d["edges"]!), "application/vnd.ms-visio.drawing", (string?)d["title"] + ".vsdx")
    : Results.NotFound());

app.MapPost("api/diagrams/import/vsdx", async (HttpRequest req) =>
{
    try
    {
        var file = (await req.ReadFormAsync()).Files["file"] ?? throw new InvalidDataException("No file was uploaded.");
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        var (nodes, edges) = Vsdx.Read(ms.ToArray());
        return Meta(NewDiagram(Path.GetFileNameWithoutExtension(file.FileName), nodes, edges));
    }
    catch (Exception ex)
    {
        return Results.Json(new { detail = "Not a readable Visio file: " + ex.Message }, statusCode: 400);
    }
});

// ---- Drive ----
// A diagram's Drive file is named after it, so saving the same diagram again replaces its file.
app.MapPost("api/diagrams/drive/save/{id}", (string id) =>
{
    if (!diagrams.TryGetValue(id, out var d)) return Results.NotFound();
    var file = (JsonObject)d.DeepClone();
    file["id"] = "drive-" + id;
    drive[(string)file["id"]!] = file;
    return Meta(file);
});

app.MapGet("api/diagrams/drive/files", () => Results.Json(new
{
    files = drive.Values.Select(f => new { id = (string?)f["id"], title = (string?)f["title"] })
}));

app.MapPost("api/diagrams/drive/import", (JsonObject body) =>
    drive.TryGetValue((string?)body["file_id"] ?? "", out var f)
        ? Meta(NewDiagram((string?)f["title"] ?? "Imported", f["nodes"]!.DeepClone(), f["edges"]!.DeepClone()))
        : Results.NotFound());

app.Run();

record Account(string Email, string Password, string Name, string Plan);
