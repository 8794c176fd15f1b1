/*
 * Drives the sign-up screen, with an email path and a Google path that end in the same session
 * setup. Each path asks the user to accept the terms and rejects domains on a fixed list through
 * ValidateBusinessEmails. It then asks for a region and sends the email and the device's UTC
 * offset to LoginService, turning known reply strings into alerts. Any other reply is treated as
 * login JSON and passed to LoginDetailsInSession. That method copies the account into Preferences,
 * registers the device token and pushes the onboarding page.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using ZXing;

namespace ZalriTix.ViewModels
{
    public class SignupViewModel : BaseViewModel
    {
        /// <summary>
        /// Records sign-up events; the email path passes the typed email as both identifiers, while
        /// LoginDetailsInSession passes the stored user name and client.
        /// </summary>
        private readonly WelbevikTracking tracker;
        /// <summary>
        /// Starts as an empty string, so the Length check in Signup has a value before the user
        /// types anything.
        /// </summary>
        private string _signUpEmail = string.Empty;
        private readonly LoginService loginService;
        private readonly CommonFunctions commFunction;
        /// <summary>
        /// The page's navigation stack, used to pop back to the previous page and to push
        /// onboarding after a successful sign-up.
        /// </summary>
        private readonly INavigation _navigationService;
        public Command BackToLogin { get; }
        public Command TermsCmd { get; }
        public Command PolicyCmd { get; }
        public Command GoogleSignupCommand { get; }
        public Command SignupCommand { get; }
        public string SignUpEmail
        {
            get => _signUpEmail;
            set { _signUpEmail = value; OnPropertyChanged(nameof(SignUpEmail)); }

        }
        /// <summary>
        /// Services are created here rather than passed in, and every command is wired before the
        /// page binds to them.
        /// </summary>
        public SignupViewModel(INavigation nav)
        {
            _navigationService = nav;
            loginService = new LoginService();
            commFunction = new CommonFunctions();
            tracker = new WelbevikTracking();
            SignUpEmail = "";
            // Both sign-up commands do nothing when CommonFunctions reports no connection, and no
            // alert is shown in that case; the second lambda disables them while IsBusy is true.
            SignupCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await Signup();
                }
            }, () => !IsBusy);

            GoogleSignupCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GoogleSignUp();
                }
            }, () => !IsBusy);

            // Pops this page off the stack, returning to whatever page pushed it.
            BackToLogin = new Command(async () =>
            {
                await _navigationService.PopAsync();
            }, () => !IsBusy);

            // Opens the terms page in the platform's preferred browser mode; the policy command
            // below does the same for the privacy page.
            TermsCmd = new Command(async () =>
            {
                await Browser.OpenAsync("https://www.workflow-portal.example/terms-of-service/", BrowserLaunchMode.SystemPreferred);
            });

            PolicyCmd = new Command(async () =>
            {
                await Browser.OpenAsync("https://www.workflow-portal.example/privacy-policy/", BrowserLaunchMode.SystemPreferred);
            });
        }

        /// <summary>
        /// Runs the email sign-up inside one loading dialog: empty check, terms confirmation,
        /// tracking, domain check, region choice, server call, then reply handling. Every early
        /// exit falls through to the end of the using block, which closes the dialog.
        /// </summary>
        private async Task Signup()
        {

            // Set before awaiting the loading dialog, so the commands already report themselves as
            // not executable while the dialog is opening.
            IsBusy = true;
            // Disposing the dialog at the end of the using block closes it on every path,
            // including when the catch below is taken.
            using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Creating account... Please wait..."))
            {
                try
                {
                    IsBusy = true;
                    // An empty email skips every dialog and network call and shows the
                    // missing-email alert instead.
                    if (this.SignUpEmail.Length > 0)
                    {
                        var confirmResult = await MaterialDialog.Instance.ConfirmAsync(message: "You should agree with the Terms & Conditions and Privacy Policy. Accept Terms & Conditions and Privacy Policy by clicking the proceed button below.",
                        title: "Welbevik",
                        confirmingText: "Proceed",
                        dismissiveText: "Cancel");
                        // ConfirmAsync gives a nullable bool, so dismissing the dialog (null) is
                        // handled the same as Cancel (false): nothing further happens.
                        if (confirmResult != null && confirmResult == true)
                        {
                            dialog.MessageText = "Validating... Please Wait...";
                            // Tracking runs before the domain check, so emails that are later
                            // rejected are still recorded.
                            await tracker.Track(SignUpEmail, SignUpEmail, SignUpEmail + " Clicked sign up", "");
                            if (ValidateBusinessEmails(this.SignUpEmail))
                            {
                                // Offers Asia and USA. Cancel, a dismissed sheet (null) or the
                                // empty destruction button all stop the flow without an alert.
                                string regionDecide = await Application.Current.MainPage.DisplayActionSheet(title: "Select your region to continue", cancel: "Cancel", "", "Asia", "USA");
                                if (!string.IsNullOrEmpty(regionDecide) && regionDecide.ToLower() != "cancel")
                                {
                                    // Only "USA" maps to "us"; every other accepted choice, which
                                    // here can only be "Asia", maps to "ap".
                                    string strRegion = (regionDecide.ToLower() == "usa") ? "us" : "ap";
                                    // The regional configuration is stored globally in
                                    // App.Appconfig before the server call, and it stays in place
                                    // even if sign-up then fails.
                                    App.Appconfig = commFunction.SetRegionalInfo(strRegion);
                                    dialog.MessageText = "Creating Welbevik Account... Please Wait...";
                                    // BaseUtcOffset ignores daylight saving. A TimeSpan of +5:30
                                    // prints "05:30:00", which splits into three parts, and the
                                    // first two give "05:30". A negative offset prints "-05:00:00"
                                    // and gives "-05:00".
                                    var strTz = TimeZoneInfo.Local.BaseUtcOffset.ToString().Split(':').ToArray();
                                    var strTimeZone = string.Join(":", strTz.Take(2).ToArray());
                                    string retData = await this.loginService.SignUp(SignUpEmail, strTimeZone, strRegion);
                                    // Replies are matched exactly and case-sensitively against
                                    // fixed strings; any reply that matches none of them falls to
                                    // the final else and is parsed as JSON.
                                    if (retData == "tz error")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Error while creating your account.",
                                                    title: "Welbevik Alert",
                                                    acceptButtonText: "OK");

                                    }
                                    else if (retData == "tz error")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Invalid Timezone.",
                                                    title: "Welbevik Alert",
                                                    acceptButtonText: "OK");

                                    }
                                    else if (retData == "exist")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Oops! Existing user. Hmmm, either you really love us or you forgot that you already signed up with us. We’ll assume the former and send you some love back. Select the Forgot your password option in the Login screen and get your login back.",
                                                   title: "Welbevik Alert",
                                                   acceptButtonText: "OK");
                                    }
                                    else if (retData == "invalid email")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Oops! Unrecognizable email id. You got us! Our advanced AI-based system was unable to decipher the data you entered as an email id. Can you go easy on us and fill in something that is simpler?",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");
                                    }
                                    else if (retData == "login error")
                                    {
                                        // This reply text tells the user the account exists and
                                        // that credentials were emailed, so no session is set up.
                                        await MaterialDialog.Instance.AlertAsync("Your Welbevik account has been created and the login credentials are sent to your given email id. Use these credentials to login to Welbevik.",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");
                                    }
                                    else
                                    {
                                        // Marks the session as a fresh sign-up before the login
                                        // data is stored; "No" records that this was not a Google
                                        // sign-up.
                                        Preferences.Set("IsNewSignup", "true");
                                        await LoginDetailsInSession(retData, "No");
                                    }
                                }
                            }
                            else
                            {
                                await MaterialDialog.Instance.AlertAsync("Oops! Not an official email. Ok, here is a secret - At this point, we are not geared to handle traffic from the million web-based email engines like gmail.com, yahoo.com and the like. So, please give your business email and we’ll get you signed up in a jiffy!",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");
                            }
                        }
                    }
                    else
                    {
                        await MaterialDialog.Instance.AlertAsync("Oops! Missing email id.We really need your email id to send you some cool stuff, like your login credentials and a secret password.",
                                  title: "Welbevik Alert",
                                  acceptButtonText: "OK");

                    }
                    IsBusy = false;
                }
                catch (Exception)
                {

                    // Any exception in the flow is swallowed here, so the user sees only the
                    // loading dialog closing.
                    IsBusy = false;
                }
            }
            IsBusy = false;

        }

        /// <summary>
        /// Turns a server login reply into a local session. It expects a JSON object whose "Table",
        /// "Table1" and "Table2" arrays each have a first row with the columns read below. If a
        /// column or table is missing, an exception is thrown and the empty catch ends the method
        /// silently, after some Preferences may already have been written.
        /// </summary>
        private async Task LoginDetailsInSession(string data, string IsGoogle)
        {
            IsBusy = true;
            try
            {
                if (data != null)
                {
                    // The reply string is parsed as one JSON object, and "Table" row 0 carries
                    // both the status in "Column1" and the user fields.
                    JObject jo1 = JObject.Parse(data.ToString());
                    JToken node1 = jo1["Table"];
                    string strLoginValidation = node1[0]["Column1"].ToString();
                    // The status comparison ignores case; any other Column1 text is shown to the
                    // user as the alert message.
                    if (strLoginValidation.ToLower() == "success")
                    {
                        JToken node3 = jo1["Table1"];
                        JToken node4 = jo1["Table2"];
                        Preferences.Set("UserName", node1[0]["User_Name"].ToString());
                        Preferences.Set("UserFullName", node1[0]["User_Full_Name"].ToString());
                        // An "Admin" value of "true" (in any case) stores the role "Admin" in
                        // place of the "Roles" column.
                        if (node1[0]["Admin"].ToString().ToLower() == "true")
                        {
                            Preferences.Set("Role", "Admin");
                        }
                        else
                        {
                            Preferences.Set("Role", node1[0]["Roles"].ToString());
                        }
                        Preferences.Set("Level", node1[0]["LEVEL"].ToString());
                        Preferences.Set("Client", node1[0]["Client_ID"].ToString());
                        Preferences.Set("MyPhoto", node1[0]["Photo"].ToString());
                        Preferences.Set("Owner", node1[0]["Workflow_Owner"].ToString());
                        Preferences.Set("Workflows", node1[0]["Workflow_Count"].ToString());
                        Preferences.Set("UserWorkflows", node1[0]["User_Workflow_Count"].ToString());
                        Preferences.Set("Format", node1[0]["Date_Format"].ToString());
                        Preferences.Set("UserMailID", node1[0]["Email_ID"].ToString());
                        // Clears any group selection left over from an earlier session.
                        Preferences.Set("GroupID", null);
                        Preferences.Set("IsLoggedIn", true);
                        Preferences.Set("IsGoogle", IsGoogle);
                        Preferences.Set("IsMicrosoft", "No");
                        // "Table1" row 0 supplies upload size, trial flag and time zone name;
                        // "Table2" row 0 supplies the EncDec setting and key.
                        Preferences.Set("MaxFileUploadSize", node3[0]["File_Size"].ToString());
                        Preferences.Set("TrailFlag", node3[0]["Trail_Flag"].ToString());
                        Preferences.Set("TimeZoneName", node3[0]["Time_Zone_Name"].ToString());
                        Preferences.Set("EncDec", node4[0]["EncDec"].ToString());
                        Preferences.Set("EncDecKey", node4[0]["Encryption_Key"].ToString());
                        // New sign-ups never start with Remember Me, and the stored password is
                        // overwritten with an empty string so no earlier credentials remain.
                        Preferences.Set("RememberMe", false);
                        await SecureStorage.SetAsync("Password", string.Empty);
                        // These values are read back from Preferences with empty-string defaults.
                        // A missing FCM token therefore comes back as "" rather than null and
                        // still passes the check below.
                        string strClient = Preferences.Get("Client", string.Empty);
                        string strUserName = Preferences.Get("UserName", string.Empty);
                        string strToken = Preferences.Get("FCMToken", string.Empty);
                        string strOs = Device.RuntimePlatform.ToString();
                        if (strClient != null && strUserName != null && strToken != null)
                        {
                            await this.loginService.RegisterDevice(strClient, strUserName, strToken, strOs);
                        }
                        await tracker.Track(strUserName, strClient, strUserName + " sign up process completed", "Is Google user " + IsGoogle);
                        // Only the success branch navigates, pushing onboarding on top of the
                        // sign-up page.
                        await _navigationService.PushAsync(new NewOnboarding());
                    }
                    else
                    {
                        await MaterialDialog.Instance.AlertAsync(strLoginValidation,
                                  title: "Welbevik Alert",
                                  acceptButtonText: "OK");
                    }
                }
                else
                {
                    // A null reply is reported as a connection problem.
                    await MaterialDialog.Instance.AlertAsync("Unable to login to Welbevik. Please check your internet connection and try again.",
                                  title: "Welbevik Alert",
                                  acceptButtonText: "OK");
                }
            }
            catch (Exception)
            {
            }
            // Runs after both normal completion and a swallowed exception, because the catch above
            // is empty.
            IsBusy = false;
        }

        public bool ValidateBusinessEmails(string strEmail)
        {
            try
            {
                // With no '@', LastIndexOf gives -1, so the +1 makes the whole string act as the
                // domain.
                string strDomain = strEmail.Substring(strEmail.LastIndexOf('@') + 1).ToLower();
                if (strDomain.Contains("zoho") || strDomain.Contains("yandex") || strDomain.Contains("yahoo") || strDomain.Contains("runbox") || strDomain.Contains("rediff") || strDomain.Contains("rackspace") || strDomain.Contains("protonmail") || strDomain.Contains("outlook.com") || strDomain.Contains("mail.ru") || strDomain.Contains("mail.com") || strDomain.Contains("lycos") || strDomain.Contains("icloud") || strDomain.Contains("gmx") || strDomain.Contains("gmail") || strDomain.Contains("fastmail") || strDomain.Contains("aol"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a null email, counts as a valid business email, and the
                // caller goes on to the server call.
                return true;
            }
        }
        /// <summary>
        /// Same flow as Signup, except the email comes from a Google login instead of the text box.
        /// A null Google profile ends the flow with no alert.
        /// </summary>
        private async Task GoogleSignUp()
        {
            using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Creating Welbevik account... Please wait..."))
            {
                try
                {
                    // Unlike Signup, IsBusy is set only after the loading dialog is open, and no
                    // trailing reset follows the using block.
                    IsBusy = true;
                    var confirmResult = await MaterialDialog.Instance.ConfirmAsync(message: "You should agree with the Terms & Conditions and Privacy Policy. Accept Terms & Conditions and Privacy Policy by clicking the proceed button below.",
                            title: "Welbevik",
                            confirmingText: "Proceed",
                            dismissiveText: "Cancel");
                    if (confirmResult != null && confirmResult == true)
                    {
                        var google = new GoogleService();
                        await tracker.Track("", "", "Clicked google signup", "");
                        // The authenticator returns an access token, which GoogleService exchanges
                        // for the user's profile.
                        var accessToken = await commFunction.WelbevikAuthenticator("Google");
                        var googleDetails = await google.GetGoogleUserDetails(accessToken);
                        if (googleDetails != null)
                        {
                            // Copies the Google email into the bound property, so the email field
                            // shows it and the domain check runs on it.
                            this.SignUpEmail = googleDetails.Email.ToString();
                            if (ValidateBusinessEmails(this.SignUpEmail))
                            {
                                string regionDecide = await Application.Current.MainPage.DisplayActionSheet(title: "Select your region to continue", cancel: "Cancel", "", "Asia", "USA");
                                if (!string.IsNullOrEmpty(regionDecide) && regionDecide.ToLower() != "cancel")
                                {
                                    string strRegion = (regionDecide.ToLower() == "usa") ? "us" : "ap";
                                    App.Appconfig = commFunction.SetRegionalInfo(strRegion);
                                    // Set here before the server call, so the flag is already
                                    // "true" even when one of the alert branches below is taken.
                                    Preferences.Set("IsNewSignup", "true");
                                    var strTz = TimeZoneInfo.Local.BaseUtcOffset.ToString().Split(':').ToArray();
                                    var strTimeZone = string.Join(":", strTz.Take(2).ToArray());
                                    // Sends the Google email with the same offset and region
                                    // values as the email path.
                                    string retData = await this.loginService.GoogleSignUp(googleDetails.Email, strTimeZone, strRegion);
                                    if (retData == "tz error")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Error while creating your account.",
                                               title: "Welbevik Alert",
                                               acceptButtonText: "OK");

                                    }
                                    else if (retData == "tz error")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Invalid Timezone.",
                                                   title: "Welbevik Alert",
                                                   acceptButtonText: "OK");

                                    }
                                    else if (retData == "exists")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Oops! Existing user. Hmmm, either you really love us or you forgot that you already signed up with us. We’ll assume the former and send you some love back. Select the Forgot your password option in the Login screen and get your login back.",
                                                   title: "Welbevik Alert",
                                                   acceptButtonText: "OK");

                                    }
                                    else if (retData == "invalid email")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Oops! Unrecognizable email id. You got us! Our advanced AI-based system was unable to decipher the data you entered as an email id. Can you go easy on us and fill in something that is simpler?",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");

                                    }
                                    else if (retData == "login error")
                                    {
                                        await MaterialDialog.Instance.AlertAsync("Your Welbevik account has been created and the login credentials are sent to your given email id. Use these credentials to login to Welbevik.",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");

                                    }
                                    else
                                    {
                                        Preferences.Set("IsNewSignup", "true");
                                        // "Yes" marks the stored session as a Google sign-up.
                                        await LoginDetailsInSession(retData, "Yes");
                                    }
                                }
                            }
                            else
                            {
                                await MaterialDialog.Instance.AlertAsync("Oops! Not an official email. Ok, here is a secret - At this point, we are not geared to handle traffic from the million web-based email engines like gmail.com, yahoo.com and the like. So, please give your business email and we’ll get you signed up in a jiffy!",
                                                  title: "Welbevik Alert",
                                                  acceptButtonText: "OK");

                            }
                        }
                    }
                    IsBusy = false;
                }
                catch (Exception)
                {
                    IsBusy = false;
                }
            }
        }
    }

}
