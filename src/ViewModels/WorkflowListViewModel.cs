/*
 * Loads the user's workflow and lookup entries from the service and shows them as two groups,
 * "Workflows" and "Lookups". The constructor checks connectivity on a background task and, if
 * online, runs the load on the main thread. IsBusy makes any overlapping call return at once, and
 * a loading dialog stays open while the load works. Each successful load is recorded through the
 * tracker, and a failure resets IsBusy and shows an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using ZalriTix.Models;
using ZalriTix.Helpers;
using ZalriTix.Services;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System.Net.Http;
using XF.Material.Forms.UI;
using Xamarin.Essentials;
using XF.Material.Forms.UI.Dialogs;
using Xamarin.Forms.Internals;
using ZalriTix.Views;
using XF.Material.Forms.UI.Dialogs.Configurations;


namespace ZalriTix.ViewModels
{
    public class WorkflowListViewModel : BaseViewModel
    {
        private readonly IWelbevikService welbevikService;
        private readonly WelbevikTracking tracker;
        private readonly CommonFunctions commFunction;

        private ObservableCollection<WorkflowModel> _workflowList;
        public ObservableCollection<WorkflowModel> WorkflowList
        {
            get { return _workflowList; }
            set
            {
                _workflowList = value;
                OnPropertyChanged(nameof(WorkflowList));
            }
        }

        private ObservableCollection<WFList> _workflowProp;
        public ObservableCollection<WFList> WorkflowProp
        {
            get { return _workflowProp; }
            set
            {
                _workflowProp = value;
                OnPropertyChanged(nameof(WorkflowProp));
            }
        }

        public WorkflowListViewModel(IWelbevikService wfService)
        {
            welbevikService = wfService;
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();

            WorkflowList = new ObservableCollection<WorkflowModel>();
            WorkflowProp = new ObservableCollection<WFList>();

            IsBusy = false;

            // Nothing awaits this task, so the constructor returns before loading starts; the load
            // is moved back to the main thread because it opens a dialog and changes bound
            // collections.
            Task.Run(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await LoadWorkflowLookupList();
                    });
                }
            });
        }

        public async Task LoadWorkflowLookupList()
        {
            try
            {
                // A call made while a load is still running returns without doing anything, so the
                // groups are not added twice.
                if (IsBusy)
                {
                    return;
                }

                using (await MaterialDialog.Instance.LoadingDialogAsync("Please wait...", null))
                {
                    // Clearing first makes each load replace the two groups rather than append
                    // another pair.
                    WorkflowList.Clear();
                    WorkflowProp.Clear();

                    IsBusy = true;
                    
                    // Missing preferences come back as empty strings and are passed to the service
                    // unchanged.
                    var strClient = Preferences.Get("Client", string.Empty);
                    var strUsername = Preferences.Get("UserName", string.Empty);

                    ObservableCollection<WFList> tempData = new ObservableCollection<WFList>();
                    ObservableCollection<WFList> wfData = new ObservableCollection<WFList>();
                    ObservableCollection<WFList> lookupData = new ObservableCollection<WFList>();

                    foreach (var getUserData in await welbevikService.GetWorkflowlokkupList(strUsername, strClient))
                    {
                        tempData.Add(getUserData);
                    }

                    // Entries are split by Flag text: "1" goes to Workflows and "0" to Lookups,
                    // and any other value, including null, lands in neither. For flags 1, 0, 1 the
                    // groups get two entries and one.
                    foreach (var u in tempData.Where(a => a.Flag == "1").ToList())
                    {
                        wfData.Add(u);
                    }

                    foreach (var u in tempData.Where(a => a.Flag == "0").ToList())
                    {
                        lookupData.Add(u);
                    }

                    WorkflowList.Add(new WorkflowModel
                    {
                        Icon = "workflowlist.png",
                        Name = "Workflows",
                        WFProp = wfData
                    });

                    WorkflowList.Add(new WorkflowModel
                    {
                        Icon = "lookuplist.png",
                        Name = "Lookups",
                        WFProp = lookupData
                    });

                    // Tracking is awaited inside the try, so a tracking failure also ends in the
                    // alert below, after the groups were already added.
                    await tracker.Track(strUsername, strClient, "LoadWorkflowAndLookupList", "");

                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // The using block has already disposed the loading dialog when this runs, so it
                // closes before the alert appears.
                IsBusy = false;
                await MaterialDialog.Instance.AlertAsync(message: "Unable to get data. Please check your internet connection and try again.", title: "Welbevik Alert", acceptButtonText: "OK");
            }
        }
    }
}
