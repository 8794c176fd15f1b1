/*
 * Builds the repeating table sections of a form. BindOTMSections turns a section's field
 * definitions and its record rows into a RepeaterView whose item template calls BindTableContent
 * once per row. It first fills the otm1Table to otm8Table collection chosen by otmID with one row
 * object per record, or a single blank row when there are no records, and that collection becomes
 * the repeater's ItemsSource. Each BindTableContent call appends that row's controls and values to
 * lists, which BindOTMSections stores in tblControls and AllTblControls under the same otmID. The
 * anyTableFieldEditable flag is reset for each section, set while rows are built, and then decides
 * whether add and delete controls appear.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using XF.Material.Forms.UI;
using ZalriTix.Converters;
using ZalriTix.Custom_Renderer;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a list holding at most one StackLayout: the repeater, an optional Add New button
        /// and the footer. The list is empty when SecData yields no fields or when an exception is
        /// thrown before that layout is added. SecData is a JSON array of field definitions shared
        /// by every row, recData is the array of row records, and otmID from 1 to 8 selects which
        /// row collection and control slot the section uses.
        /// </summary>
        public List<StackLayout> BindOTMSections(JToken SecData, JToken recData, int otmID, string strSecName, int intSecIndex)
        {
            List<StackLayout> stackToReturn = new List<StackLayout>();
            try
            {
                // BindTableContent fills both lists, one entry per row it builds, and they are
                // stored under this otmID, so entries line up with the order in which rows are
                // built.
                List<OTMControls> otmCntlList = new List<OTMControls>();
                List<List<object>> tblRows = new List<List<object>>();
                // Collects each row's delete icon as the template creates it, so that visibility
                // can be set once the editable check is known.
                List<Label> delCntl = new List<Label>();
                // Reset before any row is built. BindTableContent sets this to true when any field
                // in any row is editable, and the add/delete decision below reads the result.
                anyTableFieldEditable = false;

                List<FieldDetails> fDetails;
                // Null JSON values are skipped during deserialization, so FieldDetails properties
                // that are null in SecData keep their default values.
                fDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                if (fDetails.Count > 0)
                {
                    // With no records, a single blank row named Tbl1 with Row_ID 0 is added, so
                    // the section still shows one empty entry to fill in.
                    if (recData.Count() == 0)
                    {
                        OTMTableRowDetails otmTbl = new OTMTableRowDetails
                        {
                            RowFields = fDetails,
                            Table_Name = "Tbl1",
                            Row_ID = "0"
                        };
                        // An otmID outside 1 to 8 matches no case, so no row is stored.
                        switch (otmID)
                        {
                            case 1:
                                otm1Table.Add(otmTbl);
                                break;
                            case 2:
                                otm2Table.Add(otmTbl);
                                break;
                            case 3:
                                otm3Table.Add(otmTbl);
                                break;
                            case 4:
                                otm4Table.Add(otmTbl);
                                break;
                            case 5:
                                otm5Table.Add(otmTbl);
                                break;
                            case 6:
                                otm6Table.Add(otmTbl);
                                break;
                            case 7:
                                otm7Table.Add(otmTbl);
                                break;
                            case 8:
                                otm8Table.Add(otmTbl);
                                break;
                        }

                    }
                    else
                    {
                        // Each record gets a row whose Table_Name is one-based and whose Row_ID is
                        // zero-based; three records give Tbl1/0, Tbl2/1 and Tbl3/2. Every row
                        // references the same fDetails list instance rather than a copy.
                        for (int recCnt = 0; recCnt < recData.Count(); recCnt++)
                        {
                            OTMTableRowDetails otmTbl = new OTMTableRowDetails
                            {
                                RowFields = fDetails,
                                Table_Name = "Tbl" + (recCnt + 1).ToString(),
                                Row_ID = recCnt.ToString()
                            };
                            switch (otmID)
                            {
                                case 1:
                                    otm1Table.Add(otmTbl);
                                    break;
                                case 2:
                                    otm2Table.Add(otmTbl);
                                    break;
                                case 3:
                                    otm3Table.Add(otmTbl);
                                    break;
                                case 4:
                                    otm4Table.Add(otmTbl);
                                    break;
                                case 5:
                                    otm5Table.Add(otmTbl);
                                    break;
                                case 6:
                                    otm6Table.Add(otmTbl);
                                    break;
                                case 7:
                                    otm7Table.Add(otmTbl);
                                    break;
                                case 8:
                                    otm8Table.Add(otmTbl);
                                    break;
                            }

                        }
                    }

                    // StyleId carries the section name, ClassId carries otmID as text and Index
                    // carries the section position, so code that later receives this repeater,
                    // such as the Add New button's handler, can identify the section.
                    RepeaterView rptTabl = new RepeaterView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        StyleId = strSecName,
                        ClassId = otmID.ToString(),
                        Index = intSecIndex
                    };

                    // The template lambda captures this counter and increases it on each call. The
                    // row index passed to BindTableContent therefore follows the order in which
                    // the template is invoked, not the bound item itself.
                    int itemCnt = 0;
                    rptTabl.ItemTemplate = new DataTemplate(() =>
                    {
                        StackLayout otrLayout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        StackLayout otrHeaderLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex("c7dced")
                        };

                        // Trash icon drawn with a glyph from the FontAwesomeSolid font resource.
                        // It starts visible only when ShowTblAddDelete is set, and the loops after
                        // the section is built may change that.
                        Label mDelNew = new MaterialLabel
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Padding = new Thickness(5, 0),
                            Text = "\uF1F8",
                            FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["FontAwesomeSolid"],
                            TextColor = Color.Red,
                            FontSize = 25,
                            IsVisible = ShowTblAddDelete

                        };
                        var mDelNewTGR = new TapGestureRecognizer();
                        // The command parameter is bound to the cell's binding context, so
                        // OnRowDelete receives the row item whose icon was tapped.
                        mDelNewTGR.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                        mDelNewTGR.Tapped += OnRowDelete;
                        mDelNew.GestureRecognizers.Add(mDelNewTGR);
                        otrHeaderLayout.Children.Add(mDelNew);
                        if (!ShowTblAddDelete)
                        {
                            mDelNew.IsVisible = false;
                        }
                        delCntl.Add(mDelNew);

                        StackLayout outInner = new StackLayout
                        {
                            Padding = new Thickness(10)
                        };

                        MaterialLabel mLabBlank = new MaterialLabel
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = 18,
                            FontFamily = (OnPlatform<string>)XF.Material.Forms.Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                        };
                        // The binding source is rptTabl, so the title text comes from passing the
                        // repeater itself through CreateRowTitle, not the row item.
                        mLabBlank.SetBinding(Label.TextProperty, new Binding(".", converter: new CreateRowTitle(), source: rptTabl));
                        outInner.Children.Add(mLabBlank);
                        otrHeaderLayout.Children.Add(outInner);
                        otrLayout.Children.Add(otrHeaderLayout);
                        // Builds this row's field controls. The false fromLookup argument marks a
                        // row drawn from the section's own records.
                        otrLayout.Children.Add(BindTableContent(fDetails, recData, itemCnt, otmCntlList, tblRows, false));
                        itemCnt++;

                        return new ViewCell
                        {
                            View = otrLayout
                        };
                    });

                    // The same otmID selects the collection that feeds the repeater and the
                    // tblControls slot that receives the per-row control lists.
                    switch (otmID)
                    {
                        case 1:
                            rptTabl.ItemsSource = otm1Table;
                            tblControls.Otm1Cntls = otmCntlList;
                            break;
                        case 2:
                            rptTabl.ItemsSource = otm2Table;
                            tblControls.Otm2Cntls = otmCntlList;
                            break;
                        case 3:
                            rptTabl.ItemsSource = otm3Table;
                            tblControls.Otm3Cntls = otmCntlList;
                            break;
                        case 4:
                            rptTabl.ItemsSource = otm4Table;
                            tblControls.Otm4Cntls = otmCntlList;
                            break;
                        case 5:
                            rptTabl.ItemsSource = otm5Table;
                            tblControls.Otm5Cntls = otmCntlList;
                            break;
                        case 6:
                            rptTabl.ItemsSource = otm6Table;
                            tblControls.Otm6Cntls = otmCntlList;
                            break;
                        case 7:
                            rptTabl.ItemsSource = otm7Table;
                            tblControls.Otm7Cntls = otmCntlList;
                            break;
                        case 8:
                            rptTabl.ItemsSource = otm8Table;
                            tblControls.Otm8Cntls = otmCntlList;
                            break;
                    }

                    AllOTMTables.Add(rptTabl);
                    // AllTblControls is indexed from zero, so otmID 1 goes to slot 0. The stored
                    // list is the same instance the template appends to, so rows built later also
                    // appear there.
                    AllTblControls[otmID - 1] = tblRows;
                    StackLayout stackMainRep = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(40, 5, 5, 5),

                    };
                    stackMainRep.Children.Add(rptTabl);
                    // Add and delete are offered only when at least one row field was editable
                    // and the screen allows table add/delete. In every other case the delete icons
                    // are hidden. The check uses whatever value the row builds have left in
                    // anyTableFieldEditable by this point.
                    if (anyTableFieldEditable && ShowTblAddDelete)
                    {
                        MaterialButton mAddRow = new MaterialButton
                        {
                            Text = "Add New",
                            WidthRequest = 100,
                            TextColor = Color.White
                        };
                        mAddRow.Clicked += OnAddNewRow;
                        // Passing the repeater as the parameter gives OnAddNewRow this section's
                        // repeater.
                        mAddRow.CommandParameter = rptTabl;
                        stackMainRep.Children.Add(mAddRow);

                        // These loops reach only the icons already collected in delCntl. An icon
                        // whose cell is created after this point keeps the visibility it got from
                        // ShowTblAddDelete.
                        if (delCntl.Count > 0)
                        {
                            for (int cnt = 0; cnt < delCntl.Count; cnt++)
                            {
                                delCntl[cnt].IsVisible = true;
                            }
                        }
                    }
                    else
                    {
                        if (delCntl.Count > 0)
                        {
                            for (int cnt = 0; cnt < delCntl.Count; cnt++)
                            {
                                delCntl[cnt].IsVisible = false;
                            }
                        }
                    }

                    // The footer is built from the field definitions and always follows the
                    // repeater and any Add New button.
                    stackMainRep.Children.Add(CreateFooterContent(fDetails));
                    stackToReturn.Add(stackMainRep);

                }

            }
            catch (Exception eX)
            {
                // Any exception abandons the section and clears IsBusy. The returned list is then
                // empty, because the layout is added to it only as the last step.
                IsBusy = false;
            }
            return stackToReturn;
        }

        /// <summary>
        /// Builds the controls for the row at recIndex and returns them stacked. It also appends
        /// one value list to tblRows and one OTMControls to otmCntlList, giving callers parallel
        /// lists in build order. A null or empty fDetails still appends an empty row and an empty
        /// control set.
        /// </summary>
        public StackLayout BindTableContent(List<FieldDetails> fDetails, JToken tblRecData, int recIndex, List<OTMControls> otmCntlList, List<List<object>> tblRows, bool fromLookup)
        {
            StackLayout finalStack = new StackLayout();

            try
            {

                // Every per-type list starts empty, and the field factories fill them through ref
                // parameters, grouping this row's controls by control type.
                OTMControls oCntl = new OTMControls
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
                    HTMLEditorOTMCntl = new List<TEditorHtmlView>(),
                    FileOTMCntl = new List<ExtendedMaterialLabel>(),
                    SignOTMCntl = new List<ExtendedMaterialLabel>()
                };

                List<object> tblRow = new List<object>();

                if (fDetails != null && fDetails.Count > 0)
                {
                    // The hidden OTM_Rec_ID field holds the record's ID. It holds 0 when there is
                    // no record at recIndex or the record has no ID, as with the blank row of an
                    // empty section.
                    string strRecID = "0";
                    if (tblRecData != null && recIndex < tblRecData.Count() && tblRecData[recIndex]["ID"] != null)
                    {
                        strRecID = tblRecData[recIndex]["ID"].ToString();
                    }
                    ExtendedMaterialTextField txtID = new ExtendedMaterialTextField
                    {
                        Style = TxtStyle,
                        IsVisible = false,
                        FieldName = "OTM_Rec_ID",
                        Text = strRecID
                    };

                    finalStack.Children.Add(txtID);
                    // It is registered in the textbox list first, so it comes before the row's
                    // visible textboxes there.
                    oCntl.TxtOTMCntl.Add(txtID);

                    for (int j = 0; j < fDetails.Count; j++)
                    {
                        try
                        {
                            FieldDetails finfo = fDetails[j];

                            bool isEditable = false;

                            // On a read-only form, isEditable stays false here.
                            if (!IsReadonlyForm)
                            {
                                // Is_Enable is compared case-insensitively: a value of yes makes
                                // isEditable false, and any other value makes it true. A null
                                // Is_Enable throws, and the inner catch then skips the field.
                                isEditable = finfo.Is_Enable.ToLower().Equals("yes") ? false : true;
                            }

                            string[] strValidValue = finfo.Valid_Values.Split('~');
                            string[] strDefaultValue = finfo.Default_Values.Split('~');

                            StackLayout stackcnt = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                Margin = new Thickness(10)
                            };

                            string strText = "";

                            // The value is read from the row record by field name. If that read
                            // throws, the field's whole Default_Values string is used instead.
                            // This happens when recIndex is past the end of the array, or when the
                            // field is absent and ToString is called on null. A null tblRecData
                            // leaves the text empty rather than defaulted.
                            try
                            {
                                if (tblRecData != null)
                                {
                                    if (!fromLookup && j < tblRecData[recIndex].Count())
                                    {
                                        strText = tblRecData[recIndex][finfo.Field_Name].ToString();
                                    }
                                    else
                                    {
                                        strText = tblRecData[recIndex][finfo.Field_Name].ToString();
                                    }
                                }

                            }
                            catch
                            {
                                strText = finfo.Default_Values;
                            }

                            // Every field, hidden ones included, gets its column label in stackcnt
                            // before its control.
                            stackcnt.Children.Add(cflowfns.CreateFieldLabel(finfo, "column"));

                            if (isEditable)
                            {
                                // One editable field anywhere is enough to set the section-wide
                                // flag.
                                anyTableFieldEditable = true;
                            }

                            // Field_Type, compared in lower case, picks the factory. Each factory
                            // receives the type's list and the row's value list by ref, and the
                            // list is written back afterwards, so a replaced list is kept. An
                            // unknown type leaves stackcnt with only its label.
                            switch (finfo.Field_Type.ToLower())
                            {
                                case "hidden":
                                case "textbox":
                                    // Hidden and textbox fields share this branch, so a hidden
                                    // field also gets a date, time or text control, chosen by
                                    // Data_Type.
                                    if (finfo.Data_Type.ToLower() == "date")
                                    {
                                        List<ExtendedDatePicker> dtarr = oCntl.DtPickerOTMCntl;

                                        stackcnt.Children.Add(cflowfns.CreateDatePickerControl(finfo, ref dtarr, ref tblRow, DateFormat, isEditable, strText));
                                        oCntl.DtPickerOTMCntl = dtarr;
                                    }
                                    else if (finfo.Data_Type.ToLower() == "time")
                                    {
                                        List<ExtendedTimePicker> tmearr = oCntl.TimePickerOTMCntl;

                                        stackcnt.Children.Add(cflowfns.CreateTimePickerControl(finfo, ref tmearr, ref tblRow, isEditable, strText));
                                        oCntl.TimePickerOTMCntl = tmearr;
                                    }
                                    else
                                    {
                                        List<ExtendedMaterialTextField> txtarr = oCntl.TxtOTMCntl;

                                        stackcnt.Children.Add(cflowfns.CreateTextboxControl(finfo, ref txtarr, ref tblRow, isEditable, strText));
                                        oCntl.TxtOTMCntl = txtarr;
                                    }
                                    break;

                                case "textboxmultiline":
                                    List<ExtendedEditor> edtrarr = oCntl.EditorOTMCntl;
                                    stackcnt.Children.Add(cflowfns.CreateMultilineTextboxControl(finfo, ref edtrarr, ref tblRow, isEditable, strText));
                                    oCntl.EditorOTMCntl = edtrarr;
                                    break;

                                case "dropdownlist":
                                    List<ExtendedPicker> pkrarr = oCntl.PickerOTMCntl;

                                    stackcnt.Children.Add(cflowfns.CreateDropdownControl(finfo, ref pkrarr, ref tblRow, isEditable, strText));
                                    oCntl.PickerOTMCntl = pkrarr;
                                    break;

                                case "checkbox":
                                    List<ExtendedMaterialSwitch> chkarr = oCntl.CheckboxOTMCntl;

                                    stackcnt.Children.Add(cflowfns.CreateCheckboxControl(finfo, ref chkarr, ref tblRow, isEditable, strText));
                                    oCntl.CheckboxOTMCntl = chkarr;
                                    break;

                                // Multi-select dropdowns and checkbox lists both use the
                                // multi-checkbox button control and share one list.
                                case "ms-dropdownlist":
                                case "checkboxlist":
                                    List<ExtendedButton> mscbxarr = oCntl.MultiSelectPickerOTMCntl;

                                    stackcnt.Children.Add(cflowfns.CreateMultiCheckboxControl(finfo, ref mscbxarr, ref tblRow, isEditable, strText));
                                    oCntl.MultiSelectPickerOTMCntl = mscbxarr;

                                    break;

                                case "radiobuttonlist":
                                    List<BindableRadioGroup> rdbxarr = oCntl.RadioButtonOTMCntl;

                                    stackcnt.Children.Add(cflowfns.CreateRadioButtonControl(finfo, ref rdbxarr, ref tblRow, isEditable, strText));
                                    oCntl.RadioButtonOTMCntl = rdbxarr;

                                    break;

                                case "file":
                                    List<ExtendedMaterialLabel> flearr = oCntl.FileOTMCntl;
                                    // File and signature controls come from methods on this view
                                    // model rather than cflowfns.
                                    stackcnt.Children.Add(CreateFileFieldControl(finfo, ref flearr, ref tblRow, isEditable, strText));
                                    oCntl.FileOTMCntl = flearr;
                                    break;

                                case "url":
                                    List<ExtendedEditor> urledtrarr = oCntl.EditorOTMCntl;
                                    // The URL and signature factories take no editable flag. URL
                                    // controls go into the same editor list as multiline text
                                    // fields.
                                    stackcnt.Children.Add(cflowfns.CreateURLControl(finfo, strText, ref urledtrarr, ref tblRow));
                                    oCntl.EditorOTMCntl = urledtrarr;
                                    break;

                                case "signature":
                                    List<ExtendedMaterialLabel> sigarr = oCntl.SignOTMCntl;
                                    stackcnt.Children.Add(CreateSignatureControl(finfo, strText, ref sigarr, ref tblRow));
                                    oCntl.SignOTMCntl = sigarr;
                                    break;
                            }

                            // A hidden field keeps its control and value in the row lists, but its
                            // stack, label included, is not added to the displayed row.
                            if (finfo.Field_Type.ToLower() != "hidden")
                            {
                                finalStack.Children.Add(stackcnt);
                            }
                        }
                        catch (Exception eX)
                        {

                        }
                    }
                }
                // The row's values and controls are appended even when some fields failed, so both
                // lists get one entry per call that reaches this point.
                tblRows.Add(tblRow);

                otmCntlList.Add(oCntl);
            }
            catch (Exception eX)
            {
                // If an exception escapes, IsBusy is cleared and the stack built so far is
                // returned. The row may then be absent from tblRows and otmCntlList.
                IsBusy = false;
            }
            return finalStack;
        }
    }
}
