/*
 * Drives the forgot-password screen, where the view binds the client id, email and username
 * fields, ResetPwdCommand starts a reset and BackToLogin pops this page. ResetPwd needs a client
 * id and at least one of email or username. It then asks loginService for the client's region and
 * stores the configuration built from the returned URL in App.Appconfig. Only after that does it
 * send the reset request, whose reply text is shown as an alert.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class ForgotPwdViewModel : BaseViewModel
    {
        private readonly LoginService loginService;
        private readonly CommonFunctions commFunction;
        private readonly INavigation _navigationService;

        public Command ResetPwdCommand { get; }
        public Command BackToLogin { get; }
        /// <summary>
        /// These start as empty strings, so the Trim calls in ResetPwd do not meet null before the
        /// user types anything.
        /// </summary>
        private string forgotpwdclientid = string.Empty;
        private string forgotpwdemail = string.Empty;
        private string forgotpwdusername = string.Empty;

        public ForgotPwdViewModel(INavigation Nav)
        {
            loginService = new LoginService();
            commFunction = new CommonFunctions();
            _navigationService = Nav;


            // Taps made while offline are ignored with no message.
            ResetPwdCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet() == true)
                {
                    await ResetPwd();
                }
            },
            () => { return !IsBusy; });

            // Pops this page with animation; its can-execute check, like ResetPwdCommand's,
            // returns false while IsBusy is set.
            BackToLogin = new Command(async () =>
            {
                await _navigationService.PopAsync(true);
            },
            () => { return !IsBusy; });
        }



        public string Forgotpwdclientid
        {
            get { return forgotpwdclientid; }
            set
            {
                forgotpwdclientid = value;
                OnPropertyChanged("Forgotpwdclientid");
            }
        }

        public string Forgotpwdemail
        {
            get { return forgotpwdemail; }
            set
            {
                forgotpwdemail = value;
                OnPropertyChanged("Forgotpwdemail");
            }
        }

        public string Forgotpwdusername
        {
            get { return forgotpwdusername; }
            set
            {
                forgotpwdusername = value;
                OnPropertyChanged("Forgotpwdusername");
            }
        }

        private async System.Threading.Tasks.Task ResetPwd()
        {
            if (IsBusy)
            {
                return;
            }

            // The loading dialog stays open across every alert below and closes when the using
            // block disposes it at the end.
            using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Verifying your account details... Please wait.."))
            {
                try
                {
                    IsBusy = true;
                    if (!string.IsNullOrEmpty(Forgotpwdclientid.Trim().ToString()))
                    {
                        // Email and username are alternatives, so either one together with a
                        // client id is enough; blank input gets the same message whichever field
                        // is missing.
                        if (!string.IsNullOrEmpty(Forgotpwdemail.Trim().ToString()) || !string.IsNullOrEmpty(Forgotpwdusername.Trim().ToString()))
                        {
                            ClientRegion jsonResults = await loginService.ValidateClientRegion(Forgotpwdclientid.Trim().ToString());

                            // A null reply or an empty URL falls to the final else and its client
                            // id message.
                            if (jsonResults?.URL?.Length > 0)
                            {
                                // "not exists" in any case is the lookup's answer for an unknown
                                // client id; the early return still passes through finally, which
                                // clears IsBusy.
                                if (jsonResults?.URL?.ToLower() == "not exists")
                                {
                                    await MaterialDialog.Instance.AlertAsync("Invalid client id.",
                                    "Welbevik Alert",
                                    "OK");
                                    return;
                                }

                                // Replaces the app-wide configuration with the one built from the
                                // region URL before the reset request is sent.
                                App.Appconfig = commFunction.SetRegionalInfo(jsonResults.URL);

                                // The fields are sent as stored, not trimmed, unlike in the checks
                                // above.
                                string response = await loginService.WelbevikResetPwd(Forgotpwdclientid, Forgotpwdemail, Forgotpwdusername);

                                if (response != null)
                                {
                                    await
                                    MaterialDialog.Instance.AlertAsync(response,
                                    "Welbevik Alert",
                                    "OK");

                                    // Only this exact confirmation text, compared without regard
                                    // to case, clears all three fields; any other reply is shown
                                    // but the input is kept for another try.
                                    if (response.ToLower() == "a password reset message will be sent to your email address.")
                                    {
                                        Forgotpwdemail = Forgotpwdusername = Forgotpwdclientid = "";
                                    }
                                }
                                else
                                {
                                    await MaterialDialog.Instance.AlertAsync("Unable to reset your password.",
                                        "Welbevik Alert",
                                        "OK");
                                }
                            }
                            else
                            {
                                await MaterialDialog.Instance.AlertAsync("Unable to get data. Please check your client id and try again. ",
                                    "Welbevik Alert",
                                    "OK");
                            }
                        }
                        else
                        {
                            await MaterialDialog.Instance.AlertAsync("Please enter required values.",
                            "Welbevik Alert",
                            "OK");
                        }
                    }
                    else
                    {
                        await MaterialDialog.Instance.AlertAsync("Please enter required values.",
                            "Welbevik Alert",
                            "OK");
                    }

                    IsBusy = false;

                }
                catch (Exception)
                {
                    // Any exception, including a failed lookup or request, ends in this general
                    // alert, and finally clears IsBusy.
                    await MaterialDialog.Instance.AlertAsync("Unable to reset your password.",
                        "Welbevik Alert",
                        "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
    }
}
