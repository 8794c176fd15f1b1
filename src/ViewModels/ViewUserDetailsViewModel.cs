/*
 * Backs a screen that shows one user's details and lets the logged-in user change that user's
 * roles, switch their access on or off, and reset their password. The constructor copies fields
 * from the passed UsersListModel into bindable properties and reads the login and client from
 * Preferences. It then wires four commands and queues a fetch of the role list plus a tracking
 * call on the main thread. Each command checks connectivity through commfns, calls an IUserDetails
 * method, reads the reply, shows Material dialogs and records the action with tracker. RolesList
 * must be loaded before the role picker or the update can map role names to IDs.
 */
using ZalriTix.Behaviors;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.TriggerAction;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class ViewUserDetailsViewModel : BaseViewModel
    {
        readonly WelbevikTracking tracker;
        readonly CommonFunctions commfns;
        readonly IUserDetails servUsers;
        private readonly INavigation _navigationService;

        /// <summary>
        /// Holds the record passed to the constructor; the update and reset calls take the name,
        /// email and login from it rather than from the edited properties.
        /// </summary>
        private UsersListModel userDetails;

        private string userFullName;
        private string userRole;
        private string userEmail;
        private string userName;
        private string userActive;
        private bool userStatus;
        private bool isResetPwdVisible;
        private Color activeStatusTextColor;

        /// <summary>
        /// Last confirmed access status, so a cancelled status change can put the switch back to
        /// it.
        /// </summary>
        public bool InitialStatus { get; set; }

        /// <summary>
        /// Both are read once in the constructor and sent with the status, update and role calls;
        /// the reset and its tracking read Preferences again instead.
        /// </summary>
        public string LoggedInUsername { get; set; }
        public string Client { get; set; }

        public ICommand ChangeStatusCommand { get; set; }

        public Command OpenRolesPopupCommand { get; set; }

        public ICommand UpdateUserDetailsCommand { get; set; }

        public ICommand ResetUserPwd { get; set; }

        public string UserFullName
        {
            get { return userFullName; }
            set
            {
                userFullName = value;
                OnPropertyChanged(nameof(UserFullName));
            }
        }

        public string UserRole
        {
            get { return userRole; }
            set
            {
                userRole = value;
                OnPropertyChanged(nameof(UserRole));
            }
        }

        public string UserEmail
        {
            get { return userEmail; }
            set
            {
                userEmail = value;
                OnPropertyChanged(nameof(UserEmail));
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string UserActive
        {
            get { return userActive; }
            set
            {
                userActive = value;
                OnPropertyChanged(nameof(UserActive));
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises no change notification.
        /// </summary>
        public UsersListModel UserDetails
        {
            get { return userDetails; }
            set
            { userDetails = value; }
        }

        private List<UserRolesListModel> rolesList;
        public List<UserRolesListModel> RolesList
        {
            get { return rolesList; }
            set
            {
                rolesList = value;
                OnPropertyChanged(nameof(RolesList));
            }
        }

        /// <summary>
        /// ChangeStatusCommand sends this value as the requested status, so it must already hold
        /// the new state when the command runs.
        /// </summary>
        public bool UserStatus
        {
            get { return userStatus; }
            set
            {
                userStatus = value;
                OnPropertyChanged(nameof(UserStatus));
            }
        }

        public Color ActiveStatusTextColor
        {
            get { return activeStatusTextColor; }
            set
            {
                activeStatusTextColor = value;
                OnPropertyChanged(nameof(ActiveStatusTextColor));
            }
        }

        /// <summary>
        /// True only when both the IsGoogle and IsMicrosoft preferences are "no" in any case;
        /// either missing preference counts as "No".
        /// </summary>
        public bool IsResetPwdVisible
        {
            get { return isResetPwdVisible; }
            set
            {
                isResetPwdVisible = value;
                OnPropertyChanged(nameof(IsResetPwdVisible));
            }
        }

        public ViewUserDetailsViewModel(UsersListModel userDetails, INavigation Nav)
        {
            _navigationService = Nav;

            UserDetails = userDetails;

            UserFullName = userDetails.User_Full_Name;
            UserName = userDetails.User_Name;
            UserRole = userDetails.Roles;
            UserEmail = userDetails.Email_ID;
            // Compared case-insensitively to "yes"; any other value, such as "No" or "Y", shows
            // Inactive.
            UserActive = userDetails.Is_Active.ToLower() == "yes" ? "Active" : "Inactive";
            // Both start equal, so the first cancelled change reverts to the loaded status.
            UserStatus = InitialStatus = userDetails.Is_Active.ToLower() == "yes" ? true : false;
            ActiveStatusTextColor = UserStatus ? Color.Green : Color.Red;

            commfns = new CommonFunctions();
            servUsers = new UserDetails();
            tracker = new WelbevikTracking();
            LoggedInUsername = Preferences.Get("UserName", string.Empty);
            Client = Preferences.Get("Client", string.Empty);

            IsResetPwdVisible = (Preferences.Get("IsGoogle", "No").ToLower() == "no" && Preferences.Get("IsMicrosoft", "No").ToLower() == "no");

            // The command parameter is handed to ButtonClicked as its sender.
            OpenRolesPopupCommand = new Command(ButtonClicked);
            ResetUserPwd = new Command(async () =>
            {
                MaterialTextField txtResetpwd = new MaterialTextField
                {
                    Placeholder = "New Password",
                    BackgroundColor = Color.FromHex("#ffded4"),
                    InputType = MaterialTextFieldInputType.Password,
                    FloatingPlaceholderColor = Material.GetResource<Color>("Material.Color.Secondary"),
                    ReturnType = ReturnType.Go,
                    UnderlineColor = Material.GetResource<Color>("Material.Color.Secondary"),
                    ErrorText = "* Required",
                    HelperText = "* Required",
                    HelperTextColor = Material.GetResource<Color>("Material.Color.Error"),

                };
                txtResetpwd.BindingContext = this;
                txtResetpwd.SetBinding(MaterialTextField.TextProperty, "NewRoleName");
                txtResetpwd.Behaviors.Add(new MaterialRoleNameValidation());
                txtResetpwd.Triggers.Add(new EventTrigger { BindingContext = txtResetpwd, Event = "Unfocused", Actions = { new MaterialTXTValidationTrigger() } });
                txtResetpwd.Focus();

                MaterialLabel lblNotify = new MaterialLabel
                {
                    Text = "Notify User",
                    FontFamily = (OnPlatform<string>)Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                };

                // Starts switched on; its state is sent to the service as the string "True" or
                // "False".
                MaterialSwitch notifySwitch = new MaterialSwitch
                {
                    IsActivated = true,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                StackLayout layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(txtResetpwd);
                layout.Children.Add(lblNotify);
                layout.Children.Add(notifySwitch);

                // Returns true only when the Reset button closes the dialog; other outcomes skip
                // everything below.
                var response = await MaterialDialog.Instance.ShowCustomContentAsync(layout, "To reset " + UserDetails.User_Full_Name + "'s Password, Enter new password below here.", "Reset Password", "Reset", "Cancel");

                if (response == true)
                {
                    if (commfns.DoIHaveInternet() == false)
                        return;

                    // A null Text gives a null length, which compares as false, so null and empty
                    // both show the prompt below.
                    if (txtResetpwd.Text?.Length > 0)
                    {
                        // Checked only after the dialog closes, so a second reset cannot start
                        // while a request is still running.
                        if (IsBusy == true)
                            return;

                        IsBusy = true;
                        try
                        {
                            var json = await servUsers.ResetUserPwd(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), UserDetails.User_Name, txtResetpwd.Text, notifySwitch.IsActivated.ToString());

                            // The reply is compared as plain text; any value other than "error" or
                            // "success" shows no dialog but is still tracked.
                            string statusMsg = Convert.ToString(json);
                            if (statusMsg.ToLower() == "error")
                                await MaterialDialog.Instance.AlertAsync("Oops! Not able to reset user's password. Error Code - 106", "Welbevik Alert", "OK");
                            else if (statusMsg.ToLower() == "success")
                            {
                                var successMsg = "The User " + UserDetails.User_Full_Name + " password has been successfully updated.";

                                await MaterialDialog.Instance.AlertAsync(successMsg, "Welbevik Alert", "OK");
                            }

                            // Tracked for every reply, with the returned status appended to the
                            // message.
                            await tracker.Track(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), "User password reset", "The User " + UserDetails.User_Full_Name + " password has been successfully updated. Reset status - " + statusMsg);
                        }
                        catch (Exception)
                        { }
                        // Placed after the empty catch, so IsBusy is cleared even when the call or
                        // the tracking throws.
                        IsBusy = false;
                    }
                    else
                    {
                        await MaterialDialog.Instance.AlertAsync("Please enter new password to reset.", "Welbevik Alert", "OK");
                    }
                }
            });

            UpdateUserDetailsCommand = new Command(async () =>
            {
                if (commfns.DoIHaveInternet() == false)
                    return;
                await UpdateUserDetails();
            });
            ChangeStatusCommand = new Command(async () =>
            {
                if (commfns.DoIHaveInternet() == false)
                    return;

                try
                {
                    // The confirm result is a nullable bool; a dismissed dialog (null) and Cancel
                    // (false) both take the else branch and revert the switch.
                    var response = await MaterialDialog.Instance.ConfirmAsync("Do you really want to change status of this user's access?", "Welbevik", "Yes", "Cancel");

                    if (response != null && response == true)
                    {
                        using (IMaterialModalPage modal = await MaterialDialog.Instance.LoadingDialogAsync("Updating user status... Please wait..."))
                        {
                            // Uses the same "Yes"/"No" form the constructor reads from Is_Active.
                            string staus = UserStatus == true ? "Yes" : "No";

                            string json = Convert.ToString(await servUsers.ActivateUser(LoggedInUsername, Client, UserName, staus, UserRole));

                            // Takes Status from the first row of the Table array; for example
                            // {"Table":[{"Status":"Success"}]} yields "Success", which falls
                            // through to the success branch.
                            string statusMsg = JObject.Parse(json.ToString())["Table"]?[0]["Status"].ToString();

                            await tracker.Track(LoggedInUsername, Client, "User Status Update", UserName + " status updated to " + staus + ". Status msg - " + statusMsg);

                            if (statusMsg.ToLower() == "error")
                                await MaterialDialog.Instance.AlertAsync("Oops! Not able to change status of this user. Error Code - 107", "Welbevik Alert", "OK");
                            else if (statusMsg.Contains("your license has been reached"))
                                await MaterialDialog.Instance.AlertAsync("Oops! Maximum number of users allowed with your license has been reached. Contact your administrator for purchasing additional user licenses.", "Welbevik Alert", "OK");
                            else
                            {
                                var successMsg = "";
                                if (UserStatus == true)
                                {
                                    successMsg = "activated";

                                    UserActive = "Active";
                                    ActiveStatusTextColor = Color.Green;
                                    // Recording the confirmed state means a later cancelled change
                                    // reverts to this value, not to the one loaded at start.
                                    InitialStatus = true;
                                }
                                else
                                {
                                    successMsg = "disabled";

                                    UserActive = "Inactive";
                                    ActiveStatusTextColor = Color.Red;
                                    InitialStatus = false;
                                }
                                await MaterialDialog.Instance.AlertAsync("The User " + userDetails.User_Full_Name + "'s access " + successMsg, "Welbevik Alert", "OK");
                            }
                        }
                    }
                    else
                    {
                        // Puts the switch back to the last confirmed state.
                        UserStatus = InitialStatus;
                    }
                }
                catch (Exception)
                { }
            });

            // The work is posted back to the main thread, where GetAllRolesList shows its loading
            // dialog and sets RolesList; the constructor returns before either finishes.
            _ = Task.Run(async () =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Without internet RolesList stays null, and the role picker and update then
                    // end in their catch blocks.
                    if (commfns.DoIHaveInternet())
                        await GetAllRolesList();

                    await tracker.Track(LoggedInUsername, Client, "View User Details", UserName + " details viewed.");
                });
            });
        }

        /// <summary>
        /// Sends the edited roles, mapped to IDs through RolesList, with the stored name and email,
        /// then pops the page on success.
        /// </summary>
        private async Task UpdateUserDetails()
        {
            if (commfns.DoIHaveInternet() == false)
                return;

            if (IsBusy == true)
                return;

            try
            {
                IsBusy = true;

                string strSelectedRoleID = string.Empty;
                // Strips the "CHOOSE A ROLE" placeholder and splits on commas, matching the
                // comma-joined form ButtonClicked writes; "Admin,Viewer" gives ["Admin","Viewer"].
                var selectedRoles = UserRole?.Replace("CHOOSE A ROLE", "").Split(',');

                // The 250 ms timeout makes a slow match throw, which the outer catch handles by
                // clearing IsBusy.
                if (Regex.IsMatch(UserDetails?.Email_ID, Config.EmailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))
                    && UserDetails?.Email_ID.Length > 0
                    && UserDetails?.User_Full_Name.Length > 0 && selectedRoles.Length > 0)
                {
                    using (IMaterialModalPage modal = await MaterialDialog.Instance.LoadingDialogAsync("Updating user details... Please wait..."))
                    {
                        // Role names must match exactly and case-sensitively; names not in
                        // RolesList are silently dropped.
                        foreach (var role in RolesList)
                        {
                            if (selectedRoles.Contains(role.Roles))
                                strSelectedRoleID += role.ID + "|!";
                        }
                        // Removes the trailing "|!" separator; IDs 3 and 7 give "3|!7|!" and then
                        // "3|!7". If no role matched, Substring throws and the catch clears IsBusy
                        // without an alert.
                        strSelectedRoleID = strSelectedRoleID.Substring(0, strSelectedRoleID.Length - 2);

                        var json = await servUsers.UpdateUserDetails(LoggedInUsername, Client, UserDetails.User_Full_Name, UserDetails.Email_ID, userDetails.User_Name, strSelectedRoleID);

                        // Reads Column1 from the first row of Table and treats only "error", in
                        // any case, as failure.
                        if ((((JObject)JObject.Parse(json.ToString()))["Table"]?[0]["Column1"].ToString()).ToLower() == "error")
                            await MaterialDialog.Instance.AlertAsync(" Oops! Unable to update user details. Error Code - 106", "Welbevik Alert", "OK");
                        else
                        {
                            await MaterialDialog.Instance.AlertAsync("User details updated successfully.", "Welbevik Alert", "OK");
                            // The page is popped only after the success alert is dismissed.
                            await _navigationService.PopAsync();
                        }

                        await tracker.Track(LoggedInUsername, Client, "User Details Updated", UserName + " details are updated.");
                    }
                }
                else
                {
                    await MaterialDialog.Instance.AlertAsync("Please enter all mandatory fields.", "Welbevik Alert", "OK");
                }
                // Reached after both the update and the mandatory-field alert, so the catch below
                // is the only other place IsBusy is cleared.
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        private async Task GetAllRolesList()
        {
            try
            {
                // Disposing the modal at the end of the using block closes the loading dialog.
                using (IMaterialModalPage modal = await MaterialDialog.Instance.LoadingDialogAsync("Getting roles list... Please wait..."))
                {
                    IsBusy = true;
                    RolesList = await servUsers.GetAllRolesList(LoggedInUsername, Client);
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                // Any failure leaves RolesList unchanged.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Expects a Button whose Text holds the current roles; any other sender makes button null,
        /// and the exception ends in the catch.
        /// </summary>
        private async void ButtonClicked(object sender)
        {
            try
            {
                if (IsBusy == true)
                    return;

                var button = sender as Button;
                List<string> BindableData = new List<string>();
                int[] indices;
                // Both '~' and ',' act as separators, so "Admin~Viewer" and "Admin,Viewer" give
                // the same two names.
                string[] arrRoleNames = button.Text?.Replace('~', ',').Split(',');

                foreach (UserRolesListModel role in RolesList)
                { BindableData.Add(role.Roles); }

                indices = new int[0];

                if (arrRoleNames != null)
                {
                    indices = new int[arrRoleNames.Count()];

                    for (var i = 0; i < arrRoleNames.Length; i++)
                    {
                        // IndexOf returns -1 for names not in the list, such as the placeholder
                        // text, and that value is passed to the dialog unchanged.
                        indices[i] = BindableData.IndexOf(arrRoleNames[i].Trim());
                    }
                }

                // Returns the chosen indices, or null when cancelled, which leaves UserRole as it
                // was.
                var _indices = await MaterialDialog.Instance.SelectChoicesAsync("Select a Role", BindableData, indices, "Ok", "Cancel");

                if (_indices == null) return;
                string _value = "";
                for (int i = 0; i < _indices.Length; i++)
                { _value += (i == 0 ? "" : ",") + BindableData[_indices[i]].ToString(); }
                UserRole = _value;
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
