/*
 * Backs a popup that collects filters for a system report and hands them to the report page's view
 * model. On construction it checks connectivity on a worker thread and then loads the workflow
 * list on the main thread. The report name sets which controls appear: audit trail reports show a
 * record picker and hide the dates, and pending-request reports show a user picker. Choosing a
 * workflow refills whichever picker applies. Applying copies the selections into
 * ViewSystemReportViewModel, runs its report command and closes the popup.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public class SystemReportSearchViewModel : BaseViewModel
    {
        private readonly IReportService rptServ;
        private readonly CommonFunctions commFunction;
        /// <summary>
        /// Client and user name are read once from Preferences in the constructor and sent with
        /// every report service call.
        /// </summary>
        private readonly string strClient;
        private readonly string strUsername;
        /// <summary>
        /// Its Report name is compared case-insensitively to choose which pickers are shown and
        /// which list FillDropdowns loads.
        /// </summary>
        private readonly ReportsListModel ReportDetails;

        private string _workflow;
        private string _submittedStartDt;
        private string _submittedEndDt;
        private string _recNo;
        private string _users;
        private bool _userVisible;
        private bool _recVisible;
        private ReportRecordsList _selectedWorkflow;
        private ReportRecordsIDList _selectedRecNo;
        private ReportUsersList _selectedUser;
        /// <summary>
        /// The report page's view model, which receives the chosen filters and runs the report.
        /// </summary>
        private readonly ViewSystemReportViewModel vModel;
        private ObservableCollection<ReportRecordsList> _reportWorkflowsList;
        private ObservableCollection<ReportUsersList> _usersList;
        private ObservableCollection<ReportRecordsIDList> _recsList;
        public ICommand CmdGetreport { get; set; }
        public ICommand CmdCloseSearch { get; set; }
        public ICommand CmdChangeWorkflowEvent { get; set; }
        public string Workflow
        {
            get => _workflow;
            set { _workflow = value; OnPropertyChanged(nameof(Workflow)); }
        }
        public string SubmittedStartDt
        {
            get => _submittedStartDt;
            set { _submittedStartDt = value; OnPropertyChanged(nameof(SubmittedStartDt)); }
        }
        public string SubmittedEndDt
        {
            get => _submittedEndDt;
            set { _submittedEndDt = value; OnPropertyChanged(nameof(SubmittedEndDt)); }
        }
        public string RecNo
        {
            get => _recNo;
            set { _recNo = value; OnPropertyChanged(nameof(RecNo)); }
        }
        public string Users
        {
            get => _users;
            set { _users = value; OnPropertyChanged(nameof(Users)); }
        }
        public ObservableCollection<ReportRecordsList> ReportWorkflowsList
        {
            get => _reportWorkflowsList;
            set { _reportWorkflowsList = value; OnPropertyChanged(nameof(ReportWorkflowsList)); }
        }
        public bool UserVisible
        {
            get => _userVisible;
            set { _userVisible = value; OnPropertyChanged(nameof(UserVisible)); }
        }
        public bool RecVisible
        {
            get => _recVisible;
            set { _recVisible = value; OnPropertyChanged(nameof(RecVisible)); }
        }
        public ReportRecordsList SelectedWorkflow
        {
            get => _selectedWorkflow;
            set { _selectedWorkflow = value; OnPropertyChanged(nameof(SelectedWorkflow)); }
        }
        /// <summary>
        /// GetSearchParams reads StartDate and EndDate, not SubmittedStartDt and SubmittedEndDt.
        /// </summary>
        public string StartDate
        {
            get => _startDate;
            set { _startDate = value; OnPropertyChanged(nameof(StartDate)); }
        }
        public string EndDate
        {
            get => _endDate;
            set { _endDate = value; OnPropertyChanged(nameof(EndDate)); }
        }
        public ObservableCollection<ReportUsersList> UsersList
        {
            get => _usersList;
            set { _usersList = value; OnPropertyChanged(nameof(UsersList)); }
        }
        public ObservableCollection<ReportRecordsIDList> RecsList
        {
            get => _recsList;
            set { _recsList = value; OnPropertyChanged(nameof(RecsList)); }
        }
        public ReportUsersList SelectedUser
        {
            get => _selectedUser;
            set { _selectedUser = value; OnPropertyChanged(nameof(SelectedUser)); }
        }
        public ReportRecordsIDList SelectedRecNo
        {
            get => _selectedRecNo;
            set { _selectedRecNo = value; OnPropertyChanged(nameof(SelectedRecNo)); }
        }
        public bool StartDateVisible
        {
            get => _startDateVisible;
            set { _startDateVisible = value; OnPropertyChanged(nameof(StartDateVisible)); }
        }
        public bool EndDateVisible
        {
            get => _endDateVisible;
            set { _endDateVisible = value; OnPropertyChanged(nameof(EndDateVisible)); }
        }
        /// <summary>
        /// Date pickers start visible; the constructor hides both only for the audit trail report.
        /// </summary>
        private bool _startDateVisible = true;
        private bool _endDateVisible = true;
        private string _startDate = "";
        private string _endDate = "";

       
        private readonly INavigation _navigationService;
        /// <summary>
        /// Builds the empty bound collections before starting the background load, so
        /// GetWorkflowsList always has lists to clear and fill.
        /// </summary>
        public SystemReportSearchViewModel(ReportsListModel rptDetails, ViewSystemReportViewModel tblViewModel, INavigation Nav)
        {
                ReportDetails = rptDetails;
                rptServ = new ReportService();
                strClient = Preferences.Get("Client", string.Empty);
                strUsername = Preferences.Get("UserName", string.Empty);
                commFunction = new CommonFunctions();
                _navigationService = Nav;
                vModel = tblViewModel;
                ReportWorkflowsList = new ObservableCollection<ReportRecordsList>();
                UsersList = new ObservableCollection<ReportUsersList>();
                RecsList = new ObservableCollection<ReportRecordsIDList>();
                // Closes the popup without passing any filters to the report page.
                CmdCloseSearch = new Command(async () =>
                {
                    await _navigationService.PopPopupAsync();
                });

                // Raised when the workflow selection changes, and refills the record or user list
                // for the new workflow.
                CmdChangeWorkflowEvent = new Command(() =>
                {
                    FillDropdowns();
                });

                CmdGetreport = new Command(async () =>
                {
                    await GetSearchParams();
                });

                // The connectivity check runs off the UI thread. The load is then sent back to the
                // main thread because it changes a collection bound to the view; with no
                // connection the workflow list stays empty.
                Task.Run(() =>
                {
                        if (commFunction.DoIHaveInternet())
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await GetWorkflowsList();
                            });
                        }
                });

                // Any other report name leaves both pickers hidden and both dates visible.
                if (ReportDetails.Report.ToLower() == "welbevik audit trail report")
                {
                    RecVisible = true;
                    StartDateVisible = false;
                    EndDateVisible = false;
                }
                else if (ReportDetails.Report.ToLower() == "pending requests reports")
                {
                    UserVisible = true;
                }
        }

        /// <summary>
        /// Copies the current selections into the report view model, then starts its report command
        /// if it can run, and closes the popup in either case.
        /// </summary>
        private async Task GetSearchParams()
        {
            try
            {
                IsBusy = true;
                vModel.WorkflowName = SelectedWorkflow;
                // Keeps only the text before the first space, so a "date time" value passes just
                // its date part; a null date stays null.
                vModel.SubmittedFrom = StartDate?.Split(' ')[0];
                vModel.SubmittedTo = EndDate?.Split(' ')[0];
                // A picker with no selection passes null for the record number or user.
                vModel.RecNo = SelectedRecNo?.ID;
                vModel.User = SelectedUser?.User_Name;
                if (vModel.CmdGetreport.CanExecute(null))
                {
                    vModel.CmdGetreport.Execute(null);
                }
                await _navigationService.PopPopupAsync();
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the picker that matches the report type for the selected workflow's Dept_ID. The
        /// work is queued on the main thread, so this try does not catch exceptions thrown inside
        /// the queued lambda.
        /// </summary>
        private void FillDropdowns()
        {
            try
            {
                IsBusy = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                        if (ReportDetails.Report.ToLower() == "welbevik audit trail report")
                        {
                            List<ReportRecordsIDList> lstRecIDs = await rptServ.GetRecordsByWorkflow(strClient, strUsername, SelectedWorkflow.Dept_ID);
                            RecsList.Clear();
                            // A null reply from the service is treated as an empty list, which
                            // leaves RecsList empty.
                            foreach (ReportRecordsIDList rec in lstRecIDs ?? new List<ReportRecordsIDList>())
                            {
                                RecsList.Add(rec);
                            }
                        }
                        else if (ReportDetails.Report.ToLower() == "pending requests reports")
                        {
                            List<ReportUsersList> lstUsers = await rptServ.GetUsersByWorkflow(strClient, strUsername, SelectedWorkflow.Dept_ID);
                            UsersList.Clear();
                            // "All" is always the first user entry, even when the service returns
                            // nobody; choosing it passes "All" as the user filter.
                            ReportUsersList all = new ReportUsersList { User_Name = "All" };
                            UsersList.Add(all);
                            foreach (ReportUsersList user in lstUsers ?? new List<ReportUsersList>())
                            {
                                UsersList.Add(user); 
                            }
                        }
                });
                // Cleared as soon as the load is queued, before the awaited service call has
                // finished.
                IsBusy = false;
            }
            catch (Exception)
            {

                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the workflow list with the service's reply, and is called from the constructor
        /// on the main thread.
        /// </summary>
        public async Task GetWorkflowsList()
        {
            try
            {
                IsBusy = true;
                List<ReportRecordsList> reportWorkflowsList = await rptServ.GetWorklowsList(strClient, strUsername);
                // The list is cleared before the null check, so a null reply leaves the picker
                // empty rather than keeping old entries.
                ReportWorkflowsList.Clear();
                if (reportWorkflowsList != null)
                {
                    foreach (ReportRecordsList flow in reportWorkflowsList)
                    {
                        ReportWorkflowsList.Add(flow);
                    }
                }
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }


        }
    }


}
