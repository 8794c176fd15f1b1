/*
 * Backs a change-password form with three bound text properties, each raising a change
 * notification when set. UpdatePwdCmd runs UpdatePwd, which requires all three fields to be
 * non-empty and checks the current password against the one in secure storage. It also requires
 * the new and confirmation entries to match, then sends the stored user name and client with the
 * new password to LoginService.ChangePassword. ClearPwdCmd and a successful change both reset the
 * fields to empty. IsBusy, from the base class, stops a second tap from starting an overlapping
 * update.
 */
using ZalriTix.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class ChangePwdViewModel : BaseViewModel
    {

        private string oldPwd, newPwd, retypeNewPwd;
        /// <summary>
        /// One service instance is created in the constructor and reused for every update.
        /// </summary>
        private readonly LoginService loginServ;

        public string OldPwd
        {
            get => oldPwd;
            set
            {
                oldPwd = value;
                OnPropertyChanged(nameof(OldPwd));
            }
        }
        public string NewPwd
        {
            get => newPwd;
            set
            {
                newPwd = value;
                OnPropertyChanged(nameof(NewPwd));
            }
        }

        

        public string RetypeNewPwd
        {
            get => retypeNewPwd;
            set
            {
                retypeNewPwd = value;
                OnPropertyChanged(nameof(RetypeNewPwd));
            }
        }

        public ICommand UpdatePwdCmd { get; set; }
        public ICommand ClearPwdCmd { get; set; }

        public ChangePwdViewModel()
        {

            // Chained assignment runs right to left, so NewPwd, OldPwd and RetypeNewPwd each get
            // "" in that order, and each raises its own notification.
            this.RetypeNewPwd = this.OldPwd = this.NewPwd =  "";
            this.loginServ = new LoginService();

            ClearPwdCmd= new Command(() =>
             {
                 this.RetypeNewPwd = this.OldPwd = this.NewPwd = "";
             });

            // The lambda is async, so Execute returns at the first await; repeat taps are turned
            // away by the IsBusy check in UpdatePwd.
            UpdatePwdCmd = new Command(async () =>
            {
                await UpdatePwd();
            });
        }


        private async Task UpdatePwd()
        {
            // A call that arrives while an update is still running does nothing at all, not even
            // an alert.
            if(IsBusy)
            {
                return;
            }
            IsBusy = true;

            // A null field makes ?.Length null, and null > 0 is false, so null and "" both end at
            // the "required values" alert.
            if (OldPwd?.Length > 0)
            {
                if (NewPwd?.Length > 0)
                {
                    if (RetypeNewPwd?.Length > 0)
                    {
                        // Exceptions thrown inside this block by the storage read, the dialogs or
                        // the service call are caught and dropped, so control still reaches the
                        // final IsBusy reset.
                        try
                        {
                            // The backend takes no current password, so it is checked here
                            // against the one kept at login, as the page's field check does.
                            if (OldPwd != (await Xamarin.Essentials.SecureStorage.GetAsync("Password") ?? string.Empty))
                            {
                                // A missing stored password reads as "", which never equals the
                                // non-empty OldPwd, so this alert is shown.
                                await MaterialDialog.Instance.AlertAsync(
                                      "Not a valid current Password",
                                      "Welbevik Alert",
                                      "OK");
                            }
                            else if (NewPwd == RetypeNewPwd)
                            {
                                // The loading dialog is disposed when the using block exits,
                                // whether the change succeeds, fails or throws; the result alerts
                                // open before that.
                                using (await MaterialDialog.Instance.LoadingDialogAsync(
                                  "Updating Password... Please wait.."))
                                {
                                    // Keys that were never saved give empty strings, which are
                                    // sent to the service as they are.
                                    var strUserName = Xamarin.Essentials.Preferences.Get("UserName", string.Empty);
                                    var strClientName = Xamarin.Essentials.Preferences.Get("Client", string.Empty);


                                    // RetypeNewPwd equals NewPwd at this point; the current
                                    // password is not sent.
                                    var strRes = await loginServ.ChangePassword(strUserName, strClientName, RetypeNewPwd);
                                    // Lower-casing makes the match case-insensitive, so "Success"
                                    // or "SUCCESS" passes and any other reply shows the failure
                                    // alert.
                                    if (strRes.ToLower() == "success")
                                    {
                                        

                                        await MaterialDialog.Instance.AlertAsync(
                                              "Your password has been changed successfully.",
                                              "Welbevik Alert",
                                              "OK");
                                        // Only a successful change clears the fields; after a
                                        // failed attempt the entries stay in place for a retry.
                                        this.RetypeNewPwd = this.OldPwd = this.NewPwd = "";

                                    }
                                    else
                                    {
                                       

                                        await MaterialDialog.Instance.AlertAsync(
                                             "Your password has not been changed, Please try again later.",
                                             "Welbevik Alert",
                                             "OK");
                                    }
                                }

                            }
                            else
                            {
                                await MaterialDialog.Instance.AlertAsync(
                                      "Confirm password doesn't match with new password.",
                                      "Welbevik Alert",
                                      "OK");
                            }

                        }
                        catch (Exception es)
                        {

                        }

                    }
                    else
                    {
                        
                            await MaterialDialog.Instance.AlertAsync(
                                  "Please enter all required values.",
                                  "Welbevik Alert",
                                  "OK");

                        
                    }
                }
                else
                {
                    
                        await MaterialDialog.Instance.AlertAsync(
                              "Please enter all required values.",
                              "Welbevik Alert",
                              "OK");

                    
                }
            }
            else
            {
                
                    await MaterialDialog.Instance.AlertAsync(
                          "Please enter all required values.",
                          "Welbevik Alert",
                          "OK");

                
            }
            // Clearing the flag after whichever alert was shown lets the command run again.
            IsBusy = false;

        }



    }
}
