/*
 * Runs the role list screen: it loads roles for the user and client read from Preferences, adds a
 * role typed into a popup, and deletes a role after the user confirms. The three commands are the
 * entry points. Adding and deleting each call the user service, show the outcome in an alert,
 * reload the list through GetRolesList on success, and log the attempt through the tracker. IsBusy
 * is the shared flag that stops a second add or delete from starting while one is running. Every
 * network path first checks connectivity and does nothing when offline.
 */
using XF.Material.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZalriTix.Helpers;
using Xamarin.Essentials;
using ZalriTix.Interfaces;
using ZalriTix.Services;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalriTix.Behaviors;

namespace ZalriTix.ViewModels
{
    public class RolesListViewModel : BaseViewModel
    {
        /// <summary>
        /// Logs each add or delete attempt together with the server's result text.
        /// </summary>
        WelbevikTracking tracker;
        /// <summary>
        /// Supplies the connectivity check run before every service call.
        /// </summary>
        CommonFunctions commFunction;
        /// <summary>
        /// Service used for listing, adding and deleting roles.
        /// </summary>
        IUserDetails servUsers;
        /// <summary>
        /// Read once in the constructor and sent with every service and tracking call.
        /// </summary>
        public string Username { get; set; }
        public string Client { get; set; }
        public Command GetRolesListCmd { get; set; }
        public Command DeleteRoleCmd { get; set; }
        public Command ShowPopupCmd { get; set; }

        /// <summary>
        /// GetRolesList clears and refills this collection in place, so bound views see each item
        /// change without the collection being replaced.
        /// </summary>
        private ObservableCollection<RolesListModel> roleList;
        public ObservableCollection<RolesListModel> RoleList
        {
            get
            {
                return roleList;
            }
            set
            {
                roleList = value;
                OnPropertyChanged("RoleList");
            }
        }

        /// <summary>
        /// The popup's text field binds to this value and AddNewRole reads it. It is reset to empty
        /// after the user accepts the popup.
        /// </summary>
        private string newRoleName;
        public string NewRoleName
        {
            get
            {
                return newRoleName;
            }
            set
            {
                newRoleName = value;
                OnPropertyChanged("NewRoleName");
            }
        }

        public RolesListViewModel()
        {
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();
            servUsers = new UserDetails();

            // A missing key yields an empty string, and that empty value is then sent to the
            // service unchanged.
            Username = Preferences.Get("UserName", string.Empty);
            Client = Preferences.Get("Client", string.Empty);
            this.RoleList = new ObservableCollection<RolesListModel>();

            GetRolesListCmd = new Command(async () =>
            {
                // Disposing the loading dialog at the end of the using block closes it once the
                // list has loaded.
                using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Getting roles list... Please wait..."))
                {
                    await GetRolesList();
                }
            });

            DeleteRoleCmd = new Command<RolesListModel>(async (args) =>
            {
                // Ignores a second delete tap while another add or delete is still running.
                if (IsBusy)
                    return;
                // When offline, the command ends without showing any message.
                if (commFunction.DoIHaveInternet())
                {
                    IsBusy = true;
                    try
                    {
                        // Choosing Cancel skips the service call, and the finally block still
                        // clears IsBusy.
                        var confirmResult = await MaterialDialog.Instance.ConfirmAsync("Are you really want to delete " + args.Roles + " Role?", "Welbevik", "Delete", "Cancel");
                        if (confirmResult == true)
                        {
                            using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Adding New Role... Please wait..."))
                            {
                                var confResult = await servUsers.DeleteRole(this.Username, this.Client, args.ID, args.Roles);
                                // The response must parse as a JSON object with arrays "Table" and
                                // "Table1". The first row of "Table" carries the Status.
                                JObject values = JObject.Parse(confResult.ToString());
                                JToken resultValue = values["Table"];
                                JToken resultImpact = values["Table1"];
                                var strStatus = resultValue[0]["Status"].ToString();
                                // Status is compared in lowercase, so "Error" also counts as a
                                // failure, as does "3".
                                if (strStatus.ToString().ToLower() == "error" || strStatus.ToString().ToLower() == "3")
                                {
                                    await MaterialDialog.Instance.AlertAsync("OOPS! Unable to delete role. Error Code- 11", "Welbevik Alert", "OK");
                                }
                                else if (strStatus.ToString().ToLower() == "2")
                                {
                                    var WorkflowName = string.Empty;
                                    // Example: rows (A, G1) and (B, G2) build "A - G1, B - G2, ".
                                    // Rows whose WF_Name is empty are skipped.
                                    for (int i = 0; i < resultImpact.Count(); i++)
                                    {
                                        if (!string.IsNullOrEmpty(resultImpact[i]["WF_Name"].ToString()))
                                        {
                                            WorkflowName = WorkflowName + resultImpact[i]["WF_Name"].ToString() + " - " + resultImpact[i]["Group_Name"].ToString() + ", ";
                                        }
                                    }
                                    // Drops the last character, so "A - G1, B - G2, " becomes "A -
                                    // G1, B - G2,".
                                    WorkflowName = WorkflowName.Remove(WorkflowName.Length - 1, 1);
                                    await MaterialDialog.Instance.AlertAsync("This role is used in the following workflows \n" + WorkflowName + " .Reassign the Reviewer for the stage before deleting the role.", "Welbevik Alert", "OK");
                                }
                                else
                                {
                                    // Any status other than error, "3" or "2" is treated as a
                                    // successful delete, and the list is reloaded before the
                                    // alert.
                                    await GetRolesList();

                                    await MaterialDialog.Instance.AlertAsync(args.Roles + " Role deleted successfully", "Welbevik Alert", "OK");
                                }

                                // Runs after every branch, so failed and blocked deletes are
                                // logged too, each with its raw status.
                                await tracker.Track(this.Username, this.Client, "User try to delete role", args.Roles + " - " + strStatus.ToString());
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Any exception from the dialogs, the service or the JSON parsing is
                        // discarded. Resetting IsBusy is the only recovery.
                        IsBusy = false;
                    }
                }
            });

            ShowPopupCmd = new Command(async () =>
            {
                // The popup layout and field are built anew each time the command runs.
                StackLayout popup = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                var popEntRoleName = new MaterialTextField()
                {
                    Placeholder = "Enter Role Name",
                    BackgroundColor = Color.White,
                    InputType = MaterialTextFieldInputType.Plain,
                    FloatingPlaceholderColor = Color.Accent,
                    ReturnType = ReturnType.Go,
                    UnderlineColor = Color.LightGray,
                    ErrorText = "* Required",
                    HelperText = "* Required",
                    HelperTextColor = Material.GetResource<Color>("Material.Color.Error"),
                    BindingContext = this
                };
                // Binding the field's text to NewRoleName is how AddNewRole sees what the user
                // typed.
                popEntRoleName.SetBinding(MaterialTextField.TextProperty, "NewRoleName");
                var textvalidationBehavior = new MaterialRoleNameValidation();
                popEntRoleName.Behaviors.Add(textvalidationBehavior);
                // Runs the validation action each time the field loses focus.
                EventTrigger triggerRoleName = new EventTrigger
                {
                    BindingContext = popEntRoleName,
                    Event = "Unfocused"
                };
                triggerRoleName.Actions.Add(new TriggerAction.MaterialTXTValidationTrigger());
                popEntRoleName.Triggers.Add(triggerRoleName);
                popEntRoleName.Focus();
                popup.Children.Add(popEntRoleName);

                // Only a true result, from the "Add Role" button, starts the add.
                var result = await MaterialDialog.Instance.ShowCustomContentAsync(popup, "", "Add New Role", "Add Role", "Cancel");
                if (result == true)
                {
                    await AddNewRole();
                    // Runs whatever the add's outcome was, so the next popup opens empty.
                    NewRoleName = "";
                }
            });
        }

        private async Task AddNewRole()
        {
            // When offline, the method returns silently and never sets IsBusy.
            if (commFunction.DoIHaveInternet())
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                try
                {
                    // An empty or null name gets a prompt instead of a service call.
                    if (!string.IsNullOrEmpty(NewRoleName))
                    {
                        using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Adding New Role... Please wait..."))
                        {
                            var result = await servUsers.AddRole(Username, Client, NewRoleName);
                            // The service's reply is matched in lowercase against known phrases.
                            // This phrase and the next both mean success and reload the list.
                            if (result.ToString().ToLower() == "success")
                            {
                                await GetRolesList();

                                await MaterialDialog.Instance.AlertAsync("Role has been successfully added.", "Welbevik Alert", "OK");
                            }
                            else if (result.ToString().ToLower() == "inserted sucessfully")
                            {
                                await GetRolesList();

                                await MaterialDialog.Instance.AlertAsync("Role has been successfully added.", "Welbevik Alert", "OK");
                            }
                            else if (result.ToString().ToLower() == "already exists")
                            {
                                await MaterialDialog.Instance.AlertAsync("Oops! Role " + NewRoleName + " already exist.", "Welbevik Alert", "OK");
                            }
                            else if (result.ToString().ToLower() == "error")
                            {
                                await MaterialDialog.Instance.AlertAsync("Oops! Unable to delete role. Error Code - 10", "Welbevik Alert", "OK");
                            }
                            else
                            {
                                // A reply that matches none of the known phrases is shown to the
                                // user verbatim.
                                await MaterialDialog.Instance.AlertAsync(result.ToString(), "Welbevik Alert", "OK");
                            }

                            // Logs the typed name with the raw reply, whatever the outcome.
                            await tracker.Track(this.Username, this.Client, "New Role Added", NewRoleName + " - " + result.ToString());
                        }
                    }
                    else
                    {
                        await MaterialDialog.Instance.AlertAsync("Please enter role.", "Welbevik Alert", "OK");
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Sets IsBusy while it runs and clears it when it finishes. This also happens when add or
        /// delete call it, so IsBusy is already false before their own alerts and tracking finish.
        /// </summary>
        private async Task GetRolesList()
        {
            try
            {
                if (commFunction.DoIHaveInternet())
                {
                    IsBusy = true;
                    try
                    {
                        var records = await servUsers.GetRolesList(this.Username, this.Client);
                        // The list is cleared only after the service call returns, so a failed
                        // call leaves the previous roles on screen.
                        RoleList.Clear();
                        foreach (var record in records)
                        {
                            RoleList.Add(record);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
            catch (Exception)
            {
                // The outer catch covers exceptions raised outside the inner try, such as from the
                // connectivity check.
                IsBusy = false;
            }
        }
    }
}
