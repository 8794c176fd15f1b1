/*
 * Backs the dashboard screen by fetching the signed-in user's pending tasks and completion counts
 * from the injected IDashboard service and exposing them as bindable properties. LoadPendingItems
 * is the one loading path: the constructor starts it once in the background when a connection is
 * available, and RefreshCommand runs it again. The service reply is a JSON object with three
 * tables. Table holds the task rows, Table1 holds the client date used to stamp each row, and
 * Table2 holds the totals from which the percentage and progress strings are derived. IsBusy stops
 * two loads from overlapping.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class DashboardNewViewModel : BaseViewModel
    {
        private readonly IDashboard dashService;

        public WelbevikTracking tracker;
        private readonly CommonFunctions commFunction = new CommonFunctions();
        private ObservableCollection<PendingTasksList> _pendingTasksList;
        private bool _isEmptyLabelVisible;
        private int _count;
        private string _totalTasksCount;
        private string _completedTaskCount;
        private string _completedPercent;
        private string _progressValue;
        /// <summary>
        /// Username and Client are read from Preferences at construction and sent with every
        /// service and tracking call; a missing preference gives an empty string.
        /// </summary>
        public string Username { get; set; }
        public string Client { get; set; }
        public Command RefreshCommand { get; }
        public ObservableCollection<PendingTasksList> PendingTasksList
        {
            get { return _pendingTasksList; }
            set
            {
                _pendingTasksList = value;
                OnPropertyChanged("PendingTasksList");
            }
        }
        public bool IsEmptyLabelVisible
        {
            get => _isEmptyLabelVisible;
            set
            {
                _isEmptyLabelVisible = value;
                OnPropertyChanged(nameof(IsEmptyLabelVisible));
            }
        }
        /// <summary>
        /// Setting Count also sets IsEmptyLabelVisible, so assigning 0 after a load with no task
        /// rows shows the empty label, and any positive count hides it.
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                IsEmptyLabelVisible = _count == 0;
                OnPropertyChanged(nameof(Count));
            }
        }
        public string TotalTasksCount
        {
            get => _totalTasksCount;
            set
            {
                _totalTasksCount = value;
                OnPropertyChanged(nameof(TotalTasksCount));
            }
        }

        public string CompletedTaskCount
        {
            get => _completedTaskCount;
            set
            {
                _completedTaskCount = value;
                OnPropertyChanged(nameof(CompletedTaskCount));
            }
        }

        public string CompletedPercent
        {
            get => _completedPercent;
            set
            {
                _completedPercent = value;
                OnPropertyChanged(nameof(CompletedPercent));
            }
        }

        /// <summary>
        /// Holds the completed-to-total ratio as text, such as "0.375", while CompletedPercent
        /// holds the floored whole percentage, such as "37".
        /// </summary>
        public string ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public DashboardNewViewModel(IDashboard service)
        {
            dashService = service;
            tracker = new WelbevikTracking();
            Username = Preferences.Get("UserName", string.Empty);
            Client = Preferences.Get("Client", string.Empty);
            IsEmptyLabelVisible = false;
            PendingTasksList = new ObservableCollection<PendingTasksList>();
            IsBusy = false;
            // Does nothing when offline and shows no message; LoadPendingItems itself returns at
            // once if a load is already running.
            RefreshCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet() == true)
                {
                    await LoadPendingItems();
                }
            });

            Task.Run(async () =>
            {
                if (commFunction.DoIHaveInternet() == true)
                {
                    // The load is sent to the main thread because it clears and fills the bound
                    // PendingTasksList and shows dialogs. BeginInvokeOnMainThread does not wait,
                    // so the tracking call below can run before the load finishes.
                    MainThread.BeginInvokeOnMainThread(async () => 
                    {
                        await LoadPendingItems();
                    });

                    await tracker.Track(Username, Client, "Dashboard Page", "");
                }
            });
        }
        public async Task LoadPendingItems()
        {
            if (IsBusy)
                return;

            IMaterialModalPage dialog = null;

            try
            {
                IsBusy = true;

                // A failure to show the loading dialog is swallowed, so the data load still goes
                // ahead without it and dialog stays null.
                try
                {
                    dialog = await MaterialDialog.Instance?.LoadingDialogAsync("Loading your pending items... Please wait...");
                }
                catch (Exception)
                {

                }

                // Parse throws on a reply that is not a JSON object, and the indexing below throws
                // if Table1 or Table2 is missing or empty; each of these ends in the catch block's
                // connection alert.
                JObject jsonResults = JObject.Parse(await dashService.GetTopPerformerPercentage(Username, Client));

                if (jsonResults != null)
                {
                    // The old rows are cleared only once the reply has parsed, so a failure before
                    // this line leaves the previous rows on screen.
                    PendingTasksList.Clear();
                    JToken jsonResultTable = jsonResults["Table"];
                    JToken jsonDateTable = jsonResults["Table1"];
                    JToken jsonCountTable = jsonResults["Table2"];
                    string strClientDate = jsonDateTable[0]["Client_Date"].ToString();

                    TotalTasksCount = jsonCountTable[0]["Total_Req"].ToString();
                    CompletedTaskCount = jsonCountTable[0]["Reached_End"].ToString();
                    CompletedPercent = GetCompletedPercentage(CompletedTaskCount, TotalTasksCount);
                    ProgressValue = GetProgressValue(CompletedTaskCount, TotalTasksCount);

                    List<PendingTasksList> PendingTasks = new List<PendingTasksList>();
                    string jsonTable = jsonResultTable.ToString();
                    // NullValueHandling.Ignore skips null JSON values, so those model properties
                    // keep their defaults instead of being set to null.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                    };

                    foreach (PendingTasksList item in JsonConvert.DeserializeObject<List<PendingTasksList>>(jsonTable, settings))
                    {
                        // Each row's display stamp is computed from that row's own Time and the
                        // single client date taken from Table1.
                        item.Time_Stamp = commFunction.GetTimeStamp(item.Time, strClientDate);

                        PendingTasksList.Add(item);
                    }

                    Count = PendingTasksList.Count;
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;

                await MaterialDialog.Instance.AlertAsync("Unable to get data. Please check your internet connection and try again.",
                    "Welbevik Alert", "OK");
            }
            finally
            {
                if (dialog != null)
                    await dialog?.DismissAsync();
            }
        }
        /// <summary>
        /// Returns the floored whole percentage as text. For example, completed "3" of total "8"
        /// gives 3 / 8 = 0.375, which times 100 is 37.5 and floors to "37". A completed value of
        /// "0" returns "0" without dividing, and text that does not parse as a number is caught and
        /// also gives "0".
        /// </summary>
        public string GetCompletedPercentage(string strCompleted, string strTotal)
        {
            string retVal = "0";

            try
            {
                if (strCompleted == "0")
                {
                    return retVal;
                }

                double val = Convert.ToDouble(Math.Floor((Convert.ToDouble(strCompleted) / Convert.ToDouble(strTotal)) * 100));

                retVal = val.ToString();
            }
            catch (Exception ex)
            {

            }

            return retVal;
        }
        /// <summary>
        /// Takes the same inputs and guards as GetCompletedPercentage but does no scaling or
        /// flooring, so "3" of "8" returns the ratio "0.375"; the number is formatted with the
        /// current culture.
        /// </summary>
        public string GetProgressValue(string strCompleted, string strTotal)
        {
            string retVal = "0";

            try
            {
                if (strCompleted == "0")
                {
                    return retVal;
                }

                double val = Convert.ToDouble(Convert.ToDouble(strCompleted) / Convert.ToDouble(strTotal));

                retVal = val.ToString();
            }
            catch (Exception ex)
            {

            }

            return retVal;
        }
    }
}
