/*
 * Drives the Users and Roles pages as demo's admin and checks each screen against the backend's
 * stored rows, read back over HTTP. Api posts a JSON body to the backend's us/ route and unwraps a
 * reply that arrives as a JSON string holding JSON text; StoredUser and Login read a user row or
 * the login verdict from it. Demo's licence is full with three active users, so a new user is
 * saved only with its status switch off, and the tests use that to reach both sides of the limit.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>Users and roles, as demo's admin (demo's user limit of 3 is reached by its active users).</summary>
public class UsersRolesTests : Job
{
    /// <summary>
    /// Matched as the text of a tappable label beside each deletable role; a "#n" suffix picks the
    /// nth such label, so with Admin carrying none, #2 lands on Manager and #3 on Finance in the
    /// asserts below.
    /// </summary>
    const string Trash = "\uf2ed";
    public UsersRolesTests(Backend backend) : base(backend) { }

    string Admin() => LogIn("admin", "Admin@123");

    /// <summary>The backend's own answer to one of the app's calls, as admin of demo.</summary>
    JsonNode Api(string name, object body = null)
    {
        var json = JsonSerializer.Serialize(body ?? new { client = "demo", username = "admin" });
        var text = Backend.Http.PostAsync(Backend.Url + "us/" + name + "/", new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        // The reply body is a JSON string whose content is itself JSON, so it is unwrapped to text
        // before parsing.
        return JsonNode.Parse(JsonSerializer.Deserialize<string>(text));
    }

    /// <summary>
    /// Returns null when no row has that User_Name, so indexing the result then throws and fails
    /// the test rather than comparing nulls.
    /// </summary>
    JsonNode StoredUser(string login) => Api("getalllogindetails")["Table"].AsArray().FirstOrDefault(u => (string)u["User_Name"] == login);

    /// <summary>The backend's login answer: "success", or why not (a wrong password is told before an inactive account).</summary>
    string Login(string user, string pwd) => (string)Api("login", new { client = "demo", username = user, password = pwd })["Table"][0]["Column1"];

    [Fact]
    public void UsersAreAddedEditedResetAndHeldToTheLicence()
    {
        Admin();
        var list = Do("tap Users");
        // Three active users already fill demo's licence, so this count must not move when Tom is
        // saved inactive.
        Assert.Contains("label \"3 Active Users\"", list);
        foreach (var name in new[] { "Ada Admin", "John Doe", "Mary Major", "Sam Stone" }) Assert.Contains($"label \"{name}\"", list);

        Do("tap Add User", "set Name Tom Tester", "set Email tom@demo.example", "set Login ID tom", "set Password Tom@123", "tap btnAddRoles");
        Assert.Contains("Choices: Admin, Employee, Manager, Finance, Sales", Phone.Screen);
        // Chosen roles show joined by a comma with no space; the first status switch is turned off
        // so that the save is not stopped by the licence.
        Assert.Contains("button btnAddRoles \"Employee,Sales\"", Do("answer Employee, Sales", "set materialswitch#1 off"));
        Assert.Contains("\"New user created successfully.\"", Do("tap Save"));
        list = Do("answer OK");
        Assert.Contains("label \"Tom Tester\"", list);
        Assert.Contains("label \"3 Active Users\"", list);
        var tom = StoredUser("tom");
        Assert.Equal(("tom@demo.example", "Employee,Sales", "No"), ((string)tom["Email_ID"], (string)tom["Roles"], (string)tom["Is_Active"]));

        // Answering Manager alone replaces both earlier roles, as the stored Roles below show.
        Do("tap Tom Tester", "set Name Tom Tested", "set Email tom.t@demo.example", "tap btnAddRoles", "answer Manager");
        Assert.Contains("\"User details updated successfully.\"", Do("tap Update"));
        Assert.Contains("label \"Tom Tested\"", Do("answer OK"));
        tom = StoredUser("tom");
        Assert.Equal(("Tom Tested", "tom.t@demo.example", "Manager"), ((string)tom["User_Full_Name"], (string)tom["Email_ID"], (string)tom["Roles"]));

        Do("tap Tom Tested", "tap Reset Password", "set New Password Tom_456");
        Assert.Contains("\"The User Tom Tested password has been successfully updated.\"", Do("tap Reset"));
        // The login reply names a wrong password before an inactive account, so reaching the
        // inactive message proves the reset password was stored.
        Assert.Contains("set to Inactive", Login("tom", "Tom_456"));

        Do("answer OK", "set materialswitch on");
        Assert.Contains("\"Do you really want to change status of this user's access?\"", Phone.Screen);
        var screen = Do("answer Yes");
        // Turning Tom on would make a fourth active user, so the licence refuses it and both the
        // status label and the stored flag stay inactive.
        Assert.Contains("\"Oops! Maximum number of users allowed with your license has been reached. Contact your administrator for purchasing additional user licenses.\"", screen);
        Assert.Contains("label \"Inactive\"", screen);
        Assert.Equal("No", (string)StoredUser("tom")["Is_Active"]);
    }

    [Fact]
    public void RolesAreAddedRefusedWhenTakenAndDeletedUnlessInUse()
    {
        Admin();
        var list = Do("tap Roles");
        // Newlines and indentation in the expected text tie each role to the row under it: Admin
        // has no Trash label while Employee has one.
        Assert.Contains("- label \"Admin\"\n  - label \"Employee\"\n    label \"" + Trash + "\" tap\n  - label \"Manager\"", list);
        Assert.Contains("label \"Sales\"", list);

        Do("tap Add Role", "set Enter Role Name QA_Team");
        Assert.Contains("\"Role has been successfully added.\"", Do("tap Add Role"));
        Assert.Contains("label \"QA_Team\"", Do("answer OK"));
        Assert.Contains(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "QA_Team");
        // The duplicate check ignores case: sales is refused because Sales exists.
        Do("tap Add Role", "set Enter Role Name sales");
        Assert.Contains("\"Oops! Role sales already exist.\"", Do("tap Add Role"));
        // The first tap opens the add page and the second submits it with an empty name.
        Assert.Contains("\"Please enter role.\"", Do("answer OK", "tap Add Role", "tap Add Role"));

        Do("answer OK", $"tap {Trash}#3");
        Assert.Contains("\"Are you really want to delete Finance Role?\" [Delete] [Cancel]", Phone.Screen);
        Assert.Contains("\"Finance Role deleted successfully\"", Do("answer Delete"));
        Assert.DoesNotContain("\"Finance\"", Do("answer OK"));
        Assert.DoesNotContain(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "Finance");

        // Manager is still used by stages of two workflows, so its delete is refused and it stays
        // listed. The \\n in the literal matches a backslash and an n in the screen text, not a
        // line break.
        Assert.Contains("\"This role is used in the following workflows \\nLeave Request - Manager Approval, Purchase Request - Manager Approval, .Reassign the Reviewer for the stage before deleting the role.\"",
            Do($"tap {Trash}#2", "answer Delete"));
        Assert.Contains("label \"Manager\"", Do("answer OK"));
    }

    [Theory]
    [InlineData("Office 365", "lee@demo.example", "Lee Park")]
    [InlineData("Google", "kim@demo.example", "Kim Ray")]
    public void DirectoryUsersNotYetInTheAppCanBeAdded(string provider, string email, string name)
    {
        Backend.MarkPaid("demo");
        Start();
        Do("tap Sign In with " + provider, "answer admin@demo.example");
        if (provider == "Office 365") Do("answer USA");
        var menu = Do("tap Users", "tap Add User");
        Assert.Contains("button \"Add Other Users\"", menu);
        Assert.Contains(provider == "Google" ? "button \"Add Google Users\"" : "button \"Add Office 365 User\"", menu);
        Assert.DoesNotContain(provider == "Google" ? "Add Office 365 User" : "Add Google Users", menu);

        // John's address, already used by an app user, fills in no name, and directory users get
        // no Password field.
        var page = Do($"tap {(provider == "Google" ? "Add Google Users" : "Add Office 365 User")}", "set Email john@demo.example");
        Assert.Contains("materialtextfield \"\" placeholder=\"Name\"", page);
        Assert.DoesNotContain("placeholder=\"Password\"", page);
        page = Do($"set Email {email}");
        Assert.Contains($"materialtextfield \"{name}\" placeholder=\"Name\"", page);
        // A listed directory address fills in the Name and becomes the disabled Login ID, so
        // StoredUser below looks the user up by email.
        Assert.Contains($"materialtextfield \"{email}\" placeholder=\"Login ID\" disabled", page);
        Do("tap btnAddRoles", "answer Employee", "set materialswitch#1 off");
        Assert.Contains("\"New user created successfully.\"", Do("tap Save"));
        Assert.Contains($"label \"{name}\"", Do("answer OK"));
        Assert.Equal((email, "Employee"), ((string)StoredUser(email)["Email_ID"], (string)StoredUser(email)["Roles"]));
        Assert.DoesNotContain("Reset Password", Do($"tap {name}"));
    }

    [Fact]
    public void AddUserRefusesMissingFieldsBadEmailTakenLoginAndTheLicenceLimit()
    {
        Admin();
        // The checks are reached one after another by fixing each in turn: missing fields (roles
        // count, so the second save still fails without them), then the email format, then the
        // licence limit while the switch is on, then a login id already taken.
        Assert.Contains("\"Please fill all mandatory fields.\"", Do("tap Users", "tap Add User", "tap Save"));
        Do("answer OK", "set Name Ann Other", "set Email ann@demo", "set Login ID ann", "set Password Ann@123");
        Assert.Contains("\"Please fill all mandatory fields.\"", Do("tap Save"));
        Assert.Contains("\"Please enter valid email\"", Do("answer OK", "tap btnAddRoles", "answer Employee", "tap Save"));
        Assert.Contains("\"Oops! Maximum number of users allowed with your license has been reached.\"", Do("answer OK", "set Email ann@demo.example", "tap Save"));
        Assert.Contains("\"The login id john already exists.\"", Do("answer OK", "set materialswitch#1 off", "set Login ID john", "tap Save"));
        // Four rows exist both before and after, so none of the refused saves stored a user.
        Assert.Equal(4, Api("getalllogindetails")["Table"].AsArray().Count);
    }

    [Fact]
    public void StatusChangeAsksFirstAndAnActiveUserFreesALicence()
    {
        Admin();
        Do("tap Users", "tap John Doe", "set materialswitch off");
        var screen = Do("answer Cancel");
        Assert.Contains("label \"Active\"", screen);
        Assert.Contains("materialswitch on", screen);
        Assert.Contains("\"The User John Doe's access disabled\"", Do("set materialswitch off", "answer Yes"));
        Assert.Equal("No", (string)StoredUser("john")["Is_Active"]);
        // Deactivating John frees a licence slot, which lets Sam be activated back up to three.
        Assert.Contains("label \"2 Active Users\"", Do("answer OK", "back"));
        Assert.Contains("\"The User Sam Stone's access activated\"", Do("tap Sam Stone", "set materialswitch on", "answer Yes"));
        Assert.Contains("label \"3 Active Users\"", Do("answer OK", "back"));
        Assert.Equal("Yes", (string)StoredUser("sam")["Is_Active"]);
    }

    [Fact]
    public void EditNeedsNameAndValidEmailAndResetNeedsAPasswordOfLettersDigitsUnderscore()
    {
        Admin();
        Do("tap Users", "tap Mary Major");
        // Each bad value gets the same message; name and email are restored after each attempt so
        // that only one field is wrong at a time.
        foreach (var (field, value) in new[] { ("Email", ""), ("Email", "mary@demo"), ("Name", "") })
        {
            Assert.Contains("\"Please enter all mandatory fields.\"", Do($"set {field} {value}", "tap Update"));
            Do("answer OK", "set Name Mary Major", "set Email mary@demo.example");
        }
        Assert.Contains("\"User details updated successfully.\"", Do("tap Update"));
        Assert.Equal("Employee,Manager", (string)StoredUser("mary@demo.example")["Roles"]);

        Do("answer OK", "tap John Doe", "tap Reset Password");
        Assert.Contains("\"Please enter new password to reset.\"", Do("tap Reset"));
        // The password field drops the exclamation mark as it is typed, keeping letters, digits
        // and underscore.
        Assert.Contains("materialtextfield \"Jo_hn9\" placeholder=\"New Password\"", Do("answer OK", "tap Reset Password", "set New Password Jo_hn9!"));
        Do("tap Reset", "answer OK");
        Assert.Equal("success", Login("john", "Jo_hn9"));
    }

    [Fact]
    public void RoleNameKeepsLettersDigitsUnderscoreAndACancelledDeleteKeepsTheRole()
    {
        Admin();
        // Spaces and other signs are removed from role names as they are typed, so Field Ops Team
        // becomes FieldOpsTeam.
        Assert.Contains("materialtextfield \"FieldOpsTeam\"", Do("tap Roles", "tap Add Role", "set Enter Role Name Field Ops Team"));
        Assert.Contains("materialtextfield \"QualityTeam\"", Do("set Enter Role Name Quality Team!"));
        Do("tap Add Role", "answer OK");
        Assert.Contains(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "QualityTeam");
        Do($"tap {Trash}#3", "answer Cancel");
        Assert.Contains("label \"Finance\"", Phone.Screen);
        Assert.Contains(Api("getallroleslist").AsArray(), r => (string)r["Roles"] == "Finance");
    }

    [Fact]
    public void OnlyAdminsAreOfferedUsersAndRoles()
    {
        var screen = LogIn("john", "John@123");
        Assert.Contains("label \"Reports\"", screen);
        Assert.DoesNotContain("label \"Users\"", screen);
        Assert.DoesNotContain("label \"Roles\"", screen);
    }
}
