/*
 * Drives the login screen: it restores saved client, user name and password, validates input,
 * resolves the client's regional endpoint, signs in by password, Google or Microsoft, and stores
 * the returned session details in Preferences before swapping the main page. Password, Google and
 * Microsoft paths all end in LoginToWelbevik, which calls LoginDetailsInSession to parse the
 * server's tabular JSON. IsBusy is shared by every path as a re-entry guard, and several methods
 * clear it in finally blocks, including methods called by others that set it. Errors are caught
 * and mostly dropped without a message.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using XF.Material.Forms.UI.Dialogs;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ZalriTix.ViewModels
{
    /// <summary>
    /// Bound view model whose three text properties and RememberMe raise change notifications so
    /// the login form stays in sync.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields start as empty strings rather than null, so the trim checks in Login see
        /// an empty form until the constructor loads Preferences.
        /// </summary>
        private string clientname = "";
        private string username = "";
        private string pwd = "";
        private readonly LoginService loginService;


        /// <summary>
        /// Must be assigned by the page before ForgotPwdCommand or SignupCommand run, since both
        /// push pages through it.
        /// </summary>
        public INavigation NavService { get; set; }
        public Command LoginCommand { get; }
        public Command SignupCommand { get; }
        public Command ForgotPwdCommand { get; }
        public Command GoogleLoginCommand { get; }
        public Command MSOLoginCommand { get; }

        public string Clientname
        {
            get
            {
                return clientname;
            }
            set
            {
                clientname = value;
                OnPropertyChanged("Clientname");
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
                OnPropertyChanged("Username");
            }
        }

        public string Pwd
        {
            get
            {
                return pwd;
            }
            set
            {
                pwd = value;
                OnPropertyChanged("Pwd");
            }
        }

        private readonly WelbevikTracking tracker;
        bool rememberMe;
        private readonly CommonFunctions commFunction;
        private readonly WelbevikService welbevikService;

        public bool RememberMe
        {
            get { return rememberMe; }
            set
            {
                rememberMe = value;
                OnPropertyChanged("RememberMe");
            }
        }


        public LoginViewModel()
        {
            loginService = new LoginService();
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();
            welbevikService = new WelbevikService();

            // RememberMe is read before the password load starts, because LoadSavedPasswordAsync
            // only fills Pwd when it is already true.
            RememberMe = Preferences.Get("RememberMe", false);
            // Pwd is cleared first so the loader's empty-password check passes; the load is not
            // awaited, so the saved password may appear after construction, and a password typed
            // in the meantime is kept.
            Pwd = string.Empty;
            _ = LoadSavedPasswordAsync();
            Clientname = Preferences.Get("Client", string.Empty);
            Username = Preferences.Get("UserName", string.Empty);

            // CanExecute returns false while IsBusy is set; Login also checks IsBusy itself.
            LoginCommand = new Command(async () => await Login(), () => !IsBusy);

            // With no connection the command does nothing and shows no message.
            GoogleLoginCommand = new Command(() =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    AuthLogin("Google");
                }
            });

            MSOLoginCommand = new Command(() =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    AuthLogin("Microsoft");
                }
            });

            ForgotPwdCommand = new Command(() => NavService.PushAsync(new NewForgotPwd()), () => !IsBusy);
            SignupCommand = new Command(() => NavService.PushAsync(new NewSignUp()), () => !IsBusy);

            // Runs on a thread-pool thread with the user name and client just read from
            // Preferences, so the constructor does not wait for the tracking call.
            Task.Run(async () => { await tracker.Track(Username, Clientname, "Login", "Landed in Login page."); });
        }


        /// <summary>
        /// Checks the three fields in order (user name, client, password) and shows the same alert
        /// for whichever is empty first; a null field gives a null length, and null &gt; 0 is
        /// false, so null is treated like blank.
        /// </summary>
        async Task Login()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The loading dialog stays up for the whole check and login and is dismissed when
                // the using block disposes it.
                using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Logging In... Please wait.."))
                {
                    if (Username?.ToString().Trim().Length > 0)
                    {
                        if (Clientname?.ToString().Trim().Length > 0)
                        {
                            if (Pwd?.ToString().Trim().Length > 0)
                            {
                                if (commFunction.DoIHaveInternet())
                                {
                                    // Stores the string "true" when the lower-cased user name
                                    // contains the marker text, otherwise "false", before the
                                    // login call.
                                    var IsAdmin = Username.ToLower().Contains("admin1#") ? "true" : "false";
                                    Preferences.Set("IsAdminByepass", IsAdmin);
                                    await LoginToWelbevik("Login", Clientname, Username, Pwd);
                                }
                            }
                            else
                                await MaterialDialog.Instance.AlertAsync(message: "All fields are required", title: "Welbevik Alert", acceptButtonText: "Got It");
                        }
                        else
                            await MaterialDialog.Instance.AlertAsync(message: "All fields are required", title: "Welbevik Alert", acceptButtonText: "Got It");
                    }
                    else
                        await MaterialDialog.Instance.AlertAsync(message: "All fields are required", title: "Welbevik Alert", acceptButtonText: "Got It");
                };
                // Reset here and again in LoginToWelbevik's finally; the catch also resets it so a
                // thrown error cannot leave the form locked.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Resolves the client's region, applies its configuration, then runs the login call chosen
        /// by strType; strPwd is only used for the "Login" type.
        /// </summary>
        private async Task LoginToWelbevik(string strType, string strClient, string strUsername, string strPwd = null)
        {
            try
            {
                var apiURL = await loginService.ValidateClientRegion(strClient);
                // A null result, null URL or empty URL all fall to the "Empty region" branch
                // below.
                if (apiURL?.URL?.Length > 0)
                {
                    // Compared after lower-casing, so "Not Exists" in any case means the client id
                    // is unknown.
                    if (apiURL?.URL?.ToLower() == "not exists")
                    {
                        await MaterialDialog.Instance.AlertAsync(title: "Welbevik Alert", message: "Invalid client id.", acceptButtonText: "OK");
                    }
                    else
                    {
                        // The regional configuration is replaced before any login request in this
                        // branch.
                        App.Appconfig = commFunction.SetRegionalInfo(apiURL.URL);

                        if (strType == "Login")
                        {
                            var LoginResult = await loginService.WelbevikLogin(strUsername, strPwd, strClient);
                            await LoginDetailsInSession(LoginResult);
                        }
                        else if (strType == "Google")
                        {
                            var LoginResult = await loginService.GoogleLogin(strUsername, strClient);
                            await LoginDetailsInSession(LoginResult, "Yes");
                        }
                        else
                        {
                            var LoginResult = await loginService.GoogleLogin(strUsername, strClient);
                            await LoginDetailsInSession(LoginResult, "No", "Yes");
                        }

                        // Tracking runs after the session is handled, so a failed login is tracked
                        // the same way as a successful one.
                        await tracker.Track(strUsername, strClient, strType, "");
                    }
                }
                else
                {
                    await tracker.Track(strUsername, strClient, strType, "Empty region");
                    await MaterialDialog.Instance.AlertAsync(title: "Welbevik Alert", message: "Unable to login to Welbevik. Please check your client id and try again. ", acceptButtonText: "OK");
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Clears IsBusy for callers too, so AuthLogin and RefreshUserDataAsync are no
                // longer marked busy once this returns.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Expects a JSON object whose "Table" array has a status row in Column1, with "Table1" and
        /// "Table2" holding settings; only "success" (any case) stores the session.
        /// </summary>
        private async Task LoginDetailsInSession(string data, string IsGoogle = "No", string IsMicrosoft = "No")
        {
            try
            {
                if (data != null)
                {
                    // Non-JSON text from the server is shown to the user as the alert message.
                    if (ValidateJSON(data.ToString()))
                    {
                        JObject json = JObject.Parse(data.ToString());
                        JToken jUserInfo = json["Table"];
                        var resultsStatus = jUserInfo[0]["Column1"];
                        // Any other status value, for example an error text in Column1, is shown
                        // as the alert message.
                        if (resultsStatus.ToString().ToLower() == "success")
                        {
                            JToken jsonInfo = json["Table1"];
                            JToken jEnvInfo = json["Table2"];
                            JToken jLogo = json["Table3"];

                            Preferences.Set("UserName", jUserInfo[0]["User_Name"].ToString());
                            Preferences.Set("UserFullName", jUserInfo[0]["User_Full_Name"].ToString());
                            // Only this flag decides the "Admin" role; otherwise the role text
                            // comes from the Roles column.
                            if (jUserInfo[0]["Admin"].ToString().ToLower() == "true")
                            {
                                Preferences.Set("Role", "Admin");
                                Preferences.Set("IsAdmin", "true");
                            }
                            else
                            {
                                Preferences.Set("Role", jUserInfo[0]["Roles"].ToString());
                            }

                            Preferences.Set("Level", jUserInfo[0]["LEVEL"].ToString());
                            Preferences.Set("Client", jUserInfo[0]["Client_ID"].ToString());
                            Preferences.Set("MyPhoto", jUserInfo[0]["Photo"].ToString());
                            Preferences.Set("Owner", jUserInfo[0]["Workflow_Owner"].ToString());
                            Preferences.Set("Workflows", jUserInfo[0]["Workflow_Count"].ToString());
                            Preferences.Set("UserWorkflows", jUserInfo[0]["User_Workflow_Count"].ToString());
                            Preferences.Set("Format", jUserInfo[0]["Date_Format"].ToString());
                            Preferences.Set("UserMailID", jUserInfo[0]["Email_ID"].ToString());
                            Preferences.Set("IsNewSignup", "false");
                            Preferences.Set("GroupID", (string)null);
                            Preferences.Set("IsLoggedIn", true);
                            // Records which sign-in path was used as "Yes"/"No" strings, one of
                            // the two at most set to "Yes" by the callers.
                            Preferences.Set("IsGoogle", IsGoogle);
                            Preferences.Set("IsMicrosoft", IsMicrosoft);
                            Preferences.Set("MaxFileUploadSize", jsonInfo[0]["File_Size"].ToString());
                            Preferences.Set("TrailFlag", jsonInfo[0]["Trail_Flag"].ToString());
                            Preferences.Set("TimeZoneName", jsonInfo[0]["Time_Zone_Name"].ToString());
                            Preferences.Set("EncDec", jEnvInfo[0]["EncDec"].ToString());
                            Preferences.Set("EncDecKey", jEnvInfo[0]["Encryption_Key"].ToString());

                            // The password is stored even when RememberMe is false; the RememberMe
                            // flag saved here decides whether the constructor refills it next
                            // time.
                            Preferences.Set("RememberMe", RememberMe);
                            await SavePasswordAsync(Pwd);

                            // Client and user name are read back from the values just stored from
                            // the server response, not from the form fields.
                            string strClient = Preferences.Get("Client", string.Empty);
                            string strUserName = Preferences.Get("UserName", string.Empty);
                            string strFCMToken = Preferences.Get("FCMToken", string.Empty);
                            // The master page replaces the login page before device registration,
                            // so registration runs after the user already sees the app.
                            Application.Current.MainPage = new NavigationPage(new ZalriTixMaster());
                            
                            // Preferences.Get returns the empty-string default for missing keys,
                            // so these checks pass and registration runs even when no FCM token
                            // has been stored.
                            if (strClient != null && strUserName != null && strFCMToken != null)
                            await loginService.RegisterDevice(strClient, strUserName, strFCMToken, Device.RuntimePlatform.ToString());
                        }
                        else
                            await MaterialDialog.Instance.AlertAsync(resultsStatus.ToString(), "Welbevik", "OK");
                    }
                    else
                        await MaterialDialog.Instance.AlertAsync(data.ToString(), "Welbevik", "OK");
                }
                else
                    await MaterialDialog.Instance.AlertAsync("Unable to login to Welbevik. Please check your internet connection and try again.", "Welbevik Alert", "OK");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts an OAuth-style sign-in for "Google" or "Microsoft" and returns at once; the real
        /// work is posted to the main thread.
        /// </summary>
        private void AuthLogin(string scheme)
        {
            if (IsBusy)
                return;

            // Set before posting; only the inner finally clears it after the posted work ends,
            // while the outer catch only covers a failure to post.
            IsBusy = true;

            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                    using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Verifying your account... Please wait..."))
                    {
                        // An empty or null token ends the flow quietly, with no alert.
                        var TokenSilent = await welbevikService.GetTokenSilent(scheme);
                        if (!string.IsNullOrEmpty(TokenSilent))
                        {
                            // The token string is JSON-serialized before storage, so it is saved
                            // with surrounding quotes under the scheme name as key.
                            commFunction.SaveLocalSecureData(scheme, JsonConvert.SerializeObject(TokenSilent));
                            if (scheme.ToLower() == "google")
                            {
                                GoogleService objGSService = new GoogleService();
                                var gsUser = await objGSService.GetGoogleUserDetails(TokenSilent);
                                if (gsUser != null)
                                {
                                    // The text after the first '@' of the account email is used as
                                    // the client id for the login.
                                    var GCompanyID = gsUser.Email.Split('@')[1].ToString();  
                                        await LoginToWelbevik("Google", GCompanyID, gsUser.Email);

                                        var gDet = await objGSService.GetGoogleUserDetailsByEmail(TokenSilent, gsUser.Email);
                                        // Stores the IsAdmin value as text, or null when the
                                        // lookup returns nothing.
                                        commFunction.SaveLocalSecureData("GoogleUserType", (gDet == null) ? null : gDet.IsAdmin.ToString());
                                }
                            }
                            else if (scheme.ToLower() == "microsoft")
                            {
                                // ConfigureAwait(false) lets the rest of this block resume on any
                                // thread rather than the main thread.
                                await RefreshUserDataAsync(TokenSilent).ConfigureAwait(false);
                            }
                            // Drops the local reference to the token once it has been stored and
                            // used.
                            TokenSilent = null;
                        }
                    };
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the Microsoft account email, asks for a region, looks up the client ids for that
        /// email and logs in with the chosen one.
        /// </summary>
        public async Task RefreshUserDataAsync(string token)
        {
            IsBusy = true;
            try
            {
                var response = await welbevikService.GetMSUserData(token);
                if (response != null)
                {
                    JObject resultObj = (JObject)JObject.Parse(response.ToString());

                    string strUserEmail = resultObj["userPrincipalName"].ToString();
                    string strDisplayName = resultObj["displayName"].ToString();

                    // Pressing Cancel returns "Cancel" and dismissing returns null; both stop the
                    // flow.
                    var selAction = await Application.Current.MainPage.DisplayActionSheet("Select your region to continue", "Cancel", "", new[] { "Asia", "USA" });
                    if (!string.IsNullOrEmpty(selAction) && selAction.ToLower() != "cancel")
                    {
                        // "USA" maps to region code "us"; any other choice, that is "Asia", maps
                        // to "ap".
                        string strRegion = (selAction.ToLower() == "usa") ? "us" : "ap";
                        App.Appconfig = commFunction.SetRegionalInfo(strRegion);
                        var results = await loginService.GetMSUserClientID(strUserEmail);
                        // The literal text "error" from the lookup is treated as a failure and
                        // ends the flow silently.
                        if (results != null && results.ToString().ToLower() != "error")
                        {
                            JObject resultJsonObj = JObject.Parse(results.ToString());
                            JToken jsonInfo = resultJsonObj["Table"];
                            List<string> lstClientIds = new List<string>();
                            string strStatus = jsonInfo[0]["Column1"].ToString();

                            // Status comes only from the first row; the three named statuses each
                            // show their own alert, and anything else is taken as a list of client
                            // rows.
                            if (strStatus.ToLower() == "inactive")
                                await MaterialDialog.Instance.AlertAsync("Your account has been set to Inactive by your administrator. Please contact your admin and try to login again.", "Welbevik", "OK");
                            else if (strStatus.ToLower() == "error")
                                await MaterialDialog.Instance.AlertAsync("Unable to login to Welbevik. Please check your internet connection and try again.", "Welbevik", "OK");
                            else if (strStatus.ToLower() == "not exists")
                                await MaterialDialog.Instance.AlertAsync("Client not found in specific region. Please signup with your microsotft account or contact support(at)evtador.com.", "Welbevik", "OK");
                            else
                            {
                                // Collects every non-empty Client_ID across all rows, e.g. rows
                                // "A", "", "B" give the list A, B.
                                for (var p = 0; p < jsonInfo.Count(); p++)
                                {
                                    if (!string.IsNullOrEmpty(jsonInfo[p]["Client_ID"].ToString()))
                                        lstClientIds.Add(jsonInfo[p]["Client_ID"].ToString());
                                }
                                string strClient = string.Empty;
                                // With exactly one id no prompt is shown; with zero or several the
                                // sheet is shown, and with zero it offers only Cancel.
                                if (lstClientIds.Count == 1)
                                {
                                    strClient = lstClientIds[0];
                                }
                                else
                                {
                                    strClient = await Application.Current.MainPage.DisplayActionSheet("Choose a Client ID", "Cancel", null, lstClientIds.ToArray());
                                }

                                // Tracked before the cancel check, so a cancelled choice is still
                                // recorded.
                                await tracker.Track(strUserEmail, strClient, "MS user trying to login", strStatus);

                                if (!string.IsNullOrEmpty(strClient) && strClient.ToLower() != "cancel")
                                {
                                    await LoginToWelbevik("Microsoft", strClient, strUserEmail);
                                    // The Microsoft token is saved only after the login attempt
                                    // has run for a chosen client.
                                    commFunction.SaveLocalSecureData("MSAuthToken", token);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Reached after the catch as well, so the busy flag is cleared even when parsing or a
            // call throws.
            IsBusy = false;
        }

        /// <summary>
        /// Reads the password from SecureStorage; a value left in plain Preferences is moved into
        /// SecureStorage and the Preferences copy deleted, so later loads find it only in secure
        /// storage.
        /// </summary>
        private async Task LoadSavedPasswordAsync()
        {
            try
            {
                var saved = await SecureStorage.GetAsync("Password");
                if (saved == null && Preferences.ContainsKey("Password"))
                {
                    saved = Preferences.Get("Password", string.Empty);
                    await SecureStorage.SetAsync("Password", saved ?? string.Empty);
                    Preferences.Remove("Password");
                }
                // Fills Pwd only when RememberMe is on and the user has not typed a password while
                // this ran.
                if (RememberMe && !string.IsNullOrEmpty(saved) && string.IsNullOrEmpty(Pwd))
                    Pwd = saved;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null becomes an empty string before storing, and any leftover Preferences copy is
        /// removed; storage errors are ignored.
        /// </summary>
        private async Task SavePasswordAsync(string password)
        {
            try
            {
                await SecureStorage.SetAsync("Password", password ?? string.Empty);
                Preferences.Remove("Password");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true for any parseable JSON value, not only objects; only reader errors map to
        /// false, and other exceptions reach the caller.
        /// </summary>
        public bool ValidateJSON(string s)
        {
            try
            {
                JToken.Parse(s);
                return true;
            }
            catch (JsonReaderException ex)
            {
                return false;
            }
        }
    }
}
