/*
 * Backs a record details screen. The constructor reads stored preferences, wires the commands and
 * starts a background load. That load, on the main thread, fetches the group's fields, then either
 * builds an empty form when RecordID is "0" or fetches the record and builds a filled form. Submit
 * and save-draft both call SaveRecord with a different flag, and a new comment is posted to the
 * service before the comment view is rebuilt from the service's reply. Private lists hold the
 * generated controls by kind, for the main sections and for up to eight one-to-many tables, and
 * bindable properties notify through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using ZXing;
using ZXing.QrCode;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Plugin.DownloadManager;
using XF.Material.Forms.UI.Dialogs;
using Rg.Plugins.Popup.Extensions;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Custom_Renderer;
using ZalriTix.Models;
using ZalriTix.Constants;
using ZalriTix.Helpers;
using ZalriTix.Services;
using ZalriTix.Views;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sends usage events. AddCommand passes it the user name, the client, the action name and
        /// a text made from the department, group ID and record ID.
        /// </summary>
        readonly WelbevikTracking tracker;
        private readonly SSTCryptographer cryptographer;
        private readonly LocationService locService;
        private readonly IWelbevikService welbevikServ;

        /// <summary>
        /// Backing field of Page. The constructor fills it from its currentPage argument.
        /// </summary>
        Page _page;
        private readonly ValidateJsonHelper validate = new ValidateJsonHelper();
        private readonly CommonFunctions commfns = new CommonFunctions();
        private readonly WelbevikFunctions cflowfns = new WelbevikFunctions();

        /// <summary>
        /// Containers for the approval, attachment and comment areas. After each comment insert,
        /// stComment's content is replaced with a view built from the service's returned comment
        /// list.
        /// </summary>
        private readonly ScrollView stApproval = new ScrollView();
        private readonly ScrollView stAttachment = new ScrollView();
        private readonly ScrollView stComment = new ScrollView();
        /// <summary>
        /// One row collection per one-to-many table. There are eight, matching the eight slots of
        /// the OTMGrid arrays further down.
        /// </summary>
        private readonly ObservableCollection<OTMTableRowDetails> otm1Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm2Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm3Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm4Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm5Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm6Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm7Table = new ObservableCollection<OTMTableRowDetails>();
        private readonly ObservableCollection<OTMTableRowDetails> otm8Table = new ObservableCollection<OTMTableRowDetails>();

        private readonly SectionControls sectControls = new SectionControls();
        /// <summary>
        /// Generated main-section controls, one list per control kind. Lists that are not readonly
        /// can be swapped for new instances, not just cleared.
        /// </summary>
        private List<ExtendedMaterialTextField> txtCntl = new List<ExtendedMaterialTextField>();
        private readonly List<ExtendedMaterialLabel> hiddenCntl = new List<ExtendedMaterialLabel>();
        private List<ExtendedDatePicker> dtPickerCntl = new List<ExtendedDatePicker>();
        private List<ExtendedTimePicker> timePickerCntl = new List<ExtendedTimePicker>();
        private List<ExtendedPicker> pickerCntl = new List<ExtendedPicker>();
        private List<ExtendedButton> multiSelectPickerCntl = new List<ExtendedButton>();
        private List<ExtendedMaterialSwitch> checkboxCntl = new List<ExtendedMaterialSwitch>();
        private List<BindableRadioGroup> radioButtonCntl = new List<BindableRadioGroup>();
        private List<ExtendedEditor> editorCntl = new List<ExtendedEditor>();
        private readonly List<TEditorHtmlView> HTMLEditorCntl = new List<TEditorHtmlView>();
        private List<ExtendedMaterialLabel> fileCntl = new List<ExtendedMaterialLabel>();
        private readonly List<ExtendedMaterialLabel> imageCntl = new List<ExtendedMaterialLabel>();
        private List<ExtendedMaterialLabel> signCntl = new List<ExtendedMaterialLabel>();
        /// <summary>
        /// Stores control lists as non-generic IList, so lists of different control types can sit
        /// in one collection.
        /// </summary>
        private readonly List<IList> ControlMaster = new List<IList>();
        private readonly List<IList> OTMControlMaster = new List<IList>();

        private readonly TableWiseControls tblControls = new TableWiseControls();
        /// <summary>
        /// Same split by control kind as the main-section lists above, but for controls inside
        /// one-to-many table rows.
        /// </summary>
        private readonly List<ExtendedMaterialTextField> txtOTMCntl = new List<ExtendedMaterialTextField>();
        private readonly List<ExtendedMaterialLabel> hiddenOTMCntl = new List<ExtendedMaterialLabel>();
        private readonly List<ExtendedDatePicker> dtPickerOTMCntl = new List<ExtendedDatePicker>();
        private readonly List<ExtendedTimePicker> timePickerOTMCntl = new List<ExtendedTimePicker>();
        private readonly List<ExtendedPicker> pickerOTMCntl = new List<ExtendedPicker>();
        private readonly List<ExtendedButton> multiSelectPickerOTMCntl = new List<ExtendedButton>();
        private readonly List<ExtendedMaterialSwitch> checkboxOTMCntl = new List<ExtendedMaterialSwitch>();
        private readonly List<BindableRadioGroup> radioButtonOTMCntl = new List<BindableRadioGroup>();
        private readonly List<ExtendedEditor> editorOTMCntl = new List<ExtendedEditor>();
        private readonly List<TEditorHtmlView> HTMLEditorOTMCntl = new List<TEditorHtmlView>();
        private readonly List<ExtendedMaterialLabel> fileOTMCntl = new List<ExtendedMaterialLabel>();
        private readonly List<ExtendedMaterialLabel> signOTMCntl = new List<ExtendedMaterialLabel>();

        private readonly ApprovalControls apprControls = new ApprovalControls();
        private ButtonGroup apprStatus = new ButtonGroup();
        private ExtendedEditor apprCmt = new ExtendedEditor();

        /// <summary>
        /// Location values start empty rather than null, so they can be concatenated or compared
        /// without null checks.
        /// </summary>
        private string LatLon = String.Empty;
        private string LocationDetails = String.Empty;

        private readonly FieldValues fValues = new FieldValues();
        private List<object> AllSectionControls = new List<object>();
        /// <summary>
        /// Three levels of nesting, the outer level presumably per table and the inner levels per
        /// row and control. The shown code never indexes it.
        /// </summary>
        private List<List<List<object>>> AllTblControls = new List<List<List<object>>>();
        private List<RepeaterView> AllOTMTables = new List<RepeaterView>();
        private readonly List<object> AllOTMFooters = new List<object>();

        /// <summary>
        /// Unique-field name, value and ID, each starting as an empty string.
        /// </summary>
        private string strUniqueField = "";
        private string strUniqueVal = "";
        private string strUniqueFieldID = "";

        private string strMainSecFieldName = "";
        private string strMainSecFieldValue = "";

        /// <summary>
        /// Accumulators for table and large-section values that are built when a record is saved.
        /// Each starts empty.
        /// </summary>
        private string strTableValueMain = "";
        private string strTableValueLarge = "";
        private string strTableValueHidden = "";
        private string strLargeSecFieldName = "";
        private string strLargeSecFieldValue = "";
        private string strApprovalValue = "";

        private string OTMGridId = "";
        /// <summary>
        /// Each array has eight slots, one per one-to-many table, indexed the same way as otm1Table
        /// through otm8Table.
        /// </summary>
        private string[] OTMGridFieldName = new string[8];
        private string[] OTMGridIds = new string[8];
        private string[] OTMGridval = new string[8];
        private readonly string[] OTMDeletedRowID = new string[8];
        public bool isAttachmentsVisibile = true;

        /// <summary>
        /// These public strings default to empty rather than null, so callers can compare or
        /// concatenate them before they are assigned.
        /// </summary>
        public string Is_Lookup { get; set; } = "";
        public string ApprovalID { get; set; } = "";
        public string GroupType { get; set; } = "";
        public string WorkflowName { get; set; } = "";
        public string MainGroupID { get; set; } = "";
        public string GroupName { get; set; } = "";

        public string DateFormat { get; set; }

        /// <summary>
        /// Inputs to CheckInventoryCommand. Each holds "|!"-separated values, and the same position
        /// across the lists describes one configured inventory line.
        /// </summary>
        string strCategoryVal = "";
        string strProduct_typeVal = "";
        string strProduct_nameVal = "";
        string strProduct_codeVal = "";
        string strQuantityVal = "";
        string strLocationVal = "";

        public string UploadedFileFieldDetails { get; set; }
        public string UploadedImageFieldDetails { get; set; }
        private bool LocationTracking { get; set; }

        public Xamarin.Forms.Label UploadFielFieldControl { get; set; }

        public Xamarin.Forms.Image UploadImageFieldControl { get; set; }

        public Xamarin.Forms.Label UploadSignFieldControl { get; set; }
        public Xamarin.Forms.StackLayout CmtLayout { get; set; }

        /// <summary>
        /// Label look taken from Material resources. GetResource runs while the field initializers
        /// run, so the named resources are looked up each time a view model is constructed.
        /// </summary>
        private readonly Style LabelStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter
                {
                    Property=Label.TextColorProperty,
                    Value=XF.Material.Forms.Material.GetResource<Color>("Material.Color.PrimaryVariant")
                },
                new Setter
                {
                    Property=Label.HorizontalOptionsProperty,
                    Value= LayoutOptions.Start
                },
                new Setter
                {
                    Property=Label.VerticalOptionsProperty,
                    Value= LayoutOptions.Center
                },
                new Setter
                {
                    Property=Label.FontSizeProperty,
                    Value=Device.GetNamedSize(NamedSize.Small, typeof(Label))
                },
                new Setter
                {
                    Property=Label.FontFamilyProperty,
                    Value= XF.Material.Forms.Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                }
            }
        };
        /// <summary>
        /// Buttons keep their text case, get elevation 3 and use the secondary-variant color while
        /// pressed.
        /// </summary>
        private readonly Style BtnStyle = new Style(typeof(XF.Material.Forms.UI.MaterialButton))
        {
            Setters =
            {
                new Setter
                {
                    Property = XF.Material.Forms.UI.MaterialButton.AllCapsProperty,
                    Value= false
                },
                new Setter
                {
                    Property = XF.Material.Forms.UI.MaterialButton.ElevationProperty,
                    Value= 3
                },
                new Setter
                {
                    Property = XF.Material.Forms.UI.MaterialButton.PressedBackgroundColorProperty,
                    Value= XF.Material.Forms.Material.GetResource<Color>("Material.Color.SecondaryVariant")
                },
            }
        };
        /// <summary>
        /// Text fields fill horizontally and always show a gray underline. The placeholder "Enter
        /// Value" is set with a transparent color, so it takes space but shows no visible text.
        /// </summary>
        private readonly Style TxtStyle = new Style(typeof(XF.Material.Forms.UI.MaterialTextField))
        {
            Setters =
            {
                new Setter
                {
                    Property=View.HorizontalOptionsProperty,
                    Value=LayoutOptions.FillAndExpand
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.PlaceholderProperty,
                    Value="Enter Value"
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.PlaceholderColorProperty,
                    Value=Color.Transparent
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.UnderlineColorProperty,
                    Value=Color.Gray
                },
                new Setter
                {
                    Property=VisualElement.BackgroundColorProperty,
                    Value=Color.Transparent
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.FloatingPlaceholderEnabledProperty,
                    Value=false
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.AlwaysShowUnderlineProperty,
                    Value=true
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.HorizontalPaddingProperty,
                    Value=5
                },
                new Setter
                {
                    Property=XF.Material.Forms.UI.MaterialTextField.FloatingPlaceholderEnabledProperty,
                    Value=false
                },
            }
        };

        /// <summary>
        /// The constructor only stores arguments, reads preferences and creates commands. Loading
        /// the form and the inventory is started on thread-pool tasks that are not awaited, so the
        /// object is returned before any field or record data arrives.
        /// </summary>
        public RecordDetailsViewModel(Services.IWelbevikService wfService, string strDeptname, string strGrpID, string strRecID, string strDeptID, INavigation Nav, Page currentPage)
        {
            try
            {
                tracker = new WelbevikTracking();
                // Att and the two inventory collections get fresh instances here.
                // CheckInventoryCommand clears and refills FilteredInventoryData, which needs the
                // collection to exist.
                Att = new ObservableCollection<AttachmentFields>();
                InventoryData = new ObservableCollection<InventoryListModel>();
                FilteredInventoryData = new ObservableCollection<InventoryListModel>();

                welbevikServ = wfService;
                _navigationService = Nav;
                cryptographer = new SSTCryptographer();
                locService = new LocationService();

                GroupID = strGrpID;
                RecordID = strRecID;
                DeptID = strDeptID;
                Page = currentPage;

                // Save, inventory and export controls start hidden. Only the inventory check is
                // switched on here, and only when the department name matches one fixed name
                // compared in lower case.
                ShowSaveControls = false;
                ShowCheckInventory = false;
                ShowWordExportControls = false;
                ShowPDFExportControls = false;
                DeptName = strDeptname;
                IsMicrosoft = Preferences.Get("IsMicrosoft", "No");
                if (DeptName.ToLower() == "obretec enquiry and sales process")
                {
                    ShowCheckInventory = true;
                }
                IsBusy = false;

                // Missing preferences become empty strings. The current user is also shown as the
                // record's initiator.
                Client = Preferences.Get("Client", string.Empty);
                Username = Preferences.Get("UserName", string.Empty);
                Initiator = Username;

                // Submit and save-draft share SaveRecord and differ only in the flag: "0" for
                // submit, "1" for draft. With no connection, the command silently does nothing.
                SubmitRecCommand = new Command(async () =>
                {
                    if (commfns.DoIHaveInternet())
                    {
                        await SaveRecord("0");
                    }
                });

                SaveDraftRecCommand =  new Command(async () =>
                {
                    if (commfns.DoIHaveInternet())
                    {
                        await SaveRecord("1");
                    }
                });

                // PDF export also runs only when DoIHaveInternet reports a connection.
                PDFExportCommand = new Command(async () =>
                {
                    if (commfns.DoIHaveInternet())
                    {
                        await PDFExport();
                    }
                });

                CheckInventoryCommand = new Command(async () =>
                {
                    // Called before the configured lists are read, because the split below uses
                    // strCategoryVal and the three product fields.
                    GetInventoryTableValues();

                    // Cleared first so that repeated taps do not add to the previous popup's
                    // results.
                    FilteredInventoryData.Clear();

                    var filtInventory = new List<InventoryListModel>();

                    var allInventoryData = InventoryData.ToList();

                    //configured columns
                    var category = strCategoryVal.Split(new string[] { "|!" }, StringSplitOptions.None);
                    // Splitting on "|!" with StringSplitOptions.None keeps empty entries, so
                    // position i lines up across all four lists even when a column is blank. For
                    // example, "A|!|!C" yields "A", "" and "C".
                    var product = strProduct_nameVal.Split(new string[] { "|!" }, StringSplitOptions.None);
                    var ptype = strProduct_typeVal.Split(new string[] { "|!" }, StringSplitOptions.None);
                    var pcode = strProduct_codeVal.Split(new string[] { "|!" }, StringSplitOptions.None);

                    // Filtering happens only when a category list is configured. With an empty
                    // category string, every inventory item is shown.
                    if (strCategoryVal.Length > 0)
                    {
                        foreach (var eachinvtdata in allInventoryData)
                        {
                            for (int i = 0; i < product.Length; i++)
                            {
                                // One slot per configured column: product, category, type and
                                // code. A slot stays null when that column is blank for line i, so
                                // a blank column imposes no condition.
                                var strcheck = new string[4];
                                bool flag = false;
                                if(product[i].Length > 0)
                                {
                                    strcheck[0] = product[i] == eachinvtdata.Product? "1":"0";
                                }
                                if(category[i].Length > 0)
                                {
                                    strcheck[1] = category[i] == eachinvtdata.Category ? "1" : "0";
                                }
                                if(ptype[i].Length > 0)
                                {
                                    strcheck[2] = ptype[i] == eachinvtdata.Product_Type ? "1" : "0";
                                }
                                if(pcode[i].Length > 0)
                                {
                                    strcheck[3] = pcode[i] == eachinvtdata.Product_Code ? "1" : "0";
                                }

                                // Any "0" rejects the line at once, and a "1" marks a match.
                                // Example: product "B" with blank category, type and code gives
                                // {"1", null, null, null}, so an item whose Product is "B" is
                                // added. All-null slots leave flag false, so a fully blank line
                                // matches nothing.
                                for (int j = 0; j < strcheck.Length; j++)
                                {
                                    if (strcheck[j] == "0")
                                    {
                                        flag = false;
                                        break;
                                    }
                                    else if (strcheck[j] == "1")
                                        flag = true;
                                }
                                if (flag)
                                {
                                    filtInventory.Add(eachinvtdata);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The whole inventory list is used as is when there is no category
                        // configuration.
                        filtInventory = allInventoryData;
                    }

                    foreach (var eachinvtdata in filtInventory)
                    {
                        FilteredInventoryData.Add(eachinvtdata);
                    }
                    // The popup gets the bound FilteredInventoryData collection, not the temporary
                    // list.
                    await _navigationService.PushPopupAsync(new InventoryPopup(FilteredInventoryData));
                });

                // Only non-empty text is posted. The null-conditional length check treats null and
                // "" the same.
                AddCommand = new Command(async () =>
                {
                    if (commfns.DoIHaveInternet())
                    {
                        if (CommentText?.Length > 0)
                        {
                            // The local entry uses Comment_ID "0" and the device's local time,
                            // because it has not been stored yet.
                            CommentFields obj = new CommentFields
                            {
                                Comment_ID = "0",
                                Comments = CommentText,
                                User_Name = Username,
                                Date = DateTime.Now.ToString()
                            };

                            // The comment is added to Cmt before the service call, so the bound
                            // list shows it at once.
                            Cmt.Add(obj);

                            List<CommentFields> cmtData = new List<CommentFields>();
                            using (var diag = await MaterialDialog.Instance.LoadingDialogAsync(message: "Please wait..."))
                            {
                                // InsertComment returns a comment list, and that list, not Cmt, is
                                // what the comment view is rebuilt from on the next step.
                                cmtData = await welbevikServ.InsertComment(strRecID, strGrpID, CommentText, Username);

                                await tracker.Track(Username, Client, "InsertComment", "Dept - " + DeptName + " - Group ID - " + strGrpID + " - Record ID - " + strRecID);

                                stComment.Content = CreateCommentsPage(cmtData);
                            }

                            // The input is cleared only after the loading dialog has been disposed
                            // at the end of the using block.
                            CommentText = string.Empty;
                        }
                    }
                });

                // Init runs on a thread-pool task and returns immediately, because the actual work
                // is posted back to the main thread. With no connection, the form is never loaded.
                Task.Run(() =>
                {
                    if (commfns.DoIHaveInternet())
                    {
                        Init();
                    }
                });

                // Inventory data is fetched only for the same department that shows the
                // inventory-check control.
                if (DeptName.ToLower() == "obretec enquiry and sales process")
                {
                    Task.Run(async () =>
                    {
                        if (commfns.DoIHaveInternet())
                        {
                            await GetInventoryTable();
                        }
                    });
                }

                // Encryption settings are kept as strings; the flag defaults to "false".
                EncStatus = Preferences.Get("EncDec", "false");
                EncKey = Preferences.Get("EncDecKey", "ENCRYPTION_KEY_PLACEHOLDER");

                // Only a case-insensitive "dd/mm/yyyy" selects day-first. For example,
                // "DD/MM/YYYY" becomes "dd/MM/yyyy", while "yyyy-MM-dd" or a missing value becomes
                // "MM/dd/yyyy".
                string format = Preferences.Get("Format", "MM/dd/yyyy");
                if (format.ToLower() == "dd/mm/yyyy")
                    format = "dd/MM/yyyy";
                else
                    format = "MM/dd/yyyy";

                DateFormat = format;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Posts the load to the main thread because it shows a dialog and builds controls. One
        /// loading dialog is kept open for every step, and its message text changes per step.
        /// </summary>
        private void Init()
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var diag = await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting field details... Please wait...");

                    // Field definitions are fetched before either form builder runs.
                    await GetGroupFields(GroupID);

                    // RecordID "0" marks a new record, which skips fetching record details and
                    // builds an empty form.
                    if (RecordID != "0")
                    {
                        diag.MessageText = "Getting record details... Please wait...";
                        await GetRecordDetails(GroupID, RecordID);

                        diag.MessageText = "Creating form... Please wait...";
                        await DetailsForm();
                    }

                    else
                    {
                        diag.MessageText = "Creating form... Please wait...";
                        await CreateForm();
                    }

                    // Dismissed only after every step has finished. A step that throws leaves the
                    // dialog open.
                    await diag.DismissAsync();
                });
            }
            catch (Exception)
            {
            }
        }

        private readonly INavigation _navigationService;

        public bool isbusy;
        public bool anyTableFieldEditable;
        public bool isAttachmentMandatory;

        ObservableCollection<AttachmentFields> att;

        ObservableCollection<CommentFields> cmt;
        ObservableCollection<InventoryListModel> inventoryData;
        ObservableCollection<InventoryListModel> filteredInventoryData;

        private IEnumerable<CarouselViewModel> _pages;
        /// <summary>
        /// Each assignment also resets CurrentPage to the first page, or to null when there are
        /// none, even if the page set is unchanged.
        /// </summary>
        public IEnumerable<CarouselViewModel> Pages
        {
            get => _pages;
            set
            {
                SetObservableProperty(ref _pages, value);
                CurrentPage = Pages.FirstOrDefault();
            }
        }

        private CarouselViewModel _currentPage;
        public CarouselViewModel CurrentPage
        {
            get => _currentPage;
            set => SetObservableProperty(ref _currentPage, value);
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, unlike properties
        /// that go through SetObservableProperty.
        /// </summary>
        public bool IsBusy
        {
            get { return isbusy; }
            set
            {
                isbusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private object _fieldDetails;
        private object _recordDetails;

        /// <summary>
        /// Setting FieldDetails or RecordDetails raises no PropertyChanged, so bindings to them do
        /// not refresh on assignment.
        /// </summary>
        public object FieldDetails
        {
            get => _fieldDetails;
            set
            {
                _fieldDetails = value;
            }
        }

        public object RecordDetails
        {
            get => _recordDetails;
            set
            {
                _recordDetails = value;
            }
        }

        public Page Page
        {
            get { return _page; }
            set
            {
                _page = value;
            }
        }

        private bool isAddNew;
        public bool IsAddNew
        {
            get { return isAddNew; }
            set
            {
                isAddNew = value;
                OnPropertyChanged(nameof(IsAddNew));
            }
        }

        private bool isReadonlyForm;
        public bool IsReadonlyForm
        {
            get { return isReadonlyForm; }
            set
            {
                isReadonlyForm = value;
                OnPropertyChanged(nameof(IsReadonlyForm));
            }
        }

        private bool showSaveControls;
        public bool ShowSaveControls
        {
            get { return showSaveControls; }
            set
            {
                showSaveControls = value;
                OnPropertyChanged(nameof(ShowSaveControls));
            }
        }

        public ObservableCollection<AttachmentFields> Att
        {
            get { return att; }
            set
            {
                att = value;
                OnPropertyChanged(nameof(Att));
            }
        }

        private string commentText;
        public string CommentText
        {
            get { return commentText; }
            set
            {
                commentText = value;
                OnPropertyChanged(nameof(CommentText));
            }
        }
        public ObservableCollection<CommentFields> Cmt
        {
            get { return cmt; }
            set
            {
                cmt = value;
                OnPropertyChanged(nameof(Cmt));
            }
        }

        public string RecOpenTime { get; set; }

        private bool showCheckInventory;
        public bool ShowCheckInventory
        {
            get { return showCheckInventory; }
            set
            {
                showCheckInventory = value;
                OnPropertyChanged(nameof(ShowCheckInventory));
            }
        }

        public ObservableCollection<InventoryListModel> InventoryData
        {
            get { return inventoryData; }
            set
            {
                inventoryData = value;
                OnPropertyChanged(nameof(InventoryData));
            }
        }

        public ObservableCollection<InventoryListModel> FilteredInventoryData
        {
            get { return filteredInventoryData; }
            set
            {
                filteredInventoryData = value;
                OnPropertyChanged(nameof(FilteredInventoryData));
            }
        }

        public string DeptName { get; set; }
        public string DeptID { get; set; }
        public string RecordID { get; set; }
        public string groupID;
        /// <summary>
        /// GroupID does not notify either. It is read when Init fetches group fields and record
        /// details.
        /// </summary>
        public string GroupID
        {
            get { return groupID; }
            set
            {
                groupID = value;
            }
        }
        public string Username { get; set; }
        public string Client { get; set; }

        public string EncStatus { get; set; }
        public string EncKey { get; set; }

        private bool showTblAddDelete;
        public bool ShowTblAddDelete
        {
            get { return showTblAddDelete; }
            set
            {
                showTblAddDelete = value;
                OnPropertyChanged(nameof(ShowTblAddDelete));
            }
        }

        private bool showWordExportControls;
        public bool ShowWordExportControls
        {
            get { return showWordExportControls; }
            set
            {
                showWordExportControls = value;
                OnPropertyChanged(nameof(ShowWordExportControls));
            }
        }
        private bool showPDFExportControls;
        public bool ShowPDFExportControls
        {
            get { return showPDFExportControls; }
            set
            {
                showPDFExportControls = value;
                OnPropertyChanged(nameof(ShowPDFExportControls));
            }
        }

        private string initiator;
        public string IsMicrosoft { get; set; }
        public ICommand SubmitRecCommand { get; set; }
        public ICommand SaveDraftRecCommand { get; set; }
        public ICommand CheckInventoryCommand { get; set; }
        public ICommand PDFExportCommand { get; set; }

        public string Initiator
        {
            get { return initiator; }
            set
            {
                initiator = value;
                OnPropertyChanged(nameof(Initiator));
            }
        }

        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Returns early when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, and equal values are ignored. For
        /// example, setting CurrentPage to the page it already holds raises no event.
        /// </summary>
        protected void SetObservableProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
