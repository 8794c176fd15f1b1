/*
 * Checks what the app shows at start: the login page when no session is stored, the Dashboard with
 * the signed-in user's name after an earlier login, and that a line naming no element is refused
 * with an error and leaves the screen unchanged.
 */
using Xunit;

namespace ZalriTix.Tests;

/// <summary>The start: the login page, the stored session (auto-login), a line naming nothing.</summary>
public class StartTests : Job
{
    public StartTests(Backend backend) : base(backend) { }

    [Fact]
    public void NoStoredSessionShowsTheLoginPage()
    {
        var screen = Start();
        Assert.Contains("txtClientID \"\" placeholder=\"Client ID\"", screen);
        Assert.Contains("button \"Login\"", screen);
        Assert.Contains("button \"Sign In with Google\"", screen);
    }

    [Fact]
    public void StoredSessionOpensTheMasterPage()
    {
        // The login here is what stores the session, so the Start that follows lands on the
        // Dashboard instead of the login page.
        Assert.Contains("== Dashboard ==", LogIn("admin", "Admin@123"));
        var screen = Start();
        Assert.Contains("== Dashboard ==", screen);
        Assert.Contains("label lblLogedinUserName \"Ada Admin\"", screen);
        Assert.Contains("\"Workflows List\"", screen);
    }

    [Fact]
    public void LineNamingNoElementIsRefused()
    {
        var before = Start();
        Assert.StartsWith("error:", Phone.Do("tap Nowhere"));
        Assert.Equal(before, Phone.Screen);
    }
}
