/*
 * Loads the report catalogue for the stored client and user from the report service and exposes it
 * as grouped collections for binding. The constructor reads the client and user name from
 * preferences, wires a refresh command and starts an initial load; both paths first check
 * connectivity. GetReportsList moves to the main thread, shows a loading dialog, rebuilds RptList
 * from the JSON response's "Table1" and "Table2" arrays and then records a tracking event, with
 * IsBusy set for the duration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;

namespace ZalriTix.ViewModels
{
    public class ReportsViewModel:BaseViewModel
    {
        IReportService rptService;
        WelbevikTracking tracker;
        CommonFunctions commFunction;
        /// <summary>
        /// Both values are read once in the constructor, so a later change to the stored
        /// preferences is not picked up by subsequent loads.
        /// </summary>
        string strClient;
        string strUsername;
        public ReportsViewModel() {
            rptService = new ReportService();
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();
            strClient = Preferences.Get("Client", string.Empty);
            strUsername = Preferences.Get("UserName", string.Empty);
            RptList = new ObservableCollection<Reports>();
            // The refresh does nothing when offline, with no message to the user.
            CmdGetReportsList = new Command(() => {
                if (commFunction.DoIHaveInternet())
                    GetReportsList();
            });
            // Only the connectivity check runs on the background thread, because GetReportsList
            // posts its own work to the main thread.
            Task.Run(()=> {
                if(commFunction.DoIHaveInternet())
                GetReportsList();
            });
        }
        public ICommand CmdGetReportsList { get; set; }

        private ObservableCollection<Reports> _rptList;

        /// <summary>
        /// GetReportsList clears and refills the existing collection, so bindings are updated by
        /// ObservableCollection's own change events rather than by this setter.
        /// </summary>
        public ObservableCollection<Reports> RptList
        {
            get { return _rptList; }
            set
            {
                _rptList = value;
                OnPropertyChanged("RptList");
            }
        }

        private void GetReportsList()
        {
            try {
                // The body runs on the main thread because it shows a dialog and changes the bound
                // RptList.
                MainThread.BeginInvokeOnMainThread(async () => {
                    IsBusy = true;
                    try {
                    // Leaving the using block closes the dialog, including when an exception
                    // leaves the block for the catch below.
                    using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting reports list... Please wait.."))
                    {
                        // The list is cleared first so that repeated refreshes do not add
                        // duplicate groups.
                        RptList.Clear();
                        List<ReportsListModel> lstRptItems = new List<ReportsListModel>();
                        List<ReportsListModel> lstTableRptItems = new List<ReportsListModel>();
                        List<ReportsListModel> lstUpdateableTableRptItems = new List<ReportsListModel>();
                        List<ReportsListModel> lstSystemRptItems = new List<ReportsListModel>();
                        // If the response lacks any of the "Table", "Table1" or "Table2" keys, the
                        // indexer yields null and the later ToString call throws, which the catch
                        // below absorbs, leaving RptList empty.
                        JObject recordList = JObject.Parse((await rptService.GetReportList(strClient, strUsername)).ToString());
                        var objRptItems = recordList["Table"];
                        var objTableRptItems = recordList["Table1"];
                        var objSystemRptItems = recordList["Table2"];
                        // With NullValueHandling.Ignore, JSON nulls leave the model's properties
                        // at their defaults.
                        lstRptItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ReportsListModel>>(objRptItems.ToString(), new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        lstTableRptItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ReportsListModel>>(objTableRptItems.ToString(), new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        lstSystemRptItems = JsonConvert.DeserializeObject<List<ReportsListModel>>(objSystemRptItems.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        ObservableCollection<ReportsListModel> obcRptList = new ObservableCollection<ReportsListModel>();
                        ObservableCollection<ReportsListModel> obcTableItemReportList = new ObservableCollection<ReportsListModel>();
                        ObservableCollection<ReportsListModel> obcUpdateableTableRptItemReportList = new ObservableCollection<ReportsListModel>();
                        ObservableCollection<ReportsListModel> obcSystemRptList = new ObservableCollection<ReportsListModel>();
                        foreach (ReportsListModel item in lstRptItems)
                        {
                            obcRptList.Add(item);
                        }
                        foreach (ReportsListModel item in lstTableRptItems)
                        {
                            obcTableItemReportList.Add(item);
                        }
                        foreach (ReportsListModel item in lstSystemRptItems)
                        {
                            // For example, a Client_ID of null or "" goes to the system list,
                            // while "C01" or the literal text "null" goes to the else branch.
                            if (string.IsNullOrEmpty(item.Client_ID) && item.Client_ID != "null")
                            {
                                obcSystemRptList.Add(item);
                            }
                            else
                            {
                                obcUpdateableTableRptItemReportList.Add(item);
                            }
                        }

                        // The groups are added in this fixed order, "Table Reports" first and then
                        // "System Reports".
                        RptList.Add(new Reports()
                        {
                            Name = "Table Reports",
                            Icon = "",
                            RptItems = obcTableItemReportList
                        });
                        RptList.Add(new Reports()
                        {
                            Name = "System Reports",
                            Icon = "",
                            RptItems = obcSystemRptList
                        });
                        // Tracking happens after the groups are added, so a tracking failure still
                        // leaves the list filled.
                        await tracker.Track(strUsername, strClient, "Reports page", "");
                    }
                    }
                    catch (Exception) {
                    }
                    // This runs after the try/catch so the busy flag clears whether the load
                    // succeeded or failed.
                    IsBusy = false;
                });
            }
            catch (Exception) {
                // This covers a failure to schedule the work on the main thread.
                IsBusy = false;
            }
        }
    }
}
