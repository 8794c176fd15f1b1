using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>J23 users and J24 roles, as demo's admin (demo's user limit of 3 is reached by its active users).</summary>
public class UsersRolesTests : Job
{
    const string Trash = "\uf2ed";
    public UsersRolesTests(Backend backend) : base(backend) { }

    string Admin()
    {
        Backend.MarkPaid("demo");
        Start();
        return Do("set txtClientID demo", "set txtUsername admin", "set txtPwd Admin@123", "tap Login");
    }

    /// <summary>The backend's own answer to one of the app's calls, as admin of demo.</summary>
    JsonNode Api(string name, object body = null)
    {
        var json = JsonSerializer.Serialize(body ?? new { client = "demo", username = "admin" });
        var text = Backend.Http.PostAsync(Backend.Url + "us/" + name + "/", new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        return JsonNode.Parse(JsonSerializer.Deserialize<string>(text));
    }

    JsonNode StoredUser(string login) => Api("getalllogindetails")["Table"].AsArray().FirstOrDefault(u => (string)u["User_Name"] == login);

    /// <summary>The backend's login answer: "success", or why not (a wrong password is told before an inactive account).</summary>
    string Login(string user, string pwd) => (string)Api("login", new { client = "demo", username = user, password = pwd })["Table"][0]["Column1"];

    [Fact]
    public void UsersJob()
    {
        Admin();
        var list = Do("tap Users");
        Assert.Contains("label \"3 Active Users\"", list);
        foreach (var name in new[] { "Ada Admin", "John Doe", "Mary Major", "Sam Stone" }) Assert.Contains($"label \"{name}\"", list);

        Do("tap Add User", "set Name Tom Tester", "set Email tom@demo.example", "set Login ID tom", "set Password Tom@123", "tap btnAddRoles");
        Assert.Contains("Choices: Admin, Employee, Manager, Finance, Sales", Phone.Screen);
        Assert.Contains("button btnAddRoles \"Employee,Sales\"", Do("answer Employee, Sales", "set materialswitch#1 off"));
        Assert.Contains("\"New user created successfully.\"", Do("tap Save"));
        list = Do("answer OK");
        Assert.Contains("label \"Tom Tester\"", list);
        Assert.Contains("label \"3 Active Users\"", list);
        var tom = StoredUser("tom");
        Assert.Equal(("tom@demo.example", "Employee,Sales", "No"), ((string)tom["Email_ID"], (string)tom["Roles"], (string)tom["Is_Active"]));

        Do("tap Tom Tester", "set Name Tom Tested", "set Email tom.t@demo.example", "tap btnAddRoles", "answer Manager");
        Assert.Contains("\"User details updated successfully.\"", Do("tap Update"));
        Assert.Contains("label \"Tom Tested\"", Do("answer OK"));
        tom = StoredUser("tom");
        Assert.Equal(("Tom Tested", "tom.t@demo.example", "Manager"), ((string)tom["User_Full_Name"], (string)tom["Email_ID"], (string)tom["Roles"]));

        Do("tap Tom Tested", "tap Reset Password", "set New Password Tom_456");
        Assert.Contains("\"The User Tom Tested password has been successfully updated.\"", Do("tap Reset"));
        Assert.Contains("set to Inactive", Login("tom", "Tom_456"));

        Do("answer OK", "set materialswitch on");
        Assert.Contains("\"Do you really want to change status of this user's access?\"", Phone.Screen);
        var screen = Do("answer Yes");
        Assert.Contains("\"Oops! Maximum number of users allowed with your license has been reached. Contact your administrator for purchasing additional user licenses.\"", screen);
        Assert.Contains("label \"Inactive\"", screen);
        Assert.Equal("No", (string)StoredUser("tom")["Is_Active"]);
    }

    [Fact]
    public void RolesJob()
    {
        Admin();
        var list = Do("tap Roles");
        Assert.Contains("- label \"Admin\"\n  - label \"Employee\"\n    label \"" + Trash + "\" tap\n  - label \"Manager\"", list);
        Assert.Contains("label \"Sales\"", list);

        Do("tap Add Role", "set Enter Role Name QA_Team");
        Assert.Contains("\"Role has been successfully added.\"", Do("tap Add Role"));
        Assert.Contains("label \"QA_Team\"", Do("answer OK"));
        Assert.Contains(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "QA_Team");
        Do("tap Add Role", "set Enter Role Name sales");
        Assert.Contains("\"Oops! Role sales already exist.\"", Do("tap Add Role"));
        Assert.Contains("\"Please enter role.\"", Do("answer OK", "tap Add Role", "tap Add Role"));

        Do("answer OK", $"tap {Trash}#3");
        Assert.Contains("\"Are you really want to delete Finance Role?\" [Delete] [Cancel]", Phone.Screen);
        Assert.Contains("\"Finance Role deleted successfully\"", Do("answer Delete"));
        Assert.DoesNotContain("\"Finance\"", Do("answer OK"));
        Assert.DoesNotContain(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "Finance");

        Assert.Contains("\"This role is used in the following workflows \\nLeave Request - Manager Approval, Purchase Request - Manager Approval, .Reassign the Reviewer for the stage before deleting the role.\"",
            Do($"tap {Trash}#2", "answer Delete"));
        Assert.Contains("label \"Manager\"", Do("answer OK"));
    }
}
