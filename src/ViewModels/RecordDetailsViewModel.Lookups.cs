/*
 * Fills form controls from server lookups and wires footer totals for the rows of repeating
 * tables. ValidationOTMByIndex reads one table's field definitions from the FieldDetails JSON. For
 * each flagged field it calls BindLookupFunctionOTM for one row, and it subscribes footer fields
 * to FooterHandler. BindLookupFunction and BindLookupFunctionOTM read the listed controls and pass
 * only the first lookup field name to LookupHandler, which runs FnLookup on the main thread when
 * there is internet. FnLookup joins the current values of the named controls into a '|!'-separated
 * string and sends it to GetLookUpValues. It then hands the returned Table and Table1 arrays to
 * BindLookupDataToControls, which writes each value into its control. Controls are found by field
 * name in the shared AllSectionControls, or by table index and row in AllTblControls.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Applies one repeating table's field definitions to a single row. The definitions sit
        /// under the key "Table" + (tblDesignDataIndex + 2), so index 0 reads "Table2" and index 3
        /// reads "Table5". otmID is one-based here and is lowered by one before every control
        /// search. Any exception, including a missing table key, is caught after IsBusy is cleared,
        /// and the fields after the failing one are then not processed.
        /// </summary>
        public async Task ValidationOTMByIndex(int tblDesignDataIndex, int otmID, int rowIndex)
        {
            try
            {
                // FieldDetails is read through its string form and parsed again on every call, so
                // each row validated parses the whole JSON once.
                JObject jsonData = JObject.Parse(FieldDetails.ToString());
                var resultData = jsonData["Table" + (tblDesignDataIndex + 2)];
                List<FieldDetails> fOTMDetails;
                // Null JSON properties are skipped rather than assigned, so those FieldDetails
                // members keep the model's default values.
                fOTMDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(resultData.ToString(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                // A null or empty definition list leaves the row untouched and the method returns
                // without error.
                if (fOTMDetails != null && fOTMDetails.Count > 0)
                {
                    // Fields are handled in list order, and each field may both start a lookup and
                    // get a footer handler.
                    for (var fIndex = 0; fIndex < fOTMDetails.Count; fIndex++)
                    {
                        var fld = fOTMDetails[fIndex];
                        // A definition with an empty Field_Name gets neither a lookup nor footer
                        // wiring.
                        if (fld.Field_Name != "")
                        {
                            // A Flag of "0" means no lookup. Any other value starts one, with the
                            // field's Default_Values as the comma-separated list of fields to
                            // read. A null Flag throws on ToString and ends the loop through the
                            // catch.
                            if (fld.Flag.ToString() != "0")
                            {
                                // The search uses the row passed in and the zero-based table
                                // index, so the control belongs to exactly this row of the table.
                                var Cntl = cflowfns.FindElementByFieldInOTM(fld.Field_Name, otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                // BindLookupFunctionOTM contains no await and finishes once the
                                // lookup is queued on the main thread; the server call itself
                                // happens later inside FnLookup.
                                await BindLookupFunctionOTM(Cntl, fld.Field_Name, fld.Default_Values, fld.Flag?.ToString(), rowIndex);
                            }

                            // A field marked Footer "1" gets a TextUpdated handler that passes its
                            // name, its name plus " Total" and its Alternate_Field to
                            // FooterHandler. Each call of this method adds another handler to the
                            // same control, so calling it twice for one row makes FooterHandler
                            // run twice per edit.
                            if (fld.Footer == "1")
                            {
                                // The control found here is expected to be an
                                // ExtendedMaterialTextField; the 'as' cast gives null for any
                                // other type.
                                var ctrl = cflowfns.FindElementByFieldInOTM(fld.Field_Name, otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                (ctrl as ExtendedMaterialTextField).TextUpdated += (s, ev) =>
                                {
                                    // fld is declared inside the loop, so each handler captures
                                    // its own field's names and not the last field of the list.
                                    FooterHandler(fld.Field_Name, fld.Field_Name + " Total", fld.Alternate_Field);
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the controls whose field names are listed, comma-separated, in strDefaultValue,
        /// then starts a lookup through LookupHandler. The row is worked out from the position of
        /// Cntl, the control that triggered the call. Each listed field adds one '|!'-terminated
        /// segment to strCntlValue. A field with no control adds an empty segment.
        /// </summary>
        public async Task BindLookupFunction(object Cntl, string strFieldName, string strDefaultValue, string IsExecute)
        {
            // An empty strDefaultValue still gives one empty name, so the loop runs once and
            // arrLookupFld[0] is "" when the lookup starts.
            string[] arrLookupFld = strDefaultValue.Split(',');
            string strCntlValue = "";
            for (var i = 0; i < arrLookupFld.Length; i++)
            {
                // GetTableIndexFromFieldName gives -1 for a field outside any repeating table; any
                // other value selects the table whose row is searched.
                var Tindex = commfns.GetTableIndexFromFieldName(arrLookupFld[i]);
                if (Tindex != -1)
                {
                    // The row comes from where Cntl sits in AllTblControls, so the listed field is
                    // read from the same row as the control that started the lookup.
                    var intRowIndex = cflowfns.FindRowIndexByControl(Cntl, AllTblControls);
                    var fCntl = cflowfns.FindElementByFieldInOTM(arrLookupFld[i], Tindex, intRowIndex, AllTblControls, AllSectionControls);
                    if (fCntl != null)
                    {
                        // The control kind is the part after the first '~' in strFieldName; a name
                        // without '~' throws IndexOutOfRangeException here. A kind matching no
                        // case adds no segment for that field.
                        switch (strFieldName.Split('~')[1])
                        {
                            case "Hidden":
                            case "TextBox":
                                var txtbox = (ExtendedMaterialTextField)fCntl;
                                // Text and URL values go through ReplaceComma; picker, button,
                                // editor and radio values are added as they are.
                                strCntlValue = strCntlValue + commfns.ReplaceComma(txtbox.Text) + "|!";
                                break;
                            case "DropDownList":
                                var picker = (ExtendedPicker)fCntl;
                                // Reading Items at SelectedIndex needs a selection to exist,
                                // because an index of -1 throws.
                                string val = picker.Items[picker.SelectedIndex];
                                strCntlValue = strCntlValue + val + "|!";
                                break;
                            case "MS-DropDownList": case "CheckBoxList":
                                // Multi-select and checkbox-list buttons show the picked items as
                                // their text; the "Choose an Item" placeholder is removed, so an
                                // empty choice adds an empty segment.
                                strCntlValue = strCntlValue + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                break;
                            case "TextBoxMultiLine":
                                strCntlValue = strCntlValue + ((Editor)fCntl).Text + "|!";
                                break;
                            case "CheckBox":
                                // Switch state is written as "Yes" or "No", matching the words
                                // BindLookupDataToControls reads back when setting a switch.
                                if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                {
                                    strCntlValue += "Yes" + "|!";
                                }
                                else
                                {
                                    strCntlValue += "No" + "|!";
                                }
                                break;
                            case "URL":
                                var editor = (ExtendedEditor)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(editor.Text) + "|!";
                                break;
                            case "RadioButtonList":
                                var radioGroup = (BindableRadioGroup)fCntl;
                                // No radio selection adds an empty segment instead of indexing
                                // with -1.
                                strCntlValue = strCntlValue + (radioGroup.SelectedIndex > -1 ? radioGroup.Items[radioGroup.SelectedIndex].Text : "") + "|!";
                                break;
                        }
                    }
                    else
                    {
                        // A field whose control is not on the form still adds an empty segment, so
                        // its position in strCntlValue is kept.
                        strCntlValue += "|!";
                    }
                }
                else
                {
                    // Fields outside tables are searched only in the section controls, with no row
                    // involved.
                    var fCntl = cflowfns.FindElementByField(arrLookupFld[i], AllSectionControls);
                    if (fCntl != null)
                    {
                        switch (strFieldName.Split('~')[1])
                        {
                            case "Hidden":
                            case "TextBox":
                                var txtbox = (ExtendedMaterialTextField)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(txtbox.Text) + "|!";
                                break;
                            case "DropDownList":
                                var picker = (ExtendedPicker)fCntl;
                                string val = picker.Items[picker.SelectedIndex];
                                strCntlValue = strCntlValue + val + "|!";
                                break;
                            case "MS-DropDownList":
                            case "CheckBoxList":
                                strCntlValue = strCntlValue + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                break;
                            case "TextBoxMultiLine":
                                strCntlValue = strCntlValue + ((ExtendedEditor)fCntl).Text + "|!";
                                break;
                            case "CheckBox":
                                if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                {
                                    strCntlValue += "Yes" + "|!";
                                }
                                else
                                {
                                    strCntlValue += "No" + "|!";
                                }
                                break;
                            case "URL":
                                var editor = (ExtendedEditor)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(editor.Text) + "|!";
                                break;
                            case "RadioButtonList":
                                var radioGroup = (BindableRadioGroup)fCntl;
                                strCntlValue = strCntlValue + (radioGroup.SelectedIndex > -1 ? radioGroup.Items[radioGroup.SelectedIndex].Text : "") + "|!";
                                break;
                        }
                    }
                    else
                    {
                        strCntlValue += "|!";
                    }
                }
            }
            // Only the first listed name is passed on, with "-" as both type and data type.
            // FnLookup splits these into one name and one type. Because "-" matches no control
            // kind there, a found control adds no value, and a missing one adds '|!'. The zero
            // flags make FnLookup call the service and bind the reply.
            LookupHandler(arrLookupFld[0], "-", "-", 0, 0, Cntl);
        }

        /// <summary>
        /// Reads the listed fields in the same way as BindLookupFunction. Here the row is given by
        /// the caller as intRowIndex rather than found from Cntl, which fits ValidationOTMByIndex,
        /// where the row is already known.
        /// </summary>
        public async Task BindLookupFunctionOTM(object Cntl, string strFieldName, string strDefaultValue, string IsExecute, int intRowIndex)
        {
            string[] arrLookupFld = strDefaultValue.Split(',');
            string strCntlValue = "";
            for (var i = 0; i < arrLookupFld.Length; i++)
            {
                // A table index of -1 sends the field to the section search below; otherwise the
                // field is read from row intRowIndex of that table.
                var Tindex = commfns.GetTableIndexFromFieldName(arrLookupFld[i]);
                if (Tindex != -1)
                {
                    var fCntl = cflowfns.FindElementByFieldInOTM(arrLookupFld[i], Tindex, intRowIndex, AllTblControls, AllSectionControls);
                    if (fCntl != null)
                    {
                        // As in BindLookupFunction, the control kind is taken from the part after
                        // '~' in strFieldName and must be present.
                        switch (strFieldName.Split('~')[1])
                        {
                            case "Hidden":
                            case "TextBox":
                                var txtbox = (ExtendedMaterialTextField)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(txtbox.Text) + "|!";
                                break;
                            case "DropDownList":
                                var picker = (ExtendedPicker)fCntl;
                                // The picker needs a selection here, since SelectedIndex -1 would
                                // throw.
                                string val = picker.Items[picker.SelectedIndex];
                                strCntlValue = strCntlValue + val + "|!";
                                break;
                            case "MS-DropDownList":
                            case "CheckBoxList":
                                strCntlValue = strCntlValue + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                break;
                            case "TextBoxMultiLine":
                                strCntlValue = strCntlValue + ((ExtendedEditor)fCntl).Text + "|!";
                                break;
                            case "CheckBox":
                                if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                {
                                    strCntlValue += "Yes" + "|!";
                                }
                                else
                                {
                                    strCntlValue += "No" + "|!";
                                }
                                break;
                            case "URL":
                                var editor = (ExtendedEditor)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(editor.Text) + "|!";
                                break;
                            case "RadioButtonList":
                                var radioGroup = (BindableRadioGroup)fCntl;
                                strCntlValue = strCntlValue + (radioGroup.SelectedIndex > -1 ? radioGroup.Items[radioGroup.SelectedIndex].Text : "") + "|!";
                                break;
                        }
                    }
                    else
                    {
                        // A missing control still takes up a segment.
                        strCntlValue += "|!";
                    }
                }
                else
                {
                    // Section fields ignore intRowIndex and are found by name alone.
                    var fCntl = cflowfns.FindElementByField(arrLookupFld[i], AllSectionControls);
                    if (fCntl != null)
                    {
                        switch (strFieldName.Split('~')[1])
                        {
                            case "Hidden":
                            case "TextBox":
                                var txtbox = (ExtendedMaterialTextField)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(txtbox.Text) + "|!";
                                break;
                            case "DropDownList":
                                var picker = (ExtendedPicker)fCntl;
                                string val = picker.Items[picker.SelectedIndex];
                                strCntlValue = strCntlValue + val + "|!";
                                break;
                            case "MS-DropDownList":
                            case "CheckBoxList":
                                strCntlValue = strCntlValue + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                break;
                            case "TextBoxMultiLine":
                                strCntlValue = strCntlValue + ((ExtendedEditor)fCntl).Text + "|!";
                                break;
                            case "CheckBox":
                                if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                {
                                    strCntlValue += "Yes" + "|!";
                                }
                                else
                                {
                                    strCntlValue += "No" + "|!";
                                }
                                break;
                            case "URL":
                                var editor = (ExtendedEditor)fCntl;
                                strCntlValue = strCntlValue + commfns.ReplaceComma(editor.Text) + "|!";
                                break;
                            case "RadioButtonList":
                                var radioGroup = (BindableRadioGroup)fCntl;
                                strCntlValue = strCntlValue + (radioGroup.SelectedIndex > -1 ? radioGroup.Items[radioGroup.SelectedIndex].Text : "") + "|!";
                                break;
                        }
                    }
                    else
                    {
                        strCntlValue += "|!";
                    }
                }
            }
            // Only arrLookupFld[0] starts the lookup, and intRowIndex is not forwarded, so
            // FnLookup works the row out again from Cntl.
            LookupHandler(arrLookupFld[0], "-", "-", 0, 0, Cntl);
        }

        /// <summary>
        /// Queues FnLookup on the UI thread and returns at once, so callers cannot wait for the
        /// lookup to finish. The internet check runs inside the queued action; with no connection
        /// nothing happens and nothing is shown.
        /// </summary>
        public void LookupHandler(string strLookupFieldName, string strLookupFieldType, string strLookupDataType, int intRecFlag, int intProcessFlag, object sender)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (commfns.DoIHaveInternet())
                {
                    FnLookup(sender, strLookupFieldName, strLookupFieldType, strLookupDataType, intRecFlag, intProcessFlag);
                }
            });
        }

        /// <summary>
        /// Unlike LookupHandler, this runs on the caller's thread and calls FnLookUpOTMMultiline
        /// directly when the device is online.
        /// </summary>
        public void LookupMultiLineHandler(string strLookupFieldName, string strLookupFieldType, string strLookupDataType)
        {
            if (commfns.DoIHaveInternet())
            {
                FnLookUpOTMMultiline(strLookupFieldName, strLookupFieldType, strLookupDataType);
            }
        }

        /// <summary>
        /// Reads the current values of the comma-separated fields in strLookupFieldName, sends them
        /// to the lookup service and binds the reply. The three strings are parallel lists: the
        /// i-th name uses the i-th type and data type, so the type lists need at least as many
        /// entries as the names. For example, take names "A,B", types "DropDownList,CheckBox" and
        /// data types "-,-". If A has "Red" selected and B is on, the result before trimming is
        /// "Red|!Yes|!". Being async void, the method catches its own errors and clears IsBusy on
        /// both paths.
        /// </summary>
        public async void FnLookup(object fromCntl, string strLookupFieldName, string strLookupFieldType, string strLookupDataType, int intRecFlag, int intProcessFlag)
        {
            /****************************************************
                     * Generate comma separated values for field names
                     ***************************************************/
            try
            {
                IsBusy = true;
                string[] arrayFieldNames = strLookupFieldName.Split(',');
                string[] arrayFieldType = strLookupFieldType.Split(',');
                string[] arrayDataType = strLookupDataType.Split(',');

                var fldValuesString = "";
                // intRowIndex stays 0 unless a table field is among the names. With several table
                // fields, the row found for the last one is the one used for binding the reply.
                var intRowIndex = 0;
                string strLookupCheckField = "";
                for (var i = 0; i < arrayFieldNames.Length; i++)
                {
                    /* Find the control based on its fieldname,
                     * either inside the table control or in the sections
                     */
                    var tblIndex = commfns.GetTableIndexFromFieldName(arrayFieldNames[i]);
                    // A table field is read from the row of fromCntl; any other field is read from
                    // the sections.
                    if (tblIndex != -1)
                    {
                        // Every requested name goes into strLookupCheckField whether or not its
                        // control is found, and this list is sent to the service with the values.
                        strLookupCheckField = strLookupCheckField + arrayFieldNames[i] + "|!";
                        // The row comes from fromCntl, the control that started the lookup, not
                        // from the field being read.
                        intRowIndex = cflowfns.FindRowIndexByControl(fromCntl, AllTblControls);
                        var fCntl = cflowfns.FindElementByFieldInOTM(arrayFieldNames[i], tblIndex, intRowIndex, AllTblControls, AllSectionControls);
                        if (fCntl != null)
                        {
                            // The field type picks the cast; a type that matches no case adds
                            // nothing to fldValuesString for this field.
                            switch (arrayFieldType[i])
                            {
                                case "Hidden":
                                case "TextBox":
                                    var txtbox = (ExtendedMaterialTextField)fCntl;
                                    // For text-box fields the data type refines the read. Decimals
                                    // and plain text both go through ReplaceComma, while Date and
                                    // Time cast the same control to a date or time picker.
                                    switch (arrayDataType[i])
                                    {
                                        case "Decimal 2 digits":
                                        case "Decimal 3 digits":
                                        case "Decimal 4 digits":
                                        case "Decimal 5 digits":
                                            fldValuesString = fldValuesString + commfns.ReplaceComma(txtbox.Text) + "|!";
                                            break;
                                        case "Date":
                                            // A Date field's control is an ExtendedDatePicker even
                                            // though its field type is TextBox; a picker with no
                                            // date adds an empty segment.
                                            var datePt = (ExtendedDatePicker)fCntl;
                                            string strdate = "";
                                            if (datePt.NullableDate.HasValue)
                                            {
                                                // The date is written with DateFormat in the
                                                // invariant culture. Values coming back are parsed
                                                // with the same DateFormat below.
                                                strdate = datePt.NullableDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
                                            }
                                            fldValuesString = fldValuesString + strdate + "|!";
                                            break;
                                        case "Time":
                                            var tiempicker = (ExtendedTimePicker)fCntl;
                                            // The time is written with the default ToString of
                                            // NullableTime, unlike the date, which uses an
                                            // explicit format and culture.
                                            fldValuesString = fldValuesString + tiempicker.NullableTime.ToString() + "|!";
                                            break;
                                        default:
                                            fldValuesString = fldValuesString + commfns.ReplaceComma(txtbox.Text) + "|!";
                                            break;
                                    }
                                    break;
                                case "DropDownList":
                                    var ddl = (ExtendedPicker)fCntl;
                                    string sdrpitm = "";
                                    // An unselected picker adds an empty segment; it never indexes
                                    // Items with -1.
                                    if (ddl.SelectedIndex >= 0)
                                    {
                                        sdrpitm = ddl.Items[ddl.SelectedIndex];
                                    }
                                    fldValuesString = fldValuesString + sdrpitm + "|!";
                                    break;
                                case "MS-DropDownList":
                                case "CheckBoxList":
                                    fldValuesString = fldValuesString + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                    break;
                                case "TextBoxMultiLine":
                                    fldValuesString = fldValuesString + ((ExtendedEditor)fCntl).Text + "|!";
                                    break;
                                case "CheckBox":
                                    if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                    {
                                        fldValuesString += "Yes" + "|!";
                                    }
                                    else
                                    {
                                        fldValuesString += "No" + "|!";
                                    }
                                    break;
                                case "URL":
                                    var editor = (ExtendedEditor)fCntl;
                                    fldValuesString = fldValuesString + commfns.ReplaceComma(editor.Text) + "|!";
                                    break;
                                case "RadioButtonList":
                                    var radioGroup = (BindableRadioGroup)fCntl;
                                    // No radio selection adds an empty segment.
                                    if (radioGroup.SelectedIndex > -1)
                                    {
                                        fldValuesString = fldValuesString + radioGroup.Items[radioGroup.SelectedIndex].Text + "|!";
                                    }
                                    else
                                    {
                                        fldValuesString += "|!";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // A table field with no control in that row still adds an empty
                            // segment.
                            fldValuesString += "|!";
                        }
                    }
                    else
                    {
                        strLookupCheckField = strLookupCheckField + arrayFieldNames[i] + "|!";
                        // Section fields are found by name alone, and the row is not involved.
                        var fCntl = cflowfns.FindElementByField(arrayFieldNames[i], AllSectionControls);
                        if (fCntl != null)
                        {
                            switch (arrayFieldType[i])
                            {
                                case "Hidden":
                                case "TextBox":
                                    var txtbox = (ExtendedMaterialTextField)fCntl;
                                    switch (arrayDataType[i])
                                    {
                                        case "Decimal 2 digits":
                                        case "Decimal 3 digits":
                                        case "Decimal 4 digits":
                                        case "Decimal 5 digits":
                                            fldValuesString = fldValuesString + commfns.ReplaceComma(txtbox.Text) + "|!";
                                            break;
                                        case "Date":
                                            var datePt = (ExtendedDatePicker)fCntl;
                                            string strdate = "";
                                            if (datePt.NullableDate.HasValue)
                                            {
                                                // Dates from section fields use the same DateFormat
                                                // and invariant culture as table fields, so both
                                                // come back parseable by BindLookupDataToControls.
                                                strdate = datePt.NullableDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
                                            }
                                            fldValuesString = fldValuesString + strdate + "|!";
                                            break;
                                        case "Time":
                                            var tiempicker = (ExtendedTimePicker)fCntl;
                                            fldValuesString = fldValuesString + tiempicker.NullableTime.ToString() + "|!";
                                            break;
                                        default:
                                            fldValuesString = fldValuesString + commfns.ReplaceComma(txtbox.Text) + "|!";
                                            break;
                                    }
                                    break;
                                case "DropDownList":
                                    var ddl = (ExtendedPicker)fCntl;
                                    string sdrpitm = "";
                                    if (ddl.SelectedIndex >= 0)
                                    {
                                        sdrpitm = ddl.Items[ddl.SelectedIndex];
                                    }
                                    fldValuesString = fldValuesString + sdrpitm + "|!";
                                    break;
                                case "MS-DropDownList":
                                case "CheckBoxList":
                                    fldValuesString = fldValuesString + ((ExtendedButton)fCntl).Text.Replace("Choose an Item", "") + "|!";
                                    break;
                                case "TextBoxMultiLine":
                                    fldValuesString = fldValuesString + ((ExtendedEditor)fCntl).Text + "|!";
                                    break;
                                case "CheckBox":
                                    if (((ExtendedMaterialSwitch)fCntl).IsActivated == true)
                                    {
                                        fldValuesString += "Yes" + "|!";
                                    }
                                    else
                                    {
                                        fldValuesString += "No" + "|!";
                                    }
                                    break;
                                case "URL":
                                    var editor = (ExtendedEditor)fCntl;
                                    fldValuesString = fldValuesString + commfns.ReplaceComma(editor.Text) + "|!";
                                    break;
                                case "RadioButtonList":
                                    var radioGroup = (BindableRadioGroup)fCntl;
                                    if (radioGroup.SelectedIndex > -1)
                                    {
                                        fldValuesString = fldValuesString + radioGroup.Items[radioGroup.SelectedIndex].Text + "|!";
                                    }
                                    else
                                    {
                                        fldValuesString += "|!";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // A section field with no control still adds an empty segment.
                            fldValuesString += "|!";
                        }
                    }
                }

                //Trim Parameters
                fldValuesString = commfns.FnTrimParameter(fldValuesString);
                strLookupCheckField = commfns.FnTrimParameter(strLookupCheckField);
                /*********************
                 * Main function call
                 *********************/
                if (intProcessFlag == 0)
                {
                    // Only intProcessFlag 0 calls the service; any other value skips the call and
                    // just clears IsBusy. The request carries the values, GroupID, the field
                    // names, Client and Username.
                    var vm = await welbevikServ.GetLookUpValues(fldValuesString, GroupID, strLookupCheckField, Client, Username);
                    // Binding needs both intRecFlag 0 and a reply that passes ValidateJSON;
                    // otherwise the reply is dropped.
                    if (intRecFlag == 0 && validate.ValidateJSON(vm.ToString()))
                    {
                        JObject jsonData = JObject.Parse(vm.ToString());
                        // Table and Table1 are arrays of rows with Field, Data_Type, Value and
                        // Field_Type, plus Valid_Values for list controls.
                        var resultData = jsonData["Table"];
                        var lookupData = jsonData["Table1"];

                        // Both arrays are bound to the same row, Table first, so a field present
                        // in both ends up with Table1's value. A missing key gives null, which
                        // BindLookupDataToControls absorbs in its own catch.
                        BindLookupDataToControls(resultData, intRowIndex);
                        BindLookupDataToControls(lookupData, intRowIndex);

                        // The starting control's FieldName is read by reflection, so fromCntl must
                        // expose a public FieldName property. Without one, GetValue is called on
                        // null, and the catch skips the footer step.
                        string btnFieldName = fromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(fromCntl, null).ToString();
                        int footerTblIndex = commfns.GetTableIndexFromFieldName(btnFieldName);
                        if (footerTblIndex != -1)
                        {
                            // The zero-based table index is raised by one for
                            // FooterCalculationOnTable, so a lookup started from table 0 passes 1.
                            FooterCalculationOnTable("", footerTblIndex + 1, true);
                        }
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any failure, such as a wrong control cast, a mismatched type list or a failed
                // service call, ends the lookup quietly with IsBusy cleared.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes each row of a lookup reply into its form control. Table fields are found in row
        /// intRowIndex and other fields in the sections; rows with an empty Field_Type are skipped.
        /// After a found control is set, TriggerControlChangeEvent runs for it unless the form is
        /// read-only. The whole loop sits in one try with an empty catch, so the first bad row
        /// stops every row after it without any message. A bad row is one with a missing property,
        /// a wrong control type or an unparsable date.
        /// </summary>
        public void BindLookupDataToControls(JToken resultData, int intRowIndex)
        {
            try
            {
                // Each row's Field, Data_Type, Value and Field_Type are read with ToString, so a
                // row lacking any of them throws and ends the loop.
                if (resultData.Count() > 0)
                {
                    for (var n = 0; n < resultData.Count(); n++)
                    {
                        string fld = resultData[n]["Field"].ToString();
                        string dtyp = resultData[n]["Data_Type"].ToString();
                        string val = resultData[n]["Value"].ToString();
                        string typ = resultData[n]["Field_Type"].ToString();
                        var tindex = commfns.GetTableIndexFromFieldName(fld);
                        if (typ.Length > 0)
                        {
                            Object fCntl = new Object();
                            if (tindex > -1)
                            {
                                fCntl = cflowfns.FindElementByFieldInOTM(fld, tindex, intRowIndex, AllTblControls, AllSectionControls);
                            }
                            else
                            {
                                fCntl = cflowfns.FindElementByField(fld, AllSectionControls);
                            }
                            // A field with no control on this form is skipped, and no change event
                            // fires for it.
                            if (fCntl != null)
                            {
                                switch (typ)
                                {
                                    case "Hidden":
                                    case "TextBox":
                                        // As when reading values, a TextBox field's data type
                                        // decides whether the control is a text field, a date
                                        // picker or a time picker.
                                        switch (dtyp)
                                        {
                                            case "Decimal 2 digits":
                                            case "Decimal 3 digits":
                                            case "Decimal 4 digits":
                                            case "Decimal 5 digits":
                                                var txtbox = (ExtendedMaterialTextField)fCntl;
                                                // ConvertToDecimalPoint gets the lower-cased data
                                                // type, for example "decimal 2 digits", together
                                                // with the control's IsRoundoff setting.
                                                txtbox.Text = commfns.ConvertToDecimalPoint(dtyp.ToLower(), val, txtbox.IsRoundoff);
                                                break;
                                            case "Date":
                                                var datePt = (ExtendedDatePicker)fCntl;
                                                // An empty date leaves the picker as it was instead
                                                // of clearing it.
                                                if (val.Length > 0)
                                                {
                                                    DateTime dt;
                                                    // ParseExact uses the same DateFormat and invariant
                                                    // culture that FnLookup writes with, so a value in
                                                    // any other format throws and stops the remaining
                                                    // rows.
                                                    dt = DateTime.ParseExact(val, DateFormat, CultureInfo.InvariantCulture);
                                                    datePt.NullableDate = dt;
                                                }
                                                break;
                                            case "Time":
                                                var tiempicker = (ExtendedTimePicker)fCntl;
                                                // An empty time value also leaves the picker
                                                // unchanged.
                                                if (val.Length > 0)
                                                {
                                                    tiempicker.NullableTime = commfns.StringToTimeSpan(val);
                                                }
                                                break;
                                            default:
                                                var textbox = (ExtendedMaterialTextField)fCntl;
                                                textbox.Text = val;
                                                break;
                                        }
                                        break;
                                    case "TextBoxMultiLine":
                                    case "LargeTextBox":
                                        var editor = (ExtendedEditor)fCntl;
                                        editor.Text = val;
                                        break;
                                    case "DropDownList":
                                        // Valid_Values holds the options separated by '~', and an
                                        // empty list leaves the picker untouched. With several
                                        // options the reply's Value is selected: "Red~Green" with
                                        // Value "Green" selects Green. With a single option that
                                        // option is selected whatever Value holds.
                                        string strDValues = resultData[n]["Valid_Values"].ToString();
                                        if (strDValues.Length > 0)
                                        {
                                            string[] DValues = strDValues.Split('~');
                                            var ddl = (ExtendedPicker)fCntl;
                                            ddl.ItemsSource = null;
                                            ddl.ItemsSource = DValues;
                                            ddl.SelectedItem = DValues.Length > 1 ? val : strDValues;
                                        }
                                        break;
                                    case "MS-DropDownList":
                                    case "CheckBoxList":
                                        var mbtn = (ExtendedButton)fCntl;
                                        // Options come from Valid_Values, or from the list already
                                        // stored in CommandParameter when Valid_Values is empty.
                                        string strMValues = resultData[n]["Valid_Values"].ToString();
                                        List<string> MValues;
                                        if (strMValues.Length > 0)
                                        {
                                            MValues = strMValues.Split('~').ToList();
                                        }
                                        else
                                        {
                                            MValues = (List<string>)mbtn.CommandParameter;
                                        }

                                        if (MValues.Count > 0)
                                        {
                                            // ClassId keeps the raw '~'-separated choice. Text
                                            // shows the choice comma-separated, so Value "A~C"
                                            // shows "A,C". With a single option, Text becomes
                                            // Valid_Values itself.
                                            mbtn.ClassId = val.Length > 0 ? val : "";
                                            mbtn.Text = MValues.Count() > 1 ? val.Replace('~', ',') : strMValues;
                                            // The option list is stored back in CommandParameter,
                                            // which is where a later reply with empty Valid_Values
                                            // takes its options from.
                                            mbtn.CommandParameter = MValues.ToList();
                                        }
                                        break;
                                    case "CheckBox":
                                        var cbswitch = (ExtendedMaterialSwitch)fCntl;
                                        // && binds tighter than ||, so the switch turns on for
                                        // "yes" or "true" in any letter case and off for
                                        // everything else, including an empty value.
                                        if (val.Length > 0 && val.ToLower() == "yes" || val.ToLower() == "true")
                                        {
                                            cbswitch.IsActivated = true;
                                        }
                                        else
                                        {
                                            cbswitch.IsActivated = false;
                                        }
                                        break;
                                    case "Image":
                                        if (fCntl != null)
                                        {
                                            // The found control is a StackLayout whose parent's
                                            // first child is the Image. Value must split on '~'
                                            // into at least two parts with a non-empty first part.
                                            // For example, "p.png~x" with Client " c1 " gives
                                            // "{S3Path}/uploadedfiles/c1/resized/p.png"; otherwise
                                            // the default profile picture is shown.
                                            StackLayout stk = (StackLayout)fCntl;
                                            Image img = ((StackLayout)stk.Parent).Children[0] as Image;
                                            string[] imgV = val.Split('~');
                                            if (imgV.Length > 1 && imgV[0] != null && imgV[0] != "")
                                            {
                                                img.Source = $"{App.Appconfig?.S3Path}/uploadedfiles/{Client.Trim()}/resized/{imgV[0]}";
                                            }
                                            else
                                            {
                                                img.Source = "default_profile.png";
                                            }
                                        }
                                        break;
                                    case "URL":
                                        var editor1 = (ExtendedEditor)fCntl;
                                        editor1.Text = val;
                                        break;
                                    case "RadioButtonList":
                                        var radioGroup = (BindableRadioGroup)fCntl;
                                        string[] radioValues = new string[radioGroup.Items.Count];
                                        // The selection is the position of Value in ItemsSource,
                                        // which must hold strings; a value not among them sets
                                        // SelectedIndex to -1.
                                        radioValues = radioGroup.ItemsSource.Cast<string>().ToArray();
                                        radioGroup.SelectedIndex = Array.IndexOf(radioValues, val);
                                        break;
                                    case "Signature":
                                        if (fCntl != null)
                                        {
                                            // Signatures use the same layout and '~' rule as
                                            // images but point to the client folder without
                                            // "resized", and fall back to an empty source.
                                            StackLayout stk = (StackLayout)fCntl;
                                            Image img = ((StackLayout)stk.Parent).Children[0] as Image;
                                            string[] imgVal = val.Split('~');
                                            if (imgVal.Length > 1 && imgVal[0] != null && imgVal[0] != "")
                                            {
                                                img.Source = $"{App.Appconfig?.S3Path}/uploadedfiles/{Client.Trim()}/{imgVal[0]}";
                                            }
                                            else
                                            {
                                                img.Source = "";
                                            }
                                        }
                                        break;
                                }
                                /* When the lookup has set a value on a control,
                                 * trigger the change event of that control
                                 */
                                if (!IsReadonlyForm)
                                {
                                    // Read-only forms only receive the new values. On editable
                                    // forms the event fires for every found control, even when its
                                    // Field_Type matched no case above.
                                    TriggerControlChangeEvent(fCntl);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
