/*
 * Runs a table report, identified by RptDetails.ID, with one set of field, operator and value
 * criteria and draws the rows into the page's StackLayout. It can also download the same query as
 * an Excel file to share. When created, it fetches the report's search fields from the report
 * service under a loading dialog and then opens the ReportSearch popup with this view model and
 * that field string. GetTableReport and GetExcelFileURL both read FieldName, Operator and
 * FieldValue, and GetTableReport splits FieldValue and FieldDispName on "|!" to build a header.
 * Get and share do nothing when CommonFunctions reports no connection.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalriTix.Interfaces;
using Xamarin.Forms.Xaml;
using System.Linq;
using XF.Material.Forms.UI.Dialogs; 

namespace ZalriTix.ViewModels
{
    public class ViewTblReportViewModel : BaseViewModel
    {
        IReportService rptService;
        CommonFunctions commFunction;
        string strClient;
        string strUsername;
        public ICommand CmdGetreport { get; set; }
        public ICommand CmdOpenSearch { get; set; }
        public ICommand CmdShareReport { get; set; }
        Xamarin.Forms.INavigation _navigationService;
        ReportBuilder rptBuilder;
        private ReportsListModel _rptDetails;
        private string _fieldName;
        private string _operator;
        private string _fieldValue;
        private string _fieldDispName;
        private string _searchFields;
        private StackLayout stReportContainer;
        public WebView wbTable = new WebView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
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

        public string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                _fieldName = value;
                OnPropertyChanged("FieldName");
            }
        }

        public string Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
                OnPropertyChanged("Operator");
            }
        }

        public string FieldValue
        {
            get
            {
                return _fieldValue;
            }
            set
            {
                _fieldValue = value;
                OnPropertyChanged("FieldValue");
            }
        }

        public string FieldDispName
        {
            get
            {
                return _fieldDispName;
            }
            set
            {
                _fieldDispName = value;
                OnPropertyChanged("FieldDispName");
            }
        }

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

        public ViewTblReportViewModel(Xamarin.Forms.INavigation Nav, ReportsListModel rptDetails, StackLayout st)
        {
            rptService = new ReportService();
            commFunction = new CommonFunctions();
            rptBuilder = new ReportBuilder();
            strClient = Preferences.Get("Client", string.Empty);
            strUsername = Preferences.Get("UserName", string.Empty);
            RptDetails = rptDetails;
            stReportContainer = st;
            _navigationService = Nav;
            // All five start as empty strings so the "|!" splits in GetTableReport work before any
            // search. Splitting "" gives one empty entry, so the header stays empty.
            SearchFields = FieldName = Operator = FieldValue = FieldDispName = "";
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
            // The loading dialog wraps the whole download and share and closes only when
            // GetExcelFileURL returns.
            CmdShareReport = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Please wait.."))
                    {
                        await GetExcelFileURL();
                    }
                }
            });
            // The connection check runs off the UI thread, and the dialog and field fetch are then
            // posted to the main thread. The constructor awaits none of this, so it returns first.
            Task.Run(() =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Please wait.."))
                        {
                            await GetSeachCriteria();
                        }
                    });
                }
            });
        }

        async Task GetSeachCriteria()
        {
            try
            {
                IsBusy = true;
                // The search field definitions come back as a single string and are kept unchanged
                // for the popup.
                SearchFields = await rptService.GetSearchField(strClient, strUsername, RptDetails.ID);
                // Opening is posted rather than awaited, so IsBusy clears and the caller's loading
                // dialog closes once the fields arrive, before the popup finishes appearing.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await OpenSearchcriteria();
                });
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
        async Task OpenSearchcriteria()
        {
            try
            {
                IsBusy = true;
                // Pushes onto the global Rg.Plugins.Popup stack. IsBusy is true only while the
                // push is awaited.
                await PopupNavigation.Instance.PushAsync(new ReportSearch(this, SearchFields));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        async Task GetExcelFileURL()
        {
            try
            {
                IsBusy = true;
                // The date format preference defaults to "MM/dd/yyyy" and is sent along with the
                // query.
                string strDateFormat = Preferences.Get("Format", "MM/dd/yyyy");
                // Only the display name goes through RemoveSpecialCharacters. The criteria are
                // sent as the same raw strings the table query uses.
                string excelURL = await rptService.GetExcelFileURLForDownload(strClient, strUsername, RptDetails.ID
                    , FieldName, Operator, FieldValue, commFunction.RemoveSpecialCharacters(RptDetails.Disp_Name), strDateFormat);
                // The service returns the literal "error" or a URL whose last path segment becomes
                // the local file name. The name is used unchanged for both the download and the
                // path lookup.
                if (excelURL != "error")
                {
                    string strFileName = excelURL.Split('/').Last();
                    if (await commFunction.DownloadFileFromURI(excelURL, strFileName) == "success")
                    {
                            string filePath = DependencyService.Get<IFileStore>().GetFilePath(strFileName);
                            await Share.RequestAsync(new ShareFileRequest
                           { 
                            Title = strFileName,
                            File = new ShareFile(filePath)
                           });
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
        async Task GetTableReport()
        {
            try
            {
                // Returns without notice if anything has set IsBusy, including a search-field
                // fetch or a popup push still in progress.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                string strDateFormat = Preferences.Get("Format", "MM/dd/yyyy");
                string tableDetail = string.Empty;
                tableDetail = await rptService.GetTableReport(strClient, strUsername, RptDetails.ID,
                   FieldName, Operator, FieldValue, strDateFormat);
                string strHeader = string.Empty;

                // Display names and values are parallel "|!"-separated lists. For FieldDispName
                // "Status|!Owner" and FieldValue "Open|!", only index 0 has a value, so the loop
                // builds " Status - Open," and the trim below gives " Status - Open".
                string[] fieldDispName = FieldDispName.Split(new string[] { "|!" }, StringSplitOptions.None);
                string[] fieldValue = FieldValue.Split(new string[] { "|!" }, StringSplitOptions.None);
                strHeader = "";
                for (int i = 0; i < fieldDispName.Length; i++)
                {
                    if (fieldValue[i].Length > 0)
                    {
                        strHeader = strHeader + " " + fieldDispName[i] + " - " + fieldValue[i] + ",";
                    }
                }
                // Trims only when at least one criterion had a value, so an empty header stays
                // empty.
                if (strHeader.Length > 0)
                {
                    strHeader = strHeader.Substring(0, strHeader.Length - 1);
                }
                var resReportTable = JObject.Parse(tableDetail.ToString());
                JToken objRecDetails = resReportTable["Table"];
                // Cleared before the result is checked, so the old report disappears even if
                // drawing the new one fails.
                stReportContainer.Children.Clear();

                // A missing "Table" key makes this throw, and the catch swallows it without
                // drawing anything.
                if (objRecDetails.Count() > 0)
                {
                    // Drawing is posted to the main thread and not awaited, so IsBusy turns false
                    // before the table is built. The header built above appears with both full and
                    // empty results.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        stReportContainer = rptBuilder.CreateTable(strHeader, objRecDetails, stReportContainer);
                    });
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        stReportContainer = rptBuilder.CreateEmptyTable(strHeader, "We found no data matching your query. Try adding less filters and search again.", stReportContainer);
                    });
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Errors are swallowed with no message. Only IsBusy is reset, so the next tap is
                // not blocked by the guard above.
                IsBusy = false;
            }
        }
    }
}
