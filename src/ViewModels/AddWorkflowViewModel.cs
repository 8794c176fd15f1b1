/*
 * Loads a library of workflow templates from the add-workflow service and keeps two collections.
 * WfTemplates is the full list and FilteredTemplates is the subset for the chosen category. The
 * user can narrow the list by category, open a template's details modally, or install a template
 * and then optionally jump to the workflows page. All three service-facing paths share the
 * inherited IsBusy flag as a re-entry guard. Loading and installing set the flag while they run,
 * and filtering refuses to run while it is set. Failures are swallowed and only clear the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public class AddWorkflowViewModel : BaseViewModel
    {
        private readonly WelbevikTracking tracker;
        private readonly CommonFunctions commFunction;
        private readonly IAddWorkflowService addServ;
        private ObservableCollection<string> categories;
        /// <summary>
        /// Master copy of every template from the last fetch; category filtering always rebuilds
        /// FilteredTemplates from this list rather than from the service.
        /// </summary>
        public ObservableCollection<WorkflowTemplatesModel> _wfTemplates;
        private ObservableCollection<WorkflowTemplatesModel> filteredTemplates;
        /// <summary>
        /// Client and user name are read from Preferences once in the constructor and reused for
        /// every service and tracking call.
        /// </summary>
        public string strClient = string.Empty;
        public string strUsername = string.Empty;
        public ICommand cmdItemSelected;
        public ICommand CmdGetAllWorkflowTemplates { get; set; }
        public ICommand CmdGetWorkflowTemplatesByCategory { get; set; }
        public ICommand CmdViewTemplatesDetails { get; set; }
        public ObservableCollection<WorkflowTemplatesModel> WfTemplates
        {
            get => _wfTemplates;
            set
            {
                _wfTemplates = value;
                OnPropertyChanged(nameof(WfTemplates));
            }
        }
        public ObservableCollection<WorkflowTemplatesModel> FilteredTemplates
        {
            get => filteredTemplates;
            set
            {
                filteredTemplates = value;
                OnPropertyChanged(nameof(FilteredTemplates));
            }
        }
        public ICommand CmdItemSelected
        {
            get => cmdItemSelected; set
            {
                cmdItemSelected = value;
                OnPropertyChanged(nameof(CmdItemSelected));
            }
        }
        private readonly INavigation _navigationService;

        public ObservableCollection<string> Categories
        {
            get => categories;
            set
            {
                categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }
        /// <summary>
        /// Nav is kept for the push that follows a successful install; the details command uses the
        /// application's main page navigation instead.
        /// </summary>
        public AddWorkflowViewModel(INavigation Nav)
        {
            IsBusy = false;
            this.addServ = new AddWorkflowService();
            this.tracker = new WelbevikTracking();
            this.commFunction = new CommonFunctions();
            WfTemplates = new ObservableCollection<WorkflowTemplatesModel>();
            FilteredTemplates = new ObservableCollection<WorkflowTemplatesModel>();
            strClient = Preferences.Get("Client", string.Empty);
            strUsername = Preferences.Get("UserName", string.Empty);
            _navigationService = Nav;
            Categories = new ObservableCollection<string>()
            {
                "All Usecases",
                "HR & Admin",
                "Procurement",
                "Finance",
                "Sales & Marketing",
                "Operations",
                "IT"
            };

            // With no connection the command does nothing and shows no message.
            CmdGetAllWorkflowTemplates = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GetAllWorkflowTemplates();
                }
            });

            // Runs synchronously against the already loaded templates; it makes no network call.
            CmdGetWorkflowTemplatesByCategory = new Command<string>((obj) =>
            {
                FilterWorkflowTemplatesByCategory(obj);
            });

            // Opens the template's details as a modal page on the current main page's navigation
            // stack.
            CmdViewTemplatesDetails = new Command<WorkflowTemplatesModel>(async (WorkflowTemplates) =>
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new ViewTemplate(WorkflowTemplates));
            });

            CmdItemSelected = new Command<WorkflowTemplatesModel>(async (WorkflowTemplates) =>
            {
                await InstallWorkflow(WorkflowTemplates);
            }
            );
            // The connectivity check runs on a background thread. The fetch is then posted to the
            // main thread because it clears and fills the two observable collections.
            Task.Run(() =>
                {
                    if (commFunction.DoIHaveInternet())
                    {
                        MainThread.BeginInvokeOnMainThread
                        (
                          async () =>
                           {
                                   await GetAllWorkflowTemplates();
                           }
                     );
                    }
                });
        }

        /// <summary>
        /// Installs one template by name for the stored client and user, then reports the outcome
        /// in an alert and logs it to the tracker.
        /// </summary>
        private async Task InstallWorkflow(WorkflowTemplatesModel workflowTemplates)
        {
            try
            {
                // A second tap while a load or install is in progress is ignored rather than
                // queued.
                if (!IsBusy)
                {
                    IsBusy = true;
                    await tracker.Track(strUsername, strClient, "Importing workflow from library.", workflowTemplates.Name);
                    var resMsg = await addServ.InstallWorkflow(strClient, strUsername, workflowTemplates.Name);
                    // The service reply is matched as plain text: "invalid attempt" or "invalid"
                    // gives the retry message, "error" gives the failure message, and any other
                    // reply counts as success.
                    if (resMsg == "invalid attempt" || resMsg == "invalid")
                    {
                        await Application.Current.MainPage.DisplayAlert("Welbevik", "Hmm, normally you would never see this but sometimes, you know how it goes. Murphy's law at work here. Go ahead and try one more time and if you still see this message, sit back and one of our team members will be right with you, via email.", "OK");
                        await tracker.Track(strUsername, strClient, "Importing workflow from library.", "API return Invalid while installing " + workflowTemplates.Name);
                    }
                    else if (resMsg == "error")
                    {
                        await Application.Current.MainPage.DisplayAlert("Welbevik", "Unable to install the app. Please try again later.", "OK");
                        await tracker.Track(strUsername, strClient, "Importing workflow from library.", "Error while installing " + workflowTemplates.Name);
                    }
                    else
                    {
                        // DisplayAlert returns true only for OK, so Cancel leaves the user on this
                        // page; the success event is tracked either way.
                        if (await Application.Current.MainPage
                           .DisplayAlert("Welbevik", "Your workflow has been created successfully and is now ready for use." +
                           " To initiate new record, Go to workflow page and click Add button.", "OK", "Cancel"))
                        {
                            await _navigationService.PushAsync(new Workflows());
                        }
                        await tracker.Track(strUsername, strClient, "Workflow ", workflowTemplates.Name + " Installed successfully");

                    }
                    IsBusy = false;
                }
            }
            catch (Exception es)
            {
                // If the tracker, the service or a dialog throws, the flag is reset so later
                // commands are not locked out.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces both collections with the service's current template list for the stored user
        /// name.
        /// </summary>
        private async Task GetAllWorkflowTemplates()
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    // Both lists are emptied before the await, so they stay empty until the
                    // service replies or throws.
                    WfTemplates.Clear();
                    FilteredTemplates.Clear();
                    var newTemplates = await addServ.GetWFTemplates(strUsername);
                    foreach (var item in newTemplates)
                    {
                        WfTemplates.Add(item);
                        FilteredTemplates.Add(item);
                    }
                    IsBusy = false;
                }
            }
            catch (Exception es)
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Rebuilds FilteredTemplates from WfTemplates for one category label, or copies everything
        /// for the all-use-cases label.
        /// </summary>
        private void FilterWorkflowTemplatesByCategory(string strCategory)
        {
            try
            {
                // Unlike loading, this does not set IsBusy; it only skips work while a load or
                // install holds the flag.
                if (!IsBusy)
                {
                    // Spaces and ampersands are stripped and the text lowered, so "HR & Admin"
                    // becomes "hradmin" and "Sales & Marketing" becomes "salesmarketing".
                    var strCatName = strCategory.Replace(" ", "").Replace("&", "").ToLower();
                    FilteredTemplates.Clear();
                    if (strCatName == "allusecases")
                    {
                        foreach (var item in WfTemplates)
                        {
                            FilteredTemplates.Add(item);
                        }
                    }
                    else
                    {
                        // The template's Categories text is only lowercased, so it must already be
                        // stored without spaces or ampersands to match.
                        foreach (var item in WfTemplates.Where(a => a.Categories.ToLower() == strCatName).ToList())
                        {
                            FilteredTemplates.Add(item);
                        }
                    }
                }
            }
            catch (Exception ES)
            {
                // A null category or a template with null Categories throws here, and the throw is
                // absorbed; FilteredTemplates may then be left empty.
                IsBusy = false;
            }

        }
    }
}
