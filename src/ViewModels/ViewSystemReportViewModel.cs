/*
 * Runs one of six named system reports for the stored client and user. The result is either drawn
 * into a StackLayout the page supplies or downloaded as a file and opened in the share sheet.
 * GetTableReport reads the search values from public properties (WorkflowName, SubmittedFrom,
 * SubmittedTo, RecNo and User), and the SystemReportSearch popup is given this view model.
 * ShareFlag chooses between drawing and sharing and is also sent to the service, so
 * GetExcelFileURL toggles it around one GetTableReport call. The get and share commands do nothing
 * without a connection.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalriTix.Interfaces;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace ZalriTix.ViewModels
{
    public class ViewSystemReportViewModel : BaseViewModel
    {
        IReportService rptService;
        CommonFunctions commFunction;
        string strClient;
        string strUsername;
        public ICommand CmdGetreport { get; set; }
        public ICommand CmdOpenSearch { get; set; }
        public ICommand CmdShareReport { get; set; }
        /// <summary>
        /// Only its Dept_ID is read, and it is sent with every report type, so it has to be set
        /// before any report runs.
        /// </summary>
        public ReportRecordsList WorkflowName { get; set; }
        public string SubmittedFrom { get; set; }
        public string SubmittedTo { get; set; }
        public string RecNo { get; set; }
        public string User { get; set; }
        /// <summary>
        /// A string flag compared as text: "false" draws a table, and any other value takes the
        /// download-and-share path.
        /// </summary>
        public string ShareFlag { get; set; } = "false";
        Xamarin.Forms.INavigation _navigationService;
        private ReportsListModel _rptDetails;
        /// <summary>
        /// The page's layout that receives the drawn report. Each draw replaces it with the layout
        /// ReportBuilder returns.
        /// </summary>
        private StackLayout stReportContainer;
        private string _searchFields;
        ReportBuilder rptBuilder;
        public string SearchFields
        {
            get
            {
                return _searchFields;
            }
            set
            {
                _searchFields = value;
                OnPropertyChanged("SearchFields");
            }
        }

        public ReportsListModel RptDetails
        {
            get
            {
                return _rptDetails;
            }
            set
            {
                _rptDetails = value;
                OnPropertyChanged("RptDetails");
            }
        }

        public ViewSystemReportViewModel(Xamarin.Forms.INavigation Nav, Models.ReportsListModel rptDetails, StackLayout st)
        {
            rptService = new ReportService();
            commFunction = new CommonFunctions();
            rptBuilder = new ReportBuilder();
            strClient = Preferences.Get("Client", string.Empty);
            strUsername = Preferences.Get("UserName", string.Empty);
            RptDetails = rptDetails;
            stReportContainer = st;
            _navigationService = Nav;
            SearchFields = "";
            CmdGetreport = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GetTableReport();
                }
            });
            CmdOpenSearch = new Command(async () =>
            {
                await OpenSearchcriteria();
            });
            CmdShareReport = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GetExcelFileURL();
                }
            });
            // The search popup opens as soon as the page is created, so the user picks criteria
            // before any report runs. The internet check runs on a background thread; the popup
            // and the busy flag are handled on the main thread.
            Task.Run(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                  // The main-thread call is awaited inside the background task, but the
                  // constructor does not keep or await that task, so it returns before the popup
                  // opens.
                  await MainThread.InvokeOnMainThreadAsync(OpenSearchcriteria);
                }
            });
        }

        async Task GetTableReport()
        {
            try
            {
                IsBusy = true;
                string strReport = string.Empty;
                // The report name is lowercased and matched against six fixed names. The audit
                // trail report sends RecNo instead of the date range, and the pending report also
                // sends User. A name matching none leaves strReport empty, which fails to parse on
                // the table path and ends in the catch with nothing drawn.
                switch (RptDetails.Report.ToLower())
                {
                    case "approver performance report":
                        strReport = await rptService.GetApproverPerformanceReport(strClient,strUsername, WorkflowName.Dept_ID, SubmittedFrom, SubmittedTo, ShareFlag);
                        break;
                    case "welbevik audit trail report":
                        strReport = await rptService.GetAuditTrialReport(strClient,strUsername, WorkflowName.Dept_ID, RecNo, ShareFlag);
                        break;
                    case "completed requests reports":
                        strReport = await rptService.GetCompletedRequestReport(strClient, strUsername, WorkflowName.Dept_ID, SubmittedFrom, SubmittedTo, ShareFlag);
                        break;
                    case "current status report":
                        strReport = await rptService.GetCurrentStatusReport(strClient, strUsername, WorkflowName.Dept_ID, SubmittedFrom, SubmittedTo, ShareFlag);
                        break;
                    case "pending requests reports":
                        strReport = await rptService.GetPendingRequestReport(strClient, strUsername, WorkflowName.Dept_ID, SubmittedFrom, SubmittedTo, ShareFlag, User);
                        break;
                    case "workflow performance report":
                        strReport = await rptService.GetWorkflowPerformanceReport(strClient, strUsername, WorkflowName.Dept_ID, SubmittedFrom, SubmittedTo, ShareFlag);
                        break;
                    default:
                        break;
                }
                if (ShareFlag == "false")
                {
                    // In table mode the service returns JSON with the rows under "Table".
                    var resReportTable = JObject.Parse(strReport.ToString());
                    JToken objRecDetails = resReportTable["Table"];
                    // Cleared on the calling thread before the new content is queued for the main
                    // thread.
                    stReportContainer.Children.Clear();
                    // The null-conditional covers a missing "Table" key: null?.Count() is null and
                    // null > 0 is false, so the empty-result message is drawn.
                    if (objRecDetails?.Count() > 0)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Posted rather than awaited, so IsBusy may turn false before the
                            // table appears. The field is reassigned to the layout ReportBuilder
                            // returns.
                            stReportContainer = rptBuilder.CreateTable("", objRecDetails, stReportContainer);
                        });
                    }
                    else
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            stReportContainer = rptBuilder.CreateEmptyTable("", "We found no data matching your query. Try adding less filters and search again.", stReportContainer);
                        });
                    }
                }
                else {
                    // In share mode the service returns either the literal "error" or a file URL.
                    // Nothing is shown when it is "error" or when the download does not report
                    // "success".
                    if (strReport != "error")
                    {
                        // The file name is the last path segment; for example, ".../reports/Audit
                        // Log.xlsx" gives "Audit Log.xlsx".
                        string strFileName = strReport.Split('/').Last();
                        if (await commFunction.DownloadFileFromURI(strReport, strFileName) == "success")
                        {
                            // The stored path is looked up with spaces turned into underscores, so
                            // "Audit Log.xlsx" is read as "Audit_Log.xlsx", although the download
                            // was given the original name.
                            string filePath = DependencyService.Get<IFileStore>().GetFilePath(strFileName.Replace(' ', '_'));
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = strFileName,
                                File = new ShareFile(filePath)
                            });
                        }
                    }
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Errors are swallowed with no message, and only IsBusy is reset.
                IsBusy = false;
            }
        }
        async Task OpenSearchcriteria()
        {
            try
            {
                IsBusy = true;
                // An Rg.Plugins.Popup extension on the stored navigation object. IsBusy is true
                // only while the push is awaited, not for as long as the popup stays open.
                await _navigationService.PushPopupAsync(new SystemReportSearch(RptDetails, this));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets ShareFlag to "true" for this one run and back to "false" after it, so later Get
        /// Report taps draw the table again.
        /// </summary>
        async Task GetExcelFileURL()
        {
            try
            {
                IsBusy = true;
                ShareFlag = "true";
                // GetTableReport catches its own exceptions, so the ShareFlag reset after it still
                // runs even when the download or share fails.
                await GetTableReport();
                ShareFlag = "false";
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
    }
}
