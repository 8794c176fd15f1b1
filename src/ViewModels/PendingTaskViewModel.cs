/*
 * Holds the pending tasks shown on a list page and keeps them in sync with the service. The
 * constructor starts a background check for internet access and, if it is available, runs the
 * first load on the main thread. Later pull-to-refresh calls go through RefreshCommand. Both paths
 * read the client and user name from preferences, and IsBusy stops a refresh from running during
 * the first load. Count drives IsEmptyLabelVisible, so each load ends by setting Count.
 */
using System;
using System.Threading.Tasks;
using ZalriTix.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalriTix.Helpers;

namespace ZalriTix.ViewModels
{
    public class PendingTaskViewModel : BaseViewModel
    {
        private ObservableCollection<PendingTasksList> pendingTasksList;
        public ObservableCollection<PendingTasksList> PendingTasksList
        {
            get
            {
                return pendingTasksList;
            }
            set
            {
                pendingTasksList = value;
                OnPropertyChanged("PendingTasksList");
            }
        }

        private bool _isEmptyLabelVisible;
        private bool _isRefreshing;
        private int _count;
        readonly IPendingTaskService dashService;
        readonly WelbevikTracking tracker;
        readonly CommonFunctions commFunction;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public Command RefreshCommand { get; }
        public Command SelectedItemChangedCommand { get; }

        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                // Setting Count also decides the empty label: a Count of 0 shows it, and 3 hides
                // it.
                IsEmptyLabelVisible = (_count == 0);
                OnPropertyChanged("Count");
            }
        }

        public bool IsEmptyLabelVisible
        {
            get { return _isEmptyLabelVisible; }
            set
            {
                _isEmptyLabelVisible = value;
                OnPropertyChanged("IsEmptyLabelVisible");
            }
        }
        
        public PendingTaskViewModel(IPendingTaskService pendingService)
        {
            dashService = pendingService;
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();

            PendingTasksList = new ObservableCollection<PendingTasksList>();
            IsEmptyLabelVisible = false;
            IsBusy = false;

            // The task is not awaited, so the constructor returns before any data arrives. Load
            // errors are handled inside LoadPendingTasks.
            Task.Run(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    // Marshalled to the main thread because LoadPendingTasks adds to the bound
                    // collection and raises property changes.
                    await MainThread.InvokeOnMainThreadAsync(LoadPendingTasks);
                }
            });

            RefreshCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await RefreshPendingTasks();
                }
            });
        }

        public async Task LoadPendingTasks()
        {
            try
            {
                // A call made while a load is already running returns without doing anything.
                if (!IsBusy)
                {
                    IsBusy = true;
                    string strClient = Preferences.Get("Client", string.Empty);
                    string strUsername = Preferences.Get("UserName", string.Empty);
                    var _dash = await dashService.GetPendingTask(strUsername,strClient);
                    // Items are appended to the existing collection, which raises one change
                    // notification per item.
                    foreach (var item in _dash)
                        PendingTasksList.Add(item);

                    Count = PendingTasksList.Count;
                    // A tracking failure also lands in the catch, after the items have already
                    // been added.
                    await tracker.Track(strUsername, strClient, "Pending Tasks", "");
                    IsBusy = false;
                }
                
            }
            catch (Exception)
            {
                // Both flags are reset so a failed load does not leave IsBusy stuck true, which
                // would make every later refresh return early.
                IsBusy = false;
                IsRefreshing = false;
                await Application.Current.MainPage.DisplayAlert("Welbevik", "Unable to get data. Please check your internet connection and try again.", "OK");
            }

        }

        public async Task RefreshPendingTasks()
        {
            try
            {
                // Refresh is skipped while the initial load is running; IsRefreshing is
                // cleared so the spinner stops.
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                // Results go into a new collection that replaces the old one in a single
                // assignment. The list raises one PropertyChanged instead of a change per item.
                var Items = new ObservableCollection<PendingTasksList>();

                IsRefreshing = true;
                string strClient = Preferences.Get("Client", string.Empty);
                string strUsername = Preferences.Get("UserName", string.Empty);
                var _dash = await dashService.GetPendingTask(strUsername,strClient);
                foreach (var item in _dash)
                    Items.Add(item);
                PendingTasksList = Items;
                // Count is recomputed from the new collection, so an empty result shows the empty
                // label again.
                Count = PendingTasksList.Count;

                // Refresh never sets IsBusy and makes no tracking call.
                IsRefreshing = false;
            }
            catch (Exception)
            {
                IsRefreshing = false;
                await Application.Current.MainPage.DisplayAlert("Welbevik", "Unable to get data. Please check your internet connection and try again.", "OK");
            }
        }
    }
}
