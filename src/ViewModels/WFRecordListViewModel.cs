/*
 * Loads the records of one workflow group and shows them as a list of expandable cards, with view,
 * clone and delete actions on each card. Construction blocks until the department's group list is
 * fetched, and the first group's ID is taken as the current group. Commands then fetch that
 * group's records. The JSON tables in that response set the button flags and the dashboard field
 * (Table1 to Table3) and supply the rows (Table). CreatePage rebuilds a ListView inside the
 * supplied StackLayout, and the nested RecDetailCell reads the column names, flags and dashboard
 * field back from the view model to draw each card. The inherited IsBusy flag is a shared guard:
 * loads and button handlers return early while it is set, and clone and delete clear it before
 * they reload.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;

namespace ZalriTix.ViewModels
{
    /// <summary>
    /// Takes the workflow entry and a host StackLayout at construction and writes all record UI
    /// straight into that layout in code, so the list is produced here rather than only through
    /// bindings on FieldList.
    /// </summary>
    public class WFRecordListViewModel : BaseViewModel
    {
        /// <summary>
        /// Helpers created in the constructor. The nested RecDetailCell reaches navi and
        /// commFunction through its view-model reference, because a nested type can see the private
        /// members of its enclosing class.
        /// </summary>
        private readonly WelbevikTracking tracker;
        private readonly NavigationService navi;
        private readonly CommonFunctions commFunction;
        private readonly IWelbevikService welbevikServ;
        private ObservableCollection<ddlGroupItemsModel> _ddlGroupItemsModel;
        private ObservableCollection<FieldsListModel> _fieldList;
        /// <summary>
        /// Column names of the current result, in the order of the first row's properties. Each
        /// row's FieldData is built in this same order, and RecDetailCell relies on that when it
        /// reads FieldData by position.
        /// </summary>
        public List<string> lstColNames;
        /// <summary>
        /// The row most recently passed to ShowOrHideItems, used to collapse it when another row is
        /// tapped. CreatePage resets it to null because the old rows no longer exist after a
        /// rebuild.
        /// </summary>
        private FieldsListModel _oldItem;
        private readonly WFList workflowData;
        private string grpID;
        private string recID;
        private string deptID;
        private string dashField;
        private bool isAddNewVisibile;
        private bool isRecDeleteVisibile;
        private bool isRecCloneVisibile;
        /// <summary>
        /// Text for the record count: the number of rows as a string, or "No" when the result is
        /// empty.
        /// </summary>
        private string recCount;
        private string _searchText;
        private int _selectedIndex;
        private bool _isRefreshing;

        /// <summary>
        /// Read once from Preferences in the constructor. A missing key gives an empty string,
        /// which is then passed unchanged to every service and tracking call.
        /// </summary>
        public readonly string strClient;
        public readonly string strUsername;
        public ICommand GroupChangeCmd { get; private set; }
        public Command SearchRecCmd { get; private set; }
        public Command AddNewRecCmd { get; private set; }
        public Command RefreshRecCommand { get; }
        /// <summary>
        /// Set only by RefreshGroupRecs (and cleared on a GetGroupRecs failure). It is separate
        /// from IsBusy, so a refresh does not mark the view model as busy.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        /// <summary>
        /// Drop-down source for the department's groups, filled by GetwfGroupDetails.
        /// </summary>
        public ObservableCollection<ddlGroupItemsModel> DdlGroupItemsModel
        {
            get => _ddlGroupItemsModel;
            set
            {
                _ddlGroupItemsModel = value;
                OnPropertyChanged(nameof(DdlGroupItemsModel));
            }
        }
        /// <summary>
        /// Untyped result of deserializing the records response. SetAddNewVisibility and CreatePage
        /// each turn it back into text and parse it as a JObject with arrays named Table, Table1,
        /// Table2 and Table3.
        /// </summary>
        public dynamic RecDetails { get; set; }
        public ObservableCollection<FieldsListModel> FieldList
        {
            get => _fieldList;
            set
            {
                _fieldList = value;
                OnPropertyChanged(nameof(FieldList));
            }
        }
        public List<string> LstColNames
        {
            get => lstColNames;
            set
            {
                lstColNames = value;
                OnPropertyChanged(nameof(LstColNames));
            }
        }
        /// <summary>
        /// Host layout whose children CreatePage clears and replaces on every load, so nothing else
        /// added to it survives a reload.
        /// </summary>
        public StackLayout StlContainer { get; set; }
        #region--Public Variables--

        /// <summary>
        /// Group whose records are fetched, deleted, cloned and opened. GetwfGroupDetails sets it
        /// to the first group, and every load reads whatever value it holds at the moment it runs.
        /// </summary>
        public string GrpID
        {
            get { return grpID; }
            set
            {
                grpID = value;
                OnPropertyChanged(nameof(GrpID));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }
        public string RecID
        {
            get { return recID; }
            set
            {
                recID = value;
                OnPropertyChanged(nameof(RecID));
            }
        }
        public string DeptID
        {
            get { return deptID; }
            set
            {
                deptID = value;
                OnPropertyChanged(nameof(DeptID));
            }
        }
        /// <summary>
        /// Set from Table1's "new line" row. It is false from the constructor until a records load
        /// says otherwise.
        /// </summary>
        public bool IsAddNewVisibile
        {
            get { return isAddNewVisibile; }
            set
            {
                isAddNewVisibile = value;
                OnPropertyChanged(nameof(IsAddNewVisibile));
            }
        }
        /// <summary>
        /// Set to 0 in the constructor; nothing else in this class reads or writes it.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }
        public string RecCount
        {
            get { return recCount; }
            set
            {
                recCount = value;
                OnPropertyChanged(nameof(RecCount));
            }
        }
        public bool IsRecDeleteVisibile
        {
            get { return isRecDeleteVisibile; }
            set
            {
                isRecDeleteVisibile = value;
                OnPropertyChanged(nameof(IsRecDeleteVisibile));
            }
        }
        public bool IsRecCloneVisibile
        {
            get { return isRecCloneVisibile; }
            set
            {
                isRecCloneVisibile = value;
                OnPropertyChanged(nameof(IsRecCloneVisibile));
            }
        }
        /// <summary>
        /// Column name taken from Table3. RecDetailCell shows this column in each card's
        /// always-visible header next to ID. It is empty when Table3 has no rows.
        /// </summary>
        public string DashField
        {
            get { return dashField; }
            set
            {
                dashField = value;
                OnPropertyChanged(nameof(DashField));
            }
        }
        #endregion
        /// <summary>
        /// Wires up the services and commands, then blocks on the group-list load. When online and
        /// the load succeeds, GrpID and DdlGroupItemsModel are therefore filled before the caller
        /// continues. Records are not loaded here.
        /// </summary>
        public WFRecordListViewModel(WFList wfData, StackLayout stlContainer)
        {
            navi = new NavigationService();
            commFunction = new CommonFunctions();
            welbevikServ = new WelbevikService();
            tracker = new WelbevikTracking();
            DdlGroupItemsModel = new ObservableCollection<ddlGroupItemsModel>();
            workflowData = wfData;
            SelectedIndex = 0;
            StlContainer = stlContainer;
            IsBusy = false;
            IsAddNewVisibile = false;
            DeptID = wfData.Dept_ID;
            // Placeholder count until CreatePage writes a number or "No".
            RecCount = "No ";
            strClient = Preferences.Get("Client", string.Empty);
            strUsername = Preferences.Get("UserName", string.Empty);

            // The loading dialog is shown from the main thread, so the work is posted there and
            // the command itself returns at once. If anything in the dialog block throws,
            // GetGroupRecs is called once more without a dialog.
            GroupChangeCmd = new Command(() =>
            {
                // With no connection the command does nothing and shows no message.
                if (commFunction.DoIHaveInternet())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting all records list... Please wait..."))
                            {
                                await GetGroupRecs(SearchText);
                            }
                        }
                        catch
                        {
                            await GetGroupRecs(SearchText);
                        }

                    });
                }
            }, () => { return !IsBusy; });

            // Same load as GroupChangeCmd using the current SearchText, but with no retry if the
            // dialog block throws.
            SearchRecCmd = new Command(() =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting all records list... Please wait..."))
                        {
                            await GetGroupRecs(SearchText);
                        }
                    });
                }
            }, () => { return !IsBusy; });

            // Opens the create form through NavigateToAddNewRec, only when a connection is
            // available.
            AddNewRecCmd = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await NavigateToAddNewRec();
                }
            }, () => { return !IsBusy; });

            // Bound to the ListView's pull-to-refresh in CreatePage. It has no canExecute
            // predicate and goes through RefreshGroupRecs, which toggles IsRefreshing instead of
            // IsBusy.
            RefreshRecCommand = new Command(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting all records list... Please wait..."))
                    {
                        await RefreshGroupRecs(SearchText);
                    }
                }
            });

            // Task.Run moves the load off the calling thread, and Wait holds the constructor until
            // the load ends. With no connection the group list stays empty and GrpID stays null.
            Task.Run(async () =>
            {
                if (commFunction.DoIHaveInternet())
                {
                    await GetwfGroupDetails(DeptID);
                }
            }).Wait();
        }

        #region Get All Group Details
        /// <summary>
        /// Fetches the department's groups for the stored user, level and client. The response is a
        /// JSON object whose Table array lists the groups. The first group's Group_ID becomes
        /// GrpID, making it the default, and the whole array is deserialized into the drop-down
        /// collection. When IsBusy is already set, the call does nothing.
        /// </summary>
        public async Task GetwfGroupDetails(string strDeptID)
        {
            try
            {
                if (!IsBusy)
                {
                    // Cleared before the request, so a failed load leaves an empty list rather
                    // than the previous groups.
                    DdlGroupItemsModel.Clear();
                    IsBusy = true;
                    string strLevel = Preferences.Get("Level", string.Empty);
                    var resp = await welbevikServ.GetGroupList(strUsername, strDeptID, strLevel, strClient);
                    JObject itemss = JObject.Parse(resp.ToString());
                    // An empty Table makes the [0] lookup below throw. That lands in the catch,
                    // which shows the alert and leaves GrpID unchanged.
                    JToken _jDepartment = itemss["Table"];

                    GrpID = _jDepartment[0]["Group_ID"].ToString();
                    string strData = _jDepartment.ToString();

                    JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                    // NullValueHandling.Ignore skips JSON nulls, so model properties keep their
                    // defaults instead of being set to null.
                    List<ddlGroupItemsModel> outputs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ddlGroupItemsModel>>(strData, settings);

                    foreach (ddlGroupItemsModel item in outputs)
                    {
                        DdlGroupItemsModel.Add(item);
                    }
                    // IsBusy is cleared on both the success and the failure path, so later loads
                    // are not locked out.
                    IsBusy = false;
                }

            }
            catch (Exception ex)
            {
                IsBusy = false;
                // The constructor waits for this load while the main thread may be blocked, so the
                // alert is queued there instead of awaited.
                MainThread.BeginInvokeOnMainThread(async () => await MaterialDialog.Instance.AlertAsync("Oops! Unable to get record data. Please check your internet connection and try again.", "Welbevik Alert",
                "OK"));
            }
        }
        #endregion

        #region Get Documents
        /// <summary>
        /// Loads the current group's records for the search text and redraws the list. It returns
        /// at once while IsBusy is set, so callers such as the delete and clone handlers must clear
        /// IsBusy before calling it. The tracking call is awaited before parsing, so if tracking
        /// throws, the load also ends in the alert.
        /// </summary>
        public async Task GetGroupRecs(string strSearch)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                var resp = await welbevikServ.GetGroupRecordsList(strUsername, strClient, strSearch, GrpID);
                await tracker.Track(strUsername, strClient, "GetGroupRecs", "Getting records list for group "+GrpID);
                // Deserializing without a target type yields a JSON token tree held as dynamic.
                // The two calls below re-parse it from its text.
                RecDetails = JsonConvert.DeserializeObject(resp.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                // The flags and DashField are set before CreatePage because each RecDetailCell
                // reads them while it builds its card. In the opposite order, cards would be drawn
                // with the previous result's settings.
                SetAddNewVisibility();
                CreatePage();
                IsBusy = false;

            }
            catch (Exception ex)
            {
                IsBusy = false;
                IsRefreshing = false;
                await MaterialDialog.Instance.AlertAsync("Oops! Unable to get record data. Please check your internet connection and try again.", "Welbevik Alert",
                    "OK");
            }
        }
        /// <summary>
        /// Pull-to-refresh version of GetGroupRecs: the same request and redraw, but progress is
        /// shown through IsRefreshing and IsBusy is never set, so the card buttons stay usable
        /// during a refresh. It still skips the load when IsBusy is already set.
        /// </summary>
        public async Task RefreshGroupRecs(string strSearch)
        {
            try
            {
                if (IsBusy)
                    return;
                IsRefreshing = true;
                var resp = await welbevikServ.GetGroupRecordsList(strUsername, strClient, strSearch, GrpID);
                await tracker.Track(strUsername, strClient, "GetGroupRecs", "Getting records list for group " + GrpID);
                RecDetails = JsonConvert.DeserializeObject(resp.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                SetAddNewVisibility();
                CreatePage();
                IsRefreshing = false;
            }catch(Exception ex)
            {
                IsRefreshing = false;
                // Failures here are reported with the page's DisplayAlert rather than the material
                // dialog used by GetGroupRecs.
                await Application.Current.MainPage.DisplayAlert("Welbevik", "Unable to get record data. Please check your internet connection and try again.", "OK");
            }
        }
        /// <summary>
        /// Reads the permission tables from RecDetails. Table1 rows pair a Control_Name with
        /// Is_Active, Table2's first row carries a Clone flag, and Table3's first row names the
        /// dashboard field. Names are compared case-insensitively. Example: rows {New Line, Yes}
        /// and {Delete, no} set IsAddNewVisibile to true and IsRecDeleteVisibile to false. A flag
        /// whose control row is missing keeps its previous value.
        /// </summary>
        public void SetAddNewVisibility()
        {
            try
            {
                // If a table or column is missing, the exception stops the method at that point
                // and the catch discards it, so flags not yet reached keep their earlier values.
                JObject recs = JObject.Parse(RecDetails.ToString());
                JToken _jbtnVisibility = recs["Table1"];
                JToken _jbtnClone = recs["Table2"];
                JToken _jTabFields = recs["Table3"];

                // Only "yes" in any case turns a button on; any other Is_Active text, such as "Y"
                // or "true", turns it off.
                if (_jbtnVisibility.Count() > 0)
                {
                    for (int j = 0; j < _jbtnVisibility.Count(); j++)
                    {
                        string strCtrlName = _jbtnVisibility[j]["Control_Name"].ToString();
                        string isActive = _jbtnVisibility[j]["Is_Active"].ToString();

                        if (strCtrlName.ToLower() == "new line")
                            IsAddNewVisibile = isActive.ToLower() == "yes" ? true : false;

                        if (strCtrlName.ToLower() == "delete")
                            IsRecDeleteVisibile = isActive.ToLower() == "yes" ? true : false;
                    }
                }

                if (_jbtnClone.Count() > 0)
                {
                    string strRecClone = _jbtnClone[0]["Clone"].ToString();
                    // Unlike Table1, Clone is compared with "true": "True" enables cloning but
                    // "yes" does not.
                    IsRecCloneVisibile = strRecClone.ToLower() == "true" ? true : false;
                }

                if (_jTabFields.Count() > 0)
                {
                    DashField = _jTabFields[0]["Dashboard_Field"].ToString();
                }
                else
                {
                    DashField = "";
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Rebuilds the host layout from the Table array in RecDetails. Each row becomes one
        /// FieldsListModel holding its values in LstColNames order, and the rows are shown through
        /// a pull-to-refresh ListView of RecDetailCell. An empty table shows a "No Records" label
        /// instead. The first row's property names define the columns, so a later row that lacks
        /// one of them yields a null token, ToString fails, and the catch shows the error alert.
        /// </summary>
        public void CreatePage()
        {
            try
            {
                StackLayout recContent = new StackLayout
                {
                    Padding = new Thickness(15, 1),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // A new collection replaces the old one. _oldItem is dropped along with it, so
                // ShowOrHideItems never tries to collapse a row that no longer exists.
                FieldList = new ObservableCollection<FieldsListModel>();
                _oldItem = null;
                StlContainer.Children.Clear();

                JObject recs = JObject.Parse(RecDetails.ToString());

                // Table holds the record rows; Table1 to Table3 are read by SetAddNewVisibility
                // instead.
                JToken _jrecData = recs["Table"];

                if (_jrecData.Count() > 0)
                {
                    // The row count as text, e.g. "12" for twelve rows.
                    RecCount = _jrecData.Count().ToString();
                    LstColNames = new List<string>();
                    LstColNames.Clear();
                    List<FieldsListModel> listfield = new List<FieldsListModel>();
                    foreach (JProperty col in _jrecData.Children<JObject>().First<JObject>().Properties())
                    {
                        LstColNames.Add(col.Name);
                    }
                    // RecordIndex is the row's position as a string ("0" for the first row), and
                    // every row starts collapsed.
                    for (int j = 0; j < _jrecData.Count(); j++)
                    {

                        List<FieldModel> fieldList = new List<FieldModel>();
                        foreach (var cName in LstColNames)
                        {
                            // A '~' in a value is shown as ',', so "North~South" displays as
                            // "North,South".
                            FieldModel fModel = new FieldModel()
                            {
                                FieldName = cName,
                                FieldValue = _jrecData[j][cName].ToString().Replace('~', ',')
                            };
                            fieldList.Add(fModel);
                        }
                        FieldsListModel field = new FieldsListModel()
                        {
                            RecordIndex = j.ToString(),
                            FieldData = fieldList,
                            IsVisible = false
                        };
                        listfield.Add(field);
                    }
                    foreach (var item in listfield)
                    {
                        FieldList.Add(item);
                    }

                    ListView lstRecsList = new ListView
                    {
                        HasUnevenRows = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        SeparatorColor = Color.Transparent
                    };

                    lstRecsList.IsPullToRefreshEnabled = true;
                    // The binding resolves RefreshRecCommand on the ListView's inherited binding
                    // context, so pull-to-refresh reaches this view model only when that context
                    // is this instance.
                    lstRecsList.SetBinding(ListView.RefreshCommandProperty, nameof(RefreshRecCommand));
                    // Tapping a row toggles its detail section through ShowOrHideItems.
                    lstRecsList.ItemTapped += LstRecsList_ItemTapped;
                    lstRecsList.ItemsSource = FieldList;
                    // Each cell gets this view model so it can read LstColNames, DashField and the
                    // button flags, and can call back into GetGroupRecs after a delete or clone.
                    lstRecsList.ItemTemplate = new DataTemplate(() =>
                    {
                        return new RecDetailCell(this);
                    });
                    StlContainer.Children.Add(lstRecsList);

                }
                else
                {
                    RecCount = "No";
                    MaterialLabel lblNoRec = new MaterialLabel
                    {
                        Text = "No Records",
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    // Looking up a key that is not in the application resources throws, and the
                    // catch then shows the error alert.
                    lblNoRec.Style = Application.Current.Resources["lblPrimaryDarkLabel"] as Style;
                    StlContainer.Children.Add(lblNoRec);
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // The alert task is not awaited, since CreatePage is synchronous.
                Application.Current.MainPage.DisplayAlert("Welbevik", "Unable to get record data. Please check your internet connection and try again.", "OK");
            }
        }
        #endregion
        #region Add Docs
        /// <summary>
        /// List cell that draws one record as a card. It starts with an empty view and builds its
        /// real content whenever a FieldsListModel is bound. At that moment it reads the column
        /// order, DashField and the Clone/Delete flags from the view model, so later flag changes
        /// appear only after the cell is rebuilt, for example by UpdateItems or a reload.
        /// </summary>
        public class RecDetailCell : ViewCell
        {
            private readonly WFRecordListViewModel vModel;
            private readonly WelbevikTracking tracker;
            private readonly IWelbevikService welbevikServ;
            public RecDetailCell(WFRecordListViewModel vm)
            {
                vModel = vm;
                tracker = new WelbevikTracking();
                welbevikServ = new WelbevikService();
                View = new StackLayout();
            }

            /// <summary>
            /// Columns go to one of three places. Welbevik_Draft only adds a Draft badge. ID and
            /// the dashboard column form the always-visible header. Every other column goes into
            /// recDetail, which shows only while the item's IsVisible is true. The loop counts over
            /// LstColNames and reads FieldData at the same index, which works because CreatePage
            /// built both in the same order.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                try
                {
                    base.OnBindingContextChanged();
                    var item = (FieldsListModel)BindingContext;

                    if (item != null)
                    {
                        StackLayout RecContent = new StackLayout
                        {
                            Padding = new Thickness(20, 5)
                        };
                        MaterialCard frmPanel = new MaterialCard
                        {
                            Elevation = 0,
                            Padding = new Thickness(2, 5),
                            BorderColor = Color.FromHex("#ededed")
                        };
                        StackLayout RecList = new StackLayout
                        {
                            Padding = new Thickness(15, 1),
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };
                        StackLayout recDetail = new StackLayout();
                        // The binding source is the cell's binding context, which is the item
                        // itself, so IsVisible decides whether the detail rows and the buttons
                        // appear.
                        recDetail.SetBinding(StackLayout.IsVisibleProperty, nameof(item.IsVisible));

                        StackLayout draftTemp = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        };
                        draftTemp.Children.Clear();
                        // The badge is attached to the ID row only if Welbevik_Draft comes before
                        // ID in the column order, because isDraftTemp is checked when ID is
                        // reached. Columns [Welbevik_Draft, ID] show the badge; [ID,
                        // Welbevik_Draft] do not.
                        bool isDraftTemp = false;
                        for (int i = 0; i < vModel.LstColNames.Count; i++)
                        {
                            if (item.FieldData[i].FieldName == "Welbevik_Draft")
                            {
                                // "True", "true" and "1" count as a draft; "0" or an empty value
                                // do not.
                                if (item.FieldData[i].FieldValue.ToString().ToLower() == "true" || item.FieldData[i].FieldValue.ToString().ToLower() == "1")
                                {
                                    MaterialCard draft = new MaterialCard()
                                    {
                                        Padding = new Thickness(6, 0),
                                        BackgroundColor = Color.FromHex("#D8930F"),
                                        BorderColor = Color.FromHex("#D8930F"),
                                        HasShadow = false
                                    };
                                    MaterialLabel dTemp = new MaterialLabel()
                                    {
                                        Text = "Draft",
                                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                                        TextColor = Color.White,
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };
                                    StackLayout slDraft = new StackLayout();
                                    slDraft.Children.Add(dTemp);
                                    draft.Content = slDraft;

                                    draftTemp.Children.Add(draft);
                                    isDraftTemp = true;
                                }
                            }
                            else if (item.FieldData[i].FieldName == "ID" || item.FieldData[i].FieldName == vModel.DashField)
                            {
                                // Header rows have a larger value in the primary colour, and the
                                // row is horizontal so the Draft badge can sit at its end.
                                StackLayout recItem = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Horizontal
                                };

                                StackLayout slMain = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };
                                MaterialLabel recFieldLbl = new MaterialLabel
                                {
                                    TextColor = Color.FromHex("#95989A"),
                                    FontSize = 14,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 150,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                };
                                MaterialLabel recFieldValueLbl = new MaterialLabel
                                {
                                    TextColor = Material.GetResource<Color>("Material.Color.Primary"),
                                    FontSize = 17,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                };

                                // Each label binds to its own FieldModel rather than to the cell's
                                // item, so one shows the column name and the other its value.
                                recFieldLbl.BindingContext = item.FieldData[i];
                                recFieldValueLbl.BindingContext = item.FieldData[i];
                                recFieldLbl.SetBinding(Label.TextProperty, nameof(FieldModel.FieldName));
                                recFieldValueLbl.SetBinding(Label.TextProperty, nameof(FieldModel.FieldValue));

                                slMain.Children.Add(recFieldLbl);
                                slMain.Children.Add(recFieldValueLbl);
                                recItem.Children.Add(slMain);
                                
                                if(isDraftTemp && item.FieldData[i].FieldName == "ID")
                                {
                                    recItem.Children.Add(draftTemp);
                                }
                                RecList.Children.Add(recItem);
                            }
                            else
                            {
                                // Detail rows stack the name above the value and are added to
                                // recDetail, so they collapse along with it.
                                StackLayout recItem = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };

                                MaterialLabel recFieldLbl = new MaterialLabel
                                {
                                    TextColor = Color.FromHex("#95989A"),
                                    FontSize = 14,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 150,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                };
                                MaterialLabel recFieldValueLbl = new MaterialLabel
                                {
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                };

                                recFieldLbl.BindingContext = item.FieldData[i];
                                recFieldValueLbl.BindingContext = item.FieldData[i];
                                recFieldLbl.SetBinding(Label.TextProperty, nameof(FieldModel.FieldName));
                                recFieldValueLbl.SetBinding(Label.TextProperty, nameof(FieldModel.FieldValue));

                                recItem.Children.Add(recFieldLbl);
                                recItem.Children.Add(recFieldValueLbl);
                                recDetail.Children.Add(recItem);
                            }

                        }
                        MaterialButton btnView = new MaterialButton
                        {
                            Text = "Details",
                            TextColor = Color.White,
                            BackgroundColor = Material.GetResource<Color>("Material.Color.Primary"),
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(MaterialButton)),
                            AllCaps = false,
                            Padding = 10,
                        };
                        btnView.Clicked += BtnView_Clicked;
                        // CommandParameter bound to "." holds the bound FieldsListModel. The click
                        // handlers read it back to know which record was pressed.
                        btnView.SetBinding(MaterialButton.CommandParameterProperty, ".");

                        // Clone and Delete visibility are copied once from the view model when the
                        // card is built; they are not bindings.
                        MaterialButton btnClone = new MaterialButton
                        {
                            Text = "Clone",
                            TextColor = Color.White,
                            BackgroundColor = Color.FromHex("#D8930F"),
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(MaterialButton)),
                            AllCaps = false,
                            Padding = 10,
                            IsVisible = vModel.IsRecCloneVisibile,
                        };
                        btnClone.Clicked += BtnClone_Clicked;
                        btnClone.SetBinding(MaterialButton.CommandParameterProperty, ".");

                        MaterialButton btnDelete = new MaterialButton
                        {
                            Text = "Delete",
                            TextColor = Color.White,
                            BackgroundColor = Color.Red,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(MaterialButton)),
                            AllCaps = false,
                            Padding = 10,
                            IsVisible = vModel.IsRecDeleteVisibile
                        };
                        btnDelete.Clicked += BtnDelete_Clicked;
                        btnDelete.SetBinding(MaterialButton.CommandParameterProperty, ".");

                        FlexLayout recButtons = new FlexLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            JustifyContent = FlexJustify.SpaceBetween,
                            AlignContent = FlexAlignContent.Start,
                            AlignItems = FlexAlignItems.Start
                        };
                        recButtons.Children.Add(btnView);
                        recButtons.Children.Add(btnClone);
                        recButtons.Children.Add(btnDelete);
                        recDetail.Children.Add(recButtons);
                        RecList.Children.Add(recDetail);
                        frmPanel.Content = RecList;
                        RecContent.Children.Add(frmPanel);
                        View = RecContent;
                        // Makes the ListView measure the row again, since HasUnevenRows is on and
                        // the cell's view was just replaced.
                        ForceUpdateSize();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            /// <summary>
            /// Asks for confirmation, deletes the record whose ID is the second column's value
            /// (FieldData[1]), and then reloads the list. Dismissing the dialog gives null and
            /// Cancel gives false; both do nothing. The service result is compared as text: "error"
            /// shows the failure alert, and any other value counts as success.
            /// </summary>
            public async void BtnDelete_Clicked(object sender, EventArgs e)
            {
                try
                {
                    if (vModel.IsBusy)
                    {
                        return;
                    }

                    bool? answer = await MaterialDialog.Instance.ConfirmAsync(message: "You are attempting to delete a record. Do you really want to delete this record?",
                                                                         title: "Delete Record?",
                                                                         confirmingText: "Yes, Delete",
                                                                         dismissiveText: "Cancel");
                    if (answer.HasValue)
                    {
                        if (answer == true)
                        {
                            // sender is the Delete button, and its CommandParameter is the row
                            // bound to this cell.
                            object selectedItem = (sender as MaterialButton).CommandParameter;
                            if (selectedItem is FieldsListModel item)
                            {
                                string delStatus=string.Empty;
                                using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Deleting record... Please wait..."))
                                {
                                    vModel.IsBusy = true;
                                    string strRecID = item.FieldData[1].FieldValue;
                                    selectedItem = await welbevikServ.DeleteRecord(strRecID, vModel.GrpID, vModel.strClient, vModel.strUsername);
                                    delStatus = selectedItem.ToString();
                                    await tracker.Track(vModel.strUsername, vModel.strClient, "Delete Record", "Record ID " + strRecID + "has been deleted from group " + vModel.GrpID);
                                    // IsBusy is held during the request and cleared before the
                                    // reload, because GetGroupRecs returns without loading while
                                    // IsBusy is set.
                                    vModel.IsBusy = false;
                                }
                                if (delStatus.ToString() == "error")
                                {
                                    await MaterialDialog.Instance.AlertAsync("Oops! Not able to delete a record. Error Code - 34", "Welbevik Alert",
                                    "OK");
                                    return;
                                }

                                await MaterialDialog.Instance.AlertAsync("Record deleted successfully", "Welbevik Alert", "OK");
                                await vModel.GetGroupRecs(vModel.SearchText);

                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception clears IsBusy so the list is not left locked; no message is
                    // shown.
                    vModel.IsBusy = false;
                }
            }
            /// <summary>
            /// Follows the same flow as delete, but also sends the stored time zone name and date
            /// format to CloneRecord; the format defaults to "MM/dd/yyyy" when none is saved. A
            /// successful clone reloads the list through GetGroupRecs.
            /// </summary>
            public async void BtnClone_Clicked(object sender, EventArgs e)
            {
                try
                {
                    if (vModel.IsBusy)
                    {
                        return;
                    }

                    bool? answer = await MaterialDialog.Instance.ConfirmAsync(message: "You have chosen to clone this request. This will create a copy of the selected request. Do you want to proceed?",
                                                                         title: "Clone Record?",
                                                                         confirmingText: "Yes, Clone",
                                                                         dismissiveText: "Cancel");
                    if (answer.HasValue)
                    {
                        if (answer == true)
                        {
                            object selectedItem = (sender as MaterialButton).CommandParameter;
                            if (selectedItem is FieldsListModel item)
                            {
                                string cloneStatus = string.Empty;
                                using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Cloning record... Please wait..."))
                                {
                                    vModel.IsBusy = true;
                                    string strRecID = item.FieldData[1].FieldValue;
                                    string strTimeZone = Preferences.Get("TimeZoneName", string.Empty);
                                    string strTimeFormat = Preferences.Get("Format", "MM/dd/yyyy");
                                    selectedItem = await welbevikServ.CloneRecord(strRecID, vModel.GrpID, vModel.strClient, vModel.strUsername, strTimeZone, strTimeFormat);
                                    cloneStatus = selectedItem.ToString();
                                    await tracker.Track(vModel.strUsername, vModel.strClient, "Clone Record", "Record ID " + strRecID + "has been cloned successfully to " + vModel.GrpID);
                                    // Cleared before the reload for the same reason as in
                                    // BtnDelete_Clicked.
                                    vModel.IsBusy = false;
                                }
                                if(cloneStatus.ToString() == "error")
                                {
                                    await MaterialDialog.Instance.AlertAsync("Oops! Not able to clone a record. Error Code - 35", "Welbevik Alert",
                                    "OK");
                                    return;
                                }
                                await MaterialDialog.Instance.AlertAsync("Record cloned successfully", "Welbevik Alert", "OK");
                                await vModel.GetGroupRecs(vModel.SearchText);
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    vModel.IsBusy = false;
                }
            }
            /// <summary>
            /// Opens the details page for the pressed record, titled with its ID: an ID of "1024"
            /// gives the title "# 1024". RecID on the view model is updated first, so it holds the
            /// last record opened.
            /// </summary>
            private void BtnView_Clicked(object sender, EventArgs e)
            {
                try
                {
                    if (vModel.IsBusy)
                    {
                        return;
                    }
                    // IsBusy is raised only around the navigation call, which is not awaited, so
                    // it is cleared as soon as that call returns or the connection check fails.
                    vModel.IsBusy = true;
                    if (vModel.commFunction.DoIHaveInternet())
                    {

                        object selectedItem = (sender as MaterialButton).CommandParameter;
                        if (selectedItem is FieldsListModel item)
                        {
                            vModel.RecID = item.FieldData[1].FieldValue;
                            vModel.navi.NavigateToRecDetailsPage(new RecordDetails(vModel.workflowData.Dept_Name, vModel.GrpID, vModel.RecID, vModel.DeptID) { Title = "# " + vModel.RecID });
                        }
                    }
                    vModel.IsBusy = false;
                }
                catch (Exception ex)
                {
                    vModel.IsBusy = false;
                }
            }
        }
        #endregion
        #region List Events
        /// <summary>
        /// Expands or collapses the tapped row; any error is discarded.
        /// </summary>
        private void LstRecsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ShowOrHideItems(e.Item as FieldsListModel);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #region Initiate Record

        /// <summary>
        /// Opens the details page in create mode, with record ID "0" and the title "Initiate".
        /// IsBusy stays set for two seconds after the call, so repeated taps on Add New and the
        /// other busy-guarded actions are ignored during that time.
        /// </summary>
        private async Task NavigateToAddNewRec()
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                navi.NavigateToRecDetailsPage(new RecordDetails(workflowData.Dept_Name, GrpID, "0", DeptID) { Title = "Initiate" });
                await Task.Delay(2000);
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
        #endregion
        #region Case List
        /// <summary>
        /// Keeps at most one row expanded. Tapping the open row again collapses it; tapping another
        /// row collapses the previous one and opens the new one. Example: tap A (A opens), tap B (A
        /// closes, B opens), tap B again (B closes).
        /// </summary>
        public void ShowOrHideItems(FieldsListModel item)
        {
            try
            {
                if (_oldItem == item)
                {
                    item.IsVisible = !item.IsVisible;
                    UpdateItems(item);
                }
                else
                {
                    if (_oldItem != null)
                    {
                        _oldItem.IsVisible = false;
                        UpdateItems(_oldItem);
                    }

                    item.IsVisible = true;
                    UpdateItems(item);
                }

                // Updated in both branches, even when the row was just collapsed, so a later tap
                // on the same row opens it again.
                _oldItem = item;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Removing the item and inserting it back at its old index makes the ObservableCollection
        /// raise remove and add notifications. The ListView then builds a fresh cell for that row,
        /// and OnBindingContextChanged redraws it with the new IsVisible. An item that is not in
        /// FieldList gives index -1, so Insert throws, and the catch discards the error.
        /// </summary>
        private void UpdateItems(FieldsListModel item)
        {
            try
            {
                int indexSelected = FieldList.IndexOf(item);
                List<FieldsListModel> templiFiles = new List<FieldsListModel>();
                List<FieldsListModel> liFiles = FieldList.ToList();
                FieldList.Remove(item);

                FieldList.Insert(indexSelected, item);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
