/*
 * Starts the app on the login page and scripts sign-in, sign-up, password reset and change, and
 * logout. Each test checks alerts and fields on screen, device registrations on the backend, and
 * backend answers to direct JSON posts. Tests that need the dashboard mark the demo client paid
 * first; the one that does not hits the trial-ended alert instead. Shared step arrays are reused
 * with Skip, Prepend and Concat, so an earlier alert can be dismissed in the same call.
 */
using System.Text;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>Sign-in and account jobs (login, sign-up, forgotten and changed password, logout) and the dashboard's trial and password checks.</summary>
public class SignInTests : Job
{
    public SignInTests(Backend backend) : base(backend) { }

    /// <summary>
    /// Alert texts for an ended trial and for a password changed outside the app.
    /// </summary>
    const string Trial = "Oops! Your trial period has ended.", Changed = "Looks like your password has been changed.";
    /// <summary>
    /// Email sign-up steps through region choice; dropping the first step lets a test continue on
    /// an already open sign-up page.
    /// </summary>
    static readonly string[] SignUpEmail = { "tap Sign Up", "set txtSignUpEmail ceo@acme.example", "tap Start Free Trail", "answer Proceed", "answer USA" };
    /// <summary>
    /// Steps that fill in and submit the new client's details after sign-up.
    /// </summary>
    static readonly string[] ClientInfo = { "tap Get Started", "set Contact Phone # +1 555 0100", "set Country USA", "set # of users 26 to 50 members", "set Will decide in 3 Months", "tap Submit" };

    /// <summary>
    /// Posts JSON to the backend's us path and blocks on the reply, returning its body; tests use
    /// it to seed accounts and read stored state without the app.
    /// </summary>
    string Post(string name, string json) =>
        Backend.Http.PostAsync(Backend.Url + "us/" + name + "/", new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
    /// <summary>
    /// Login steps for the demo client, which callers extend with steps before or after.
    /// </summary>
    string[] Login(string user, string pwd) => new[] { "set txtClientID demo", "set txtUsername " + user, "set txtPwd " + pwd, "tap Login" };

    [Fact]
    public void PasswordLogin()
    {
        Backend.MarkPaid("demo");
        Start();
        // Each error is answered with OK before the next try, since an open alert holds the
        // screen.
        Assert.Contains("alert \"Welbevik\" \"Invalid username or password.\"", Do(Login("admin", "wrong")));
        Assert.Contains("\"Invalid client id.\"", Do("answer OK", "set txtClientID nope", "tap Login"));
        // Clearing the user name marks it required at once, and tapping Login then raises the
        // all-fields alert.
        Assert.Contains("txtUsername \"\" placeholder=\"Username\" error=\"* Required\"", Do("answer OK", "set txtUsername"));
        Assert.Contains("\"All fields are required\" [Got It]", Do("tap Login"));
        var screen = Do(new[] { "answer Got It" }.Concat(Login("admin", "Admin@123")).ToArray());
        Assert.Contains("== Dashboard ==", screen);
        Assert.Contains("label lblLogedinUserName \"Ada Admin\"", screen);
        Assert.DoesNotContain("-- dialog --", screen);
        // A successful login registers this device under the user.
        Assert.Contains("\"User\":\"admin\"", Backend.Get("stand-in/devices"));
    }

    [Fact]
    public void GoogleSignIn()
    {
        Backend.MarkPaid("demo");
        Start();
        Assert.Contains("prompt \"Sign in\" \"Email of the account\"", Do("tap Sign In with Google"));
        var screen = Do("answer mary@demo.example");
        Assert.Contains("label lblLogedinUserName \"Mary Major\"", screen);
        Assert.Contains("\"Pending Tasks\"", screen);
        // Accounts signed in through Google are not offered a password change.
        Assert.DoesNotContain("Change Password", screen);
        Assert.Contains("\"User\":\"mary@demo.example\"", Backend.Get("stand-in/devices"));
    }

    [Fact]
    public void Office365SignInChoosesAmongClients()
    {
        Backend.MarkPaid("demo");
        // A second client is signed up with a user sharing the same email, so Office 365 sign-in
        // must ask which client to open.
        Post("signup", "{\"username\":\"ceo@other.example\",\"timezone\":\"00:00\",\"region\":\"us\"}");
        Post("saveuserdata", "{\"client\":\"other.example\",\"username\":\"ceo@other.example\",\"userlogin\":\"mary\",\"password\":\"x\",\"email\":\"mary@demo.example\",\"userfullname\":\"Mary Other\",\"active\":\"Yes\"}");
        Start();
        Assert.Contains("actionsheet \"Choose a Client ID\" [demo] [other.example] [Cancel]", Do("tap Sign In with Office 365", "answer mary@demo.example", "answer USA"));
        var screen = Do("answer demo");
        Assert.Contains("== Dashboard ==", screen);
        Assert.Contains("label lblLogedinUserName \"Mary Major\"", screen);
        Assert.DoesNotContain("Change Password", screen);
    }

    [Fact]
    public void RememberMePrefillsTheNextStartAndLogoutWithoutItForgets()
    {
        Backend.MarkPaid("demo");
        Start();
        Do(Login("john", "John@123").Prepend("set \"Remember Me\" on").ToArray());
        Do("tap Logout");
        // A restart shows the remembered client, user and checked box.
        var screen = Start();
        Assert.Contains("txtClientID \"demo\"", screen);
        Assert.Contains("txtUsername \"john\"", screen);
        Assert.Contains("materialcheckbox \"Remember Me\" on", screen);
        // With the box cleared, the next logout empties the fields, and a restart shows no
        // password.
        Do("set \"Remember Me\" off", "tap Login");
        screen = Do("tap Logout");
        Assert.Contains("txtClientID \"\"", screen);
        Assert.Contains("txtPwd \"\"", Start());
    }

    [Fact]
    public void EmailSignUpToTheTemplateLibrary()
    {
        Start();
        // Sign-up checks run in order: empty email, free-mail domain, then an existing account
        // once the region is chosen.
        Assert.Contains("\"Oops! Missing email id.", Do("tap Sign Up", "tap Start Free Trail"));
        Assert.Contains("\"Oops! Not an official email.", Do("answer OK", "set txtSignUpEmail bob@gmail.com", "tap Start Free Trail", "answer Proceed"));
        Assert.Contains("\"Oops! Existing user.", Do("answer OK", "set txtSignUpEmail admin@demo.example", "tap Start Free Trail", "answer Proceed", "answer USA"));
        // The first sign-up step is swapped for OK to close the last alert, since the page is
        // already open.
        Assert.Contains("button \"Get Started\"", Do(SignUpEmail.Skip(1).Prepend("answer OK").ToArray()));
        Assert.Contains("\"Please fill all the details.\"", Do("tap Get Started", "tap Submit"));
        var screen = Do(ClientInfo.Skip(1).Prepend("answer OK").ToArray());
        Assert.Contains("== Add Workflow ==", screen);
        Assert.Contains("label \"Welcome to Welbevik\"", screen);
        Assert.Contains("label lblLogedinUserEmail \"ceo@acme.example\"", screen);
        // Choosing USA stores the new client in the us region.
        Assert.Contains("\\\"us\\\"", Post("validateclientregion", "{\"client\":\"acme.example\"}"));
    }

    [Fact]
    public void AnOfficialAddressHoldingAFreeMailWordIsTaken()
    {
        Start();
        // This address counts as official and goes on to the region choice.
        var screen = Do("tap Sign Up", "set txtSignUpEmail paola@orbit.example", "tap Start Free Trail", "answer Proceed");
        Assert.DoesNotContain("Not an official email", screen);
        Assert.Contains("actionsheet \"Select your region to continue\"", screen);
    }

    [Fact]
    public void GoogleSignUpToTheTemplateLibrary()
    {
        Start();
        var google = new[] { "tap Sign Up with Google", "answer Proceed" };
        // Google sign-up asks for the email by prompt; an existing user and a free-mail address
        // are refused before a new one goes through.
        Assert.Contains("\"Oops! Existing user.", Do(google.Prepend("tap Sign Up").Concat(new[] { "answer mary@demo.example", "answer USA" }).ToArray()));
        Assert.Contains("\"Oops! Not an official email.", Do(google.Prepend("answer OK").Append("answer pat@gmail.com").ToArray()));
        Do(google.Prepend("answer OK").Concat(new[] { "answer pat@newco.example", "answer Asia" }).ToArray());
        var screen = Do(ClientInfo);
        Assert.Contains("== Add Workflow ==", screen);
        Assert.Contains("label lblLogedinUserEmail \"pat@newco.example\"", screen);
        Assert.DoesNotContain("Change Password", screen);
        // Choosing Asia puts the new client in the ap region.
        Assert.Contains("\\\"ap\\\"", Post("validateclientregion", "{\"client\":\"newco.example\"}"));
    }

    [Fact]
    public void ResetForgottenPassword()
    {
        Start();
        // A client ID alone is refused; the final request supplies an email instead of a user
        // name.
        Assert.Contains("\"Please enter required values.\"", Do("tap Forgot Password", "set txtClientID demo", "tap Send"));
        Assert.Contains("\"Invalid client id.\"", Do("answer OK", "set txtClientID nope", "set txtUsername john", "tap Send"));
        Assert.Contains("\"We could not find a user with these details.\"", Do("answer OK", "set txtClientID demo", "set txtUsername nobody", "tap Send"));
        Assert.Contains("\"A password reset message will be sent to your email address.\"", Do("answer OK", "set txtUsername", "set txtEmailID john@demo.example", "tap Send"));
        // After OK, the email field is cleared.
        Assert.Contains("txtEmailID \"\"", Do("answer OK"));
    }

    [Fact]
    public void ChangePassword()
    {
        Backend.MarkPaid("demo");
        Start();
        Do(Login("john", "John@123"));
        Assert.Contains("\"Please enter all required values.\"", Do("tap Change Password", "tap Update New Password"));
        var screen = Do("answer OK", "set txtOldPwd John@12");
        // A wrong current password is flagged as it is typed, and the update button is disabled.
        Assert.Contains("error=\"Not a valid current Password\"", screen);
        Assert.Contains("button \"Update New Password\" disabled", screen);
        Assert.Contains("\"Confirm password doesn't match with new password.\"", Do("set txtOldPwd John@123", "set txtNewPwd New@123", "set txtRetypeNewPwd New@124", "tap Update New Password"));
        // New and retyped passwords must match before the change goes through.
        Assert.Contains("\"Your password has been changed successfully.\"", Do("answer OK", "set txtRetypeNewPwd New@123", "tap Update New Password"));
        Assert.Contains("txtOldPwd \"\" placeholder=\"Current Password\" password", Do("answer OK"));
        // The eye icon shows the field as plain text by dropping its password flag.
        Assert.Contains("txtOldPwd \"\" placeholder=\"Current Password\"\n", Do("tap ic_visibility.png"));
        // The backend now accepts the new password.
        Assert.Contains("success", Post("login", "{\"client\":\"demo\",\"username\":\"john\",\"password\":\"New@123\"}"));
    }

    [Fact]
    public void Logout()
    {
        Backend.MarkPaid("demo");
        Start();
        Do(Login("admin", "Admin@123"));
        Assert.Contains("\"User\":\"admin\"", Backend.Get("stand-in/devices"));
        var screen = Do("tap Logout");
        Assert.Contains("txtClientID \"\" placeholder=\"Client ID\"", screen);
        Assert.Contains("txtPwd \"\"", screen);
        // Logout removes the device registration, and a restart shows the login page again.
        Assert.DoesNotContain("\"User\":\"admin\"", Backend.Get("stand-in/devices"));
        Assert.Contains("button \"Login\"", Start());
    }

    [Fact]
    public void TrialEndedSendsBackToLoginButNotANewSignUp()
    {
        // The demo client is not marked paid here, so its trial has ended.
        Start();
        var screen = Do(Login("john", "John@123").Prepend("set \"Remember Me\" on").ToArray());
        Assert.Contains(Trial, screen);
        Assert.Contains("== (NewLogin) ==", Do("answer OK"));
        // Remember Me still prefills the user after the trial alert.
        Assert.Contains("txtUsername \"john\"", Start());
        Do(SignUpEmail);
        // After sign-up the app runs as the new account, so the earlier user's password is
        // refused, and going to the dashboard raises no trial alert.
        Assert.Contains("error=\"Not a valid current Password\"", Do(ClientInfo.Concat(new[] { "tap Change Password", "set txtOldPwd John@123" }).ToArray()));
        screen = Do("tap Dashboard");
        Assert.Contains("== Dashboard ==", screen);
        Assert.DoesNotContain("-- dialog --", screen);
    }

    [Fact]
    public void PasswordChangedElsewhereLogsOutAtTheDashboard()
    {
        Backend.MarkPaid("demo");
        Start();
        Do(Login("john", "John@123"));
        // A first trip back to the dashboard raises no dialog.
        Assert.DoesNotContain("-- dialog --", Do("tap Workflows List", "tap Dashboard"));
        // The password is changed through the backend, outside the app.
        Post("updatepassword", "{\"client\":\"demo\",\"username\":\"john\",\"password\":\"Other@1\"}");
        // The next return to the dashboard detects the change and shows the alert.
        Assert.Contains(Changed, Do("tap Workflows List", "tap Dashboard"));
        var screen = Do("answer Login");
        Assert.Contains("== (NewLogin) ==", screen);
        Assert.Contains("txtPwd \"\"", screen);
        // Answering Login clears the password and unregisters the device.
        Assert.DoesNotContain("\"User\":\"john\"", Backend.Get("stand-in/devices"));
    }

    [Fact]
    public void Office365RefusalsAndCancel()
    {
        Start();
        // The client does not exist in the Asia region, so that choice is refused.
        Assert.Contains("\"Client not found in specific region.", Do("tap Sign In with Office 365", "answer mary@demo.example", "answer Asia"));
        Assert.Contains("\"Your account has been set to Inactive by your administrator.", Do("answer OK", "tap Sign In with Office 365", "answer sam@demo.example", "answer USA"));
        // An empty answer to the region prompt cancels back to login without a dialog.
        var screen = Do("answer OK", "tap Sign In with Office 365", "answer mary@demo.example", "answer");
        Assert.Contains("== (NewLogin) ==", screen);
        Assert.DoesNotContain("-- dialog --", screen);
    }
}
