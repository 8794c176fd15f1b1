/*
 * Backs a page that creates an app user, either typed in with a password or picked from an Office
 * 365 or Google directory listing. The constructor picks one of these three modes and then, in the
 * background, loads the directory users (minus those already in the passed list) and after that
 * the roles list. One command opens a multi-choice role dialog whose picks become a comma-joined
 * UserRole. The other validates the fields, maps role names to IDs and sends the user to the
 * user-details service, popping the page on success. IsBusy is shared state: the loaders and the
 * save set it, and the role picker and save do nothing while it is set.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class AddNewUserViewModel : BaseViewModel
    {
        /// <summary>
        /// These helpers are created by the constructor itself; only the navigation object is
        /// passed in.
        /// </summary>
        readonly WelbevikTracking tracker;
        readonly CommonFunctions commfns;
        readonly IUserDetails servUsers;
        readonly IMSOfficeAuth welbevikServ;
        readonly GoogleService gService;
        readonly INavigation navigationService;
        string name;
        string userEmail;
        string userLoginID;
        string userPassword;
        string userRole;
        string userSelectedRole;
        bool userStatus;
        bool sendWelcomeMail;
        bool isUsernameReadonly;
        bool isPwdVisible;
        bool isMicrosoftAcc;
        bool isGoogleAcc;
        string selectedMSUser;
        /// <summary>
        /// Set just before GetGoogleUsers calls itself, so the second pass skips the token branch
        /// and goes on to parse the reply.
        /// </summary>
        bool gUsersRetried;
        List<UserRolesListModel> rolesList;
        ObservableCollection<MSUsers> msUsers;
        ObservableCollection<GUsers> gUsernames;
        /// <summary>
        /// Users already known to the app, used to drop directory entries whose address equals an
        /// Email_ID here; may be null, which only the Microsoft loader checks for.
        /// </summary>
        List<UsersListModel> ExistingUsersList { get; set; }
        /// <summary>
        /// Both come from Preferences ("UserName" and "Client") and go with every service call;
        /// Client is also the domain in the Google users URL.
        /// </summary>
        public string LoggedInUsername { get; set; }
        public string Client { get; set; }
        public Command OpenRolesPopupCommand { get; set; }
        public Command SaveUserCommand { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public string UserEmail
        {
            get => userEmail;
            set
            {
                userEmail = value;
                OnPropertyChanged("UserEmail");
            }
        }
        public string UserLoginID
        {
            get => userLoginID;
            set
            {
                userLoginID = value;
                OnPropertyChanged("UserLoginID");
            }
        }
        public string UserPassword
        {
            get => userPassword;
            set
            {
                userPassword = value;
                OnPropertyChanged("UserPassword");
            }
        }
        /// <summary>
        /// Holds the comma-joined role names picked in the popup, such as "Admin,Agent"; it starts
        /// as the placeholder "Choose a Role", which the save rejects case-insensitively.
        /// </summary>
        public string UserRole
        {
            get => userRole;
            set
            {
                userRole = value;
                OnPropertyChanged("UserRole");
            }
        }
        public bool UserStatus
        {
            get => userStatus;
            set
            {
                userStatus = value;
                OnPropertyChanged("UserStatus");
            }
        }
        public List<UserRolesListModel> RolesList
        {
            get => rolesList;
            set
            {
                rolesList = value;
                OnPropertyChanged(nameof(RolesList));
            }
        }
        public string UserSelectedRole
        {
            get => userSelectedRole;
            set
            {
                userSelectedRole = value;
                OnPropertyChanged(nameof(UserSelectedRole));
            }
        }
        public bool SendWelcomeMail
        {
            get => sendWelcomeMail;
            set
            {
                sendWelcomeMail = value;
                OnPropertyChanged("SendWelcomeMail");
            }
        }
        public bool IsUsernameReadonly
        {
            get => isUsernameReadonly;
            set
            {
                isUsernameReadonly = value;
                OnPropertyChanged(nameof(IsUsernameReadonly));
            }
        }
        public bool IsPwdVisible
        {
            get => isPwdVisible;
            set
            {
                isPwdVisible = value;
                OnPropertyChanged(nameof(IsPwdVisible));
            }
        }
        public bool IsMicrosoftAcc
        {
            get => isMicrosoftAcc;
            set
            {
                isMicrosoftAcc = value;
                OnPropertyChanged(nameof(IsMicrosoftAcc));
            }
        }
        public ObservableCollection<MSUsers> MsUsers
        {
            get => msUsers;
            set
            {
                msUsers = value;
                OnPropertyChanged(nameof(MsUsers));
            }
        }
        public string SelectedMSUser
        {
            get => selectedMSUser;
            set
            {
                selectedMSUser = value;
                OnPropertyChanged(nameof(SelectedMSUser));
            }
        }
        public bool IsGoogleAcc
        {
            get => isGoogleAcc;
            set
            {
                isGoogleAcc = value;
                OnPropertyChanged(nameof(IsGoogleAcc));
            }
        }
        public ObservableCollection<GUsers> GUsernames
        {
            get => gUsernames;
            set
            {
                gUsernames = value;
                OnPropertyChanged(nameof(GUsernames));
            }
        }

        /// <summary>
        /// IsMicrosoft wins when both flags are true, exactly one of the three mode properties ends
        /// up true, and the password field shows only in the plain mode.
        /// </summary>
        public AddNewUserViewModel(List<UsersListModel> users, INavigation Nav, bool IsMicrosoft = false, bool IsGoogle = false)
        {
            tracker = new WelbevikTracking();
            commfns = new CommonFunctions();
            servUsers = new UserDetails();
            welbevikServ = new WelbevikService();
            gService = new GoogleService();
            MsUsers = new ObservableCollection<MSUsers>();
            GUsernames = new ObservableCollection<GUsers>();
            navigationService = Nav;
            UserStatus = true;
            SendWelcomeMail = false;
            ExistingUsersList = users;
            UserRole = "Choose a Role";

            LoggedInUsername = Preferences.Get("UserName", string.Empty);
            Client = Preferences.Get("Client", string.Empty);
            if (IsMicrosoft)
            {
                IsPwdVisible = IsGoogleAcc = false;
                IsMicrosoftAcc = true;
            }
            else if (IsGoogle)
            {
                IsPwdVisible = IsMicrosoftAcc = false;
                IsGoogleAcc = true;
            }
            else
            {
                IsMicrosoftAcc = IsGoogleAcc = false;
                IsPwdVisible = true;
            }
            // Fire-and-forget: the directory list loads first and the roles second, so RolesList
            // stays null until both finish; while it is null, the loops over it in ButtonClicked
            // and SaveUserDetails throw into their catch blocks.
            _ = Task.Run(async () =>
              {
                  if (IsMicrosoftAcc)
                  {
                      await GetOffice365UsersList();
                  }
                  else if (IsGoogle)
                  {
                      await GetGoogleUsers();
                  }
                  await GetAllRolesList();
              });

            OpenRolesPopupCommand = new Command(ButtonClicked);

            SaveUserCommand = new Command(async () =>
            {
                await SaveUserDetails();
            });
        }

        async Task SaveUserDetails()
        {
            try
            {
                // Without internet, or while another operation holds IsBusy, the command returns
                // without any message.
                if (commfns.DoIHaveInternet() && !IsBusy)
                {
                    IsBusy = true;
                    bool hasValidPassword = false, isValidEmail = false;
                    // Directory accounts skip the password and format checks; otherwise the
                    // password only has to be non-empty, and the email must match
                    // Config.EmailRegex within 250 ms, a timeout throwing into the outer catch.
                    if (IsMicrosoftAcc || IsGoogleAcc)
                    {
                        hasValidPassword = isValidEmail = true;
                    }
                    else
                    {
                        hasValidPassword = UserPassword != null && UserPassword.Length > 0;
                        isValidEmail = Regex.IsMatch(UserEmail ?? "", Config.EmailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                    }
                    // The four text fields must be non-empty and a real role chosen; this runs
                    // before the format check, so the mandatory-fields alert takes precedence over
                    // the invalid-email one.
                    if (Name?.Length > 0 && UserEmail?.Length > 0 && UserLoginID?.Length > 0
                        && hasValidPassword
                        && UserRole != null && UserRole?.Length > 0 && UserRole?.ToLower() != "choose a role")
                    {
                        if (isValidEmail)
                        {
                            using (await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.LoadingDialogAsync("Adding new user... Please wait..."))
                            {
                                IsBusy = true;
                                string activeStatus = UserStatus ? "Yes" : "No";
                                string isSendMail = SendWelcomeMail ? "Yes" : "No";
                                // Each RolesList entry whose Roles text is one of the picked names
                                // adds "ID|!", then the last two characters are cut: "Admin,Agent"
                                // with IDs 3 and 7 gives "3|!7|!", then "3|!7". If no name
                                // matches, rolesID is empty, Substring throws and the outer catch
                                // only clears IsBusy.
                                var isSelectedRoles = userRole?.Replace("CHOOSE A ROLE", "").Split(',');
                                string rolesID = string.Empty;
                                foreach (var roles in RolesList)
                                {
                                    if (isSelectedRoles.Contains(roles.Roles))
                                    {
                                        rolesID += roles.ID + "|!";

                                    }
                                }
                                rolesID = rolesID.Substring(0, rolesID.Length - 2);
                                // Only the login ID is trimmed; the reply is cast to string and
                                // logged through the tracker with the login ID before it is
                                // inspected.
                                var strData = (string)await servUsers.SaveUserDetails(LoggedInUsername, Client, Name, UserEmail, UserLoginID.Trim(), UserPassword, isSendMail, activeStatus, rolesID,"nongoogle");
                                await tracker.Track(LoggedInUsername, Client, "New user added", UserLoginID + " User Added. Status - " + strData);
                                // Compared case-insensitively: "success" confirms and leaves the
                                // page, "error" shows a fixed code 103, and any other text is
                                // shown to the user as is.
                                if (strData.ToLower() == "success")
                                {
                                    await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync("New user created successfully.", "Welbevik Alert", "OK");
                                    await navigationService.PopAsync();
                                }
                                else if (strData.ToLower() == "error")
                                {
                                    await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync("OOPS!... Not able to create new user. Error code - 103", "Welbevik Alert", "OK");
                                }
                                else
                                {
                                    await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync(strData, "Welbevik Alert", "OK");
                                }
                                IsBusy = false;
                            }
                        }
                        else
                        {
                            await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync("Please enter valid email", "Welbevik Alert", "OK");
                        }
                    }
                    else
                    {
                        await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync("Please fill all mandatory fields.", "Welbevik Alert", "OK");
                    }
                    // Also reached after the validation alerts, so those paths release the busy
                    // guard as well.
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A failure to show the loading dialog is ignored, so the roles still load without a
        /// spinner; the result replaces RolesList as a whole.
        /// </summary>
        async Task GetAllRolesList()
        {
            IMaterialModalPage dialog = null;
            try
            {
                try
                {
                    dialog = await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.LoadingDialogAsync("Getting roles list... Please wait...");
                }
                catch (Exception ex) { }
                IsBusy = true;
                RolesList = await servUsers.GetAllRolesList(LoggedInUsername, Client);
                IsBusy = false;
                // If GetAllRolesList throws, the outer catch clears IsBusy and dismisses the
                // dialog.
                if(dialog!=null)
                {
                    await dialog.DismissAsync();
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                if (dialog != null)
                {
                    // Dismissal errors here are swallowed; IsBusy has already been cleared.
                    try { await dialog.DismissAsync(); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// The sender must be the ExtendedButton bound to the command; its ClassId carries earlier
        /// role names separated by '~' or ',', turned into preselected indexes. With ClassId
        /// "Admin~Agent" and roles [Agent, Admin, Viewer] the indexes are [1, 0]; a name not in the
        /// list gives -1 from IndexOf.
        /// </summary>
        private async void ButtonClicked(object sender)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                var btn = sender as ExtendedButton;
                var BindableData = new List<string>();
                string[] selectedRoles = btn.ClassId?.Replace('~', ',').Split(',');
                foreach (var item in RolesList)
                {
                    BindableData.Add(item.Roles);
                }
                int[] indexArray =new int[0];
                if(selectedRoles != null)
                {
                    indexArray = new int[selectedRoles.Count()];
                    for (int i = 0; i < selectedRoles.Length; i++)
                    {
                        indexArray[i]= BindableData.IndexOf(selectedRoles[i].Trim());
                    }
                }
                // A null result (dialog cancelled) or an empty one leaves UserRole and the button
                // text unchanged.
                int[] userselection = await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance
                    .SelectChoicesAsync("Select a Role", BindableData, indexArray);

                if (userselection != null)
                {
                    if (userselection.Length != 0)
                    {
                        string selectedValue = "";
                        for (int i = 0; i < userselection.Length; i++)
                        {
                            // Chosen indexes are turned back into names in the order returned, so
                            // [1, 0] gives "Admin,Agent", which becomes UserRole, UserSelectedRole
                            // and the button text.
                            selectedValue += (i == 0 ? "" : ",") + BindableData[userselection[i]].ToString();
                        }
                        UserRole = UserSelectedRole = selectedValue;
                        btn.Text = UserRole;
                    }
                }                
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The stored token is read by blocking on .Result; the reply is parsed as a JSON object
        /// and only its "value" array is turned into MSUsers, skipping null members.
        /// </summary>
        async Task GetOffice365UsersList()
        {
            try
            {
                IsBusy = true;
                string AuthToken = commfns.GetLocalSecureDataAsync("MSAuthToken").Result.ToString();
                    object Strdata = await welbevikServ.GetAllOffice365Users(AuthToken);
                    List<MSUsers> resultdata =JsonConvert.DeserializeObject<List<MSUsers>>(JObject.Parse(Strdata.ToString())["value"].ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                
                if (resultdata != null)
                    {
                        if(ExistingUsersList!=null)
                        {
                            // Join uses the default string comparer, so a directory user is
                            // dropped only when UserPrincipalName equals an existing Email_ID
                            // exactly, case included.
                            var AlreadyExists =resultdata.Join(ExistingUsersList, u => u.UserPrincipalName, e => e.Email_ID, (u, e) => u).ToList();
                            resultdata = resultdata.Except(AlreadyExists).ToList();
                        }
                        // Remaining users are appended to MsUsers rather than replacing it.
                        foreach (var item in resultdata)
                        {
                            MsUsers.Add(item);
                        }
                    }
                    IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// GetGUsers returns either the users JSON or the text "unauthorized"; any exception,
        /// including a null reply reaching the bracket wrap, ends in the empty catch with
        /// GUsernames unchanged.
        /// </summary>
        async Task GetGoogleUsers()
        {
            try
            {
                var uri = await gService.GetGUsers(GenerateGUsersURI());
                if (uri == "unauthorized" && !gUsersRetried)
                {
                    // On an unauthorized reply a token is fetched silently and the profile
                    // checked: the part of the profile email after '@' must equal the stored
                    // Client and the whole email the stored user name, both case-insensitive. If
                    // any step fails, the method ends without retrying and the list stays empty.
                    var AuthToken = await welbevikServ.GetTokenSilent("Google");
                    if(!string.IsNullOrEmpty(AuthToken))
                    {
                        GoogleService gservice = new GoogleService();
                        var userWithPRofile = await gservice.GetGoogleUserDetails(AuthToken);
                        if(userWithPRofile!=null)
                        {
                            var LocalClientName = Preferences.Get("Client", string.Empty);
                            var localLoggedUser = Preferences.Get("UserName", string.Empty);
                            var gmailClient = userWithPRofile?.Email?.Split('@')[1].ToString();
                            if(LocalClientName.ToLower()== gmailClient.ToLower())
                            {
                                if(localLoggedUser.ToLower()== userWithPRofile?.Email.ToLower())
                                {
                                    // The token is stored JSON-serialized, which is why
                                    // GenerateGUsersURI strips double quotes when reading it back.
                                    commfns.SaveLocalSecureData("Google", JsonConvert.SerializeObject(AuthToken));
                                    // The retry reads the token just stored. It is made only once,
                                    // so a second "unauthorized" reply leaves the list empty.
                                    gUsersRetried = true;
                                    await GetGoogleUsers();
                                    return;
                                }
                            }
                            
                        }
                    }
                }
                else if (uri != null)
                {
                    // The reply is one JSON object; wrapping it in brackets lets it deserialize as
                    // a one-element list whose first item's Users are taken.
                    var data = "[" + uri.ToString() + "]";
                    var resultdata = JsonConvert.DeserializeObject<List<GUsersList>>(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })[0].Users.ToList();
                    if (resultdata != null)
                    {

                        // Same exact-match filter as the Microsoft path, on PrimaryEmail;
                        // ExistingUsersList is not null-checked here, so a null list makes Join
                        // throw into the empty catch.
                        var AlreadyExists = resultdata.Join(ExistingUsersList, u => u.PrimaryEmail, e => e.Email_ID, (u, e) => u).ToList();
                        resultdata = resultdata.Except(AlreadyExists).ToList();

                        foreach (var item in resultdata)
                        {
                            GUsernames.Add(item);
                        }
                    }
                }
            }            
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds Config.GUserUrl + "?alt=json&amp;domain=" + Client + "&amp;access_token=" + token
        /// from the stored Google token, with its quotes removed; any exception gives "", which is
        /// then passed to GetGUsers as is.
        /// </summary>
        public string GenerateGUsersURI()
        {
            try
            {
                string AuthToken = commfns.GetLocalSecureDataAsync("Google").Result.ToString().Replace("\"", "");

                string dynamicUri = Config.GUserUrl + "?alt=json" +
                    "&domain=" + Client +
                    "&access_token=" + AuthToken;
                // This second Replace also removes double quotes coming from Client or the
                // configured URL.
                return dynamicUri.Replace("\"", "");
            }
            catch (Exception ex)
            {
                return "";
            }
        }

    }
}
