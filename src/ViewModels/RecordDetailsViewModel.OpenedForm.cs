/*
 * Builds the opened-record form from two JSON payloads: FieldDetails describes the sections and
 * their fields, and RecordDetails holds the record's values, its read-only flag, comments, OTM
 * rows and open details. DetailsForm parses both and sets the read-only state. It then walks each
 * section listed in FieldDetails "Table1" and hands it, by Section_Type, to a binding helper,
 * putting plain sections in one accordion and OTM sections in another. Five carousel pages are
 * then assembled before SetSectionControls and SetDetailsFormActivities run. IsBusy is set on
 * entry and cleared on each exit path, including a swallowed exception.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Views;
using ZalriTix.CustomControls;
using ZalriTix.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DownloadManager;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using XF.Material.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using System.Net.Http;
using static Xamarin.Forms.Device;
using TEditor;


namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Must run after FieldDetails and RecordDetails are loaded. Only FieldDetails is
        /// validated, so a malformed or incomplete RecordDetails throws inside the try and ends in
        /// the catch with no alert.
        /// </summary>
        public async Task DetailsForm()
        {
            try
            {
                IsBusy = true;

                // A null or invalid FieldDetails skips the whole build and shows an alert instead.
                if (FieldDetails != null && validate.ValidateJSON(FieldDetails.ToString()))
                {
                    // Fresh lists for the eight OTM groups (G1_ to G8_) replace any left from an
                    // earlier build of the form.
                    tblControls.Otm1Cntls = new List<OTMControls>();
                    tblControls.Otm2Cntls = new List<OTMControls>();
                    tblControls.Otm3Cntls = new List<OTMControls>();
                    tblControls.Otm4Cntls = new List<OTMControls>();
                    tblControls.Otm5Cntls = new List<OTMControls>();
                    tblControls.Otm6Cntls = new List<OTMControls>();
                    tblControls.Otm7Cntls = new List<OTMControls>();
                    tblControls.Otm8Cntls = new List<OTMControls>();

                    AllSectionControls = new List<object>();
                    AllOTMTables = new List<RepeaterView>();

                    // One outer entry per OTM group, so group indexes 0 to 7 exist before any
                    // section is bound.
                    AllTblControls = new List<List<List<object>>>();

                    for (int i = 0; i < 8; i++)
                    {
                        AllTblControls.Add(new List<List<object>>());
                    }

                    IsAddNew = false;
                    JObject output = JObject.Parse(FieldDetails.ToString());
                    var TableSec = output["Table"];

                    JObject output1 = JObject.Parse(RecordDetails.ToString());
                    var FieldTable = output1["Table"];
                    // Row 0, Column1 of RecordDetails "Table5" decides editability. The match
                    // ignores case, so "Read Only" also counts, and any other value, empty
                    // included, leaves the form editable.
                    string Rdonly = output1["Table5"][0]["Column1"].ToString();
                    if (Rdonly.ToLower() == "read only")
                    {
                        IsReadonlyForm = true;
                        ShowSaveControls = false;
                    }
                    else
                    {
                        IsReadonlyForm = false;
                        ShowSaveControls = true;
                    }
                    // Export controls are shown whether or not the form is read-only.
                    ShowWordExportControls = true;
                    ShowPDFExportControls = true;
                    


                    SetGroupValues(TableSec);

                    JToken jTokens = output["Table1"];

                    // Both accordions share one template, whose bindings read Title and List from
                    // each Section item.
                    var AccSecsTemplate = new DataTemplate(typeof(DefaultTemplate));
                    var accSections = new AccordionView(AccSecsTemplate); //Very important for Binding!!!
                    accSections.Template.SetBinding(AccordionSectionView.TitleProperty, "Title");
                    accSections.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "List");

                    var secIteamSource = new List<Section>();
                    var accTables = new AccordionView(AccSecsTemplate);
                    accTables.Template.SetBinding(AccordionSectionView.TitleProperty, "Title");
                    accTables.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "List");
                    var tblItemSource = new List<Section>();

                    var tableSC = new ScrollView();

                    // tableindex counts every OTM section, including ones with no fields. It later
                    // selects the open-details table and decides whether the Tables page shows a
                    // placeholder. chkFirstOneCol makes the OTM count below run only once.
                    int tableindex = 0;
                    bool chkFirstOneCol = true;
                    int OTMcount = 0;
                    if (jTokens != null && jTokens.Count() > 0)
                    {
                        for (int i = 0; i < jTokens.Count(); i++)
                        {
                            // Section i's field definitions sit in FieldDetails "Table{2+i}": the
                            // first section (i=0) reads Table2, the third reads Table4.
                            var RecordDetailTable = "Table" + (2 + i);
                            var RecordDetailJTokens = output[RecordDetailTable];

                            string Index = jTokens[i]["Section"].ToString();
                            string SecName = jTokens[i]["Section_Name"].ToString();
                            string SecType = jTokens[i]["Section_Type"].ToString();
                            string PDF_Flag = jTokens[i]["PDF_Flag"].ToString();
                            // The type match ignores case. Unknown types add nothing, but their
                            // table index is still used up because i advances.
                            switch (SecType.ToLower())
                            {
                                case "section":

                                    var section = new Section
                                    {
                                        Title = SecName,
                                        List = BindTwoColSections(RecordDetailJTokens, FieldTable),
                                        IsVisible = true
                                    };
                                    secIteamSource.Add(section); //section items section mode


                                    break;
                                case "otm":
                                    // Only OTM sections with at least one field get an accordion
                                    // entry, while tableindex below advances for every OTM
                                    // section.
                                    if (RecordDetailJTokens.Count() > 0)
                                    {

                                        var otmsection = new Section
                                        {
                                            Title = SecName,
                                            IsVisible = true
                                        };
                                        // The group comes from the first field's name prefix, e.g.
                                        // "G3_Qty" gives group 3. Any other prefix falls back to
                                        // 1, and a name shorter than three characters makes
                                        // Substring throw into the catch.
                                        string GroupName = RecordDetailJTokens[0]["Field_Name"].ToString();
                                        int group = 1;

                                        switch (GroupName.Substring(0, 3).ToString())
                                        {
                                            case "G1_":
                                                group = 1;
                                                break;
                                            case "G2_":
                                                group = 2;
                                                break;
                                            case "G3_":
                                                group = 3;
                                                break;
                                            case "G4_":
                                                group = 4;
                                                break;
                                            case "G5_":
                                                group = 5;
                                                break;
                                            case "G6_":
                                                group = 6;
                                                break;
                                            case "G7_":
                                                group = 7;
                                                break;
                                            case "G8_":
                                                group = 8;
                                                break;
                                            default:
                                                group = 1;
                                                break;
                                        }

                                        // Group g's rows sit in RecordDetails "Table{5+g}": G1
                                        // reads Table6 and G8 reads Table13.
                                        var OTM_G = "Table" + (5 + group);
                                        var OTMTable = output1[OTM_G];
                                        otmsection.List = BindOTMSections(RecordDetailJTokens, OTMTable, group, SecName, i);
                                        tblItemSource.Add(otmsection); //table items mode

                                    }
                                    tableindex++;
                                    break;
                                case "largetextbox":
                                    // Large text box values come from RecordDetails "Table1"
                                    // rather than "Table", which feeds the two-column sections.
                                    var assigns = output1["Table1"];
                                    var largeTxtSection = new Section
                                    {
                                        Title = SecName,
                                        IsVisible = true,
                                        List = BindLargeTextBoxSections(RecordDetailJTokens, assigns)
                                    };
                                    secIteamSource.Add(largeTxtSection);
                                    break;
                                case "onecolumn":
                                    {
                                        // On the first one-column section, every OTM section in
                                        // the whole list is counted, not just those before it.
                                        if (chkFirstOneCol)
                                        {
                                            for (int j = 0; j < jTokens.Count(); j++)
                                            {
                                                if (jTokens[j]["Section_Type"].ToString().ToLower() == "otm")
                                                {
                                                    OTMcount++;
                                                }
                                            }
                                            chkFirstOneCol = false;
                                        }
                                        // One-column data is at RecordDetails "Table{9+OTMcount}".
                                        // For example, two OTM sections give Table11. Because
                                        // OTMcount is fixed after the first count, every
                                        // one-column section reads the same table.
                                        var RecordDetailOTMTable = "Table" + (9 + OTMcount);
                                        var RecordDetailOTMJTokens = output1[RecordDetailOTMTable];

                                        var onecolumn = new Section
                                        {
                                            Title = SecName,
                                            List = BindOneColSections(RecordDetailJTokens, RecordDetailOTMJTokens),
                                            IsVisible = true
                                        };
                                        secIteamSource.Add(onecolumn); //--section items
                                        break;
                                    }
                                default:
                                    break;
                            }


                        }

                        // The open-details table is at "Table{7+tableindex}", so one OTM section
                        // gives Table8. With no rows, RecOpenTime stays empty and initiator keeps
                        // its previous value. When FieldDetails lists no sections, this block is
                        // skipped and RecOpenTime is not reset.
                        RecOpenTime = "";
                        var jtokenVerify = output1["Table" + (7 + tableindex)];
                        if (jtokenVerify.Count() > 0)
                        {
                            RecOpenTime = jtokenVerify[0]["Opened_Date"].ToString();
                            initiator = jtokenVerify[0]["Initiator"].ToString();
                        }


                    }

                    accSections.ItemsSource = secIteamSource;
                    accTables.ItemsSource = tblItemSource;
                    // The comments container binds to this view model before its content is
                    // created below.
                    stComment.BindingContext = this;

                    // The placeholder appears only when no OTM section was seen. An OTM section
                    // with no fields still counts, so it yields an empty accordion instead.
                    if (tableindex == 0)
                    {
                        var staklay = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                new MaterialLabel
                                {
                                    Text="No Table Sections",
                                    TextColor=Color.Gray,
                                    FontSize=20,
                                    HorizontalOptions=LayoutOptions.CenterAndExpand,
                                    VerticalOptions =LayoutOptions.CenterAndExpand,
                                    FontFamily = (string)XF.Material.Forms.Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                }
                            }
                        };
                        tableSC.Content = staklay;
                    }
                    else
                    {
                        // The tables accordion is wrapped in tableSC, so the Tables page scrolls
                        // as one view.
                        tableSC.Content = accTables;
                    }

                    // Approvals and attachments are built by their own helpers from state on this
                    // view model.
                    stApproval.Content = CreateAndBindApprovalDetails();
                    stAttachment.Content = AttachmentsList();

                    List<CommentFields> allcomments = new List<CommentFields>();
                    // RecordDetails is parsed again here. Its "Table3" becomes the comment list,
                    // with null JSON values left as the property defaults.
                    JObject outputc = JObject.Parse(RecordDetails.ToString());
                    allcomments = JsonConvert.DeserializeObject<List<CommentFields>>(outputc["Table3"].ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    stComment.Content = CreateCommentsPage(allcomments);
                    // The page order is fixed as Sections, Tables, Approvals, Files and Comments.
                    Pages = new List<CarouselViewModel>
                    {
                        new CarouselViewModel
                        {
                           ViewContent =accSections,
                            Title="Sections",
                            Background=Color.White,
                            ImageSource="\uF0DB"
                        },
                        new CarouselViewModel
                        {
                            ViewContent =tableSC,
                            Title="Tables",
                            Background=Color.Red,
                            ImageSource="\uF0CE"
                        },
                        new CarouselViewModel
                        {
                            ViewContent = stApproval, //Approval Section
                            Title="Approvals",
                            Background=Color.Blue,
                            ImageSource="\uF4FC"
                        },
                        new CarouselViewModel
                        {
                            ViewContent = stAttachment, //Attachments section
                            Title="Files",
                            Background=Color.Yellow,
                            ImageSource="\uF0C6"
                        },
                        new CarouselViewModel
                        {
                            Title = "Comments",
                            ViewContent = stComment,
                            Background=Color.Yellow,
                            ImageSource = "\uF086"
                        }
                    };
                    // The Sections page is shown first.
                    CurrentPage = Pages.First();

                    // SetSectionControls runs on the calling thread. SetDetailsFormActivities then
                    // runs on the thread pool and is awaited, so IsBusy stays true until it
                    // finishes.
                    SetSectionControls();
                    await Task.Run(() => SetDetailsFormActivities());

                }
                else
                {
                    // This alert is shown only when FieldDetails is missing or fails validation.
                    await MaterialDialog.Instance.AlertAsync("Not able to get field Data", "Welbevik Alert", "OK");
                }

                IsBusy = false;

            }
            catch (Exception)
            {
                // Any exception, from parsing, missing tables or the helpers, clears the busy
                // state without a message. Pages already assigned by an earlier build are left in
                // place.
                IsBusy = false;
            }
        }

    }
}
