/*
 * Drives the app's side menu and version check. The constructor reads client, user name and app
 * version, then on a background thread checks connectivity. When online it posts Init to the main
 * thread. Init builds the menu for the stored role: nine items for admin, six otherwise. It drops
 * Change Password for Google or Microsoft sign-ins, then calls GetLatestVersion. That method asks
 * a platform service for the published version and offers to open the store page when it differs.
 * InfoCmd opens the app details page behind an IsBusy guard.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Views;
using DLToolkit.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZalriTix.ViewModels
{
    public class ZalriTixMasterMasterViewModel : BaseViewModel
    {
        public ObservableCollection<ZalriTixMasterMenuItem> menuItems;
        private string appVersion;
        private readonly CommonFunctions commFunction;
        private string pendingCount;
        public WelbevikTracking tracker;
        private readonly NavigationService navi;
        public string Username { get; set; }
        public string Client { get; set; }
        /// <summary>
        /// The can-execute delegate reads IsBusy when the command evaluates it.
        /// </summary>
        public Command InfoCmd { get; private set; }

        public ObservableCollection<ZalriTixMasterMenuItem> MenuItems
        {
            get => menuItems;
            set
            {
                menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        public string PendingCount
        {
            get => pendingCount;
            set
            {
                pendingCount = value;
                OnPropertyChanged(nameof(PendingCount));
            }
        }

        public string AppVersion
        {
            get => appVersion;
            set
            {
                appVersion = value;
                OnPropertyChanged(nameof(AppVersion));
            }
        }

        /// <summary>
        /// With no connection at start-up, Init never runs, so MenuItems stays null and no version
        /// check happens.
        /// </summary>
        public ZalriTixMasterMasterViewModel()
        {
            this.commFunction = new CommonFunctions();
            this.navi = new NavigationService();
            AppVersion = "zalritixs version " + AppInfo.VersionString;
            Client = Preferences.Get("Client", string.Empty);
            Username = Preferences.Get("UserName", string.Empty);
            Task.Run(() =>
            {
                if (commFunction.DoIHaveInternet())
                {
                        Init();
                }
            });
            InfoCmd = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await NavigateToInfo();
                }
            },()=>!IsBusy);
        }

        /// <summary>
        /// IsBusy is held for two seconds after navigating so that rapid repeated taps push only
        /// one details page.
        /// </summary>
        private async Task NavigateToInfo()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            navi.NavigateToNavPage(new AppDetails());
            await Task.Delay(2000);
            IsBusy = false;
        }
        /// <summary>
        /// Ids are positions within each list and differ by role; for example Reports is 4 for
        /// admin and 3 for other users.
        /// </summary>
        private void Init()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The role is compared case-insensitively, so "Admin" and "ADMIN" both get the
                // admin menu.
                var strRole = Preferences.Get("Role", string.Empty);
                if (strRole.ToLower() == "admin")
                {
                    MenuItems = new ObservableCollection<ZalriTixMasterMenuItem>(new[]
                   {
                    new ZalriTixMasterMenuItem
                        {Id = 0, Title = "Dashboard", Icon = "\uf566", Subtitle = PendingCount, TargetType = typeof(DashboardNew)},
                    new ZalriTixMasterMenuItem {Id = 1, Title = "Workflows List", Icon = "\uf542",Subtitle="", TargetType =
                        typeof(Workflows)},
                    new ZalriTixMasterMenuItem {Id = 2, Title = "Add Workflow", Icon = "\uf55b",Subtitle="", TargetType =
                        typeof(NewAddWorkflow)},
                    new ZalriTixMasterMenuItem {Id = 3, Title = "Scan QR Code", Icon = "\uf029",Subtitle="", TargetType =
                        typeof(Workflows)},
                    new ZalriTixMasterMenuItem {Id = 4, Title = "Reports", Icon = "\uf1fe",Subtitle="", TargetType =
                        typeof(AllReports)},
                    new ZalriTixMasterMenuItem {Id = 5, Title = "Users", Icon = "\uf509",Subtitle="", TargetType =
                        typeof(NewUsersList)},
                    new ZalriTixMasterMenuItem {Id = 6, Title = "Roles", Icon = "\uf507",Subtitle="", TargetType =
                        typeof(RolesList)},
                    new ZalriTixMasterMenuItem {Id = 7, Title = "Change Password", Icon = "\uf084", Subtitle="",TargetType =
                        typeof(NewChangePwd)},
                    new ZalriTixMasterMenuItem {Id = 8, Title = "Logout", Icon = "\uf2f5", Subtitle="" } }
                       );
                }
                else
                {
                    MenuItems = new ObservableCollection<ZalriTixMasterMenuItem>(new[]
                     {
                              new ZalriTixMasterMenuItem
                         {Id = 0, Title = "Dashboard", Icon = "\uf566", Subtitle = PendingCount, TargetType = typeof(DashboardNew)},
                     new ZalriTixMasterMenuItem {Id = 1, Title = "Workflows List", Icon = "\uf542",Subtitle="", TargetType =
                         typeof(Workflows)},
                     new ZalriTixMasterMenuItem {Id = 2, Title = "Scan QR Code", Icon = "\uf029",Subtitle="", TargetType =
                         typeof(Workflows)},
                     new ZalriTixMasterMenuItem {Id = 3, Title = "Reports", Icon = "\uf1fe",Subtitle="", TargetType =
                         typeof(AllReports)},
                     new ZalriTixMasterMenuItem {Id = 4, Title = "Change Password", Icon = "\uf084", Subtitle="",TargetType =
                         typeof(NewChangePwd)},
                     new ZalriTixMasterMenuItem {Id = 5, Title = "Logout", Icon = "\uf2f5", Subtitle="" } }
                    );
                }

                // Any stored value other than "No" for either flag counts as an external sign-in,
                // and a missing key defaults to "No".
                if (Preferences.Get("IsGoogle", "No") != "No" || Preferences.Get("IsMicrosoft", "No") != "No")
                {
                    // Single requires exactly one item titled change password; both role lists
                    // contain one.
                    MenuItems.Remove(MenuItems.Where(i => i.Title.ToLower() == "change password").Single());
                }
                GetLatestVersion();
            });
        }
        /// <summary>
        /// Asks the ILatestVersion platform service for the published version number and prompts
        /// the user to update when it differs from the installed one.
        /// </summary>
        public void GetLatestVersion()
        {
            try
            {
                Device.BeginInvokeOnMainThread
                (
                    async () =>
                    {
                        var ils = DependencyService.Get<ILatestVersion>();
                        var strVersion = await ils.GetLatestVersionNumber();


                        // An empty reply and the literal "error" are treated as no information,
                        // and nothing is shown.
                        if (strVersion.Length > 0 && strVersion != "error")
                        {
                            // This is an exact string comparison, not a version ordering.
                            // Installed "1.2" against published "1.2.0" prompts, and so does a
                            // published version older than the installed one.
                            if (AppInfo.VersionString != strVersion.ToString())
                            {
                                if (await Application.Current.MainPage
                                    .DisplayAlert("New Version",
                                        "There is a new version of Zalritix available. Would you like to update now?",
                                        "Yes", "Remind me later"))
                                {
                                    var uri = "";
                                    // Only iOS and Android get a store link; on any other platform
                                    // uri stays empty.
                                    switch (Device.RuntimePlatform)
                                    {
                                        case (Device.iOS):
                                            uri = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
                                            break;
                                        case (Device.Android):
                                            uri = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
                                            break;
                                    }

                                    await Launcher.OpenAsync(new Uri(uri));
                                }
                            }
                        }
                    }
                );
            }
            catch (Exception es)
            {
            }
        }

    }
}
