/*
 * Builds the entry form for a new record from a JSON field description, and exports a record as a
 * PDF. CreateForm parses the description and sends each listed section to a builder chosen by its
 * type. It then arranges the results into four carousel pages for sections, tables, files and
 * comments. CreateTwoColSections turns one section's field list into labeled input rows, passing
 * the shared AllSectionControls list to each control factory. After the pages exist, section
 * controls are set and the form activities are queued to run on the main thread. PDFExport has the
 * service produce a file, then downloads it once storage write permission is granted and reports
 * the result by platform.
 */
using ZalriTix.CustomControls;
using ZalriTix.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalriTix.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.ComponentModel;
using ZalriTix.Helpers;
using Newtonsoft.Json;
using XF.Material.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Asks the service for a PDF of the current record and gets back either a file path as a
        /// string or the literal "error". On any other reply it checks storage write permission and
        /// downloads that path from under TempFiles/&lt;Client&gt;/. If permission is not granted,
        /// the method ends without any further message. IsBusy stays set for the whole run and is
        /// cleared on both the normal path and the exception path.
        /// </summary>
        private async Task PDFExport()
        {
            try
            {

                IsBusy = true;


                // The saved time zone name, or an empty string if none was stored, is passed with
                // DateFormat to the export call.
                var TimeZoneName = Preferences.Get("TimeZoneName", String.Empty);
                commfns.ShowToastMessage("Creating file...");
                string tblData = Convert.ToString(await welbevikServ.RecordPDFExport(RecordID, GroupID, DeptName, "", Client, Username, TimeZoneName, DateFormat, ""));

                // Only the exact text "error" marks a failed export; any other text is treated as
                // the path of the generated file.
                if (tblData != "error")
                {
                    var writePermissionStatus = await PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.StorageWrite());

                    if (writePermissionStatus == PermissionStatus.Granted)
                    {
                        commfns.ShowToastMessage("Downloading...");

                        // The download reply is checked against two sentinel strings, and any
                        // other reply counts as success.
                        var message = await welbevikServ.DownloadFile("", tblData, "TempFiles/" + Client + "/" + tblData, Username);
                        if (message == "error")
                        {
                            await MaterialDialog.Instance.AlertAsync(message: "Error Code - 102. Unable to download a file.", "Welbevik Alert", okText: "OK");
                        }
                        else if (message == "access denied")
                        {
                            await MaterialDialog.Instance.AlertAsync(message: "Please enable app storage permission then try again.", "Welbevik Alert", okText: "OK");
                        }
                        else
                        {
                            // The displayed name is the last '/'-separated segment, so
                            // "a/b/report.pdf" shows as "report.pdf"; a path with no slash is used
                            // whole.
                            var fileName = tblData.Split('/').Last();

                            // On iOS the file is opened right after the toast; on other platforms
                            // the user is only told where it was saved.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                commfns.ShowToast("The file has been downloaded successfully", fileName);
                                commfns.ViewFile(fileName);
                            }
                            else
                            {
                                commfns.ShowToast("The file  has been downloaded to Device's download folder.", fileName);
                            }
                        }
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception ends the export with no message; the only effect is that the busy
                // flag is cleared.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a blank, editable form when FieldDetails holds valid JSON, and shows an alert
        /// otherwise. The JSON is read as "Table" for group values, "Table1" for one metadata row
        /// per section, and "Table2" onward for each section's fields, in the same order as those
        /// rows.
        /// </summary>
        public async Task CreateForm()
        {
            try
            {
                IsBusy = true;
                if (FieldDetails != null && validate.ValidateJSON(FieldDetails.ToString()))
                {

                    // Tracking is awaited before any state is reset, so if it throws, the catch
                    // runs and the previous form state is left as it was.
                    await tracker.Track(Username, Client, "Initiating Record", DeptName + " - Initiating new record in - " + GroupID);

                    // The eight lists, one for each group prefix G1_ to G8_ handled below, are
                    // recreated so a previous form's table controls do not carry over.
                    tblControls.Otm1Cntls = new List<OTMControls>();
                    tblControls.Otm2Cntls = new List<OTMControls>();
                    tblControls.Otm3Cntls = new List<OTMControls>();
                    tblControls.Otm4Cntls = new List<OTMControls>();
                    tblControls.Otm5Cntls = new List<OTMControls>();
                    tblControls.Otm6Cntls = new List<OTMControls>();
                    tblControls.Otm7Cntls = new List<OTMControls>();
                    tblControls.Otm8Cntls = new List<OTMControls>();

                    AllSectionControls = new List<object>();
                    AllTblControls = new List<List<List<object>>>();

                    // Eight empty slots are created, the same number as the group prefixes
                    // recognised below.
                    for (int i = 0; i < 8; i++)
                    {
                        AllTblControls.Add(new List<List<object>>());
                    }

                    AllOTMTables = new List<RepeaterView>();

                    // These flags put the view into new-record mode: the form is editable, save
                    // controls are shown, and both export options are hidden.
                    IsAddNew = true;
                    IsReadonlyForm = false;
                    ShowSaveControls = true;
                    ShowWordExportControls = ShowPDFExportControls = false;

                    // The string is parsed again here, because ValidateJSON above only checked it.
                    JObject fullJson = JObject.Parse(FieldDetails.ToString());

                    JToken token = fullJson["Table"];
                    JToken data = fullJson["Table1"];

                    // Group values from "Table" are applied before any section is built.
                    SetGroupValues(token);

                    // Both accordions share one template, whose section title and item list bind
                    // to Section.Title and Section.List.
                    DataTemplate dtTemplt = new DataTemplate(typeof(DefaultTemplate));

                    var accHeader = new AccordionView(dtTemplt);

                    accHeader.Template.SetBinding(AccordionSectionView.TitleProperty, "Title");
                    accHeader.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "List");

                    List<Section> secs = new List<Section>();

                    var accOTM = new AccordionView(dtTemplt);

                    accOTM.Template.SetBinding(AccordionSectionView.TitleProperty, "Title");
                    accOTM.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "List");

                    List<Section> otmSecs = new List<Section>();

                    ScrollView scOTM = new ScrollView();

                    StackLayout sl1 = new StackLayout();
                    StackLayout sl = new StackLayout();
                    // Counts rows of type otm, including rows whose field table is empty, and
                    // decides below whether the Tables page shows the accordion or a placeholder.
                    var numCount = 0;//------For container template

                    if (data != null && data.Count() > 0)
                    {
                        for (int i = 0; i < data.Count(); i++)
                        {
                            // Section rows and field tables are matched by position: row i reads
                            // "Table" + (2 + i), so the first row (i = 0) reads Table2 and the
                            // fourth reads Table5.
                            var str = "Table" + (2 + i);
                            JToken tblData = fullJson[str];
                            var tblNumber = data[i]["Section"].ToString();
                            var tblName = data[i]["Section_Name"].ToString();
                            var tblType = data[i]["Section_Type"].ToString();
                            var PDFFlag = data[i]["PDF_Flag"].ToString();
                            // Section_Type is matched case-insensitively, and a type outside the
                            // four cases adds no section.
                            switch (tblType.ToLower())
                            {
                                case "section":
                                    Section sec = new Section
                                    {
                                        Title = tblName,
                                        List = CreateTwoColSections(tblData),
                                        IsVisible = true
                                    };
                                    secs.Add(sec);
                                    break;
                                case "otm":
                                    if (tblData.Count() > 0)
                                    {
                                        // The group number comes from the first field's
                                        // three-character prefix, so a field named "G3_Qty" puts
                                        // the whole table in group 3. A prefix outside G1_ to G8_
                                        // keeps the default of 1.
                                        var fieldname = tblData[0]["Field_Name"].ToString();

                                        int tab = 1;
                                        switch (fieldname.Substring(0, 3).ToString())
                                        {
                                            case "G1_":
                                                tab = 1;
                                                break;
                                            case "G2_":
                                                tab = 2;
                                                break;
                                            case "G3_":
                                                tab = 3;
                                                break;
                                            case "G4_":
                                                tab = 4;
                                                break;
                                            case "G5_":
                                                tab = 5;
                                                break;
                                            case "G6_":
                                                tab = 6;
                                                break;
                                            case "G7_":
                                                tab = 7;
                                                break;
                                            case "G8_":
                                                tab = 8;
                                                break;
                                        }

                                        Section otmSec = new Section
                                        {
                                            Title = tblName,
                                            IsVisible = true,
                                            List = CreateOTMSections(tblData, tab, tblName, i)
                                        };
                            otmSecs.Add(otmSec);
                                    }
                                    // This count runs even when the table has no fields, so an otm
                                    // section with no fields still suppresses the "No Table
                                    // Sections" placeholder while adding no accordion entry.
                                    numCount++;//------For container template
                                    break;
                                case "largetextbox":
                                    Section secLargeTxtBox = new Section
                                    {
                                        Title = tblName,
                                        List = CreateLargeTextBoxSections(tblData),
                                        IsVisible = true
                                    };
                                    secs.Add(secLargeTxtBox);
                                    break;
                                case "onecolumn":
                                    Section secOne = new Section
                                    {
                                        Title = tblName,
                                        List = CreateOneColSections(tblData),
                                        IsVisible = true
                                    };
                                    secs.Add(secOne);
                                    break;

                            }
                        }
                    }
                    accHeader.ItemsSource = secs;
                    accOTM.ItemsSource = otmSecs;
                    // The comments container binds to this view model, so bindings in the content
                    // placed inside it resolve against these properties.
                    stComment.BindingContext = this;
                    // With no otm rows at all, the Tables page shows a centred placeholder label
                    // instead of an empty accordion.
                    if (numCount == 0)
                    {
                        sl = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                    {
                        new MaterialLabel
                        {
                            Text = "No Table Sections",
                            TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                            FontFamily =  Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                        }
                    }
                        };
                        scOTM.Content = sl;
                    }
                    else
                    {
                        scOTM.Content = accOTM;
                    }

                    stComment.Content = NewCommentsList();
                    StackLayout linkData = new StackLayout();
                    // When attachments are hidden, the Files page still receives an empty layout,
                    // which replaces any earlier content.
                    if (isAttachmentsVisibile)
                    {
                        linkData = CreateAttachmentsList();
                    }
                    stAttachment.Content = linkData;

                    // The four pages come in a fixed order (sections, tables, files, comments),
                    // and the first becomes current, so the form opens on its sections.
                    Pages = new List<CarouselViewModel>
                    {
                        new CarouselViewModel
                        {
                            ViewContent = accHeader,
                            Title = "Sections",
                            Background = Color.White,
                            ImageSource = "\uF0DB",
                        }, //ico: \uF0DB
                        new CarouselViewModel
                        {
                            ViewContent = scOTM,
                            Title = "Tables",
                            Background = Color.Red,
                            ImageSource = "\uF0CE",
                        },
                        new CarouselViewModel
                        {
                            ViewContent = stAttachment,
                            Title = "Files",
                            Background = Color.Yellow,
                            ImageSource = "\uF0C6",
                        },//ico: \uF0C6
                        new CarouselViewModel
                        {
                            ViewContent = stComment,
                            Title = "Comments",
                            Background = Color.Yellow,
                            ImageSource = "\uF086",
                        }
                        //ico: \uF086
                      };

                    CurrentPage = Pages.First();

                    // Runs only after Pages is set and every section builder has added its
                    // controls to AllSectionControls.
                    SetSectionControls();

                    // Task.Run only lets SetCreateFormActivities post its work to the main thread.
                    // The await returns once that work is queued, so IsBusy below is cleared
                    // before the activities have finished.
                    await Task.Run(() =>
                    {
                        SetCreateFormActivities();
                    });


                }
                else
                {
                    // Reached when FieldDetails is null or does not validate as JSON; nothing is
                    // reset in that case.
                    await MaterialDialog.Instance.AlertAsync(message: "Not able to get field Data", "Welbevik Alert", okText: "OK");
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // A failure while building only clears the busy flag; any lists and flags already
                // reset keep their new values.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Queues the three activity loaders on the main thread, where they run in sequence:
        /// StaticActivities, then FunctionSettings, then LoadCustomActivities. The lambda is async
        /// and returns nothing that can be awaited, so the surrounding try covers only the queuing.
        /// Exceptions thrown by the awaited calls are not caught here.
        /// </summary>
        private void SetCreateFormActivities()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StaticActivities();

                    await FunctionSettings();
                    await LoadCustomActivities();
                });

            }
            catch (Exception ex)
            {

            }
        }
        #region TableData-2Col
        /// <summary>
        /// Turns a section's field array into one StackLayout per named field, each holding a label
        /// from CreateFieldLabel followed by the control for its Field_Type. Null JSON values are
        /// skipped during deserialization, so those properties keep their defaults. Returns an
        /// empty list when the array is empty or cannot be deserialized, and a partial list when a
        /// later step throws.
        /// </summary>
        public List<StackLayout> CreateTwoColSections(JToken SecData)
        {
            List<StackLayout> _AllSections = new List<StackLayout>();
            try
            {
                List<FieldDetails> deserializedForm = new List<FieldDetails>();
                deserializedForm = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                if (deserializedForm != null && deserializedForm.Count > 0)
                {
                    for (int i = 0; i < deserializedForm.Count; i++)
                    {
                        // Because each field has its own try, one malformed field is dropped while
                        // the rest of the section is still built.
                        try
                        {
                            FieldDetails fDetails = deserializedForm[i];
                            // A field with an empty Field_Name produces no row.
                            if (fDetails.Field_Name != "")
                            {
                                String[] validValues = fDetails.Valid_Values.Split('~');
                                String[] defaultValues = fDetails.Default_Values.Split('~');

                                // Is_Enable "yes", in any case, locks a field, and anything else
                                // leaves it editable. Here only the file control receives this
                                // flag.
                                bool isEditable = !(fDetails.Is_Enable.Equals("yes", StringComparison.CurrentCultureIgnoreCase));

                                // Each row gets a margin of 10 on every side, fills the available
                                // width, and sits at the top.
                                StackLayout stInput = new StackLayout() { Margin = new Thickness(10), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start  };

                                stInput.Children.Add(cflowfns.CreateFieldLabel(fDetails, "column"));

                                // Field_Type is matched in lower case. An unknown type still adds
                                // the row, holding only the label.
                                switch (fDetails.Field_Type.ToLower())
                                {
                                    case "textbox":
                                        // Plain textboxes become date or time pickers depending on
                                        // Data_Type, and only the date picker also receives
                                        // DateFormat.
                                        if ((fDetails.Data_Type.ToLower() == "date"))
                                        {
                                            stInput.Children.Add(cflowfns.CreateDatePickerControl(fDetails, ref dtPickerCntl, ref AllSectionControls, DateFormat));
                                        }
                                        else if (fDetails.Data_Type.ToLower() == "time")
                                        {
                                            stInput.Children.Add(cflowfns.CreateTimePickerControl(fDetails, ref timePickerCntl, ref AllSectionControls));
                                        }
                                        else
                                        {
                                            var cntl = cflowfns.CreateTextboxControl(fDetails, ref txtCntl, ref AllSectionControls);
                                            stInput.Children.Add(cntl);
                                        }

                                        break;
                                    case "textboxmultiline":

                                            stInput.Children.Add(cflowfns.CreateMultilineTextboxControl(fDetails, ref editorCntl, ref AllSectionControls));

                                        break;
                                    case "dropdownlist":
                                        stInput.Children.Add(cflowfns.CreateDropdownControl(fDetails, ref pickerCntl, ref AllSectionControls));
                                        break;
                                    case "checkbox":
                                        stInput.Children.Add(cflowfns.CreateCheckboxControl(fDetails, ref checkboxCntl, ref AllSectionControls));
                                        break;
                                    // Both multi-select types are rendered with the same
                                    // multi-checkbox control and share multiSelectPickerCntl.
                                    case "ms-dropdownlist":
                                    case "checkboxlist":
                                        stInput.Children.Add(cflowfns.CreateMultiCheckboxControl(fDetails, ref multiSelectPickerCntl, ref AllSectionControls));
                                        break;
                                    case "radiobuttonlist":

                                            stInput.Children.Add(cflowfns.CreateRadioButtonControl(fDetails, ref radioButtonCntl, ref AllSectionControls));

                                        break;
                                    case "file":
                                        // File and signature fields use builders from this class
                                        // rather than from cflowfns.
                                        stInput.Children.Add(CreateFileFieldControl(fDetails, ref fileCntl, ref AllSectionControls, isEditable));
                                        break;
                                    case "url":
                                        // The url builder reuses editorCntl, the same ref field
                                        // that multiline textboxes use. Both it and the signature
                                        // builder receive Default_Values as a separate argument.
                                        stInput.Children.Add(cflowfns.CreateURLControl(fDetails, fDetails.Default_Values, ref editorCntl, ref AllSectionControls));
                                        break;
                                    case "signature":
                                        stInput.Children.Add(CreateSignatureControl(fDetails, fDetails.Default_Values, ref signCntl, ref AllSectionControls));
                                        break;
                                }
                                _AllSections.Add(stInput);
                            }
                        }
                        catch (Exception ex)
                        {
                            
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // After an outer failure, the rows built so far are still returned, and the busy
                // flag is cleared.
                IsBusy = false;

            }
            return _AllSections;
        }
        #endregion
    }
}
