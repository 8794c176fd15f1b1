/*
 * Loads the user list for the stored user name and client and exposes it, with active-user and
 * licensed-user counts, for binding on a users page. The constructor reads those values and the
 * Google and Microsoft flags from Preferences, then builds the commands. Nothing loads until
 * ListAllUserCmd runs, and it only runs when CommonFunctions reports a connection. GetAllUsersList
 * fills UsersList and UserListCache with the same parsed instances, and the Office 365 and Google
 * add commands hand UserListCache to NewAddUser.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalriTix.Interfaces;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.Models;

namespace ZalriTix.ViewModels
{
    public class UsersListViewModel : BaseViewModel
    {
        WelbevikTracking tracker;
        CommonFunctions commFunction;
        WelbevikService welbevikService;
        GoogleService gService;
        IUserDetails servUsers;
        /// <summary>
        /// A plain list holding the same items as UsersList after a load. It raises no change
        /// notifications and is the list the Office 365 and Google add pages receive.
        /// </summary>
        public List<UsersListModel> UserListCache { get; set; }
        public Command AddNewUserCmd { get; set; }
        public Command AddOffice365UserCmd { get; set; }
        public Command AddGoogleUserCmd { get; set; }
        public Command ListAllUserCmd { get; set; }
        public string Username { get; set; }
        public string Client { get; set; }

        private ObservableCollection<UsersListModel> usersList;
        public ObservableCollection<UsersListModel> UsersList
        {
            get
            {
                return usersList;
            }
            set
            {
                usersList = value;
                OnPropertyChanged("UsersList");
            }
        }

        private string _searchText;
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        private string _licensedUsers;
        public string LicensedUsers
        {
            get
            {
                return _licensedUsers;
            }
            set
            {
                _licensedUsers = value;
                OnPropertyChanged("LicensedUsers");
            }
        }

        private string _activeUsers;
        public string ActiveUsers
        {
            get
            {
                return _activeUsers;
            }
            set
            {
                _activeUsers = value;
                OnPropertyChanged("ActiveUsers");
            }
        }

        /// <summary>
        /// Expression-bodied, so every read builds a new two-item array.
        /// </summary>
        public MaterialMenuItem[] Actions =>
           new[] {
                 new MaterialMenuItem { Text = "Reset Password" },
                 new MaterialMenuItem { Text = "Update Status" }
                };

        private bool isGoogle;
        public bool IsGoogle
        {
            get
            {
                return isGoogle;
            }
            set
            {
                isGoogle = value;
                OnPropertyChanged("IsGoogle");
            }
        }

        private bool isMicrosoft;
        public bool IsMicrosoft
        {
            get
            {
                return isMicrosoft;
            }
            set
            {
                isMicrosoft = value;
                OnPropertyChanged("IsMicrosoft");
            }
        }
        public UsersListViewModel()
        {
            welbevikService = new WelbevikService();
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();
            servUsers = new UserDetails();
            gService = new GoogleService();
            Username = Preferences.Get("UserName", string.Empty);
            Client = Preferences.Get("Client", string.Empty);
            UsersList = new ObservableCollection<UsersListModel>();
            UserListCache = new List<UsersListModel>();
            // Stored values are lowercased before comparing, so "Yes", "YES" and "yes" all set the
            // flag. A missing key falls back to "No", which leaves it false.
            IsGoogle = Preferences.Get("IsGoogle", "No").ToLower() == "yes";
            IsMicrosoft = Preferences.Get("IsMicrosoft", "No").ToLower() == "yes";
            // The plain add passes no list and both flags false. The Office 365 and Google
            // commands pass UserListCache with the first or second flag set, so NewAddUser gets
            // whatever the last load left there, which is empty before any load.
            AddNewUserCmd = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new NewAddUser(null, false, false));
            });
            AddOffice365UserCmd = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new NewAddUser(UserListCache, true, false));
            });
            AddGoogleUserCmd = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new NewAddUser(UserListCache, false, true));
            });
            ListAllUserCmd = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GetAllUsersList();
                }
            });
        }

        private async Task GetAllUsersList()
        {
            try
            {
                // Returns at once if anything has already set IsBusy, so repeated taps do not
                // stack requests.
                if (IsBusy)
                {
                    return;
                }
                using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting users list... Please wait..."))
                {
                    IsBusy = true;
                    dynamic obj_users = await servUsers.GetAllUsersList(Username, Client);

                    // The service result is dynamic, so it is turned into text and parsed again.
                    // User rows come under "Table" and a single counter row under "Table1".
                    JObject resTableUsers = JObject.Parse(obj_users.ToString());
                    JToken objUsers = resTableUsers["Table"];
                    JToken objCounters = resTableUsers["Table1"];
                    // With NullValueHandling.Ignore, model properties keep their defaults where
                    // the JSON holds nulls.
                    List<UsersListModel> objAllUsers = JsonConvert.DeserializeObject<List<UsersListModel>>(objUsers.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    // Both collections are cleared before the refill so a reload replaces the
                    // items instead of appending. An exception after this point leaves only what
                    // was added before it.
                    UsersList.Clear();
                    UserListCache.Clear();
                    foreach (UsersListModel usr in objAllUsers)
                    {
                        // Photo?.Length is null when Photo is null, and null > 0 is false, so a
                        // missing or empty photo shows the icon.
                        if (usr.Photo?.Length > 0)
                        {
                            usr.IsUserPicVisible = true;
                            usr.IsUserIconVisible = false;
                        }
                        else
                        {
                            usr.IsUserPicVisible = false;
                            usr.IsUserIconVisible = true;
                        }
                        // The match is exact and case-sensitive: only "Yes" gives green, while
                        // "yes", "No" or null give red.
                        usr.ActiveStatusTextColor = usr.Is_Active == "Yes" ? Color.Green : Color.Red;
                        UsersList.Add(usr);
                        UserListCache.Add(usr);
                    }
                    // Reads the first counter row. If "Table1" is absent, the null concatenates as
                    // empty and the text is just " Active Users".
                    ActiveUsers = (objCounters != null ? objCounters[0]["Active_Users"].ToString() : null) + " Active Users";
                    LicensedUsers = (objCounters != null ? objCounters[0]["Max_Users"].ToString() : null) + " User License";
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed with no message. Only the busy flag is reset, so the next
                // load can run.
                IsBusy = false;
            }
        }
    }
}
