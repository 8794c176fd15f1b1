/*
 * Builds the on-screen rows and footer totals for up to eight one-to-many tables, and handles
 * adding and deleting their rows. CreateTableContent turns a list of FieldDetails into one row of
 * input controls and appends that row's controls to caller-supplied lists. CreateFooterContent
 * builds read-only total fields, which it registers in AllOTMFooters. OnAddNewRow and OnRowDelete
 * find the table number from the RepeaterView's ClassId and update the matching otmNTable
 * collection. OnRowDelete also removes the same index from AllTblControls and tblControls, so
 * those lists must stay in the same order as the rows. Deleted rows that were already saved have
 * their ids collected in OTMDeletedRowID.
 */
using ZalriTix.Behaviors;
using ZalriTix.Custom_Renderer;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PanCardView;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;
using XF.Material.Forms.UI.Internals;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds one table row: each named field gets its own StackLayout holding a label and a
        /// type-specific control. Controls are gathered by kind in a new OTMControls and in
        /// creation order in lstCntrl. After the loop, exactly one entry is appended to tblRows and
        /// one to otmCntlList, so a caller building rows in order keeps those lists index-aligned
        /// with the rows. If the outer try fails before that point, neither list gets an entry,
        /// IsBusy is cleared, and the partly built layout is still returned.
        /// </summary>
        public StackLayout CreateTableContent(List<FieldDetails> fDetails, List<OTMControls> otmCntlList, List<List<object>> tblRows)
        {
            StackLayout slOutmostGrid = new StackLayout();
            try
            {
                // Every list starts non-null because each create helper receives one of them by
                // ref and adds to it.
                OTMControls cntlList = new OTMControls()
                {
                    TxtOTMCntl = new List<ExtendedMaterialTextField>(),
                    HiddenOTMCntl = new List<ExtendedMaterialLabel>(),
                    DtPickerOTMCntl = new List<ExtendedDatePicker>(),
                    TimePickerOTMCntl = new List<ExtendedTimePicker>(),
                    PickerOTMCntl = new List<ExtendedPicker>(),
                    MultiSelectPickerOTMCntl = new List<ExtendedButton>(),
                    CheckboxOTMCntl = new List<ExtendedMaterialSwitch>(),
                    RadioButtonOTMCntl = new List<BindableRadioGroup>(),
                    EditorOTMCntl = new List<ExtendedEditor>(),
                    HTMLEditorOTMCntl=new List<TEditorHtmlView>(),
                    FileOTMCntl = new List<ExtendedMaterialLabel>(),
                    SignOTMCntl = new List<ExtendedMaterialLabel>(),
                };

                // Filled by the create helpers in the order the fields are processed and handed
                // back to the caller through tblRows.
                List<object> lstCntrl = new List<object>();
                if (fDetails?.Count > 0)
                {
                    // The hidden OTM_Rec_ID field starts at "0", which marks a row that has not
                    // been saved. OnRowDelete reads this field and records the row as deleted only
                    // when the value is not "0". It goes into TxtOTMCntl but not into lstCntrl,
                    // and only when fDetails has at least one entry.
                    string strHiddenFieldControlVal = "0";
                    ExtendedMaterialTextField txtHiddenFieldControl = new ExtendedMaterialTextField()
                    {
                        Style = TxtStyle,
                        IsVisible = false,
                        FieldName = "OTM_Rec_ID",
                        Text = strHiddenFieldControlVal
                    };
                    cntlList.TxtOTMCntl.Add(txtHiddenFieldControl);
                    slOutmostGrid.Children.Add(txtHiddenFieldControl);

                    // Each field has its own try, so a field that throws is skipped and the
                    // remaining fields are still built.
                    for (int i = 0; i < fDetails?.Count; i++)
                    {
                        try
                        {
                            FieldDetails fd = fDetails[i];
                            // A field with a null or empty Field_Name produces no layout at all.
                            if (fd.Field_Name != null && fd.Field_Name.Length != 0)
                            {
                                // Both splits run before anything is added for this field. A null
                                // Valid_Values or Default_Values therefore throws here, and the
                                // whole field is skipped.
                                string[] aValidVal = fd.Valid_Values.Split('~');
                                string[] strDefVal = fd.Default_Values.Split('~');

                                StackLayout slFieldLayout = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10)
                                };

                                // The label is always the first child of the field layout, and the
                                // control is added after it.
                                slFieldLayout.Children.Add(cflowfns.CreateFieldLabel(fd, "column"));
                                // Field_Type is matched in lower case. A type not listed below
                                // leaves a layout that holds only the label, and that layout is
                                // still added.
                                switch (fd.Field_Type.ToLower())
                                {
                                    // Hidden and textbox fields take the same path, and Data_Type
                                    // decides whether they get a date picker, a time picker or a
                                    // text field.
                                    case "hidden":
                                    case "textbox":

                                        if (fd.Data_Type.ToLower() == "date")
                                        {
                                            // Properties cannot be passed by ref, so each branch
                                            // copies the list into a local, passes the local by
                                            // ref, and writes it back in case the helper replaced
                                            // it.
                                            List<ExtendedDatePicker> dtControlValue = cntlList.DtPickerOTMCntl;
                                            slFieldLayout.Children.Add(cflowfns.CreateDatePickerControl(fd, ref dtControlValue, ref lstCntrl, DateFormat));
                                            cntlList.DtPickerOTMCntl = dtControlValue;
                                        }
                                        else if (fd.Data_Type.ToLower() == "time")
                                        {
                                            List<ExtendedTimePicker> tmControlValue = cntlList.TimePickerOTMCntl;
                                            slFieldLayout.Children.Add(cflowfns.CreateTimePickerControl(fd, ref tmControlValue, ref lstCntrl));
                                            cntlList.TimePickerOTMCntl = tmControlValue;
                                        }
                                        else
                                        {
                                            List<ExtendedMaterialTextField> txtControlValue = cntlList.TxtOTMCntl;
                                            slFieldLayout.Children.Add(cflowfns.CreateTextboxControl(fd, ref txtControlValue, ref lstCntrl));
                                            cntlList.TxtOTMCntl = txtControlValue;
                                        }

                                        break;
                                    // Multiline text fields are tracked in EditorOTMCntl.
                                    case "textboxmultiline":
                                        List<ExtendedEditor> edControlValue = cntlList.EditorOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(fd, ref edControlValue, ref lstCntrl));
                                        cntlList.EditorOTMCntl = edControlValue;
                                        break;
                                    case "dropdownlist":
                                        List<ExtendedPicker> ddlControlValue = cntlList.PickerOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateDropdownControl(fd, ref ddlControlValue, ref lstCntrl));
                                        cntlList.PickerOTMCntl = ddlControlValue;
                                        break;
                                    case "checkbox":
                                        List<ExtendedMaterialSwitch> chkControlValue = cntlList.CheckboxOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateCheckboxControl(fd, ref chkControlValue, ref lstCntrl));
                                        cntlList.CheckboxOTMCntl = chkControlValue;
                                        break;
                                    // Multi-select dropdowns and checkbox lists both become
                                    // buttons tracked in MultiSelectPickerOTMCntl.
                                    case "ms-dropdownlist":
                                    case "checkboxlist":
                                        List<ExtendedButton> btnControlValue = cntlList.MultiSelectPickerOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateMultiCheckboxControl(fd, ref btnControlValue, ref lstCntrl));
                                        cntlList.MultiSelectPickerOTMCntl = btnControlValue;
                                        break;
                                    case "radiobuttonlist":
                                        List<BindableRadioGroup> rdControlValue = cntlList.RadioButtonOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateRadioButtonControl(fd, ref rdControlValue, ref lstCntrl));
                                        cntlList.RadioButtonOTMCntl = rdControlValue;
                                        break;
                                    case "file":
                                        List<ExtendedMaterialLabel> btnFileControlValue = cntlList.FileOTMCntl;
                                        // A file field is editable unless Is_Enable is "yes",
                                        // ignoring case.
                                        slFieldLayout.Children.Add(CreateFileFieldControl(fd, ref btnFileControlValue, ref lstCntrl, !fd.Is_Enable.ToLower().Equals("yes")));
                                        cntlList.FileOTMCntl = btnFileControlValue;
                                        break;
                                    // URL controls also go into EditorOTMCntl, so that list mixes
                                    // multiline and URL editors in field order. Default_Values is
                                    // passed as the starting value.
                                    case "url":
                                        List<ExtendedEditor> edURLControlValue = cntlList.EditorOTMCntl;
                                        slFieldLayout.Children.Add(cflowfns.CreateURLControl(fd, fd.Default_Values, ref edURLControlValue, ref lstCntrl));
                                        cntlList.EditorOTMCntl = edURLControlValue;
                                        break;
                                    // Signature fields use this view model's own
                                    // CreateSignatureControl, passing Default_Values as the
                                    // starting value, and are tracked in SignOTMCntl.
                                    case "signature":
                                        List<ExtendedMaterialLabel> btnSignControlValue = cntlList.SignOTMCntl;
                                        slFieldLayout.Children.Add(CreateSignatureControl(fd, fd.Default_Values, ref btnSignControlValue, ref lstCntrl));
                                        cntlList.SignOTMCntl = btnSignControlValue;
                                        break;
                                }
                                // Added even when no case matched, so every named field takes up a
                                // slot in the row.
                                slOutmostGrid.Children.Add(slFieldLayout);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
                // The row's control lists are appended only once all fields are built, so a row
                // counts as one entry whatever happened to its individual fields.
                tblRows.Add(lstCntrl);
                otmCntlList.Add(cntlList);
            }
            catch (Exception ex)
            {
                // A failure clears the busy indicator so the page is not left spinning.
                IsBusy = false;
            }
            return slOutmostGrid;
        }
        /// <summary>
        /// Builds footer total fields, but only when ShowTblAddDelete is set; otherwise it returns
        /// an empty layout. A footer is made for each named, non-hidden field whose Footer value is
        /// "1". Each footer shows the column's display name plus " Total" and a disabled text
        /// field. Any exception stops the remaining fields, clears IsBusy and returns what was
        /// built so far.
        /// </summary>
        public StackLayout CreateFooterContent(List<FieldDetails> fDetails)
        {
            StackLayout slOutmostGrid = new StackLayout();
            try
            {
                if (ShowTblAddDelete)
                {
                    for (int i = 0; i < fDetails.Count; i++)
                    {
                        FieldDetails fd = fDetails[i];
                        if (fd.Field_Name != null && fd.Field_Name.Length != 0)
                        {
                            // Footer and, later, Tooltip are converted with ToString. A null in
                            // either throws into the outer catch, which ends footer building for
                            // all later fields.
                            string strFooter = fd.Footer.ToString();
                            string strFieldID = fd.Field_ID;
                            // Hidden columns never get a footer, even when Footer is "1".
                            if (strFooter == "1" && fd.Field_Type.ToLower() != "hidden")
                            {
                                StackLayout slFieldLayout = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10)
                                };

                                StackLayout label = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Orientation = StackOrientation.Horizontal
                                };
                                // A Visible value of "2", in any case, hides the caption.
                                MaterialLabel displaymaterialLabel = new MaterialLabel()
                                {
                                    Style = LabelStyle,
                                    Text = fd.Display_Name + " Total",
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    IsVisible = fd.Visible?.ToLower() != "2"
                                };
                                label.Children.Add(displaymaterialLabel);
                                MaterialLabel materialLabelAsterisk = new MaterialLabel
                                {
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    VerticalOptions = LayoutOptions.Start,

                                    Text = "*",
                                    FontSize = 20,
                                    TextColor = Material.GetResource<Color>("Material.Color.Error"),
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")

                                };
                                // Visible "1" shows the asterisk only when Mandatory is "yes",
                                // ignoring case. Visible "2" hides both the caption and the
                                // asterisk. Any other value, including null, leaves the asterisk
                                // at its default visibility, so it shows even for optional fields.
                                if (fd.Visible?.ToLower() == "1")
                                {
                                    materialLabelAsterisk.IsVisible = fd.Mandatory.ToLower().Equals("yes");
                                }
                                else if (fd.Visible?.ToLower() == "2")
                                {
                                    displaymaterialLabel.IsVisible = materialLabelAsterisk.IsVisible=false;
                                }

                                label.Children.Add(materialLabelAsterisk);
                                slFieldLayout.Children.Add(label);

                                // The total field is disabled, so the user cannot type in it. Its
                                // FieldName gets a suffix, so a column named Amount yields "Amount
                                // Total", while FieldID and FieldDispName keep the column's own
                                // values. The placeholder falls back to "Footer value" when
                                // Tooltip is empty.
                                ExtendedMaterialTextField TxtTotalCntrl = new ExtendedMaterialTextField()
                                {
                                    Style = TxtStyle,
                                    FieldID = fd.Field_ID,
                                    FieldName = fd.Field_Name + " Total",
                                    FieldDispName = fd.Display_Name,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Placeholder = !string.IsNullOrEmpty(fd.Tooltip.ToString()) ? fd.Tooltip.ToString() : "Footer value",
                                    DataType = fd.Data_Type.ToLower(),
                                    IsEnabled = false,
                                    IsVisible = fd.Visible?.ToLower() != "2"
                                };
                                // Is_Currency is compared with "true", ignoring case. The leading
                                // icon is an image named after the currency symbol with ".png"
                                // appended, and a null Currency is passed on as an empty string.
                                if (fd.Is_Currency.ToLower() == "true")
                                {
                                    TxtTotalCntrl.LeadingIcon = cflowfns.BindCurrencySymbol(fd.Currency?? "") + ".png";
                                }
                                // The starting total comes from Default_Values, formatted for the
                                // data type. IsRoundoff is read from the control just created, so
                                // nothing set in this method affects the rounding.
                                TxtTotalCntrl.Text = commfns.ConvertToDecimalPoint(fd.Data_Type.ToLower(), fd.Default_Values, TxtTotalCntrl.IsRoundoff);
                                TxtTotalCntrl.DataType = fd.Data_Type.ToLower();
                                TxtTotalCntrl.Behaviors.Add(new MaterialDataTypeValidation());
                                slFieldLayout.Children.Add(TxtTotalCntrl);
                                // Every footer built is kept in the shared AllOTMFooters list and
                                // also shown in this layout.
                                AllOTMFooters.Add(TxtTotalCntrl);

                                slOutmostGrid.Children.Add(slFieldLayout);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
            return slOutmostGrid;
        }

        #region LOCAL TABLE ADD, DELETE
        /// <summary>
        /// Handles the add button. The button's CommandParameter is the table's RepeaterView, and
        /// its ClassId holds the table number from 1 to 8. The new row copies Table_Name and the
        /// same RowFields object from the last row, and its Row_ID is one more than the last row's;
        /// for example, last Row_ID "4" gives "5". The table must already hold at least one row,
        /// because the last row is read through Count - 1. Any exception is swallowed.
        /// </summary>
        private async void OnAddNewRow(object sender, EventArgs e)
        {
            try
            {
                MaterialButton addContent = (MaterialButton)sender;
                RepeaterView rpt = (RepeaterView)addContent.CommandParameter;
                // A snapshot of the current rows, used only to read the count and the last row.
                List<OTMTableRowDetails> stackTable = rpt.ItemsSource.Cast<OTMTableRowDetails>().ToList();

                int otmTbl = Convert.ToInt32(rpt.ClassId);

                OTMTableRowDetails item = new OTMTableRowDetails();
                // The count taken before the add is the index of the new row; for example, 3
                // existing rows give index 3.
                int intRowIndex = stackTable.Count;
                item.Row_ID = (Convert.ToInt32(stackTable[stackTable.Count - 1].Row_ID) + 1).ToString();
                item.Table_Name = stackTable[stackTable.Count - 1].Table_Name;
                item.RowFields = stackTable[stackTable.Count - 1].RowFields;
                // A ClassId outside 1 to 8 adds nothing, but validation and
                // ExecuteAddMultiSectionRecords still run with that number.
                switch (otmTbl)
                {
                    case 1:
                        otm1Table.Add(item);
                        // ItemsSource is assigned again after Add so the repeater picks up the
                        // grown collection.
                        rpt.ItemsSource = otm1Table;
                        break;
                    case 2:
                        otm2Table.Add(item);
                        rpt.ItemsSource = otm2Table;
                        break;
                    case 3:
                        otm3Table.Add(item);
                        rpt.ItemsSource = otm3Table;
                        break;
                    case 4:
                        otm4Table.Add(item);
                        rpt.ItemsSource = otm4Table;
                        break;
                    case 5:
                        otm5Table.Add(item);
                        rpt.ItemsSource = otm5Table;
                        break;
                    case 6:
                        otm6Table.Add(item);
                        rpt.ItemsSource = otm6Table;
                        break;
                    case 7:
                        otm7Table.Add(item);
                        rpt.ItemsSource = otm7Table;
                        break;
                    case 8:
                        otm8Table.Add(item);
                        rpt.ItemsSource = otm8Table;
                        break;
                    default:
                        break;
                }
                // Validation for the new row index runs before ExecuteAddMultiSectionRecords, and
                // the second call waits for the first to finish.
                await ValidationOTMByIndex(rpt.Index, otmTbl, intRowIndex);
                await ExecuteAddMultiSectionRecords(otmTbl, intRowIndex);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Handles the delete label of a row. The label's first gesture recognizer carries the row
        /// item as its CommandParameter. The RepeaterView is found as the parent of the label's
        /// grandparent StackLayout, so the row template must keep that nesting or the casts fail
        /// and the catch swallows the error. Any exception is swallowed.
        /// </summary>
        public async void OnRowDelete(object sender, EventArgs e)
        {
            try
            {
                Label delContent = (Label)sender;
                OTMTableRowDetails item = (OTMTableRowDetails)((TapGestureRecognizer)delContent.GestureRecognizers[0]).CommandParameter;
                StackLayout tableLayout = (((delContent.Parent as StackLayout).Parent as StackLayout)) as StackLayout;

                RepeaterView rpt = (RepeaterView)tableLayout.Parent;
                int otmTbl = Convert.ToInt32(rpt.ClassId);

                List<OTMTableRowDetails> stackTable = rpt.ItemsSource.Cast<OTMTableRowDetails>().ToList();

                // This is the row count before any change and is passed to validation below; it is
                // not the index of the deleted row.
                int intRowIndex = stackTable.Count;
                // When only one row remains, a fresh row is appended before removal, so the table
                // is never left empty. For example, a single row "1" gets a row "2" added, then
                // "1" is removed, leaving one row. ItemsSource is reassigned later in the removal
                // switch.
                if (stackTable.Count == 1)
                {
                    OTMTableRowDetails itemNew = new OTMTableRowDetails();
                    itemNew.Row_ID = (Convert.ToInt32(stackTable[0].Row_ID) + 1).ToString();
                    itemNew.Table_Name = stackTable[0].Table_Name;
                    itemNew.RowFields = stackTable[0].RowFields;
                    switch (otmTbl)
                    {
                        case 1:
                            otm1Table.Add(itemNew);
                            break;
                        case 2:
                            otm2Table.Add(itemNew);
                            break;
                        case 3:
                            otm3Table.Add(itemNew);
                            break;
                        case 4:
                            otm4Table.Add(itemNew);
                            break;
                        case 5:
                            otm5Table.Add(itemNew);
                            break;
                        case 6:
                            otm6Table.Add(itemNew);
                            break;
                        case 7:
                            otm7Table.Add(itemNew);
                            break;
                        case 8:
                            otm8Table.Add(itemNew);
                            break;
                        default:
                            break;
                    }
                }

                // The deleted row's position in otmNTable is used to remove the same index from
                // AllTblControls and the tblControls list for that table. Before the controls go,
                // the row's OTM_Rec_ID field is fetched so its saved id can be recorded.
                int intIndex = 0;
                ExtendedMaterialTextField txtCntrl = new ExtendedMaterialTextField { Style = TxtStyle };
                switch (otmTbl)
                {
                    case 1:
                        intIndex = otm1Table.IndexOf(item);
                        otm1Table.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm1Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm1Cntls.RemoveAt(intIndex);
                        rpt.ItemsSource = otm1Table;
                        break;
                    case 2:
                        intIndex = otm2Table.IndexOf(item);
                        otm2Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm2Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm2Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm2Table;
                        break;
                    case 3:
                        intIndex = otm3Table.IndexOf(item);
                        otm3Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm3Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm3Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm3Table;
                        break;
                    case 4:
                        intIndex = otm4Table.IndexOf(item);
                        otm4Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm4Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm4Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm4Table;
                        break;
                    case 5:
                        intIndex = otm5Table.IndexOf(item);
                        otm5Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm5Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm5Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm5Table;
                        break;
                    case 6:
                        intIndex = otm6Table.IndexOf(item);
                        otm6Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm6Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm6Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm6Table;
                        break;
                    case 7:
                        intIndex = otm7Table.IndexOf(item);
                        otm7Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm7Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm7Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm7Table;
                        break;
                    case 8:
                        intIndex = otm8Table.IndexOf(item);
                        otm8Table.RemoveAt(intIndex);
                        txtCntrl = (tblControls.Otm8Cntls[intIndex].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID"));
                        tblControls.Otm8Cntls.RemoveAt(intIndex);
                        AllTblControls[otmTbl - 1].RemoveAt(intIndex);
                        rpt.ItemsSource = otm8Table;
                        break;
                    default:
                        break;
                }

                // Only rows that were saved before, meaning their OTM_Rec_ID is not "0", are
                // recorded. Each id is followed by "|!", so deleting ids 12 and then 15 adds
                // "12|!15|!" to this table's entry.
                if (txtCntrl.Text.ToString() != "0")
                {
                    OTMDeletedRowID[otmTbl - 1] += txtCntrl.Text.ToString() + "|!";
                }

                // Runs after the row and its controls have been removed from the shared lists.
                FooterCalculationOnTable("", otmTbl, true);

                // Validation and ExecuteAddMultiSectionRecords receive the pre-delete row count,
                // in the same order as in OnAddNewRow.
                await ValidationOTMByIndex(rpt.Index, otmTbl, intRowIndex);
                await ExecuteAddMultiSectionRecords(otmTbl, intRowIndex);

                // Renumbers the row headers from the repeater's children. Each child must be a
                // StackLayout whose first child's second child's first child is the header Label.
                // For example, after deleting row 2 of 3, the two remaining rows read "Row 1" and
                // "Row 2".
                List<View> lstRows = rpt.Children.ToList();
                for (int iRow = 0; iRow < lstRows.Count; iRow++)
                {
                    // Row header serial number.
                    Label ctrl = ((((lstRows[iRow] as StackLayout).Children[0] as StackLayout).
                        Children[1] as StackLayout).Children[0] as Label);
                    ctrl.Text = "Row " + (iRow + 1);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
    }
}
