// Backend stand-in: workflows, stages, records (form definition, record data, save, clone, delete),
// comments, lookups, uniqueness checks, inventory, QR/notification access, dashboard and templates.
using System.Text.Json;
using System.Text.Json.Nodes;
using static Stand.St;

namespace Stand;

public static class Records
{
    static readonly string[] RuleCols = { "Field_Name", "Field", "Field_Type", "Operator", "Type", "Data_Type", "Substring", "From", "To", "Main_Field_Type", "Data_Type1", "C_Field",
        "C_Operator", "C_Value", "C_Conjunction", "C_Data_Type", "C_Field_Type", "C_Open_Bracket", "C_Close_Bracket", "Operation_Type", "Main_Data_Type", "Value", "Conjunction",
        "Open_Bracket", "Close_Bracket", "Is_Multiline", "ID", "Form_Load", "URL", "Valid_Output_Keys", "Header_Key", "Header_Value", "Input_Key", "Input_Value", "Output_Key",
        "Output_Value", "Output_Key_Field_Type" };

    public static void Map(Dictionary<string, Func<Req, object>> h)
    {
        h["getallworkflowlookuplist"] = q =>
        {
            var u = q.Me;
            return D.Workflows.Where(w => Sees(u, w)).Select(w =>
            {
                var first = w.Stages.FirstOrDefault(s => u.Admin || HasRole(u, s.Role)) ?? w.Stages[0];
                return R("Temp_ID", w.Id, "Dept_ID", w.Id, "Dept_Name", w.Name, "Disp_Name", w.Disp, "Group_ID", first.Id, "Group_Name", first.Name,
                    "Initiate", CanAct(u, w, 0, null) ? "1" : "0", "Triggered", D.Records.Count(r => r.Dept == w.Id), "Flag", w.Flag);
            }).ToList();
        };
        h["processstages"] = q =>
        {
            var u = q.Me; var w = W(q["deptid"]);
            if (!Sees(u, w)) return DS(None);
            return DS(w.Stages.Where(s => u.Admin || HasRole(u, s.Role) || s.Type == "end").Select(s => R("Group_ID", s.Id, "Group_Display_Name", s.Name)));
        };
        h["getgrouprecordslist"] = q =>
        {
            var u = q.Me; var (w, si) = G(q["grpid"]);
            if (!Sees(u, w)) return DS([], [], [], []);
            var find = q.B["search"] is JsonValue ? q["search"].Trim() : "";
            var rows = D.Records.Where(r => r.Dept == w.Id && r.Stage == si && (!r.Draft || r.Initiator == u.Name || u.Admin)).OrderByDescending(r => r.Id)
                .Where(r => find == "" || r.Id.ToString().Contains(find) || r.Values.Values.Any(v => v.Contains(find, StringComparison.OrdinalIgnoreCase)))
                .Select(r =>
                {
                    var row = R("Welbevik_Draft", r.Draft ? "true" : "false", "ID", r.Id);
                    foreach (var f in w.ListFields) row[Disp(w, f)] = Out(Field(w, f), r.Values.GetValueOrDefault(f), u.DateFormat);
                    return row;
                });
            var init = w.Stages[si].Type == "initiate";
            return DS(rows, [R("Control_Name", "New Line", "Is_Active", init && CanAct(u, w, si, null) ? "yes" : "no"), R("Control_Name", "Delete", "Is_Active", u.Admin ? "yes" : "no")],
                One(R("Clone", w.Clone && init ? "true" : "false")), w.DashField == "" ? [] : One(R("Dashboard_Field", Disp(w, w.DashField))));
        };
        h["deleterecord"] = q =>
        {
            var r = Rec(q["recordid"]); var u = q.Me;
            if (r == null || u?.Admin != true || W(r.Dept).Client != u.Client) return "error";
            D.Records.Remove(r); D.Comments.RemoveAll(c => c.Rec == r.Id); D.Files.RemoveAll(f => f.Rec == r.Id);
            return "success";
        };
        h["clonerecord"] = q =>
        {
            var r = Rec(q["recordid"]); var u = q.Me; var w = r == null ? null : W(r.Dept);
            if (w == null || !w.Clone || !CanAct(u, w, 0, null)) return "error";
            var copy = JsonSerializer.Deserialize<Record>(JsonSerializer.Serialize(r, Json), Json);
            copy.Id = NewId(); copy.Initiator = u.Name; copy.Stage = 0; copy.Draft = true; copy.Created = copy.Changed = DateTime.Now;
            copy.Steps = w.Stages.Select(_ => new Step()).ToList();
            D.Records.Add(copy);
            return "success";
        };
        h["fielddetailv5"] = FormDefinition;
        h["requestdetailsnew2"] = RecordData;
        h["saverecordnew2"] = q => Save(q, true);
        h["updaterecordnew2"] = q => Save(q, false);
        h["checkuniquejson"] = q =>
        {
            var (w, _) = G(q["groupid"]); var names = Split(q["field"]); var vals = Split(q["value"]);
            if (w == null) return "error";
            for (int i = 0; i < names.Length && i < vals.Length; i++)
            {
                var v = vals[i].Trim();
                if (v != "" && D.Records.Any(r => r.Dept == w.Id && r.Id.ToString() != q["id"] && Eq(r.Values.GetValueOrDefault(names[i]), v)))
                    return $"{Disp(w, names[i])} '{v}' already exists.";
            }
            return "allow";
        };
        h["checkuniqueinotm"] = q =>
        {
            var (w, _) = G(q["groupid"]);
            var dup = Split(q["fieldvalue"]).Select(v => v.Trim()).Where(v => v != "").GroupBy(v => v, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
            return dup == null ? "allow" : $"{(w == null ? q["field"] : Disp(w, q["field"]))} '{dup.Key}' is repeated in the table.";
        };
        h["commentsjson"] = q =>
        {
            var (w, _) = G(q["groupid"]); var u = w == null ? null : UserIn(w.Client, q["username"]);
            if (u == null) return "error";
            int.TryParse(q["recid"], out var rec);
            if (q["comment"].Trim() != "") D.Comments.Add(new Comment { Id = NewId(), Rec = rec, Group = q["groupid"], User = u.Name, Text = q["comment"].Trim() });
            return CommentRows(rec, q["groupid"], u).ToList();
        };
        h["lookupvaluesjson"] = q =>
        {
            var (w, lk, src) = LookupSource(q, false); var u = q.Me;
            var s = src.FirstOrDefault();
            if (s == null) return DS([], []);
            var rows = Targets(lk).Select(t => { var f = Field(w, t.to); return R("Field", t.to, "Data_Type", f?["Data_Type"], "Value", Out(f, s.Values.GetValueOrDefault(t.from), u?.DateFormat), "Field_Type", f?["Field_Type"], "Valid_Values", ""); });
            return DS(rows.Where(r => !r["Field"].StartsWith("G")), rows.Where(r => r["Field"].StartsWith("G")));
        };
        h["getlookupvaluesmultiline"] = q =>
        {
            var (w, lk, src) = LookupSource(q, true);
            if (lk == null) return DS(None);
            var sec = w.Sections.First(s => s.Name == lk.GetValueOrDefault("Table"));
            return DS(One(R("Table_Name", sec.Name)), src.Select((s, i) => { var row = R("ID", "0"); foreach (var t in Targets(lk)) row[t.to] = s.Values.GetValueOrDefault(t.from, ""); return row; }), []);
        };
        h["getalllookupvaluesjson"] = q =>
        {
            var (w, _) = G(q["groupid"]); var vals = Split(q["val"]);
            if (w == null) return DS([], []);
            var rows = new List<Row>();
            for (int i = 0; i < w.Lookups.Count; i++)
            {
                var lk = w.Lookups[i]; var sw = W(lk.GetValueOrDefault("Source")); if (sw == null || lk["Is_Multiline"] == "true") continue;
                var key = List(lk["Field"]); var v = i < vals.Length ? vals[i].Split(',') : [];
                var match = D.Records.FirstOrDefault(r => r.Dept == sw.Id && key.Select((k, j) => Eq(r.Values.GetValueOrDefault(k), v.ElementAtOrDefault(j))).All(x => x));
                foreach (var t in Targets(lk))
                    if (Field(w, t.to) is { } f && f["Field_Type"].Contains("DropDownList"))
                        rows.Add(R("Field", t.to, "Field_Type", f["Field_Type"], "Valid_Values", string.Join("~", D.Records.Where(r => r.Dept == sw.Id).Select(r => r.Values.GetValueOrDefault(t.from)).Where(x => !string.IsNullOrEmpty(x)).Distinct()),
                            "Value", match?.Values.GetValueOrDefault(t.from) ?? ""));
            }
            return DS(rows.Where(r => !r["Field"].StartsWith("G")), rows.Where(r => r["Field"].StartsWith("G")));
        };
        h["getemployeeno"] = q => q.Me is { EmpNo: { Length: > 0 } e } ? DS(One(R("Employee No", e))) : DS(None);
        h["getproductinventorylist"] = q => D.Inventory.Where(i => q["location"].Trim() == "" || Eq(i.Location, q["location"]))
            .Select(i => R("Category", i.Category, "Product_Type", i.Product_Type, "Product", i.Product, "Product_Code", i.Product_Code, "Stock", i.Stock)).ToList();
        h["verifyproductinventory"] = q =>
        {
            string[] codes = Split(q["product_code"]), names = Split(q["product_name"]), qty = Split(q["quantity"]);
            for (int i = 0; i < Math.Max(codes.Length, names.Length); i++)
            {
                string code = codes.ElementAtOrDefault(i)?.Trim() ?? "", name = names.ElementAtOrDefault(i)?.Trim() ?? "";
                if (code == "" && name == "") continue;
                var item = D.Inventory.Find(x => Eq(x.Location, q["location"]) && (code != "" ? Eq(x.Product_Code, code) : Eq(x.Product, name)));
                if (item == null || !int.TryParse(qty.ElementAtOrDefault(i), out var n)) return DS(One(R("Status", "invalid")));
                if (n > item.Stock) return DS(One(R("Status", "dont allow")));
            }
            return DS(One(R("Status", "allow")));
        };
        h["getdatafromwebapi"] = q =>
        {
            var data = D.WebData.FirstOrDefault(d => Eq(d.Key, q["url"])).Value;
            if (data == null) return "error";
            string[] keys = q["outputfields"].Split(','), fields = q["outputkeyvals"].Split(',');
            return keys.Select((k, i) => new { field = fields.ElementAtOrDefault(i)?.Trim() ?? "", value = data[k.Trim()]?.ToString() ?? "" }).ToList();
        };
        h["getfieldversion"] = q => G(q["groupid"]).w?.Version.ToString() ?? "error";
        h["getdetailsbyqrid"] = q =>
        {
            // A QR code carries "<Dept_ID>-<Record_ID>"; record 0 opens a new request of that workflow.
            var u = q.Me; var p = q["id"].Trim().Split('-'); var w = W(p[0]);
            var r = p.Length == 2 && p[1] != "0" ? Rec(p[1]) : null;
            if (!Sees(u, w) || p.Length != 2 || (p[1] != "0" && r?.Dept != w.Id)) return DS(None);
            return DS(One(R("Dept_Name", w.Name, "Group_ID", w.Stages[r?.Stage ?? 0].Id, "Record_ID", r?.Id ?? 0, "Dept_ID", w.Id)));
        };
        h["checkrecordaccess"] = q =>
        {
            var u = q.Me; var r = Rec(q["recordid"]); var w = r == null ? W(q["deptid"]) : W(r.Dept);
            var (gw, si) = G(q["groupid"]);
            var status = u == null ? "error" : !Sees(u, w) || gw != w ? "no access"
                : r == null ? (q["recordid"] == "0" && si == 0 && CanAct(u, w, 0, null) ? "allow" : "no access")
                : r.Stage == si ? "allow" : "no access";
            return One(R("Status", status, "Dept_ID", w?.Id, "Group_ID", q["groupid"], "Record_ID", q["recordid"], "Temp_ID", w?.Id)).ToList();
        };

        // Dashboard.
        h["gettopperformerspercentage"] = q =>
        {
            var u = q.Me; if (u == null) return "error";
            var done = DoneToday(u);
            var tasks = Pending(u).ToList();
            return DS(tasks, One(R("Client_Date", Plain(DateTime.Now))), One(R("Total_Req", tasks.Count + done, "Reached_End", done)));
        };
        h["pendingrequestsjson"] = q => q.Me is { } u ? Pending(u).ToList() : "error";
        h["getstarperformers"] = q =>
        {
            var c = q.Cl; if (c == null) return "error";
            var acts = D.Records.Where(r => W(r.Dept).Client == c.Id).SelectMany(r => r.Steps).Where(s => s.By != "").GroupBy(s => s.By).OrderByDescending(g => g.Count()).ToList();
            return acts.Select((g, i) => { var x = UserIn(c.Id, g.Key); return R("Rank", i + 1, "User", g.Key, "User_Full_Name", x?.FullName, "Photo", x?.Photo); }).ToList();
        };

        // Template library.
        h["getworkflowlist"] = q => new Dictionary<string, object>
        {
            ["Table"] = D.Templates.Select(t => t.Categories).Distinct().Select(c => R("Categories", c)).ToList(),
            ["Table1"] = D.Templates.Select(t => R("Name", t.Name, "Image", t.Image, "Desc", t.Desc, "Url", t.Url, "Categories", t.Categories, "Client", "", "Createdby", t.Createdby)).ToList()
        };
        h["importworkflow"] = q =>
        {
            var c = q.Cl; var u = q.Me; var t = D.Templates.Find(x => Eq(x.Name, q["workflowname"]));
            if (u?.Admin != true) return "invalid attempt";
            if (t == null || W(t.Base) == null) return "invalid";
            if (D.Workflows.Any(w => w.Client == c.Id && Eq(w.Disp, t.Name))) return "error";
            var w = JsonSerializer.Deserialize<Workflow>(JsonSerializer.Serialize(W(t.Base), Json), Json);
            w.Client = c.Id; w.Id = NewId().ToString(); w.Name = w.Disp = t.Name; w.Desc = t.Desc; w.Flag = Eq(q["islookup"], "true") ? "0" : "1";
            foreach (var s in w.Stages)
            {
                s.Id = NewId().ToString();
                if (s.Role != "" && !D.Roles.Any(r => r.Client == c.Id && Eq(r.Name, s.Role))) D.Roles.Add(new Role { Client = c.Id, Id = NewId().ToString(), Name = s.Role });
            }
            w.Lookups.RemoveAll(l => W(l.GetValueOrDefault("Source"))?.Client != c.Id);
            Complete(w); D.Workflows.Add(w);
            return "success";
        };
    }

    // ---- Form definition: the tables at the offsets of server-endpoints.md 4.1 (N = number of sections).
    static object FormDefinition(Req q)
    {
        var (w, si) = G(q["groupid"]);
        if (w == null || !Sees(q.Me, w)) return "error";
        var st = w.Stages[si]; var edit = st.Type == "initiate";
        var s = w.Settings;
        var t = new List<IEnumerable<Row>>
        {
            One(R("File_Encryption", s.GetValueOrDefault("File_Encryption", "false"), "Attachment_Mandatory", s.GetValueOrDefault("Attachment_Mandatory", "false"),
                "Attachment_Visible", s.GetValueOrDefault("Attachment_Visible", "true"), "OTM_Delete", s.GetValueOrDefault("OTM_Delete", "yes"),
                "Location_Tracking", s.GetValueOrDefault("Location_Tracking", "false"), "Is_Lookup", s.GetValueOrDefault("Is_Lookup", "false"), "Approval_ID", st.Id,
                "Group_Type", st.Type, "Dept_Name", w.Name, "Main_Group_ID", w.Stages[0].Id, "Group_Name", st.Name)),
            w.Sections.Select((x, i) => R("Section", i + 1, "Section_Name", x.Name, "Section_Type", x.Type, "PDF_Flag", "true"))
        };
        foreach (var sec in w.Sections) t.Add(sec.Fields.Select(f => { var r = new Row(f); if (!edit) r["Is_Enable"] = "yes"; return r; }).ToList());
        t.Add(w.Stages.Select((x, i) => R("Group_ID", x.Id, "Group_Type", x.Type, "Current_Stage", i == si ? "1" : "0", "Group_Display_Name", x.Name)));
        t.Add(new[] { ("Approved_By", "Approved By", "TextBox", ""), ("Approved_Date", "Approved Date", "TextBox", ""), ("Approval_Status", "Status", "DropDownList", w.Statuses),
            ("Approval_Comments", "Comments", "TextBoxMultiLine", "") }.Select((a, i) => NewField(R("Field_ID", st.Id + "9" + i, "Field_Name", a.Item1, "Display_Name", a.Item2, "Field_Type", a.Item3, "Valid_Values", a.Item4))));
        t.Add(Rules(w.Math)); t.Add(Rules(w.Lookups)); t.Add([]); t.Add([]);
        t.Add(Rules(w.ReadOnly)); t.Add(Rules(w.Mandatory)); t.Add(Rules(w.Invisible)); t.Add([]); t.Add([]); t.Add([]); t.Add([]);
        t.Add(Rules(w.WebApis));
        return DS(t.ToArray());
    }
    static IEnumerable<Row> Rules(List<Row> rows) => rows.Select(r => { var x = new Row(r); foreach (var c in RuleCols) x.TryAdd(c, ""); return x; });

    // ---- Record data: the tables of server-endpoints.md 4.2 (K = number of repeating-table sections).
    static object RecordData(Req q)
    {
        var r = Rec(q["recid"]); var (w, si) = G(q["groupid"]); var u = q.Me; var df = q["dateformat"];
        if (r == null || w == null || r.Dept != w.Id || !Sees(u, w)) return "error";
        Row main = new(), large = new(), one = new();
        foreach (var sec in w.Sections)
        {
            var to = sec.Type switch { "section" => main, "largetextbox" => large, "onecolumn" => one, _ => null };
            if (to != null) foreach (var f in sec.Fields) to[f["Field_Name"]] = Out(f, r.Values.GetValueOrDefault(f["Field_Name"]), df);
        }
        var appr = new Row();
        for (int p = 0; p < r.Steps.Count; p++)
        {
            var s = r.Steps[p]; var n = p + 1;
            appr["R_Status" + n] = s.Status; appr["R_Approved By" + n] = Name(w, s.By); appr["R_Approved Date" + n] = Stamp(s.When, df); appr["R_Comments" + n] = s.Comments;
        }
        appr["Approved_By"] = ""; appr["Approved_Date"] = "";
        appr["Approval_Status"] = r.Steps[r.Stage].Status; appr["Approval_Comments"] = r.Steps[r.Stage].Comments;
        var otm = w.Sections.Where(x => x.Type == "otm").ToList();
        var t = new List<IEnumerable<Row>>
        {
            One(main), One(large), One(appr), CommentRows(r.Id, q["groupid"], u, df), Files.Attachments(r.Id, q["groupid"], u, df),
            One(R("Column1", ReadOnly(u, w, si, r) ? "read only" : "edit"))
        };
        for (int g = 1; g <= otm.Count; g++)
        {
            var sec = otm.FirstOrDefault(x => x.Fields.Count > 0 && x.Fields[0]["Field_Name"].StartsWith($"G{g}_"));
            t.Add(r.Tables.GetValueOrDefault("G" + g, []).Select(row => { var o = R("ID", row.GetValueOrDefault("ID", "0")); foreach (var f in sec?.Fields ?? []) o[f["Field_Name"]] = Out(f, row.GetValueOrDefault(f["Field_Name"]), df); return o; }).ToList());
        }
        t.Add(r.Steps.Select(s => R("Due_Days", s.Due)));
        t.Add(One(R("Opened_Date", Opened(r), "Initiator", Name(w, r.Initiator))));
        t.Add([]); t.Add(One(one)); t.Add([]);
        t.Add(r.Steps.Select(s => R("Location", s.Location, "Address", s.Address)));
        return DS(t.ToArray());
    }
    static string Opened(Record r) => r.Changed.ToString("yyyy/MM/dd HH:mm:ss.fffffff");
    static string Name(Workflow w, string user) => user == "" ? "" : UserIn(w.Client, user)?.FullName ?? user;

    static IEnumerable<Row> CommentRows(int rec, string group, User u, string df = null) => D.Comments.Where(c => rec != 0 ? c.Rec == rec : c.Rec == 0 && c.Group == group && c.User == u?.Name)
        .OrderBy(c => c.Date).Select(c => R("Comment_ID", c.Id, "Comments", c.Text, "User_Name", c.User, "Date", Stamp(c.Date, df ?? u?.DateFormat))).ToList();

    // ---- Save: store the values, then (unless a draft) record the decision and move the stage.
    static object Save(Req q, bool isNew)
    {
        var (w, si) = G(q["groupid"]); var u = q.Me; var fv = q.B["fieldvalues"] as JsonObject ?? new(); var df = q["dateformat"];
        static object Msg(string a, string b = "") => DS(One(R("Msg", a)), b == "" ? [] : One(R("Msg", b)), One(R("Msg", "")));
        Record r;
        if (isNew)
        {
            if (!CanAct(u, w, si, null) || si != 0) return Msg("error");
            r = new Record { Id = NewId(), Dept = w.Id, Initiator = u.Name, Steps = w.Stages.Select(_ => new Step()).ToList() };
            D.Records.Add(r);
            foreach (var c in D.Comments.Where(c => c.Rec == 0 && c.Group == q["groupid"] && c.User == u.Name)) c.Rec = r.Id;
            foreach (var f in D.Files.Where(f => f.Rec == 0 && f.Group == q["groupid"] && f.User == u.Name)) f.Rec = r.Id;
        }
        else
        {
            r = Rec(q["recid"]);
            if (r == null || r.Dept != w?.Id || ReadOnly(u, w, si, r)) return Msg("error");
            if (q["opentime"] != Opened(r)) return Msg("update issue");
        }
        string S(string k) => fv[k]?.ToString() ?? "";
        void Put(string names, string vals) { var v = Split(vals); var n = Split(names); for (int i = 0; i < n.Length; i++) if (Field(w, n[i]) is { } f) r.Values[n[i]] = In(f, v.ElementAtOrDefault(i), df); }
        var st = w.Stages[si]; var step = r.Steps[si]; var ap = Split(S("ApprovalValue"));
        // Fields are editable only at the first stage (fielddetailv5 sends Is_Enable "yes", locked, elsewhere), so only there are values taken.
        if (st.Type == "initiate") { Put(S("MainSecFieldName"), S("MainSecFieldValue")); Put(S("LargeSecFieldName"), S("LargeSecFieldValue")); }
        var names = fv["OTMGridFieldName"] as JsonArray; var vals = fv["OTMGridval"] as JsonArray;
        foreach (var sec in w.Sections.Where(x => st.Type == "initiate" && x.Type == "otm" && x.Fields.Count > 0))
        {
            var g = sec.Fields[0]["Field_Name"][..2]; var gi = g[1] - '1';
            string[] n = Split(names?.ElementAtOrDefault(gi)?.ToString()), v = Split(vals?.ElementAtOrDefault(gi)?.ToString());
            var rows = new List<Row>();
            for (int i = 0; i < n.Length; i++)
            {
                if (i == 0 || n[i] == n[0]) rows.Add(R("ID", rows.Count + 1));
                if (Field(w, n[i]) is { } f) rows[^1][n[i]] = In(f, f["Field_Type"] is "MS-DropDownList" or "CheckBoxList" ? v.ElementAtOrDefault(i)?.Replace(',', '~') : v.ElementAtOrDefault(i), df);
            }
            r.Tables[g] = rows.Where(x => x.Any(kv => kv.Key != "ID" && kv.Value != "")).ToList();
        }
        string status = ap.ElementAtOrDefault(2)?.Trim() ?? "", comment = ap.ElementAtOrDefault(3) ?? "", note = "";
        r.Changed = DateTime.Now;
        if (q["isdraft"] == "1")
        {
            r.Draft = st.Type == "initiate" && (isNew || r.Draft);
            if (st.Type == "approval") { step.Status = status; step.Comments = comment; }
        }
        else
        {
            r.Draft = false;
            var reject = st.Type == "approval" && status.Contains("reject", StringComparison.OrdinalIgnoreCase);
            step.Status = st.Type == "approval" ? (status == "" ? w.Statuses.Split('~')[0] : status) : "Submitted";
            step.Comments = st.Type == "approval" ? comment : ""; step.By = u.Name; step.When = DateTime.Now;
            step.Location = S("LatLon"); step.Address = S("LocationAddress"); step.Due = reject ? "Rejected" : step.Status;
            var next = reject ? 0 : si + 1 < w.Stages.Count ? si + 1 : si;
            if (next != si)
            {
                r.Stage = next; var ns = r.Steps[next];
                ns.Status = ns.Comments = ""; ns.Due = w.Stages[next].Type == "end" ? "Completed" : "due";
                note = w.Stages[next].Type == "end" ? $"Request #{r.Id} is completed." : $"Request #{r.Id} has been sent to {w.Stages[next].Name}.";
            }
        }
        return Msg("success", note == "" && isNew ? $"Request #{r.Id} has been saved." : note);
    }

    // ---- Lookups: a definition names the fields of this form (Field), the lookup workflow (Source) and
    // the fields it fills (Targets, "formField" or "formField:sourceField").
    static (Workflow w, Row lk, List<Record> src) LookupSource(Req q, bool multi)
    {
        var (w, _) = G(q["groupid"]); var names = Split(q["fieldname"]); var vals = Split(q["val"]);
        var lk = w?.Lookups.FirstOrDefault(l => (l["Is_Multiline"] == "true") == multi && List(l["Field"]).SequenceEqual(names.Select(n => n.Trim())));
        var sw = lk == null ? null : W(lk.GetValueOrDefault("Source"));
        if (sw == null) return (w, null, []);
        return (w, lk, D.Records.Where(r => r.Dept == sw.Id && names.Select((n, i) => Eq(r.Values.GetValueOrDefault(n.Trim()), vals.ElementAtOrDefault(i))).All(x => x)).ToList());
    }
    static IEnumerable<(string to, string from)> Targets(Row lk) => List(lk.GetValueOrDefault("Targets")).Select(t => t.Split(':')).Select(p => (p[0], p.Length > 1 ? p[1] : p[0]));

    // ---- Dashboard: what waits for this user.
    static IEnumerable<Row> Pending(User u) => D.Records.Select(r => (r, w: W(r.Dept))).Where(x => x.w.Flag == "1" && Waits(u, x.w, x.r))
        .OrderByDescending(x => x.r.Changed)
        .Select(x => R("Temp_ID", x.w.Id, "Dept_ID", x.w.Id, "Dept_Name", x.w.Name, "Dashboard_Field", x.w.DashField == "" ? "" : Disp(x.w, x.w.DashField),
            "Dashboard_Value", Out(Field(x.w, x.w.DashField), x.r.Values.GetValueOrDefault(x.w.DashField), u.DateFormat), "GROUP_ID", x.w.Stages[x.r.Stage].Id,
            "Group_Name", x.w.Stages[x.r.Stage].Name, "Record_ID", x.r.Id, "Link_ID", x.r.Id, "Time", Plain(x.r.Changed), "Time_Stamp", Stamp(x.r.Changed, u.DateFormat)));
    static int DoneToday(User u) => D.Records.Where(r => W(r.Dept).Client == u.Client).SelectMany(r => r.Steps).Count(s => s.By == u.Name && s.When?.Date == DateTime.Today);
}
