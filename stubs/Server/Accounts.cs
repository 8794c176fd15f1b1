// Backend stand-in: sign-in, sign-up, trial, password, devices, users and roles.
using System.Text;
using System.Text.RegularExpressions;
using static Stand.St;

namespace Stand;

public static class Accounts
{
    const string Licence = "Oops! Maximum number of users allowed with your license has been reached.";

    public static void Map(Dictionary<string, Func<Req, object>> h)
    {
        h["validateclientregion"] = q => new { URL = C(q["client"])?.Region ?? "not exists" };
        h["login"] = q => Login(q, u => u.Password == q["password"]);
        h["googlelogin"] = q => Login(q, u => true);
        h["getclientidformsuser"] = q =>
        {
            var us = D.Users.Where(u => Eq(u.Name, q["username"]) || Eq(u.Email, q["username"])).Where(u => C(u.Client)?.Region == q.Region).ToList();
            if (us.Count == 0) return DS(One(R("Column1", "not exists", "Client_ID", "")));
            if (us.All(u => u.Active != "Yes")) return DS(One(R("Column1", "inactive", "Client_ID", "")));
            return DS(us.Where(u => u.Active == "Yes").Select(u => R("Column1", "success", "Client_ID", u.Client)));
        };
        h["forgotpwd"] = q =>
        {
            var c = C(q["client"]);
            var u = c == null ? null : D.Users.Find(x => x.Client == c.Id && ((q["username"] != "" && Eq(x.Name, q["username"])) || (q["email"] != "" && Eq(x.Email, q["email"]))));
            // The reply speaks of a reset message, but this stub sends none; finding the user only
            // changes which text comes back.
            return u == null ? "We could not find a user with these details." : "A password reset message will be sent to your email address.";
        };
        h["signup"] = q => SignUp(q, "exist", "nongoogle");
        h["googlesignup"] = q => SignUp(q, "exists", "google");
        h["sendsignupclientsinfo"] = q =>
        {
            var c = q.Cl; if (c == null) return "error";
            foreach (var (k, v) in q.B["clientinfo"]?.AsObject() ?? new()) c.Info[k] = v?.ToString() ?? "";
            c.Info["Contact Name"] = q["userfullname"]; c.Info["Contact Email"] = q["useremail"];
            return "success";
        };
        h["getexpdate"] = q => q.Cl?.Paid == true ? "false" : "true";
        h["sendexptosales"] = q => q.Cl == null ? "error" : "success";
        h["getuserdetails"] = q =>
        {
            var u = q.Me; string pwd;
            try { pwd = Encoding.Unicode.GetString(Convert.FromHexString(q["password"])); } catch (FormatException) { pwd = null; }
            return new[] { R("Status", u != null && u.Active == "Yes" && pwd == u.Password ? "1" : "2", "Admin", u?.Admin == true ? "true" : "false") };
        };
        h["updatepassword"] = q => Set(q.Me, u => u.Password = q["password"]);
        h["uploadprofilepic"] = q => Set(q.Me, u => u.Photo = q["profilephoto"]);
        h["regdevice"] = q =>
        {
            var u = q.Me; if (u == null) return "error";
            D.Devices.RemoveAll(d => d.Id == q["deviceid"] && d.User == u.Name);
            D.Devices.Add(new Device { Client = u.Client, User = u.Name, Id = q["deviceid"], OS = q["deviceos"] });
            return "success";
        };
        h["devicelogout"] = q => D.Devices.RemoveAll(d => d.Client == q.Cl?.Id && Eq(d.User, q.Me?.Name) && d.Id == q["device_id"]) > 0 ? "success" : "not found";

        // Users and roles (admin screens).
        h["getalllogindetails"] = q =>
        {
            var c = q.Cl; if (c == null) return "error";
            var us = D.Users.Where(u => u.Client == c.Id).ToList();
            return DS(us.Select(u => R("Emp_ID", u.EmpNo, "User_Name", u.Name, "Supervisor", u.Supervisor, "Photo", u.Photo, "Level", u.Level, "Roles", u.Roles, "Email_ID", u.Email,
                "User_Full_Name", u.FullName, "Is_Active", u.Active, "Password", "", "Department", u.Department, "Created_TIMESTAMP", Stamp(u.Created, u.DateFormat))),
                One(R("Active_Users", Active(c), "Max_Users", c.MaxUsers)));
        };
        h["getuserroles"] = q => D.Roles.Where(r => r.Client == q.Cl?.Id).Select(r => R("ID", r.Id, "Roles", r.Name)).ToList();
        h["getallroleslist"] = q => D.Roles.Where(r => r.Client == q.Cl?.Id).Select(r => R("ID", r.Id, "Roles", r.Name,
            "User_Count", D.Users.Count(u => u.Client == r.Client && HasRole(u, r.Name)), "Dept_Count", D.Workflows.Count(w => w.Client == r.Client && w.Stages.Any(s => Eq(s.Role, r.Name))))).ToList();
        h["saveuserdata"] = q =>
        {
            var c = q.Cl; if (q.Me?.Admin != true) return "error";
            var login = q["userlogin"].Trim().ToLower();
            if (login == "" || U(c, login) != null) return $"The login id {login} already exists.";
            if (q["active"] == "Yes" && Active(c) >= c.MaxUsers) return Licence;
            D.Users.Add(new User { Client = c.Id, Name = login, Password = q["password"], Email = q["email"].Trim().ToLower(), FullName = q["userfullname"], Active = q["active"] == "Yes" ? "Yes" : "No",
                Roles = RoleNames(c, q["roleid"]), Type = q["usertype"], DateFormat = q.Me.DateFormat });
            return "success";
        };
        h["updateuserdata"] = q =>
        {
            var u = q.Me?.Admin == true ? U(q.Cl, q["userlogin"]) : null;
            if (u == null) return DS(One(R("Column1", "error")));
            u.Roles = RoleNames(q.Cl, q["roleid"]); u.Email = q["email"].Trim().ToLower(); u.FullName = q["userfullname"];
            return DS(One(R("Column1", "success")));
        };
        h["activateuser"] = q =>
        {
            var c = q.Cl; var u = q.Me?.Admin == true ? U(c, q["userlogin"]) : null;
            if (u == null) return DS(One(R("Status", "error")));
            var on = Eq(q["isactive"], "Yes");
            if (on && u.Active != "Yes" && Active(c) >= c.MaxUsers) return DS(One(R("Status", Licence)));
            u.Active = on ? "Yes" : "No";
            return DS(One(R("Status", "success")));
        };
        h["resetuserpassword"] = q =>
        {
            var u = q.Me?.Admin == true ? U(q.Cl, q["userlogin"]) : null;
            return Set(u, x => x.Password = q["password"]);
        };
        h["saverole"] = q =>
        {
            var c = q.Cl; var name = q["role"].Trim();
            if (q.Me?.Admin != true || name == "") return "error";
            if (D.Roles.Any(r => r.Client == c.Id && Eq(r.Name, name))) return "already exists";
            D.Roles.Add(new Role { Client = c.Id, Id = NewId().ToString(), Name = name });
            return "success";
        };
        h["deleterole"] = q =>
        {
            var c = q.Cl; var role = D.Roles.Find(r => r.Client == c?.Id && r.Id == q["roleid"]);
            if (q.Me?.Admin != true || role == null) return DS(One(R("Status", "error")), []);
            var used = D.Workflows.Where(w => w.Client == c.Id).SelectMany(w => w.Stages.Where(s => Eq(s.Role, role.Name)).Select(s => R("WF_Name", w.Disp, "Group_Name", s.Name))).ToList();
            if (used.Count > 0) return DS(One(R("Status", "2")), used);
            D.Roles.Remove(role);
            foreach (var u in D.Users.Where(u => u.Client == c.Id)) u.Roles = string.Join(",", List(u.Roles).Where(x => !Eq(x, role.Name)));
            return DS(One(R("Status", "1")), []);
        };
    }

    static int Active(Client c) => D.Users.Count(u => u.Client == c.Id && u.Active == "Yes");
    static string RoleNames(Client c, string ids) => string.Join(",", Split(ids).Select(id => D.Roles.Find(r => r.Client == c.Id && r.Id == id.Trim())?.Name).Where(n => n != null));
    static string Set(User u, Action<User> a) { if (u == null) return "error"; a(u); return "success"; }

    static object Login(Req q, Func<User, bool> check)
    {
        var c = C(q["client"]); var u = U(c, q["username"]);
        if (c == null) return Refuse("Invalid client id.");
        if (u == null || !check(u)) return Refuse("Invalid username or password.");
        if (u.Active != "Yes") return Refuse("Your account has been set to Inactive by your administrator. Please contact your admin.");
        return LoginSet(u, c);
    }
    static object Refuse(string text) => DS(One(R("Column1", text)), [], [], []);

    /// <summary>The session data the app stores after a sign-in or a sign-up.</summary>
    static object LoginSet(User u, Client c)
    {
        var wfs = D.Workflows.Where(w => w.Client == c.Id).ToList();
        return DS(One(R("Column1", "success", "User_Name", u.Name, "User_Full_Name", u.FullName, "Admin", u.Admin ? "true" : "false", "Roles", u.Roles, "LEVEL", u.Level,
                "Client_ID", c.Id, "Photo", u.Photo, "Workflow_Owner", u.Admin ? "true" : "false", "Workflow_Count", wfs.Count, "User_Workflow_Count", wfs.Count(w => Sees(u, w)),
                "Date_Format", u.DateFormat, "Email_ID", u.Email)),
            One(R("File_Size", c.FileSize, "Trail_Flag", c.Paid ? "0" : "1", "Time_Zone_Name", c.TimeZone)),
            One(R("EncDec", c.EncDec ? "true" : "false", "Encryption_Key", c.EncKey)), []);
    }

    /// <summary>A new client named after the e-mail's domain, with its admin user; the client is new (the app skips the trial check in that session).</summary>
    static object SignUp(Req q, string exists, string type)
    {
        var email = q["username"].Trim().ToLower();
        if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "invalid email";
        if (!TimeSpan.TryParse(q["timezone"].TrimStart('+'), out var off) || off.Duration() > TimeSpan.FromHours(14)) return "tz error";
        var domain = email.Split('@')[1];
        if (C(domain) != null || D.Users.Any(u => Eq(u.Name, email) || Eq(u.Email, email))) return exists;
        var c = new Client { Id = domain, Domain = domain, Region = Eq(q["region"], "ap") ? "ap" : "us", TimeZone = "UTC" + (off < TimeSpan.Zero ? "-" : "+") + off.ToString(@"hh\:mm"), New = true, EncKey = Guid.NewGuid().ToString("N")[..16] };
        D.Clients.Add(c);
        D.Roles.Add(new Role { Client = c.Id, Id = NewId().ToString(), Name = "Admin" });
        D.Roles.Add(new Role { Client = c.Id, Id = NewId().ToString(), Name = "Employee" });
        var u = new User { Client = c.Id, Name = email, Email = email, FullName = email.Split('@')[0], Admin = true, Roles = "Admin,Employee", Type = type, Password = Guid.NewGuid().ToString("N")[..10] };
        D.Users.Add(u);
        return LoginSet(u, c);
    }
}
