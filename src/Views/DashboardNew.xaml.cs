/*
 * Drives the dashboard page. On every appearance after the first it refreshes the view model. It
 * then checks, on a background task, whether the trial has expired and, for some accounts, whether
 * the stored password is still accepted. If either check fails, the user is sent to a fresh login
 * page and their server-side details are cleared. Dialogs and page swaps are pushed back onto the
 * main thread. List taps open record details, and a flag blocks overlapping taps.
 */
using System;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using XF.Material.Forms.UI.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardNew : ContentPage
    {
        /// <summary>
        /// Also serves as the page's BindingContext, assigned once in the constructor.
        /// </summary>
        private readonly DashboardNewViewModel viewModel;
        private readonly CommonFunctions commFunctions;
        private readonly PendingTaskService serv;
        private readonly NavigationService navi;
        private readonly EncripDecrip crypt;
        /// <summary>
        /// Holds the service's text result, compared case-insensitively against "true"; starts as
        /// "false".
        /// </summary>
        public string IstrialExpired;
        /// <summary>
        /// Stays false until the first OnAppearing runs, so the first appearance skips the refresh.
        /// </summary>
        private bool isNotFirstAppearing;
        /// <summary>
        /// True while a tap is being processed; the finally block in the tap handler clears it.
        /// </summary>
        private bool isItemTapHandling;
        private string isAdmin;
        /// <summary>
        /// Raises PropertyChanged so bindings update when CheckUserPwd sets it from the server
        /// response.
        /// </summary>
        public string IsAdmin
        {
            get => isAdmin;
            set
            {
                isAdmin = value;
                OnPropertyChanged(nameof(IsAdmin));
            }
        }
        #region Constructor  
        public DashboardNew()
        {
            IstrialExpired = "false";
            InitializeComponent();
            serv = new PendingTaskService();
            commFunctions = new CommonFunctions();
            navi = new NavigationService();
            crypt = new EncripDecrip();
            IsAdmin = "false";
            BindingContext = viewModel = new DashboardNewViewModel(new DashboardService());
        }

        #endregion Constructor

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The refresh runs only when the page is shown again and the command reports it can
            // execute.
            if (viewModel != null && isNotFirstAppearing)
            {
                if (viewModel.RefreshCommand.CanExecute(null))
                {
                    viewModel.RefreshCommand.Execute(null);
                }
            }

            if (!isNotFirstAppearing)
            {
                isNotFirstAppearing = true;
            }
            // Not awaited, so OnAppearing returns at once while the internet check and server
            // calls run off the UI thread.
            Task.Run(() =>
            {
                if (commFunctions.DoIHaveInternet())
                {
                    CheckExpiry();
                    // The password check runs only if all four preferences keep their defaults;
                    // for example, IsGoogle set to "Yes" skips it.
                    if (Preferences.Get("IsGoogle", "No").ToLower() == "no"
                        && Preferences.Get("IsMicrosoft", "No").ToLower() == "no"
                        && Preferences.Get("IsNewSignup", "false") == "false"
                        && Preferences.Get("IsAdminByepass", "false") == "false")
                    {
                        CheckUserPwd();
                    }
                }
            });
        }

        private void CheckExpiry()
        {
            try
            {
                // New signups skip the expiry check entirely.
                if (Preferences.Get("IsNewSignup", "false") == "false")
                {
                    // Runs on the main thread because it may show a dialog and replace MainPage.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Blocks until the service answers, so IstrialExpired is current before
                        // the comparison below.
                        GetTrialStatus();
                        if ((IstrialExpired).ToString().ToLower() == "true")
                        {
                            // These values are captured before ClearAppData runs and are passed to
                            // ClearUserDetailsInDB afterwards.
                            string strUser = Preferences.Get("UserName", string.Empty);
                            string strClient = Preferences.Get("Client", string.Empty);
                            string strDeviceID = Preferences.Get("FCMToken", string.Empty);

                            commFunctions.ClearAppData();
                            Preferences.Set("IsLoggedIn", false);
                            await MaterialDialog.Instance.AlertAsync("Oops! Your trial period has ended." +
                                "We hope you were able to validate how Welbevik can automate and benefit your business." +
                                "Contact us at support@helpdesk.example if you are ready to sign up to a paid plan.", "Welbevik Alert", "OK");
                            // Replaces the whole navigation stack with a new login page once the
                            // dialog is dismissed.
                            Application.Current.MainPage = new NavigationPage(new NewLogin());

                            await serv.ClearUserDetailsInDB(strUser, strClient, strDeviceID);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// Wait blocks the caller until the service call finishes. Any failure is caught here,
        /// leaving IstrialExpired unchanged.
        /// </summary>
        public void GetTrialStatus()
        {
            try
            {
                Task.Run(async () =>
                {
                    IstrialExpired = await serv.GetTrialStatus(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty));
                    // Stored so later reads of the preference see the latest server result.
                    Preferences.Set("IstrialExpired", IstrialExpired);
                }).Wait();
            }
            catch (Exception ex)
            {
            }
            finally
            {
            }
        }

        private void CheckUserPwd()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A missing password becomes an empty string and is encrypted before it is
                    // sent.
                    string strPwd = await SecureStorage.GetAsync("Password") ?? string.Empty;
                    string strRole = Preferences.Get("Role", string.Empty);
                    LoggedInUserDetails loginResponse = await serv.GetUserPwdStatus(crypt.EncString(strPwd), Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty));
                    IsAdmin = loginResponse.Admin;

                    // A status of "2" forces a re-login with an explanatory dialog.
                    if (loginResponse?.Status == "2")
                    {
                        await MaterialDialog.Instance.AlertAsync("Looks like your password has been changed. Please login with your new password.", "Welbevik Alert", "Login");
                        Application.Current.MainPage = new NavigationPage(new NewLogin());

                        await serv.ClearUserDetailsInDB(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), Preferences.Get("FCMToken", string.Empty));
                    }

                    else if (IsAdmin.ToLower() == "true" && strRole.ToLower() == "admin")
                    {
                        //Do nothing
                    }
                    else if (IsAdmin.ToLower() == "true" || strRole.ToLower() == "admin")
                    {
                        // This runs when exactly one of the server flag and the stored role says
                        // admin, such as server "true" with role "user". The user is then logged
                        // out without a dialog. When both agree on admin, the user stays on the
                        // page.
                        Application.Current.MainPage = new NavigationPage(new NewLogin());

                        await serv.ClearUserDetailsInDB(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), Preferences.Get("FCMToken", string.Empty));
                    }
                });
            }
            catch (Exception ex)
            {
            }
            finally
            {
            }
        }

        private async void FlowListView_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Ignores taps while the view model is busy or a previous tap is still being
                // handled.
                if (viewModel.IsBusy || isItemTapHandling)
                {
                    return;
                }
                isItemTapHandling = true;
                ((ListView)sender).SelectedItem = null;
                // A non-matching item returns early; the finally block still resets the tap flag.
                PendingTasksList item = e.Item as PendingTasksList;

                if (item == null)
                {
                    return;
                }
                else if (string.IsNullOrEmpty(item.Group_Name))
                {
                    // An item with no group name gets an alert instead of navigation.
                    await MaterialDialog.Instance.AlertAsync("The form you are trying to access is no longer available in this group as this form has already been approved or rejected.", "Welbevik Alert", "OK");
                }
                else
                {
                    // The title is prefixed with "# ", so record 42 gets the title "# 42".
                    navi.NavigateToRecDetailsPage(new RecordDetails(item.Dept_Name, item.GROUP_ID, item.Record_ID, item.Dept_ID) { Title = "# " + item.Record_ID });
                    // Keeps the tap flag set for two seconds after navigation starts, so repeated
                    // taps during the transition are dropped.
                    await Task.Delay(2000);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the flag on every path, including early returns and exceptions.
                isItemTapHandling = false;
            }
        }
    }
}
