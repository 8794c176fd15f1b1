/*
 * Drives the signed-in app through typed lines and checks the text of each screen: the dashboard's
 * counts and cards, the menu each sign-in gets, the store's new-version prompt and the AppDetails
 * links. Every test builds on Job, which resets the backend, marks demo paid in LogIn before the
 * phone starts, and fails on any error screen. Links the app opens come back as a Launcher alert.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>The dashboard and its pending tasks, the menu, the new-version check and AppDetails.</summary>
public class DashboardTests : Job
{
    /// <summary>
    /// The base constructor resets the backend and gives the test its own data folder, so each test
    /// starts from the seed records.
    /// </summary>
    public DashboardTests(Backend backend) : base(backend) { }

    // The menu's item titles, in order.
    static string Items(string screen) => string.Join(",", Regex.Matches(screen[screen.IndexOf("-- menu --")..], "\n    label \"(.*)\"").Select(m => m.Groups[1].Value));

    [Fact]
    public void PendingTaskOpensItsRecord()
    {
        var screen = LogIn("mary@demo.example", "Mary@123");
        // The four figures come in this order; with none of the 2 tasks done the rate shows 0 %.
        Assert.Contains("label \"Total Tasks\"\nlabel \"2\"\nlabel \"Completed Today\"\nlabel \"0\"\nlabel \"Pending Tasks\"\nlabel \"2\"\nlabel \"0 %\"", screen);
        // A regex, since the card's age is relative time; the card's lines are indented under its
        // number.
        Assert.Matches("  - label \"1004\"\n    label \".+ ago\"\n    label \"Purchase Request\"\n    label \"Item : Laptop\"\n    label \"Manager Approval\"", screen);
        Assert.Contains("    label \"Employee Name : John Doe\"\n    label \"Manager Approval\"", screen);
        // Tapping the card's number opens that record, titled by its number, and back returns to
        // the dashboard.
        Assert.Contains("== # 1004 ==", Do("tap 1004"));
        Assert.Contains("== Dashboard ==", Do("back"));
    }

    [Fact]
    public void DashboardReloadsAndACardWhoseTaskAnotherUserDidAlerts()
    {
        Assert.Contains("There are no pending requests for you", LogIn("admin", "Admin@123"));
        // The admin approves 1004 at Manager Approval, in Mary's place; back on the dashboard it counts.
        Do("tap Scan QR Code", "answer https://x.example/r?id=2-1004", "answer OK", "tap Approvals", "tap Approved", "tap Submit");
        // OK closes the success alert; the counts now show one done and none pending, so the rate
        // reaches 100 %.
        var screen = Do("tap OK");
        Assert.Contains("label \"Completed Today\"\nlabel \"1\"\nlabel \"Pending Tasks\"\nlabel \"0\"\nlabel \"100 %\"", screen);
        Do("tap Logout");
        // With false the login runs on the app already started, after the logout, without a
        // restart.
        screen = LogIn("mary@demo.example", "Mary@123", false);
        // Its card stays, without a group (the arrow glyph follows the summary line).
        Assert.Contains("    label \"Item : Laptop\"\n    label \"\uF105\"\n  - label \"1001\"", screen);
        // Opening the card keeps the dashboard and shows an alert instead of the record.
        screen = Do("tap 1004");
        Assert.Contains("== Dashboard ==", screen);
        Assert.Contains("alert \"Welbevik Alert\" \"The form you are trying to access is no longer available in this group", screen);
    }

    [Fact]
    public void MenuOpensEachPageOfTheTrialAdmin()
    {
        // Start only, so demo is not marked paid; the sign-up makes a trial user named by the part
        // of the email before the at sign.
        Start();
        var screen = Do("tap Sign Up", "set txtSignUpEmail eve@acme.example", "tap Start Free Trail", "answer Proceed", "answer USA", "tap Get Started",
            "set Contact Phone # 555", "set Country USA", "set # of users 5", "set Will decide in 1 week", "tap Submit");
        Assert.Contains("label lblLogedinUserName \"eve\"\nlabel lblLogedinUserEmail \"eve@acme.example\"", screen);
        Assert.Equal("Dashboard,Workflows List,Add Workflow,Scan QR Code,Reports,Users,Roles,Change Password,Logout", Items(screen));
        Assert.Contains("label \"You are a trial user.\"", screen);
        // Each item must open a page whose title starts the screen; some titles differ from the
        // item, as Reports opens Table Reports.
        foreach (var (item, title) in new[] { ("Dashboard", "Dashboard"), ("Workflows List", "Workflows"), ("Add Workflow", "Add Workflow"), ("Reports", "Table Reports"),
            ("Users", "Users"), ("Roles", "Roles"), ("Change Password", "Change Password") })
            Assert.StartsWith($"== {title} ==", Do("tap " + item));
    }

    [Fact]
    public void MenuItemsFollowTheRoleAndTheSignIn()
    {
        var admin = LogIn("admin", "Admin@123");
        Assert.Equal("Dashboard,Workflows List,Add Workflow,Scan QR Code,Reports,Users,Roles,Change Password,Logout", Items(admin));
        Assert.DoesNotContain("You are a trial user.", admin);
        Do("tap Logout");
        // john's role drops Add Workflow, Users and Roles; a Google sign-in also drops Change
        // Password.
        Assert.Equal("Dashboard,Workflows List,Scan QR Code,Reports,Change Password,Logout", Items(LogIn("john", "John@123", false)));
        var google = Do("tap Logout", "tap Sign In with Google", "answer mary@demo.example");
        Assert.Contains("label lblLogedinUserName \"Mary Major\"", google);
        Assert.Equal("Dashboard,Workflows List,Scan QR Code,Reports,Logout", Items(google));
    }

    [Fact]
    public void NewVersionIsOfferedThroughTheStore()
    {
        Assert.DoesNotContain("New Version", LogIn("admin", "Admin@123"));
        // The store stand-in's newest version, above the installed 1.0.0.
        Environment.SetEnvironmentVariable("ZALRITIX_STORE_VERSION", "2.0.0");
        // The variable is process-wide, so the finally clears it for the tests that follow.
        try
        {
            // The check runs at start, so the first screen already carries the alert.
            Assert.Contains("alert \"New Version\" \"There is a new version of Zalritix available. Would you like to update now?\" [Yes] [Remind me later]", Start());
            Assert.DoesNotContain("-- dialog --", Do("answer Remind me later"));
            // Remind me later closes it with no dialog left, yet a restart asks again, and Yes
            // opens the store page in the launcher.
            Start();
            Assert.Contains("alert \"Launcher\" \"https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME\"", Do("answer Yes"));
        }
        finally { Environment.SetEnvironmentVariable("ZALRITIX_STORE_VERSION", null); }
    }

    [Fact]
    public void AppDetailsLinksOpenInTheLauncher()
    {
        LogIn("john", "John@123");
        // Tapping the version line opens AppDetails; each link then shows a Launcher alert, which
        // answer OK closes before the next tap.
        Assert.Contains("label lblVersion \"Version 1.0.0\"", Do("tap zalritixs version 1.0.0"));
        Assert.Contains("alert \"Launcher\" \"https://portal.example/support/login\"", Do("tap Support Forum"));
        Assert.Contains("alert \"Launcher\" \"https://portal.example/cflownew/login\"", Do("answer OK", "tap Welbevik web app"));
        Assert.Contains("alert \"Launcher\" \"https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID\"", Do("answer OK", "tap Rate Zalritix"));
    }
}
