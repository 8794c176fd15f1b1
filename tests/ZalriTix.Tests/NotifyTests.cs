/*
 * Raises push notifications, device-token refreshes and QR scans through the phone script for a
 * logged-in manager. Each test checks the screen left behind and the events and device entries the
 * backend stored. A notification or scan naming a record opens it or warns that access is gone,
 * while incomplete ones leave the screen untouched.
 */
using Plugin.FirebasePushNotification;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>Push notifications opened, the device token, QR codes scanned from the menu, user tracking.</summary>
public class NotifyTests : Job
{
    public NotifyTests(Backend backend) : base(backend) { }

    /// <summary>
    /// Shown when a notification or scanned code points at a record the user may not open or that
    /// does not exist.
    /// </summary>
    const string Moved = "The record you are trying to access has moved and you no longer have permission to view this record.";

    void LogInMary()
    {
        Assert.Contains("== Dashboard ==", LogIn("mary@demo.example", "Mary@123"));
    }

    [Fact]
    public void OpenedNotificationReopensTheMainPage()
    {
        LogInMary();
        Assert.Contains("== Table Reports ==", Do("tap Reports"));
        // Opening a full notification returns to the dashboard without a dialog and logs an event
        // whose description joins group, department and record.
        var screen = Do("notify RecID=1001 GroupID=12 ClientID=demo Username=mary@demo.example DeptID=1");
        Assert.Contains("== Dashboard ==", screen);
        Assert.DoesNotContain("-- dialog --", screen);
        Assert.Contains("\"Event\":\"Notification Opened\",\"Desc\":\"Group ID - 12 Dept ID - 1 Record ID - 1001\"", Backend.Get("stand-in/track"));
    }

    [Fact]
    public void NotificationWithoutAccessOrRecordIsRefusedOrIgnored()
    {
        LogInMary();
        var before = Do("tap Reports");
        // Without a group ID, or without a record ID, the notification is ignored and the screen
        // stays identical.
        Assert.Equal(before, Do("notify RecID=1001 ClientID=demo Username=mary@demo.example DeptID=1"));
        Assert.Equal(before, Do("notify GroupID=12 ClientID=demo Username=mary@demo.example DeptID=1"));
        // Record 1002 is outside this user's access, so the current page stays and the moved
        // message appears.
        var screen = Do("notify RecID=1002 GroupID=12 ClientID=demo Username=mary@demo.example DeptID=1");
        Assert.Contains("== Table Reports ==", screen);
        Assert.Contains(Moved, screen);
        // A user name the backend does not know ends in the error alert instead.
        Assert.Contains("alert \"Welbevik\" \"Error Occured,Try again Later. Error Code - 53 \"",
            Do("answer OK", "notify RecID=1001 GroupID=12 ClientID=demo Username=nobody DeptID=1"));
    }

    [Fact]
    public void TokenRefreshRegistersTheDeviceOfALoggedInUserOnly()
    {
        Backend.MarkPaid("demo");
        Start();
        Do("set txtClientID demo", "set txtUsername mary@demo.example", "set txtPwd Mary@123", "set Remember Me on", "tap Login");
        // The plugin's current instance is cast to the test's class so a token refresh can be
        // raised by hand.
        var push = (FirebasePushNotificationStandIn)CrossFirebasePushNotification.Current;
        push.RaiseTokenRefresh("token-of-mary");
        Assert.Contains("== Dashboard ==", Phone.Screen);
        // While the user is signed in, the refreshed token is registered under client, user and
        // platform.
        Assert.Contains("{\"Client\":\"demo\",\"User\":\"mary@demo.example\",\"Id\":\"token-of-mary\",\"OS\":\"Android\"}", Backend.Get("stand-in/devices"));
        // Logged out, the remembered client and user name are kept, but the device is not registered.
        Assert.Contains("txtUsername \"mary@demo.example\"", Do("tap Logout"));
        push.RaiseTokenRefresh("token-after-logout");
        // After logout the login page stays, and the new token is not registered.
        Assert.Contains("== (NewLogin) ==", Phone.Screen);
        Assert.DoesNotContain("token-after-logout", Backend.Get("stand-in/devices"));
    }

    [Fact]
    public void ScannedCodeOpensItsRecord()
    {
        LogInMary();
        Assert.Contains("prompt \"Scan QR Code\" \"Code text\"", Do("tap Scan QR Code"));
        // The link's id 1-1001 opens record 1001 after a toast about the access check.
        var screen = Do("answer https://x.example/r?id=1-1001");
        Assert.Contains("alert \"Toast\" \"Please wait.. Checking access details.\"", screen);
        Assert.Contains("== # 1001 ==", screen);
        Assert.Contains("\"Event\":\"QR Code Scanned\",\"Desc\":\" ID - 1-1001\"", Backend.Get("stand-in/track"));
    }

    [Fact]
    public void ScannedCodeOfANewRequestAnUnknownRecordOrNoLink()
    {
        LogInMary();
        // An id ending in 0 opens a new request page, and an unknown record gives the moved
        // message.
        Assert.Contains("== Initiate ==", Do("tap Scan QR Code", "answer https://x.example/r?id=2-0", "answer OK"));
        Assert.Contains(Moved, Do("back", "tap Scan QR Code", "answer https://x.example/r?id=1-9999"));
        // Plain text with no link is rejected as an invalid code on the dashboard.
        var screen = Do("answer OK", "answer OK", "tap Scan QR Code", "answer 1-1001");
        Assert.Contains("== Dashboard ==", screen);
        Assert.Contains("alert \"Welbevik\" \"Invalid QR Code.\"", screen);
    }

    [Fact]
    public void TrackedEventsReachTheBackend()
    {
        LogInMary();
        Do("tap Reports");
        var events = Backend.Get("stand-in/track");
        // The session ID is the client ID followed directly by the user name.
        Assert.Contains("\"SessionID\":\"demomary@demo.example\",", events);
        Assert.Contains("\"Event\":\"Dashboard Page\"", events);
        Assert.Contains("\"Event\":\"Menu Item \",\"Desc\":\"Reports Clicked\"", events);
        // The tracker flag is shared static configuration, so it is restored in finally and a
        // failing step cannot leave tracking off for later tests.
        Helpers.Config.TrackerEnabled = false;
        try { Do("tap Workflows List"); }
        finally { Helpers.Config.TrackerEnabled = true; }
        Assert.DoesNotContain("Workflows List Clicked", Backend.Get("stand-in/track"));
    }
}
