// Backend stand-in: the sign-in stand-in (/mobileauth), the Microsoft Graph routes (/graph/v1.0) and the
// Google API routes (/googleapis) the app reaches through Config, plus the user-tracking endpoint (/track).
// A token handed out by /mobileauth maps to one account of the seed's People (made on first use).
using System.Text.Json.Nodes;
using static Stand.St;

namespace Stand;

public static class External
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/mobileauth/{provider}", (string provider, string email) =>
        {
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) return Results.BadRequest();
            lock (D)
            {
                var p = Person(email.Trim().ToLower());
                var token = provider.ToLower() + "-" + Guid.NewGuid().ToString("N");
                D.Tokens[token] = p.Email;
                return Results.Json(new { access_token = token });
            }
        });

        // Microsoft Graph.
        app.MapGet("/graph/v1.0/me", (HttpRequest rq) => As(rq, p => Results.Json(MsUser(p))));
        app.MapGet("/graph/v1.0/users", (HttpRequest rq) => As(rq, p => Results.Json(new { value = D.People.Where(x => Domain(x) == Domain(p)).Select(MsUser).ToList() })));
        // A folder gets size 0 and childCount 0 here, where Microsoft Graph reports the total size
        // of its contents and its real child count.
        app.MapGet("/graph/v1.0/me/drive/items/root/children", (HttpRequest rq) => As(rq, p => Results.Json(new
        {
            value = p.OneDrive.Select(f => new Dictionary<string, object>
            {
                ["id"] = f.Id, ["name"] = f.Name, ["webUrl"] = Link(rq, f), ["size"] = f.Folder ? 0 : Size(f), ["lastModifiedDateTime"] = f.Modified.ToUniversalTime().ToString("o"),
                ["parentReference"] = new { driveId = "drive-" + p.Email, path = "/drive/root:" }, [f.Folder ? "folder" : "file"] = f.Folder ? new { childCount = 0 } : new { mimeType = f.Mime }
            }).ToList()
        })));
        // Microsoft Graph answers this with a 302 redirect to a pre-authenticated download URL,
        // but this stub returns the bytes directly.
        app.MapGet("/graph/v1.0/me/drive/items/{id}/content", (HttpRequest rq, string id) => As(rq, p => p.OneDrive.Find(f => f.Id == id) is { Folder: false } f ? Content(f) : Results.NotFound()));
        // The app writes "v1.0/" + "/me/drive/items/root:/{name}:/content" (a double slash), so the rest of the path is matched by hand.
        app.MapPut("/graph/v1.0/{**rest}", async (HttpRequest rq, string rest) =>
        {
            var m = System.Text.RegularExpressions.Regex.Match("/" + rest.TrimStart('/'), "^/me/drive/items/root:/(.+):/content$");
            if (!m.Success) return Results.NotFound();
            var data = new MemoryStream(); await rq.Body.CopyToAsync(data);
            return As(rq, p =>
            {
                var name = Uri.UnescapeDataString(m.Groups[1].Value);
                // Replacing a file here drops the old item, makes a new id and always answers 201,
                // while Microsoft Graph keeps the item's id on replacement and answers 200.
                p.OneDrive.RemoveAll(f => f.Name == name);
                var f = new DriveFile { Id = "o-" + NewId(), Name = name, Data = data.ToArray(), Size = data.Length, Mime = rq.ContentType ?? "application/octet-stream" };
                p.OneDrive.Add(f);
                return Results.Json(new { id = f.Id, name = f.Name, webUrl = Link(rq, f), size = f.Size }, statusCode: 201);
            });
        });

        // Google APIs.
        app.MapGet("/googleapis/oauth2/v2/userinfo", (HttpRequest rq) => As(rq, p => Results.Json(new
        { id = Id(p), email = p.Email, verified_email = true, name = p.Name, given_name = p.Given, family_name = p.Family, picture = "", locale = "en", hd = Domain(p) })));
        // The app sends its client id as the domain: a client id stands for that client's domain.
        app.MapGet("/googleapis/admin/directory/v1/users", (HttpRequest rq, string domain) => As(rq, p => Results.Json(new
        { kind = "admin#directory#users", users = D.People.Where(x => Domain(x) == (string.IsNullOrEmpty(domain) ? Domain(p) : C(domain)?.Domain is { Length: > 0 } d ? d : domain.ToLower())).Select(GUser).ToList() })));
        app.MapGet("/googleapis/admin/directory/v1/users/{email}", (HttpRequest rq, string email) =>
            As(rq, p => D.People.Find(x => Eq(x.Email, email)) is { } u && Domain(u) == Domain(p) ? Results.Json(GUser(u)) : Results.NotFound()));
        // Of the Drive query in q, only the not-a-folder test is honoured here, and any other
        // condition is ignored.
        app.MapGet("/googleapis/drive/v2/files", (HttpRequest rq, string q) => As(rq, p => Results.Json(new
        {
            kind = "drive#fileList", incompleteSearch = false,
            items = p.Google.Where(f => !(q ?? "").Replace(" ", "").Contains("mimeType!='application/vnd.google-apps.folder'") || !f.Folder).Select(f => new
            { kind = "drive#file", id = f.Id, title = f.Name, mimeType = f.Mime, alternateLink = Link(rq, f), embedLink = Link(rq, f), iconLink = "", thumbnailLink = "", modifiedByMeDate = f.Modified.ToUniversalTime().ToString("o") }).ToList()
        })));
        // Unlike Drive v3, which splits the body into metadata and content according to
        // uploadType, this stub stores the whole body as the file and reads name and mimeType only
        // when that whole body parses as JSON.
        app.MapPost("/googleapis/upload/drive/v3/files", async (HttpRequest rq) =>
        {
            var data = new MemoryStream(); await rq.Body.CopyToAsync(data);
            return As(rq, p =>
            {
                JsonNode meta = null;
                try { meta = JsonNode.Parse(data.ToArray()); } catch (Exception) { }
                var f = new DriveFile { Id = "g-" + NewId(), Name = meta?["name"]?.ToString() ?? "Untitled", Data = data.ToArray(), Size = data.Length,
                    Mime = meta?["mimeType"]?.ToString() ?? rq.ContentType ?? "application/octet-stream" };
                p.Google.Add(f);
                return Results.Json(new { kind = "drive#file", id = f.Id, name = f.Name, mimeType = f.Mime });
            });
        });
        // The web links of Drive/OneDrive files (what the app opens in a browser).
        app.MapGet("/drive-files/{id}/{name}", (string id) =>
        {
            lock (D) return D.People.SelectMany(p => p.Google.Concat(p.OneDrive)).FirstOrDefault(f => f.Id == id && !f.Folder) is { } f ? Content(f) : Results.NotFound();
        });

        // User tracking: store each event as sent.
        app.MapPost("/track", async (HttpRequest rq) =>
        {
            JsonObject ev;
            try { ev = await JsonNode.ParseAsync(rq.Body) as JsonObject; } catch (Exception) { ev = null; }
            if (ev == null) return Results.BadRequest();
            ev["Received"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            lock (D) D.Tracks.Add(ev);
            return Results.Json("success");
        });
    }

    /// <summary>Runs the answer for the account of the request's token (Authorization: Bearer, or access_token in the query); 401 otherwise.</summary>
    static IResult As(HttpRequest rq, Func<Person, IResult> answer)
    {
        var auth = rq.Headers.Authorization.ToString();
        var token = (auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..] : rq.Query["access_token"].ToString()).Trim().Trim('"');
        lock (D) return D.Tokens.TryGetValue(token, out var email) ? answer(Person(email)) : Results.StatusCode(401);
    }
    static Person Person(string email)
    {
        var p = D.People.Find(x => Eq(x.Email, email));
        if (p != null) return p;
        var local = email.Split('@')[0];
        p = new Person { Email = email, Name = local, Given = local };
        D.People.Add(p);
        return p;
    }
    static string Domain(Person p) => p.Email.Split('@')[1];
    static string Id(Person p) => new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(p.Email))).ToString();
    static long Size(DriveFile f) => f.Data?.Length ?? (f.Size > 0 ? f.Size : f.Text.Length);
    static string Link(HttpRequest rq, DriveFile f) => $"{rq.Scheme}://{rq.Host}/drive-files/{f.Id}/{Uri.EscapeDataString(f.Name)}";
    static IResult Content(DriveFile f) => Results.Bytes(f.Data ?? System.Text.Encoding.UTF8.GetBytes(f.Text), f.Mime, f.Name);
    static object MsUser(Person p) => new
    { id = Id(p), displayName = p.Name, givenName = p.Given, surname = p.Family, jobTitle = p.Job, mail = p.Email, mobilePhone = "", officeLocation = "", preferredLanguage = "en-US", userPrincipalName = p.Email };
    static object GUser(Person p) => new
    { kind = "admin#directory#user", id = Id(p), primaryEmail = p.Email, name = new { givenName = p.Given, familyName = p.Family, fullName = p.Name }, isAdmin = p.Admin,
      isDelegatedAdmin = false, suspended = false, archived = false, orgUnitPath = "/", customerId = "C-" + Domain(p) };
}
