// Backend stand-in: the service the app talks to (shared/server-endpoints.md), bound to 127.0.0.1.
// Every backend name is POST /{us|ap}/{name}/ (both regions share one state) and answers 200 with a
// JSON string literal: the text itself, or the serialized JSON of a structured answer.
using System.Text.Json;
using System.Text.Json.Nodes;
using Stand;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
St.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

var h = new Dictionary<string, Func<Req, object>>();
Accounts.Map(h); Records.Map(h); Files.Map(h); Reports.Map(h);

app.MapPost("/{region:regex(^(us|ap)$)}/{name}", async (string region, string name, HttpRequest rq) =>
{
    if (!h.TryGetValue(name, out var f)) return Results.NotFound();
    JsonObject body;
    try { body = await JsonNode.ParseAsync(rq.Body) as JsonObject ?? new(); } catch (JsonException) { body = new(); }
    object res;
    lock (St.D) res = f(new Req(body, region));
    return Results.Text(res is string s ? JsonSerializer.Serialize(s, St.Json) : JsonSerializer.Serialize(JsonSerializer.Serialize(res, St.Json), St.Json), "application/json");
});

// Test-only: back to the seed; mark a client paid (the trial check then passes for it); list tracked
// events and devices; show a stored record with its comments.
app.MapPost("/stand-in/reset", () => { lock (St.D) St.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")); return Results.Ok(); });
app.MapPost("/stand-in/paid/{client}", (string client) => { lock (St.D) { var c = St.C(client); if (c == null) return Results.NotFound(); c.Paid = true; return Results.Ok(c.Id); } });
app.MapGet("/stand-in/track", () => { lock (St.D) return Results.Json(St.D.Tracks.ToList()); });
app.MapGet("/stand-in/devices", () => { lock (St.D) return Results.Json(St.D.Devices.ToList(), St.Json); });
app.MapGet("/stand-in/record/{id}", (string id) => { lock (St.D) return St.Rec(id) is { } r ? Results.Json(new { r, comments = St.D.Comments.Where(c => c.Rec == r.Id).ToList() }, St.Json) : Results.NotFound(); });

External.Map(app);
// Test-only: set one group setting of a workflow (e.g. File_Encryption), as the seed has no workflow that encrypts files.
app.MapPost("/stand-in/setting/{wf}/{name}/{value}", (string wf, string name, string value) => { lock (St.D) { var w = St.W(wf); if (w == null) return Results.NotFound(); w.Settings[name] = value; return Results.Ok(); } });
app.Run();
