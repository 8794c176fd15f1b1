// Backend stand-in: the reports catalogue, table reports (rows the app turns into its HTML table, or an
// .xlsx export), and the six system reports, all computed from the stored records.
using System.IO.Compression;
using System.Security;
using static Stand.St;

namespace Stand;

public static class Reports
{
    public static void Map(Dictionary<string, Func<Req, object>> h)
    {
        h["getreports"] = q =>
        {
            var c = q.Cl; if (c == null) return "error";
            List<Row> mine = D.Reports.Where(r => r.Client_ID == c.Id).Select(Rep).ToList(), sys = D.Reports.Where(r => r.Client_ID == "").Select(Rep).ToList();
            return DS(mine.Concat(sys), mine, sys);
        };
        h["GetSearchField"] = q =>
        {
            var rp = Find(q); var w = W(rp?.Dept_ID); if (w == null) return "error";
            return DS(rp.Filters.Select(n => Field(w, n)).Where(f => f != null).Select(f => R("Filter_Field", f["Field_Name"], "Display_Name", f["Display_Name"],
                "Data_Type", f["Data_Type"] is "Date" or "Email" ? f["Data_Type"].ToLower() : "text",
                "Field_Type", f["Field_Type"] is "DropDownList" or "RadioButtonList" ? "dropdownlist" : "textbox", "Valid_Values", f["Valid_Values"])));
        };
        h["GetTableReport"] = q => TableRows(q) is { } rows ? DS(rows) : "error";
        h["GetCreatedExcelURL"] = q => TableRows(q) is { } rows ? Export(q, q["report_name"], rows) : "error";
        h["getworkflowslist"] = q => D.Workflows.Where(w => Sees(q.Me, w)).Select((w, i) => R("Dept_ID", w.Id, "Dept_Name", w.Name, "Dept_Description", w.Desc, "Is_Active", "true",
            "Disp_Order", i + 1, "Disp_Name", w.Disp, "Notification", "true")).ToList();
        h["getrecordslistbyworkflow"] = q => D.Records.Where(r => r.Dept == q["workflow"] && Sees(q.Me, W(r.Dept))).Select(r => R("ID", r.Id)).ToList();
        h["getuserslist"] = q => D.Users.Where(u => W(q["workflow"]) is { } w && u.Client == w.Client && (u.Admin || w.Stages.Any(s => HasRole(u, s.Role)))).Select(u => R("User_Name", u.Name)).ToList();

        h["getapproverperformancereport"] = q => Sys(q, "Approver Performance Report", (w, rs, inRange, df) => rs
            .SelectMany(r => r.Steps.Where((s, p) => w.Stages[p].Type == "approval" && s.By != "" && inRange(s.When)))
            .GroupBy(s => s.By).Select(g => R("Approver", UserIn(w.Client, g.Key)?.FullName ?? g.Key, "Approved", g.Count(s => !Rejected(s)), "Rejected", g.Count(Rejected), "Total", g.Count())));
        h["getaudittrialreport"] = q => Sys(q, "Audit Trail Report", (w, rs, _, df) => rs.Where(r => r.Id.ToString() == q["recordid"])
            .SelectMany(r => r.Steps.Select((s, p) => (s.When, Stage: w.Stages[p].Name, Action: s.Status, s.By, s.Comments)).Where(x => x.By != "")
                .Concat(D.Comments.Where(c => c.Rec == r.Id).Select(c => ((DateTime?)c.Date, Stage: "", Action: "Comment", By: c.User, Comments: c.Text))))
            .OrderBy(x => x.Item1).Select(x => R("Date", Stamp(x.Item1, df), "Stage", x.Stage, "Action", x.Action, "By", UserIn(w.Client, x.By)?.FullName ?? x.By, "Comments", x.Comments)));
        h["getcompletedrequestreport"] = q => Sys(q, "Completed Requests Report", (w, rs, inRange, df) => rs.Where(r => w.Stages[r.Stage].Type == "end")
            .Select(r => (r, done: r.Steps.Max(s => s.When))).Where(x => inRange(x.done))
            .Select(x => R("Request ID", x.r.Id, "Initiator", x.r.Initiator, "Initiated On", Stamp(x.r.Created, df), "Completed On", Stamp(x.done, df))));
        h["getcurrentstatusreport"] = q => Sys(q, "Current Status Report", (w, rs, inRange, df) => rs.Where(r => inRange(r.Created))
            .Select(r => R("Request ID", r.Id, "Initiator", r.Initiator, "Initiated On", Stamp(r.Created, df), "Current Stage", w.Stages[r.Stage].Name,
                "Status", r.Draft ? "Draft" : w.Stages[r.Stage].Type == "end" ? "Completed" : "Pending")));
        h["getpendingrequestreport"] = q => Sys(q, "Pending Requests Report", (w, rs, inRange, df) => rs.Where(r => !r.Draft && w.Stages[r.Stage].Type != "end" && inRange(r.Created))
            .Select(r => (r, who: D.Users.Where(u => Waits(u, w, r)).Select(u => u.Name).ToList()))
            .Where(x => q["pendinguser"] is "" or "All" || x.who.Contains(q["pendinguser"].ToLower()))
            .Select(x => R("Request ID", x.r.Id, "Pending At", w.Stages[x.r.Stage].Name, "Pending With", string.Join(", ", x.who), "Since", Stamp(x.r.Changed, df))));
        h["getworkflowperformancereport"] = q => Sys(q, "Workflow Performance Report", (w, rs, inRange, df) => w.Stages.Select((s, p) => (s, p)).Where(x => x.s.Type != "end")
            .Select(x => R("Stage", x.s.Name, "Completed", rs.Count(r => r.Steps[x.p].By != "" && inRange(r.Steps[x.p].When)), "Pending", rs.Count(r => r.Stage == x.p && !r.Draft))));
    }

    static bool Rejected(Step s) => s.Status.Contains("reject", StringComparison.OrdinalIgnoreCase);
    static Row Rep(ReportDef r) => R("ID", r.ID, "Dept_ID", r.Dept_ID, "Disp_Name", r.Disp_Name, "Work_Flow", W(r.Dept_ID)?.Disp, "Description", r.Description, "Report", r.Report,
        "Report_Type", r.Report_Type, "Client_ID", r.Client_ID);
    static ReportDef Find(Req q) => D.Reports.Find(r => r.ID == q["report_id"] && r.Client_ID == q.Cl?.Id);

    /// <summary>Rows of a table report: one per record of its workflow (drafts left out), filtered by the search fields.</summary>
    static List<Row> TableRows(Req q)
    {
        var rp = Find(q); var w = W(rp?.Dept_ID); if (w == null) return null;
        string[] names = Split(q["f_field"]), ops = Split(q["f_operator"]), vals = Split(q["f_value"]);
        var df = q["dateformat"];
        bool Match(Record r, int i)
        {
            var f = Field(w, names[i]); var v = r.Values.GetValueOrDefault(names[i], "");
            if (f == null || vals.ElementAtOrDefault(i) is not { Length: > 0 } want) return true;
            if (f["Data_Type"] == "Date")
            {
                var d = ParseDate(v, "yyyy-MM-dd"); var x = ParseDate(want, "MM/dd/yyyy");
                return d != null && (ops.ElementAtOrDefault(i) switch { ">=" => d >= x, "<=" => d <= x, _ => d == x });
            }
            return f["Field_Type"] is "DropDownList" or "RadioButtonList" ? Eq(v, want) : v.Contains(want.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        return D.Records.Where(r => r.Dept == w.Id && !r.Draft && names.Select((_, i) => Match(r, i)).All(m => m)).OrderBy(r => r.Id).Select(r =>
        {
            var row = R("ID", r.Id);
            foreach (var c in rp.Columns) row[Disp(w, c)] = Out(Field(w, c), r.Values.GetValueOrDefault(c), df);
            row["Stage"] = w.Stages[r.Stage].Name; row["Initiator"] = r.Initiator;
            return row;
        }).ToList();
    }

    static object Sys(Req q, string title, Func<Workflow, List<Record>, Func<DateTime?, bool>, string, IEnumerable<Row>> rows)
    {
        var w = W(q["workflow"]); if (!Sees(q.Me, w)) return "error";
        DateTime? from = ParseDate(q["startdate"]), to = ParseDate(q["enddate"]);
        var list = rows(w, D.Records.Where(r => r.Dept == w.Id).ToList(), d => d != null && (from == null || d.Value.Date >= from) && (to == null || d.Value.Date <= to), q.Me.DateFormat).ToList();
        return q["share"] == "true" ? Export(q, title, list) : DS(list);
    }

    static string Export(Req q, string title, List<Row> rows) =>
        Files.Put(q, $"{title.Replace(' ', '_')}_{DateTime.Now:yyyyMMddHHmmss}.xlsx", Xlsx(rows), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet") ?? "error";

    /// <summary>A minimal one-sheet .xlsx: a header row of the column names, then the rows (inline strings).</summary>
    static byte[] Xlsx(List<Row> rows)
    {
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships", pkg = "http://schemas.openxmlformats.org/package/2006/relationships", ct = "application/vnd.openxmlformats-officedocument.spreadsheetml";
        static string Cells(IEnumerable<string> v) => "<row>" + string.Concat(v.Select(x => $"<c t=\"inlineStr\"><is><t>{SecurityElement.Escape(x)}</t></is></c>")) + "</row>";
        var sheet = (rows.Count == 0 ? "" : Cells(rows[0].Keys)) + string.Concat(rows.Select(r => Cells(r.Values)));
        var ms = new MemoryStream();
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (name, text) in new[] {
                ("[Content_Types].xml", $"<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"{ct}.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"{ct}.worksheet+xml\"/></Types>"),
                ("_rels/.rels", $"<Relationships xmlns=\"{pkg}\"><Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                ("xl/workbook.xml", $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rel}\"><sheets><sheet name=\"Report\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{pkg}\"><Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                ("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>{sheet}</sheetData></worksheet>") })
            {
                using var s = new StreamWriter(z.CreateEntry(name).Open());
                s.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + text);
            }
        return ms.ToArray();
    }
}
