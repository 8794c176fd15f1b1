/*
 * Collects four signup answers, contact, country, AutomateFor and WillDecide, and submits them
 * with the stored identity. The fixed choices for AutomateFor and WillDecide are exposed as lists.
 * On submit the command checks that every field differs from the empty string. It then shows a
 * loading dialog and sends the answers with the user's stored client, user name, email and full
 * name. It logs the event, shows a short thank-you snackbar, and finally replaces the
 * application's main page with a navigation page rooted at ZalriTixMaster. If any answer is empty
 * it only shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class ClientInfoViewModel : BaseViewModel
    {
        public ICommand SubmitClientInfo { set; get; }
        /// <summary>
        /// Each answer starts as the empty string, which is what the submit check treats as
        /// unanswered.
        /// </summary>
        private string _contact = "";
        public string Contact
        {
            get => _contact;
            set
            {
                _contact = value;
                OnPropertyChanged(nameof(Contact));
            }
        }
        private string _country = "";
        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                OnPropertyChanged(nameof(Country));
            }
        }

        private string _automateFor = "";
        public string AutomateFor
        {
            get => _automateFor;
            set
            {
                _automateFor = value;
                OnPropertyChanged(nameof(AutomateFor));
            }
        }

        private string _willDecide = "";
        public string WillDecide
        {
            get => _willDecide;
            set
            {
                _willDecide = value;
                OnPropertyChanged(nameof(WillDecide));
            }
        }

        private List<string> willDesideOption;
        public List<string> WillDesideOption
        {
            get => willDesideOption;
            set
            {
                willDesideOption = value;
                OnPropertyChanged(nameof(WillDesideOption));
            }
        }

        private List<string> automateForOption;
        public List<string> AutomateForOption
        {
            get => automateForOption;
            set
            {
                automateForOption = value;
                OnPropertyChanged(nameof(AutomateForOption));
            }
        }

        readonly LoginService serv;
        readonly WelbevikTracking tracker;

        /// <summary>
        /// The service and tracker are created here rather than injected, and the option lists are
        /// built once per view model.
        /// </summary>
        public ClientInfoViewModel()
        {
            this.serv = new LoginService();
            this.tracker = new WelbevikTracking();
            AutomateForOption = new List<string>()
            {
                "Less than 25 members",
                "26 to 50 members",
                "51 to 100 members",
                "more than 100 members"
            };

            WillDesideOption = new List<string>()
            {
                "Immediately",
                "1 Month",
                "3 Months",
                "6 Months"
            };

            SubmitClientInfo = new Command(async () =>
            {
                // The check compares only against the empty string, so a field set to null passes
                // it.
                if (Contact != "" && Country != "" && AutomateFor != "" && WillDecide != "")
                {
                    // The loading dialog stays on screen until the using block ends, which covers
                    // the send, the tracking call, the snackbar and the page swap.
                    using (await MaterialDialog.Instance.LoadingDialogAsync("Submitting details... Please wait.."))
                    {
                        var clientsInfo = new SignClientsInfo()
                        {
                            Contact = this.Contact,
                            Country = this.Country,
                            AutomateFor = this.AutomateFor,
                            WillDecide = this.WillDecide
                        };
                        // Identity values come from Preferences at submit time, so they reflect
                        // whatever was stored when the user taps submit.
                        string strClientname = Preferences.Get("Client", string.Empty);
                        string strUsername = Preferences.Get("UserName", string.Empty);
                        string strUseremail = Preferences.Get("UserMailID", string.Empty);
                        string strUserFullname = Preferences.Get("UserFullName", string.Empty);
                        await serv.SendSignupClientsInfo(clientsInfo,strUsername,strClientname,strUseremail,strUserFullname);
                        await tracker.Track(strUsername, strClientname, "Clients info page", "User filled clients info details.");
                        using (await MaterialDialog.Instance.LoadingSnackbarAsync("Thank you for your details."))
                        {
                            // Holds the snackbar for two seconds before it is disposed and the
                            // page changes.
                            await System.Threading.Tasks.Task.Delay(2000);
                        }
                        // Setting MainPage discards the current navigation stack, so the user
                        // cannot navigate back to this page.
                        Application.Current.MainPage = new NavigationPage(new ZalriTixMaster());
                    }
                }
                else
                {
                            await MaterialDialog.Instance.AlertAsync(
                                 "Please fill all the details.",
                                 "Welbevik Alert",
                                 "OK");
                    
                }
            });
        }
    }
}
