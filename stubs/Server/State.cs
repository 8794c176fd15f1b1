// Backend stand-in: the stored state (in memory, seeded from seed.json beside the program) and the
// helpers every area uses (DataSet-shaped answers, client/user look-ups, date and time formats).
global using Row = System.Collections.Generic.Dictionary<string, string>;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stand;

public class Client { public string Id, Domain = "", Region = "us", TimeZone = "Eastern Standard Time", EncKey = ""; public int MaxUsers = 5, FileSize = 20; public bool EncDec, Paid, New; public Row Info = new(); }
public class User { public string Client, Name, Password = "", FullName = "", Email = "", Roles = "", Level = "1", Active = "Yes", Photo = "", EmpNo = "", Supervisor = "", Department = "", DateFormat = "MM/dd/yyyy", Type = "nongoogle"; public bool Admin; public DateTime Created = DateTime.Now; }
public class Role { public string Client, Id, Name; }
public class Stage { public string Id, Name, Type = "approval", Role = ""; }
public class Section { public string Name, Type = "section"; public List<Row> Fields = new(); }
public class Workflow
{
    public string Client, Id, Name, Disp, Desc = "", Flag = "1", DashField = "", Statuses = "Approved~Rejected"; public bool Clone; public int Version = 1;
    public Row Settings = new(); public List<string> ListFields = new(); public List<Stage> Stages = new(); public List<Section> Sections = new();
    public List<Row> Math = new(), Lookups = new(), ReadOnly = new(), Mandatory = new(), Invisible = new(), WebApis = new();
}
public class Step { public string Status = "", By = "", Comments = "", Due = "", Location = "", Address = ""; public DateTime? When; }
public class Record { public int Id, Stage; public string Dept, Initiator; public bool Draft; public DateTime Created = DateTime.Now, Changed = DateTime.Now; public Row Values = new(); public Dictionary<string, List<Row>> Tables = new(); public List<Step> Steps = new(); }
public class Comment { public int Id, Rec; public string Group, User, Text; public DateTime Date = DateTime.Now; }
public class FileRow { public int Id, Rec, Version = 1; public string Client, Group, Name, Path, User, Description = "", IsGoogle = "0", IsOffice = "0", DriveId = "", EncKey = ""; public DateTime Date = DateTime.Now; }
public class Template { public string Name, Image = "", Desc = "", Url = "", Categories, Createdby = "", Base; }
public class ReportDef { public string ID, Dept_ID = "", Disp_Name, Description = "", Report, Report_Type, Client_ID = ""; public List<string> Columns = new(), Filters = new(); }
public class Item { public string Location, Category, Product_Type, Product, Product_Code; public int Stock; }
public class DriveFile { public string Id, Name, Mime = "application/octet-stream", Text = ""; public long Size; public bool Folder; public DateTime Modified = DateTime.Now; public byte[] Data; }
public class Person { public string Email, Name, Given = "", Family = "", Job = ""; public bool Admin; public List<DriveFile> Google = new(), OneDrive = new(); }
public class Device { public string Client, User, Id, OS; }

public class Db
{
    public List<Client> Clients = new(); public List<User> Users = new(); public List<Role> Roles = new(); public List<Workflow> Workflows = new();
    public List<Record> Records = new(); public List<Comment> Comments = new(); public List<FileRow> Files = new(); public List<Template> Templates = new();
    public List<ReportDef> Reports = new(); public List<Item> Inventory = new(); public List<Person> People = new(); public Dictionary<string, JsonObject> WebData = new();
    public List<Device> Devices = new(); public List<JsonObject> Tracks = new(); public Dictionary<string, string> Tokens = new();
    public int Next = 5000;
}

/// <summary>A POST body of the app: every value read as text ("" when missing or null).</summary>
public class Req(JsonObject b, string region)
{
    public JsonObject B = b; public string Region = region;
    public string this[string k] => B[k] is JsonValue v ? v.ToString() : B[k]?.ToJsonString() ?? "";
    public Client Cl => St.C(this["client"] is { Length: > 0 } c ? c : this["clientid"]);
    public User Me => St.U(Cl, this["username"]);
}

public static class St
{
    public static Db D;
    public static readonly JsonSerializerOptions Json = new() { IncludeFields = true, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] FieldCols = { "Field_ID", "Field_Name", "Display_Name", "Field_Type", "Data_Type", "Valid_Values", "Default_Values", "Mandatory", "Is_Enable", "Max_Length",
        "Min_Range", "Max_Range", "Round_Off", "Is_Currency", "Currency", "Tooltip", "Unique", "Is_Encrypted", "Visible", "Table_No", "Formula", "Flag", "Value", "Operator",
        "Amount_Word", "Footer", "Alternate_Field", "Grid_Order", "Expression_Flag", "Expression_Child_Flag", "Expression_Formula", "Section_ID", "Section", "Section_Order",
        "Is_Multiline", "Count_Flag", "Column_Width", "External_DB", "Cumulative_Flag", "Cumulative_Field" };
    // Is_Enable "yes" locks a field: every control builder of the form sets IsEnabled = !(Is_Enable == "yes").
    static readonly Row FieldDefaults = new() { ["Mandatory"] = "no", ["Is_Enable"] = "no", ["Max_Length"] = "100", ["Round_Off"] = "false", ["Is_Currency"] = "false",
        ["Unique"] = "no", ["Is_Encrypted"] = "false", ["Visible"] = "1", ["Table_No"] = "1", ["Flag"] = "0", ["Footer"] = "0" };

    public static void Load(string path)
    {
        D = JsonSerializer.Deserialize<Db>(File.ReadAllText(path), Json);
        D.Workflows.ForEach(Complete);
        foreach (var r in D.Records) while (r.Steps.Count < W(r.Dept).Stages.Count) r.Steps.Add(new Step());
    }

    /// <summary>Gives every field row all the columns the form reads (the seed names only the ones that differ).</summary>
    public static void Complete(Workflow w)
    {
        int n = 0, s = 0;
        foreach (var sec in w.Sections)
        {
            s++;
            foreach (var f in sec.Fields)
            {
                n++; NewField(f);
                f["Field_ID"] = w.Id + n.ToString("000"); f["Section"] = f["Section_ID"] = s.ToString();
                if (f["Display_Name"] == "") f["Display_Name"] = f["Field_Name"].Replace('_', ' ');
            }
        }
    }

    public static Row NewField(Row f) { foreach (var c in FieldCols) f.TryAdd(c, FieldDefaults.GetValueOrDefault(c, "")); return f; }
    public static int NewId() => ++D.Next;
    public static bool Eq(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    public static string[] Split(string s) => string.IsNullOrEmpty(s) ? [] : s.Split("|!");
    public static string[] List(string s) => (s ?? "").Split(',', '~').Select(x => x.Trim()).Where(x => x != "").ToArray();
    public static Row R(params object[] kv) { var r = new Row(); for (int i = 0; i < kv.Length; i += 2) r[(string)kv[i]] = kv[i + 1]?.ToString() ?? ""; return r; }
    /// <summary>An ADO.NET DataSet as Json.NET writes it: "Table", "Table1", ... in order.</summary>
    public static Dictionary<string, object> DS(params IEnumerable<Row>[] t) { var d = new Dictionary<string, object>(); for (int i = 0; i < t.Length; i++) d[i == 0 ? "Table" : "Table" + i] = t[i].ToList(); return d; }
    public static Row[] One(Row r) => [r];
    public static Row[] None => [];

    public static Client C(string id) => D.Clients.Find(c => Eq(c.Id, id) || (c.Domain != "" && Eq(c.Domain, id)));
    public static User U(Client c, string name) => c == null ? null : D.Users.Find(u => u.Client == c.Id && (Eq(u.Name, name) || Eq(u.Email, name)));
    public static User UserIn(string client, string name) => D.Users.Find(u => u.Client == client && (Eq(u.Name, name) || Eq(u.Email, name)));
    public static Workflow W(string id) => D.Workflows.Find(w => w.Id == id?.Trim());
    public static (Workflow w, int si) G(string groupId)
    {
        foreach (var w in D.Workflows) { var i = w.Stages.FindIndex(s => s.Id == groupId?.Trim()); if (i >= 0) return (w, i); }
        return (null, -1);
    }
    public static Record Rec(string id) => D.Records.Find(r => r.Id.ToString() == id?.Trim());
    public static IEnumerable<Row> Fields(Workflow w) => w.Sections.SelectMany(s => s.Fields);
    public static Row Field(Workflow w, string name) => Fields(w).FirstOrDefault(f => f["Field_Name"] == name);
    public static string Disp(Workflow w, string name) => Field(w, name)?["Display_Name"] ?? name;

    public static bool HasRole(User u, string role) => role != "" && List(u.Roles).Any(x => Eq(x, role));
    public static bool Sees(User u, Workflow w) => u != null && w != null && u.Client == w.Client && (u.Admin || w.Stages.Any(s => HasRole(u, s.Role)));
    /// <summary>Who may work on a stage: its role (or an admin); at the first stage also the record's initiator; nobody at the end.</summary>
    public static bool CanAct(User u, Workflow w, int si, Record r)
    {
        if (u == null || w == null || si < 0 || u.Client != w.Client) return false;
        var s = w.Stages[si];
        return s.Type != "end" && (u.Admin || HasRole(u, s.Role) || (s.Type == "initiate" && r != null && r.Initiator == u.Name));
    }
    /// <summary>Whether a request waits for this user: an approval stage of a role they hold, or their own request sent back to them.</summary>
    public static bool Waits(User u, Workflow w, Record r) => !r.Draft && u.Active == "Yes" && u.Client == w.Client && w.Stages[r.Stage] is var s
        && (s.Type == "approval" ? HasRole(u, s.Role) : s.Type == "initiate" && r.Initiator == u.Name);
    public static bool ReadOnly(User u, Workflow w, int si, Record r) => r.Stage != si || !CanAct(u, w, si, r) || (r.Draft && r.Initiator != u.Name && !u.Admin);

    // Dates: the app's Date_Format "dd/mm/yyyy" means day first, anything else month first.
    public static string DF(string f) => f?.Replace("mm", "MM").ToLower() == "dd/mm/yyyy" ? "dd/MM/yyyy" : "MM/dd/yyyy";
    public static string Stamp(DateTime? d, string f) => d?.ToString(DF(f) + " hh:mm tt", CultureInfo.InvariantCulture) ?? "";
    public static string Plain(DateTime d) => d.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
    public static DateTime? ParseDate(string s, params string[] formats) =>
        DateTime.TryParseExact(s?.Trim(), formats.Concat(["MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy", "dd-MM-yyyy", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt"]).ToArray(),
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>Stored value (dates yyyy-MM-dd, times HH:mm) to the text the form reads.</summary>
    public static string Out(Row f, string v, string df)
    {
        v ??= "";
        if (f == null || v == "") return v;
        if (f["Data_Type"] == "Date") return ParseDate(v, "yyyy-MM-dd")?.ToString(DF(df), CultureInfo.InvariantCulture) ?? v;
        if (f["Data_Type"] == "Time" && TimeSpan.TryParse(v, CultureInfo.InvariantCulture, out var t)) return DateTime.Today.Add(t).ToString("hh:mm tt", CultureInfo.InvariantCulture);
        return v;
    }
    /// <summary>Text the app sent (its date format, times as HH:mm:ss) to the stored value.</summary>
    public static string In(Row f, string v, string df)
    {
        v = (v ?? "").Trim();
        if (f == null || v == "") return v;
        if (f["Data_Type"] == "Date") return ParseDate(v, DF(df))?.ToString("yyyy-MM-dd") ?? v;
        if (f["Data_Type"] == "Time")
        {
            if (TimeSpan.TryParse(v, CultureInfo.InvariantCulture, out var t)) return t.ToString(@"hh\:mm");
            if (DateTime.TryParseExact(v, "hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d.ToString("HH:mm");
        }
        return v;
    }
}
