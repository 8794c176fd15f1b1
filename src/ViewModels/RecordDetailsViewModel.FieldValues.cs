/*
 * Collects what the user has entered on a record form and packs it into "|!"-delimited strings
 * ready for saving. The layout comes from the FieldDetails JSON. Table1 lists the sections in
 * order, each section's fields sit in the next numbered table, and a details table after them
 * describes the approval fields. For each field the code finds the live control by name, in
 * AllSectionControls, sectControls or the per-row grid control lists of tblControls, and reads its
 * value according to its field type and data type. The results build up in view-model fields and
 * are then copied into fValues, together with the location, lookup, workflow and group state the
 * view model already holds, so the form controls must be populated before this runs.
 */
using ZalriTix.CustomControls;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DownloadManager.Abstractions;
using Plugin.FirebasePushNotification;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RD = ZalriTix.Models.FieldDetails;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds every delimited save string from the form's current controls and copies the
        /// results into fValues. Each value is followed by "|!". Name, table-number and value
        /// strings are appended in step, so the Nth entry of each one describes the same field. All
        /// of this runs inside one try block, so any exception leaves fValues as it was before the
        /// call and is passed on to the caller.
        /// </summary>
        public void GetFieldValues()
        {
            // Every output string is reset before the try block. Each call therefore rebuilds its
            // results from nothing instead of appending to the previous call's output, and the
            // reset stands even if a later step throws.
            strUniqueField = "";
            strUniqueVal = "";
            strUniqueFieldID = "";
            strMainSecFieldName = "";
            strMainSecFieldValue = "";
            strLargeSecFieldName = "";
            strLargeSecFieldValue = "";
            strApprovalValue = "";
            OTMGridId = "";
            strTableValueMain = "";
            strTableValueLarge = "";
            strTableValueHidden = "";
            // New arrays are created on each call, with eight slots in each one, one slot per
            // one-to-many grid. The grid prefixes G1_ to G8_ handled below map to indexes 0 to 7.
            OTMGridFieldName = new string[8];
            OTMGridIds = new string[8];
            OTMGridval = new string[8];
            // The slots start as empty strings rather than null, so the later concatenation and
            // the final trim loop work the same for grids that this form never uses.
            for (int i = 0; i < 8; i++)
            {
                OTMGridval[i] = "";
                OTMGridIds[i] = "";
                OTMGridFieldName[i] = "";
            }
            try
            {
                // FieldDetails is turned back into text and parsed again, so it must hold a JSON
                // object whose properties are named Table1, Table2 and so on. If Table1 is
                // missing, jToken is null and the Count call throws into the catch below.
                JObject o = JObject.Parse(FieldDetails.ToString());
                JToken jToken = o["Table1"];

                // Each element of Table1 is one section row, and the rows are processed in their
                // JSON order.
                if (jToken.Count() > 0)
                {
                    // otmCnt is the grid slot (0 to 7) for the current one-to-many section. It is
                    // set again from the field prefix for every grid section, so it carries
                    // nothing over from one section to the next.
                    int iTableNo, otmCnt = 0;
                    string strOTMGridName;

                    // Section rows map to tables by position: row 0 reads Table2, row 1 reads
                    // Table3, and so on. iTableNo is advanced at the end of the loop for every
                    // row, whatever its type, so a row with a type this method does not handle
                    // still uses up its table number and keeps the rows after it aligned.
                    iTableNo = 2;
                    for (int t = 0; t < jToken.Count(); t++)
                    {
                        List<RD> fGDetails;
                        List<RD> fLSDetails;
                        List<RD> fOTMDetails;
                        JToken JtableValue;

                        // ToString is called directly on these lookups, so a section row that
                        // lacks any of these keys throws into the catch. Only Section_Type affects
                        // the branching below.
                        string strSection = jToken[t]["Section"].ToString();
                        string strSectionName = jToken[t]["Section_Name"].ToString();
                        string strType = jToken[t]["Section_Type"].ToString();
                        string strPDF = jToken[t]["PDF_Flag"].ToString();
                        string tableName = "Table" + iTableNo;
                        // o[tableName] is null when the table is absent. The branches below call
                        // ToString on it before deserializing, so a missing section table ends the
                        // whole read.
                        JtableValue = o[tableName];

                        // Section_Type is lowered before matching, so its case does not matter.
                        // Rows of any other type fall through without adding anything.
                        switch (strType.ToLower())
                        {
                            // Ordinary and one-column sections share this branch and write into
                            // the main-section name, table-number and value strings.
                            case "section":
                            case "onecolumn":
                                fGDetails = new List<RD>();
                                // With NullValueHandling.Ignore, JSON properties that are null are
                                // not assigned, so the matching RD members keep whatever default
                                // the model gives them.
                                fGDetails = JsonConvert.DeserializeObject<List<RD>>(JtableValue.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                                if (fGDetails != null && fGDetails.Count > 0)
                                {
                                    for (int i = 0; i < fGDetails.Count; i++)
                                    {
                                        RD fGDetailsElement = fGDetails[i];
                                        // Rows without a field name are skipped entirely. Nothing
                                        // is appended for them, so they cannot put the name and
                                        // value strings out of step.
                                        if (fGDetailsElement.Field_Name != null && fGDetailsElement.Field_Name.Length > 0)
                                        {
                                            // The layout values are converted to strings once
                                            // here. The Unique and Is_Encrypted flags are compared
                                            // in lower case further down, so "Yes" and "yes" or
                                            // "True" and "true" behave the same.
                                            var fID = fGDetailsElement.Field_ID.ToString();
                                            string fType = fGDetailsElement.Field_Type.ToString();
                                            var fieldName = fGDetailsElement.Field_Name.ToString();
                                            var unique = fGDetailsElement.Unique.ToString();
                                            var dataType = fGDetailsElement.Data_Type.ToString();
                                            var fieldEncrypt = fGDetailsElement.Is_Encrypted.ToString();

                                            var fElement = new Object();
                                            // The control is looked up by field name across all
                                            // section controls. A field with no matching control
                                            // is skipped and adds no entry to any string.
                                            fElement = cflowfns.FindElementByField(fieldName, AllSectionControls);
                                            if (fElement != null)
                                            {
                                                // The field type is compared in lower case, but the
                                                // Data_Type switch inside the textbox branch matches
                                                // exact strings, so a differently cased data type
                                                // falls to the default text handling.
                                                switch (fType.ToLower())
                                                {
                                                    case "textbox":
                                                        if (fElement != null)
                                                        {
                                                            // Data_Type decides both which control holds the
                                                            // value and how that value is formatted: numbers go
                                                            // through ReplaceComma, dates are formatted, times
                                                            // use their default string form, and anything else
                                                            // is plain text.
                                                            switch (dataType)
                                                            {
                                                                // Identity columns are left out completely. No name,
                                                                // table number or value is appended for them, so the
                                                                // saved strings never contain these fields.
                                                                case "Identity":
                                                                case "Identity(3)":
                                                                case "Identity(4)":
                                                                case "Identity(5)":
                                                                    break;
                                                                case "Decimal 2 digits":
                                                                case "Decimal 3 digits":
                                                                case "Decimal 4 digits":
                                                                case "Decimal 5 digits":
                                                                case "Integer":
                                                                    // A direct cast is used here, so if the element
                                                                    // found is some other control type, an
                                                                    // InvalidCastException goes to the catch.
                                                                    ExtendedMaterialTextField txtCntl = (ExtendedMaterialTextField)fElement;
                                                                    // The name and table number are appended in the same
                                                                    // step as the value below. This keeps entry N of
                                                                    // strMainSecFieldName, strTableValueMain and
                                                                    // strMainSecFieldValue pointing at the same field.
                                                                    strMainSecFieldName = strMainSecFieldName + (txtCntl.FieldName + "|!");
                                                                    strTableValueMain = strTableValueMain + (txtCntl.TableNo + "|!");
                                                                    string str = txtCntl.Text;
                                                                    // Fields flagged Unique also add one entry to each
                                                                    // of the three unique strings: the field ID, the
                                                                    // field name and the value after ReplaceComma. These
                                                                    // three strings therefore stay aligned with each
                                                                    // other too.
                                                                    if (unique.ToLower() == "yes")
                                                                    {
                                                                        strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                        strUniqueField = strUniqueField + fieldName + "|!";
                                                                        strUniqueVal = strUniqueVal + commfns.ReplaceComma(str) + "|!";
                                                                    }
                                                                    // For an encrypted field, the text is encrypted only
                                                                    // when it is non-empty and the control's
                                                                    // EncryptedText is empty. Otherwise it is appended
                                                                    // as it is after ReplaceComma. Example: typed text
                                                                    // "12.5" with an empty EncryptedText is encrypted,
                                                                    // while an empty text is never passed to Encrypt.
                                                                    if (fieldEncrypt != null && fieldEncrypt.ToLower() == "true")
                                                                    {
                                                                        if (str.Length > 0 && txtCntl.EncryptedText.Length == 0)
                                                                        {
                                                                            strMainSecFieldValue = strMainSecFieldValue + cryptographer.Encrypt(commfns.ReplaceComma(str)) + "|!";
                                                                        }
                                                                        else
                                                                            strMainSecFieldValue = strMainSecFieldValue + commfns.ReplaceComma(str) + "|!";
                                                                    }
                                                                    else
                                                                        strMainSecFieldValue = strMainSecFieldValue + commfns.ReplaceComma(str) + "|!";
                                                                    break;
                                                                // Date fields are read from
                                                                // sectControls.DtPickerCntl by field name, not from
                                                                // the element found above. If no picker has that
                                                                // name, Find returns null and the NullableDate
                                                                // access throws into the catch.
                                                                case "Date":
                                                                    var dtPickerCntl = sectControls.DtPickerCntl.Find(x => x.FieldName == fieldName);
                                                                    string strDateVal = "";
                                                                    // An unset date becomes an empty string, so the
                                                                    // field still takes its "|!" slot and the alignment
                                                                    // with the name string holds.
                                                                    if (dtPickerCntl.NullableDate != null)
                                                                    {
                                                                        // The date is written with DateFormat in the
                                                                        // invariant culture, so the value sent has one
                                                                        // fixed layout, whatever the device locale.
                                                                        strDateVal = dtPickerCntl.NullableDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
                                                                    }
                                                                    strMainSecFieldName = strMainSecFieldName + (dtPickerCntl.FieldName + "|!");
                                                                    strTableValueMain = strTableValueMain + (dtPickerCntl.TableNo + "|!");
                                                                    if (unique.ToLower() == "yes")
                                                                    {
                                                                        strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                        strUniqueField = strUniqueField + fieldName + "|!";
                                                                        // The unique value for a date is the same formatted
                                                                        // string that is stored as the field value.
                                                                        // ReplaceComma is not applied to it.
                                                                        strUniqueVal = strUniqueVal + strDateVal + "|!";
                                                                    }
                                                                    strMainSecFieldValue = strMainSecFieldValue + strDateVal + "|!";
                                                                    break;
                                                                case "Time":
                                                                    // Time fields come from sectControls.TimePickerCntl
                                                                    // by field name, and a missing picker throws in the
                                                                    // same way as a missing date picker. The time is
                                                                    // written in its default ToString form, with no
                                                                    // fixed format or culture.
                                                                    var timePickerCntl = sectControls.TimePickerCntl.Find(x => x.FieldName == fieldName);
                                                                    string strTimeVal = timePickerCntl.NullableTime.ToString();
                                                                    strMainSecFieldName = strMainSecFieldName + (timePickerCntl.FieldName + "|!");
                                                                    strTableValueMain = strTableValueMain + (timePickerCntl.TableNo + "|!");
                                                                    if (unique.ToLower() == "yes")
                                                                    {
                                                                        strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                        strUniqueField = strUniqueField + fieldName + "|!";
                                                                        strUniqueVal = strUniqueVal + strTimeVal + "|!";
                                                                    }
                                                                    // Whether or not the field is flagged as encrypted,
                                                                    // the time text is appended unchanged.
                                                                    if (fieldEncrypt != null && fieldEncrypt.ToLower() == "true")
                                                                    {
                                                                        strMainSecFieldValue = strMainSecFieldValue + strTimeVal + "|!";
                                                                    }
                                                                    else
                                                                        strMainSecFieldValue = strMainSecFieldValue + strTimeVal + "|!";
                                                                    break;
                                                                default:
                                                                    // Any other data type is read as plain text from an
                                                                    // ExtendedMaterialTextField, and the cast throws if
                                                                    // the control is of another type.
                                                                    ExtendedMaterialTextField txtCntlDefault = (ExtendedMaterialTextField)fElement;
                                                                    strMainSecFieldName = strMainSecFieldName + (txtCntlDefault.FieldName + "|!");
                                                                    strTableValueMain = strTableValueMain + (txtCntlDefault.TableNo + "|!");
                                                                    string strDefaultText = txtCntlDefault.Text;
                                                                    if (unique.ToLower() == "yes")
                                                                    {
                                                                        strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                        strUniqueField = strUniqueField + fieldName + "|!";
                                                                        // Here the unique value is the raw text, while the
                                                                        // stored field value below goes through
                                                                        // ReplaceComma. The two can differ for the same
                                                                        // field.
                                                                        strUniqueVal = strUniqueVal + strDefaultText + "|!";
                                                                    }
                                                                    if (fieldEncrypt != null && fieldEncrypt.ToLower() == "true")
                                                                    {
                                                                        // The same rule applies as for numeric text boxes:
                                                                        // text is encrypted only when it is non-empty and
                                                                        // EncryptedText is empty.
                                                                        if (strDefaultText.Length > 0 && txtCntlDefault.EncryptedText.Length == 0)
                                                                        {
                                                                            strMainSecFieldValue = strMainSecFieldValue + cryptographer.Encrypt(commfns.ReplaceComma(strDefaultText)) + "|!";
                                                                        }
                                                                        else
                                                                            strMainSecFieldValue = strMainSecFieldValue + commfns.ReplaceComma(strDefaultText) + "|!";
                                                                    }
                                                                    else
                                                                        strMainSecFieldValue = strMainSecFieldValue + commfns.ReplaceComma(strDefaultText) + "|!";
                                                                    break;
                                                            }

                                                        }
                                                        break;
                                                    case "textboxmultiline":
                                                        // Multi-line text comes from an ExtendedEditor, and
                                                        // the direct cast throws into the catch for any
                                                        // other control type.
                                                        ExtendedEditor editorCntl = (ExtendedEditor)fElement;
                                                        if (editorCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (editorCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (editorCntl.TableNo + "|!");
                                                            if (unique.ToLower() == "yes")
                                                            {
                                                                strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                strUniqueField = strUniqueField + fieldName + "|!";
                                                                strUniqueVal = strUniqueVal + editorCntl.Text + "|!";
                                                            }
                                                            // Encrypted multi-line text follows the text-box
                                                            // rule. Unencrypted multi-line text is appended
                                                            // without ReplaceComma, unlike single-line text.
                                                            if (fieldEncrypt != null && fieldEncrypt.ToLower() == "true")
                                                            {
                                                                if (editorCntl.Text.Length > 0 && editorCntl.EncryptedText.Length == 0)
                                                                {
                                                                    strMainSecFieldValue = strMainSecFieldValue + cryptographer.Encrypt(commfns.ReplaceComma(editorCntl.Text)) + "|!";
                                                                }
                                                                else
                                                                    strMainSecFieldValue = strMainSecFieldValue + commfns.ReplaceComma(editorCntl.Text) + "|!";
                                                            }
                                                            else
                                                                strMainSecFieldValue = strMainSecFieldValue + editorCntl.Text + "|!";
                                                        }
                                                        break;
                                                    case "dropdownlist":
                                                        // For drop-downs, the stored and unique value is the
                                                        // text of the selected item. It is an empty string
                                                        // when SelectedIndex is negative, meaning nothing is
                                                        // chosen.
                                                        ExtendedPicker ddlCntl = (ExtendedPicker)fElement;
                                                        if (ddlCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (ddlCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (ddlCntl.TableNo + "|!");
                                                            string strDDLItem = "";
                                                            if (ddlCntl.SelectedIndex >= 0)
                                                                strDDLItem = ddlCntl.Items[ddlCntl.SelectedIndex];
                                                            if (unique.ToLower() == "yes")
                                                            {
                                                                strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                strUniqueField = strUniqueField + fieldName + "|!";
                                                                strUniqueVal = strUniqueVal + strDDLItem + "|!";
                                                            }
                                                            strMainSecFieldValue = strMainSecFieldValue + strDDLItem + "|!";
                                                        }
                                                        break;
                                                    case "checkbox":
                                                        // A switch control stores the literal Yes or No.
                                                        // Checkbox values are never added to the unique
                                                        // strings, even when the field is flagged Unique.
                                                        ExtendedMaterialSwitch chkboxCntl = (ExtendedMaterialSwitch)fElement;
                                                        if (chkboxCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (chkboxCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (chkboxCntl.TableNo + "|!");
                                                            strMainSecFieldValue += (chkboxCntl.IsActivated) ? "Yes|!" : "No|!";
                                                        }
                                                        break;
                                                    case "checkboxlist":
                                                    case "ms-dropdownlist":
                                                        // Check-box lists and multi-select drop-downs are
                                                        // both represented by an ExtendedButton whose
                                                        // ClassId holds the current selection. An empty
                                                        // ClassId still adds an empty "|!" entry.
                                                        ExtendedButton btnMSC = (ExtendedButton)fElement;
                                                        if (btnMSC != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + btnMSC.FieldName + "|!";
                                                            strTableValueMain = strTableValueMain + btnMSC.TableNo + "|!";
                                                            strMainSecFieldValue += (btnMSC.ClassId.Length > 0) ? btnMSC.ClassId + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "radiobuttonlist":
                                                        // Radio groups store the Text of the selected item,
                                                        // or an empty entry when SelectedIndex is negative.
                                                        // They are not added to the unique strings.
                                                        CustomControls.RadioButton.BindableRadioGroup radioCntl = (CustomControls.RadioButton.BindableRadioGroup)fElement;
                                                        if (radioCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (radioCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (radioCntl.TableNo + "|!");

                                                            string strRadioVal = "";
                                                            if (radioCntl.SelectedIndex >= 0)
                                                                strRadioVal = radioCntl.Items[radioCntl.SelectedIndex].Text;
                                                            strMainSecFieldValue += (strRadioVal.Length > 0) ? strRadioVal + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "file":
                                                        // File, image and signature fields are labels whose
                                                        // Text is the stored value. An empty label still
                                                        // adds its "|!" so that alignment holds.
                                                        ExtendedMaterialLabel lblFileCntl = (ExtendedMaterialLabel)fElement;
                                                        if (lblFileCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (lblFileCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (lblFileCntl.TableNo + "|!");
                                                            strMainSecFieldValue += (lblFileCntl.Text.Length > 0) ? lblFileCntl.Text + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "image":
                                                        ExtendedMaterialLabel lblImageCntl = (ExtendedMaterialLabel)fElement;
                                                        if (lblImageCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (lblImageCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (lblImageCntl.TableNo + "|!");
                                                            strMainSecFieldValue += (lblImageCntl.Text.Length > 0) ? lblImageCntl.Text + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "signature":
                                                        ExtendedMaterialLabel lblSignCntl = (ExtendedMaterialLabel)fElement;
                                                        if (lblSignCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (lblSignCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (lblSignCntl.TableNo + "|!");
                                                            strMainSecFieldValue += (lblSignCntl.Text.Length > 0) ? lblSignCntl.Text + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "url":
                                                        // URL fields are read from an ExtendedEditor, are
                                                        // stored without ReplaceComma, and can take part in
                                                        // the unique strings.
                                                        ExtendedEditor editorHiddenCntl = (ExtendedEditor)fElement;
                                                        if (editorHiddenCntl != null)
                                                        {
                                                            strMainSecFieldName = strMainSecFieldName + (editorHiddenCntl.FieldName + "|!");
                                                            strTableValueMain = strTableValueMain + (editorHiddenCntl.TableNo + "|!");
                                                            if (unique.ToLower() == "yes")
                                                            {
                                                                strUniqueFieldID = strUniqueFieldID + fID + "|!";
                                                                strUniqueField = strUniqueField + fieldName + "|!";
                                                                strUniqueVal = strUniqueVal + editorHiddenCntl.Text + "|!";
                                                            }
                                                            strMainSecFieldValue = strMainSecFieldValue + editorHiddenCntl.Text + "|!";
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Large text sections write to their own name, table-number and value
                            // strings, kept separate from the main section but following the same
                            // alignment rule.
                            case "largetextbox":
                                fLSDetails = new List<RD>();
                                fLSDetails = JsonConvert.DeserializeObject<List<RD>>(JtableValue.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                                if (fLSDetails != null && fLSDetails.Count > 0)
                                {
                                    for (int i = 0; i < fLSDetails.Count; i++)
                                    {
                                        RD fLSDetailsElement = fLSDetails[i];
                                        var fID = fLSDetailsElement.Field_ID.ToString();
                                        string fType = fLSDetailsElement.Field_Type.ToString();
                                        // Unlike the main-section loop, there is no check for an
                                        // empty Field_Name here, so a row whose name is null
                                        // throws on ToString into the catch.
                                        var fieldName = fLSDetailsElement.Field_Name.ToString();
                                        var unique = fLSDetailsElement.Unique.ToString();
                                        var fieldEncrypt = fLSDetailsElement.Is_Encrypted.ToString();
                                        var fElement = new Object();
                                        fElement = cflowfns.FindElementByField(fieldName, AllSectionControls);
                                        if (fElement != null)
                                        {
                                            // htmleditor is matched in lower case. Every other
                                            // field type in a large text section is read as an
                                            // ExtendedEditor.
                                            if (fType.ToLower() == "htmleditor")
                                            {
                                                Custom_Renderer.TEditorHtmlView htmlEditor = (Custom_Renderer.TEditorHtmlView)fElement;
                                                if (htmlEditor != null)
                                                {
                                                    strLargeSecFieldName = strLargeSecFieldName + (htmlEditor.FieldName + "|!");
                                                    strTableValueLarge = strTableValueLarge + (htmlEditor.TableNo + "|!");
                                                    // The value is the text of the HTML editor's third
                                                    // child, which must be a Xamarin.Forms Label. A view
                                                    // with fewer children, or a different type in that
                                                    // position, throws.
                                                    var htmlStatus = ((Xamarin.Forms.Label)htmlEditor.Children[2]).Text.ToString();
                                                    strLargeSecFieldValue += (htmlStatus.Length > 0) ? htmlStatus + "|!" : "|!";
                                                }
                                            }
                                            else
                                            {
                                                // The direct cast throws if the control is not an
                                                // ExtendedEditor, and the failure goes to the catch.
                                                ExtendedEditor editorLargeCntl = (ExtendedEditor)fElement;
                                                if (editorLargeCntl != null)
                                                {
                                                    strLargeSecFieldName = strLargeSecFieldName + (editorLargeCntl.FieldName + "|!");
                                                    strTableValueLarge = strTableValueLarge + (editorLargeCntl.TableNo + "|!");
                                                    var fText = editorLargeCntl.Text.ToString();
                                                    strLargeSecFieldValue += (fText.Length > 0) ? fText + "|!" : "|!";
                                                }
                                                else
                                                {
                                                    strLargeSecFieldValue += "|!";
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case "otm":
                                // One-to-many grids have several rows of controls, and every row
                                // adds one value for each field in the section table.
                                fOTMDetails = new List<RD>();
                                fOTMDetails = JsonConvert.DeserializeObject<List<RD>>(JtableValue.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                                if (fOTMDetails != null && fOTMDetails.Count > 0)
                                {
                                    otmCnt = 0;
                                    List<OTMControls> allOTMControls = new List<OTMControls>();
                                    // The grid is identified by the first three characters of the
                                    // first field name. For example, "G3_Qty" selects slot 2 and
                                    // tblControls.Otm3Cntls. A first name shorter than three
                                    // characters makes Substring throw.
                                    strOTMGridName = fOTMDetails[0].Field_Name.Substring(0, 3).ToString();
                                    // An unknown prefix leaves otmCnt at 0 and allOTMControls as
                                    // the empty list created above, so the count check below skips
                                    // the grid and nothing is appended.
                                    switch (strOTMGridName)
                                    {
                                        case "G1_":
                                            otmCnt = 0;
                                            allOTMControls = tblControls.Otm1Cntls;
                                            break;
                                        case "G2_":
                                            otmCnt = 1;
                                            allOTMControls = tblControls.Otm2Cntls;
                                            break;
                                        case "G3_":
                                            otmCnt = 2;
                                            allOTMControls = tblControls.Otm3Cntls;
                                            break;
                                        case "G4_":
                                            otmCnt = 3;
                                            allOTMControls = tblControls.Otm4Cntls;
                                            break;
                                        case "G5_":
                                            otmCnt = 4;
                                            allOTMControls = tblControls.Otm5Cntls;
                                            break;
                                        case "G6_":
                                            otmCnt = 5;
                                            allOTMControls = tblControls.Otm6Cntls;
                                            break;
                                        case "G7_":
                                            otmCnt = 6;
                                            allOTMControls = tblControls.Otm7Cntls;
                                            break;
                                        case "G8_":
                                            otmCnt = 7;
                                            allOTMControls = tblControls.Otm8Cntls;
                                            break;
                                    }
                                    // The outer loop runs over grid rows and the inner loop over
                                    // fields, so each grid's strings hold all of row 1's fields,
                                    // then all of row 2's, and so on.
                                    if (allOTMControls.Count > 0)
                                    {
                                        for (int i = 0; i < allOTMControls.Count; i++)
                                        {
                                            // Each row's record ID is the text of its OTM_Rec_ID
                                            // text control. A row without such a control makes
                                            // Find return null, and the Text access throws.
                                            string recID = allOTMControls[i].TxtOTMCntl.Find(x => x.FieldName == "OTM_Rec_ID").Text;
                                            for (int iGrid = 0; iGrid < fOTMDetails.Count; iGrid++)
                                            {
                                                // The record ID is appended before the type switch,
                                                // once for every field in the row, including fields
                                                // the switch adds no value for. Example: rows r1 and
                                                // r2 with three fields give
                                                // "r1|!r1|!r1|!r2|!r2|!r2|!".
                                                OTMGridIds[otmCnt] = OTMGridIds[otmCnt] + recID + "|!";
                                                RD fOTMDetailsTableElement = fOTMDetails[iGrid];
                                                var fID = fOTMDetailsTableElement.Field_ID.ToString();
                                                string fType = fOTMDetailsTableElement.Field_Type.ToString();
                                                var fieldName = fOTMDetailsTableElement.Field_Name.ToString();
                                                var unique = fOTMDetailsTableElement.Unique.ToString();
                                                var fieldEncrypt = fOTMDetailsTableElement.Is_Encrypted.ToString();

                                                // Field type is lowered before matching. Each
                                                // control is fetched by field name from the typed
                                                // control list that belongs to the current row.
                                                switch (fType.ToLower())
                                                {
                                                    // Hidden fields are handled exactly like text boxes,
                                                    // including the Data_Type split, so their values are
                                                    // saved with the grid.
                                                    case "hidden":
                                                    case "textbox":
                                                        var otmDataType = fOTMDetailsTableElement.Data_Type.ToString();
                                                        switch (otmDataType)
                                                        {
                                                            case "Identity":
                                                            case "Identity(3)":
                                                            case "Identity(4)":
                                                            case "Identity(5)":
                                                                break;
                                                            case  "Decimal 2 digits":
                                                            case "Decimal 3 digits":
                                                            case "Decimal 4 digits":
                                                            case "Decimal 5 digits":
                                                            case  "Integer":
                                                                // Grid fields get none of the unique or encryption
                                                                // handling used in the main section. Numeric text
                                                                // goes through ReplaceComma, while the default text,
                                                                // multi-line and URL values do not.
                                                                var txtOTMCntl = allOTMControls[i].TxtOTMCntl.Find(x => x.FieldName == fieldName);
                                                                if (txtOTMCntl != null)
                                                                {
                                                                    OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + txtOTMCntl.FieldName + "|!";
                                                                    var strGridVal = txtOTMCntl.Text;
                                                                    OTMGridval[otmCnt] = OTMGridval[otmCnt] + commfns.ReplaceComma( txtOTMCntl.Text) + "|!";
                                                                }
                                                                break;
                                                            case "Date":
                                                                // Grid date pickers are not checked for null, so a
                                                                // row missing the picker throws. A set date uses the
                                                                // same invariant DateFormat layout as the main
                                                                // section.
                                                                var dtOTMCntl = allOTMControls[i].DtPickerOTMCntl.Find(x => x.FieldName == fieldName);
                                                                string strDateVal = "";
                                                                if (dtOTMCntl.NullableDate != null)
                                                                {
                                                                    strDateVal = dtOTMCntl.NullableDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
                                                                }
                                                                OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + dtOTMCntl.FieldName + "|!";
                                                                OTMGridval[otmCnt] = OTMGridval[otmCnt] + strDateVal + "|!";
                                                                break;
                                                            case "Time":
                                                                // Grid time pickers are also read without a null
                                                                // check, and the time is written in its default
                                                                // string form.
                                                                var timeOTMCntl = allOTMControls[i].TimePickerOTMCntl.Find(x => x.FieldName == fieldName);
                                                                OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + timeOTMCntl.FieldName + "|!";
                                                                OTMGridval[otmCnt] = OTMGridval[otmCnt] + timeOTMCntl.NullableTime.ToString() + "|!";
                                                                break;
                                                            default:
                                                                var otmCntlTextboxDefault = allOTMControls[i].TxtOTMCntl.Find(x => x.FieldName == fieldName);
                                                                if (otmCntlTextboxDefault != null)
                                                                {
                                                                    OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + otmCntlTextboxDefault.FieldName + "|!";
                                                                    OTMGridval[otmCnt] = OTMGridval[otmCnt] + otmCntlTextboxDefault.Text + "|!";
                                                                }
                                                                break;
                                                        }
                                                        break;
                                                    case "textboxmultiline":
                                                        var otmCntlMulti = allOTMControls[i].EditorOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (otmCntlMulti != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + otmCntlMulti.FieldName + "|!";
                                                            OTMGridval[otmCnt] = OTMGridval[otmCnt] + otmCntlMulti.Text + "|!";
                                                        }
                                                        break;
                                                    case "dropdownlist":
                                                        // The selected item's text is stored, or an empty
                                                        // entry when nothing is selected.
                                                        var ddlOTMCntl = allOTMControls[i].PickerOTMCntl.Find(x => x.FieldName == fieldName);

                                                        if (ddlOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + ddlOTMCntl.FieldName + "|!";
                                                            string strDDLItem = "";
                                                            if (ddlOTMCntl.SelectedIndex >= 0)
                                                                strDDLItem = ddlOTMCntl.Items[ddlOTMCntl.SelectedIndex];
                                                            OTMGridval[otmCnt] = OTMGridval[otmCnt] + strDDLItem + "|!";
                                                        }
                                                        break;

                                                    case "checkbox":
                                                        var chkboxOTMCntl = allOTMControls[i].CheckboxOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (chkboxOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + chkboxOTMCntl.FieldName + "|!";
                                                            OTMGridval[otmCnt] += (chkboxOTMCntl.IsActivated) ? "Yes|!" : "No|!";
                                                        }
                                                        break;
                                                    case "checkboxlist":
                                                        // In a grid, check-box lists store ClassId
                                                        // unchanged.
                                                        var btnCBLOTMCntl = allOTMControls[i].MultiSelectPickerOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (btnCBLOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + btnCBLOTMCntl.FieldName + "|!";
                                                            OTMGridval[otmCnt] += (btnCBLOTMCntl.ClassId.Length > 0) ? btnCBLOTMCntl.ClassId + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "ms-dropdownlist":
                                                        var btnMSOTMCntl = allOTMControls[i].MultiSelectPickerOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (btnMSOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + btnMSOTMCntl.FieldName + "|!";
                                                            // In a grid, multi-select drop-downs have every '~'
                                                            // in ClassId replaced with ',' before the value is
                                                            // stored. For example, "A~B" becomes "A,B".
                                                            string classValue = (btnMSOTMCntl.ClassId.Replace('~',','));
                                                            OTMGridval[otmCnt] += (classValue.Length > 0) ? classValue + "|!" : "|!";
                                                        }
                                                        break;

                                                    case "radiobuttonlist":
                                                        // The Text of the selected radio item is stored, or
                                                        // an empty entry when none is selected.
                                                        var radioOTMCntl = allOTMControls[i].RadioButtonOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (radioOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + radioOTMCntl.FieldName + "|!";
                                                            string strRadioVal = "";
                                                            if (radioOTMCntl.SelectedIndex >= 0)
                                                                strRadioVal = radioOTMCntl.Items[radioOTMCntl.SelectedIndex].Text;
                                                            OTMGridval[otmCnt] += (strRadioVal.Length > 0) ? strRadioVal + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "file":
                                                        // File and signature cells store their label text,
                                                        // with an empty "|!" entry when it is blank.
                                                        var fileOTMCntl = allOTMControls[i].FileOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (fileOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + fileOTMCntl.FieldName + "|!";
                                                            OTMGridval[otmCnt] += (fileOTMCntl.Text.Length > 0) ? fileOTMCntl.Text + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "signature":
                                                        var signOTMCntl = allOTMControls[i].SignOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (signOTMCntl != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + signOTMCntl.FieldName + "|!";
                                                            OTMGridval[otmCnt] += (signOTMCntl.Text.Length > 0) ? signOTMCntl.Text + "|!" : "|!";
                                                        }
                                                        break;
                                                    case "url":
                                                        // URL cells share the EditorOTMCntl list with
                                                        // multi-line cells and store the editor text
                                                        // unchanged.
                                                        var otmCntlEditor = allOTMControls[i].EditorOTMCntl.Find(x => x.FieldName == fieldName);
                                                        if (otmCntlEditor != null)
                                                        {
                                                            OTMGridFieldName[otmCnt] = OTMGridFieldName[otmCnt] + otmCntlEditor.FieldName + "|!";
                                                            OTMGridval[otmCnt] = OTMGridval[otmCnt] + otmCntlEditor.Text + "|!";
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }

                                }
                                break;
                        }
                        iTableNo++;
                    }
                }

                //Details table
                string tblname = "Table" + (jToken.Count() + 3);
                // The details table sits after the section tables with one number skipped. With
                // three section rows, the sections use Table2 to Table4 and this reads Table6.
                JToken jtblTableValue;
                jtblTableValue = o[tblname];
                // ToArray on a null token throws, so this table must exist even when it is empty.
                // An empty array skips the approval handling and leaves strApprovalValue empty.
                if ((jtblTableValue.ToArray()).Count() != 0)
                {
                    List<RD> fieldDetails;
                    fieldDetails = JsonConvert.DeserializeObject<List<RD>>(jtblTableValue.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    if (fieldDetails != null && fieldDetails.Count > 0)
                    {
                        for (int i = 0; i < fieldDetails.Count; i++)
                        {
                            RD strArrayElement = fieldDetails[i];
                            var fID = strArrayElement.Field_ID.ToString();
                            var fName = strArrayElement.Field_Name.ToString();
                            var fType = strArrayElement.Field_Type.ToString();
                            // Field_Type is matched case-sensitively here, unlike in the section
                            // loops. Each TextBox, TextBoxMultiLine, DropDownList or
                            // RadioButtonList field adds exactly one entry to strApprovalValue,
                            // and other types add none.
                            switch (fType)
                            {
                                case "TextBox":
                                case "TextBoxMultiLine":
                                    // Only the field bound to the approval comment control gets
                                    // its text. Every other text field still adds an empty entry,
                                    // which keeps the positions aligned with the details table.
                                    if ((apprControls.ApprovalComment != null) && (apprControls.ApprovalComment.FieldName == fName))
                                    {
                                        strApprovalValue = strApprovalValue + apprControls.ApprovalComment.Text + "|!";
                                    }
                                    else
                                        strApprovalValue += "|!";
                                    break;
                                case "DropDownList":
                                case "RadioButtonList":
                                    if ((apprControls.ApprovalStatus != null) && (apprControls.ApprovalStatus.FieldName == fName))
                                    {
                                        // The status item at SelectedIndex is read directly and
                                        // trimmed, so a selection must exist whenever this field
                                        // matches.
                                        var getValue = apprControls.ApprovalStatus.Items[apprControls.ApprovalStatus.SelectedIndex].ToString();
                                        strApprovalValue = strApprovalValue + getValue.Trim() + "|!";
                                    }
                                    else
                                        strApprovalValue += "|!";
                                    break;
                            }
                        }
                    }
                }
                // Each grid's ID string is trimmed and then joined with "|!", giving one segment
                // per grid in slot order. Unused grids give empty segments, so a segment's
                // position identifies its grid.
                for (int i = 0; i < OTMGridIds.Length; i++)
                {
                    if (OTMGridIds[i] != null)
                    {
                        OTMGridIds[i] = commfns.FnTrimParameter(OTMGridIds[i]);
                        OTMGridId = OTMGridId + OTMGridIds[i] + "|!";
                    }
                }
                // These accumulated strings pass through FnTrimParameter before they are stored.
                // strUniqueVal and the three table-number strings are stored without it.
                OTMGridId = commfns.FnTrimParameter(OTMGridId);
                strUniqueField = commfns.FnTrimParameter(strUniqueField);
                strUniqueFieldID = commfns.FnTrimParameter(strUniqueFieldID);
                strMainSecFieldName = commfns.FnTrimParameter(strMainSecFieldName);
                strMainSecFieldValue = commfns.FnTrimParameter(strMainSecFieldValue);
                strApprovalValue = commfns.FnTrimParameter(strApprovalValue);
                strLargeSecFieldName = commfns.FnTrimParameter(strLargeSecFieldName);
                strLargeSecFieldValue = commfns.FnTrimParameter(strLargeSecFieldValue);
                for (int j = 0; j < 8; j++)
                {
                    OTMGridval[j] = commfns.FnTrimParameter(OTMGridval[j]);
                    OTMGridIds[j] = commfns.FnTrimParameter(OTMGridIds[j]);
                    OTMGridFieldName[j] = commfns.FnTrimParameter(OTMGridFieldName[j]);
                    // OTMDeletedRowID is not built by this method. It is trimmed slot by slot here
                    // and handed on with the grid data.
                    OTMDeletedRowID[j] = commfns.FnTrimParameter(OTMDeletedRowID[j]);
                }

                //Available Key values
                fValues.MainSecFieldName = strMainSecFieldName;
                // The main-section names and values are stored in matching order, and
                // TableMainValue below supplies the table number for each entry in the same order.
                fValues.MainSecFieldValue = strMainSecFieldValue;
                fValues.UniqueVal = strUniqueVal;
                fValues.UniqueFieldID = strUniqueFieldID;
                fValues.UniqueField = strUniqueField;
                fValues.LargeSecFieldName = strLargeSecFieldName;
                fValues.LargeSecFieldValue = strLargeSecFieldValue;
                fValues.ApprovalValue = strApprovalValue;

                // The grid arrays are assigned by reference, so fValues and this view model share
                // them until the next call replaces them with new arrays.
                fValues.OTMGridFieldName = OTMGridFieldName;
                fValues.OTMGridId = OTMGridId;
                fValues.OTMGridval = OTMGridval;
                fValues.OTMDelRecID = OTMDeletedRowID;
                // Location, lookup, workflow, group and approval IDs are copied from view-model
                // state as they stand. This method reads but never changes them.
                fValues.LatLon = LatLon;
                fValues.LocationAddress = LocationDetails;
                fValues.TableMainValue = strTableValueMain;
                fValues.TableLarge = strTableValueLarge;
                fValues.TableHidden = strTableValueHidden;
                fValues.Lookup = Is_Lookup;
                fValues.Workflow = WorkflowName;
                fValues.GroupType = GroupType;
                fValues.MainGroupID = MainGroupID;
                fValues.ApprovalID = ApprovalID;
            }
            catch (Exception)
            {
                // Any failure while reading controls or tables ends up here. IsBusy is cleared and
                // the failure goes on to the caller, so nothing is saved from a partial read.
                IsBusy = false;
                // A bare throw rethrows the original exception with its stack trace kept.
                throw;
            }
        }
    }
}
