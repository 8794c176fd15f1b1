// Backend stand-in: attachments (insfile, deletefile, versions), the record PDF export, and writing the
// files the backend produces into the S3 stand-in with plain HTTP PUT (base from ZALRITIX_S3).
using System.Net.Http.Headers;
using System.Text;
using static Stand.St;

namespace Stand;

public static class Files
{
    public static void Map(Dictionary<string, Func<Req, object>> h)
    {
        h["insfile"] = q =>
        {
            var c = q.Cl; var u = q.Me;
            if (u == null) return "error";
            int.TryParse(q["lineid"], out var rec);
            var same = D.Files.Where(f => Of(f, rec, q["groupid"], u) && f.Name == q["filename"]).ToList();
            D.Files.Add(new FileRow { Id = NewId(), Rec = rec, Client = c.Id, Group = q["groupid"], Name = q["filename"], Path = q["filepath"], User = u.Name,
                Version = same.Count == 0 ? 1 : same.Max(f => f.Version) + 1, Description = q["description"], IsGoogle = q["isgoogle"] == "1" ? "true" : "false", IsOffice = q["isoffice"] == "1" ? "true" : "false",
                DriveId = q["driveid"], EncKey = q["enckey"] });
            return DS(Attachments(rec, q["groupid"], u));
        };
        h["deletefile"] = q =>
        {
            var f = D.Files.Find(x => x.Id.ToString() == q["fileid"] && x.Client == q.Cl?.Id);
            if (f == null || q.Me == null) return "error";
            if (q["flag"] == "1") D.Files.Remove(f); else D.Files.RemoveAll(x => x.Rec == f.Rec && x.Group == (f.Rec == 0 ? f.Group : x.Group) && x.Name == f.Name);
            return "success";
        };
        h["getfileversionsjson"] = q =>
        {
            var u = q.Me; int.TryParse(q["recid"], out var rec);
            return D.Files.Where(f => Of(f, rec, q["groupid"], u) && f.Name == q["filename"]).OrderByDescending(f => f.Version).Select(f => AttRow(f, u)).ToList();
        };
        h["recordpdfexportnew2"] = q =>
        {
            var r = Rec(q["recordid"]); var u = q.Me; var w = r == null ? null : W(r.Dept);
            if (!Sees(u, w)) return "error";
            var df = q["dateformat"];
            var lines = new List<string> { $"{w.Disp} - Request #{r.Id}", $"Stage: {w.Stages[r.Stage].Name}    Initiator: {r.Initiator}    Created: {Stamp(r.Created, df)}", "" };
            foreach (var sec in w.Sections)
            {
                lines.Add("[" + sec.Name + "]");
                if (sec.Type == "otm")
                    foreach (var row in r.Tables.GetValueOrDefault(sec.Fields[0]["Field_Name"][..2], []))
                        lines.Add("  " + string.Join("; ", sec.Fields.Select(f => $"{f["Display_Name"]}: {Out(f, row.GetValueOrDefault(f["Field_Name"]), df)}")));
                else foreach (var f in sec.Fields) lines.Add($"  {f["Display_Name"]}: {Out(f, r.Values.GetValueOrDefault(f["Field_Name"]), df)}");
            }
            lines.Add("[Approvals]");
            for (int p = 0; p < r.Steps.Count; p++) if (r.Steps[p].By != "") lines.Add($"  {w.Stages[p].Name}: {r.Steps[p].Status} by {r.Steps[p].By} on {Stamp(r.Steps[p].When, df)} {r.Steps[p].Comments}");
            var name = $"{new string(w.Disp.Where(char.IsLetterOrDigit).ToArray())}_{r.Id}_{DateTime.Now:yyyyMMddHHmmss}.pdf";
            return Put(q, name, Pdf(lines), "application/pdf") == null ? "error" : name;
        };
    }

    static bool Of(FileRow f, int rec, string group, User u) => rec != 0 ? f.Rec == rec : f.Rec == 0 && f.Group == group && f.User == u?.Name;
    static Row AttRow(FileRow f, User u, string df = null) => R("File_ID", f.Id, "File_Name", f.Name, "File_Path", f.Path, "Version", f.Version, "User", f.User, "Date", Stamp(f.Date, df ?? u?.DateFormat),
        "Description", f.Description, "Is_Google", f.IsGoogle, "Is_Office", f.IsOffice, "DriveFile_ID", f.DriveId, "Encryption_Key", f.EncKey);

    /// <summary>The newest version of each file of a record (of a new record: the user's files in that group).</summary>
    public static List<Row> Attachments(int rec, string group, User u, string df = null) =>
        D.Files.Where(f => Of(f, rec, group, u)).GroupBy(f => f.Name).Select(g => g.OrderByDescending(f => f.Version).First()).OrderBy(f => f.Date).Select(f => AttRow(f, u, df)).ToList();

    public static string S3Base => (Environment.GetEnvironmentVariable("ZALRITIX_S3") is { Length: > 0 } s ? s.TrimEnd('/') : "http://127.0.0.1:4568") + "/";

    /// <summary>Writes TempFiles/{client}/{name} into the bucket of the region the app called; returns the object's URL, or null.</summary>
    public static string Put(Req q, string name, byte[] data, string type)
    {
        var url = S3Base + (q.Region == "ap" ? "zalritix-ap" : "zalritix-us") + "/TempFiles/" + Uri.EscapeDataString(q["client"]) + "/" + Uri.EscapeDataString(name);
        try
        {
            // The PUT carries no AWS signature, so real S3 rejects it unless the bucket allows
            // anonymous writes.
            using var http = new HttpClient();
            var body = new ByteArrayContent(data); body.Headers.ContentType = new MediaTypeHeaderValue(type);
            return http.PutAsync(url, body).Result.IsSuccessStatusCode ? url : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>A one-page PDF (Helvetica) with the given lines.</summary>
    static byte[] Pdf(List<string> lines)
    {
        var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 13 TL\n");
        foreach (var l in lines.SelectMany(l => l.Chunk(100).Select(c => new string(c))).Take(58))
            text.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
        text.Append("ET");
        string[] objs = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        var pdf = new StringBuilder("%PDF-1.4\n"); var offsets = new List<int>();
        for (int i = 0; i < objs.Length; i++) { offsets.Add(pdf.Length); pdf.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n"); }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objs.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objs.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }
}
