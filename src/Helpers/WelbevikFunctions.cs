using ZalriTix.Behaviors;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using XF.Material.Forms;
using XF.Material.Forms.Resources;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ZalriTix.Helpers
{
    public class WelbevikFunctions
    {
        /// <summary>
        /// Shared helper used for decimal formatting, placeholders, IP and URL checks, time parsing
        /// and selected-index lookup. It is created once per instance in the constructor.
        /// </summary>
        private readonly CommonFunctions commfns;
        /// <summary>
        /// Used only by the eye-icon tap handler to turn a text field's EncryptedText back into
        /// plain text.
        /// </summary>
        private readonly SSTCryptographer cryptographer;

        /// <summary>
        /// Style for the field-name label built in CreateFieldLabel. Its Material colour and font
        /// resources are resolved once, when each instance is constructed.
        /// </summary>
        private readonly Style LabelStyle = new Style(typeof(Label))
        {
            Setters = { new Setter { Property = Label.TextColorProperty, Value = Material.GetResource<Color>("Material.Color.PrimaryVariant") },
                new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center },
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
                new Setter { Property = Label.FontFamilyProperty, Value = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular") }}
        };

        /// <summary>
        /// Style for the text fields built in CreateTextboxControl. A Placeholder set directly on
        /// the field takes precedence over this style's placeholder setter.
        /// </summary>
        private readonly Style TxtStyle = new Style(typeof(MaterialTextField))
        {
            Setters = { new Setter { Property = MaterialTextField.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = MaterialTextField.PlaceholderProperty, Value = "Enter Value" },
                new Setter { Property = MaterialTextField.PlaceholderColorProperty, Value = Color.Transparent },
                new Setter { Property = MaterialTextField.UnderlineColorProperty, Value = Color.Gray },
                new Setter { Property = MaterialTextField.BackgroundColorProperty, Value = Color.Transparent },
                new Setter { Property = MaterialTextField.FloatingPlaceholderEnabledProperty, Value = false },
                new Setter { Property = MaterialTextField.AlwaysShowUnderlineProperty , Value = true},
                new Setter { Property = MaterialTextField.HorizontalPaddingProperty, Value = 5},
                new Setter { Property = MaterialTextField.FloatingPlaceholderEnabledProperty, Value = false} }
        };

        /// <summary>
        /// Border style for the multi-select button built in CreateMultiCheckboxControl.
        /// </summary>
        private readonly Style BtnStyle = new Style(typeof(ExtendedButton))
        {
            Setters = { new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#e6e6ff") },
                new Setter { Property = Button.BorderWidthProperty, Value = 1} }
        };

        /// <summary>
        /// Both helpers are built here, so every public method can use them straight after
        /// construction.
        /// </summary>
        public WelbevikFunctions()
        {
            commfns = new CommonFunctions();
            cryptographer = new SSTCryptographer();
        }

        /// <summary>
        /// Deserializes TblData into lookup field definitions and collects, as four parallel lists,
        /// the Field, Field_Type, Data_Type and Is_Multiline of every definition whose
        /// comma-separated Field contains StrFieldName. The outer list holds them in that order. It
        /// is empty when there are no definitions or when anything throws; the four inner lists are
        /// added only after the loop finishes.
        /// </summary>
        public List<List<string>> GetLookupDynamicFields(string StrFieldName, JToken TblData)
        {
            List<List<string>> a = new List<List<string>>();
            try
            {
                var strFields = new List<string>();
                var strFieldsType = new List<string>();
                var strFieldsDataType = new List<string>();
                var strIsMultiline = new List<string>();

                List<LookupTableFields> tbl;
                // Null JSON values are skipped, so the matching properties keep their defaults. A
                // definition whose Field ends up null makes Split throw, and the catch then
                // returns the still-empty outer list.
                tbl = JsonConvert.DeserializeObject<List<LookupTableFields>>(
                            TblData.ToString(),
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                if (tbl?.Count > 0)
                {
                    for (var j = 0; j < tbl.Count; j++)
                    {
                        var obj = tbl[j];
                        var strField = obj.Field;
                        var strFieldType = obj.Field_Type;
                        var strFieldDataType = obj.Data_Type;
                        var strIsMulti = obj.Is_Multiline;
                        // Field may name several columns separated by commas. The comparison is
                        // exact and case-sensitive, and pieces are not trimmed, so with "a, b" the
                        // piece " b" does not match "b".
                        var flds = strField.Split(',');
                        for (int k = 0; k < flds.Length; k++)
                        {
                            // The whole Field string is stored, not the matching piece. For
                            // example, Field "a,b" with StrFieldName "b" adds "a,b". A name that
                            // appears twice in the same Field adds the definition twice.
                            if (StrFieldName == flds[k].ToString())
                            {
                                strFields.Add(strField);
                                strFieldsType.Add(strFieldType);
                                strFieldsDataType.Add(strFieldDataType);
                                strIsMultiline.Add(strIsMulti);
                            }
                        }
                    }
                    // Index 0 holds fields, 1 field types, 2 data types and 3 multiline flags.
                    // Entries at the same position describe the same definition.
                    a.Add(strFields);
                    a.Add(strFieldsType);
                    a.Add(strFieldsDataType);
                    a.Add(strIsMultiline);
                }
            }
            catch (Exception)
            {
            }
            return a;
        }

        /// <summary>
        /// Returns true only when no required or invalid control in the section list or in any
        /// table row is found empty or invalid. It checks every control rather than stopping at the
        /// first failure, so all failing text fields get marked. Any exception, including a control
        /// that lacks the IsRequired or IsValid property, makes it return false.
        /// </summary>
        public bool CheckmandatoryFields(List<object> AllSectionControls, List<List<List<object>>> AllTblControls)
        {
            try
            {
                var lstMndFields = new List<object>();
                foreach (var obj in AllSectionControls)
                {
                    // Both properties are read by reflection and compared as lowercase strings, so
                    // a boolean true reads as "true". A missing property gives a null
                    // PropertyInfo, and the call on it throws.
                    var strIsRequired = obj.GetType().GetRuntimeProperty("IsRequired").GetValue(obj, null).ToString();
                    var strIsValid = obj.GetType().GetRuntimeProperty("IsValid").GetValue(obj, null).ToString();
                    // A control is examined when it is required or already invalid. It then fails
                    // when its value is empty or IsValid is "false", so an optional but invalid
                    // control fails even when it has a value.
                    if (strIsRequired.ToLower() == "true" || strIsValid.ToLower() == "false")
                    {
                        // The switch is on the lowercase runtime type name. A type not listed
                        // here, such as the switch control, always passes.
                        switch (obj.GetType().Name.ToString().ToLower())
                        {
                            case "extendedmaterialtextfield":
                                var cntl1 = (ExtendedMaterialTextField)obj;
                                // Only text fields are visibly flagged: HasError and the "*
                                // Required" text are set on failure. Other control types are only
                                // counted.
                                if (!(cntl1.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                {
                                    lstMndFields.Add(cntl1);
                                    cntl1.HasError = true;
                                    cntl1.ErrorText = "* Required";
                                }
                                break;
                            case "extendededitor":
                                var cntl2 = (ExtendedEditor)obj;
                                if (!(cntl2.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl2);
                                break;
                            case "extendedbutton":
                                var cntl3 = (ExtendedButton)obj;
                                // The multi-select button is judged by ClassId, where its
                                // "~"-joined selection is kept, not by its caption.
                                if (!(cntl3.ClassId.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl3);
                                break;
                            case "extendeddatepicker":
                                var cntl4 = (ExtendedDatePicker)obj;
                                // A null NullableDate turns into an empty string, so an unset date
                                // counts as empty.
                                if (!(cntl4.NullableDate.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl4);
                                break;
                            case "extendedtimepicker":
                                var cntl5 = (ExtendedTimePicker)obj;
                                if (!(cntl5.NullableTime.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl5);
                                break;
                            case "extendedpicker":
                                var cntl6 = (ExtendedPicker)obj;
                                // SelectedIndex -1 means nothing is chosen. This includes a radio
                                // group whose default was not among its options.
                                if (!(cntl6.SelectedIndex != -1 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl6);
                                break;
                            case "bindableradiogroup":
                                var cntl7 = (BindableRadioGroup)obj;
                                if (!(cntl7.SelectedIndex != -1 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl7);
                                break;
                            case "teditorhtmlview":
                                var cntl8 = (Custom_Renderer.TEditorHtmlView)obj;
                                // The HTML view's third child is a label whose text stands in for
                                // the editor content, so the check depends on that child order.
                                if (!(((Xamarin.Forms.Label)cntl8.Children[2]).Text.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                    lstMndFields.Add(cntl8);
                                break;
                            // Labels count only when ClassId is "file" or "image", and the text
                            // must hold the attached name. Other labels pass. A null ClassId
                            // throws and the method returns false.
                            case "extendedmateriallabel":
                                var cntl9 = (ExtendedMaterialLabel)obj;
                                var cntlId = cntl9.ClassId;
                                if (cntlId.ToLower() == "file")
                                {
                                    if (!(cntl9.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                        lstMndFields.Add(cntl9);
                                }
                                else if (cntlId.ToLower() == "image")
                                {
                                    if (!(cntl9.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                        lstMndFields.Add(cntl9);
                                }
                                break;
                        }
                    }
                }

                // Table controls are checked the same way, but a failing table text field also
                // gets a highlight background colour as well as the error flag.
                foreach (var list in AllTblControls)
                {
                    foreach (var objList in list)
                    {
                        foreach (var obj in objList)
                        {
                            var strIsRequired = obj.GetType().GetRuntimeProperty("IsRequired").GetValue(obj, null).ToString();
                            var strIsValid = obj.GetType().GetRuntimeProperty("IsValid").GetValue(obj, null).ToString();
                            if (strIsRequired.ToLower() == "true" || strIsValid.ToLower() == "false")
                            {
                                switch (obj.GetType().Name.ToString().ToLower())
                                {
                                    case "extendedmaterialtextfield":
                                        var cntl1 = (ExtendedMaterialTextField)obj;
                                        if (!(cntl1.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                        {
                                            cntl1.BackgroundColor = Color.FromHex("#FFBD33");
                                            lstMndFields.Add(cntl1);
                                            cntl1.HasError = true;
                                            cntl1.ErrorText = "* Required";
                                        }
                                        break;
                                    case "extendededitor":
                                        var cntl2 = (ExtendedEditor)obj;
                                        if (!(cntl2.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl2);
                                        break;
                                    case "extendedbutton":
                                        var cntl3 = (ExtendedButton)obj;
                                        if (!(cntl3.ClassId.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl3);
                                        break;
                                    case "extendeddatepicker":
                                        var cntl4 = (ExtendedDatePicker)obj;
                                        if (!(cntl4.NullableDate.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl4);
                                        break;
                                    case "extendedtimepicker":
                                        var cntl5 = (ExtendedTimePicker)obj;
                                        if (!(cntl5.NullableTime.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl5);
                                        break;
                                    case "extendedpicker":
                                        var cntl6 = (ExtendedPicker)obj;
                                        if (!(cntl6.SelectedIndex != -1 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl6);
                                        break;
                                    case "bindableradiogroup":
                                        var cntl7 = (BindableRadioGroup)obj;
                                        if (!(cntl7.SelectedIndex != -1 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl7);
                                        break;
                                    case "teditorhtmlview":
                                        var cntl8 = (Custom_Renderer.TEditorHtmlView)obj;
                                        if (!(((Xamarin.Forms.Label)cntl8.Children[2]).Text.ToString().Length > 0 && strIsValid.ToLower() != "false"))
                                            lstMndFields.Add(cntl8);
                                        break;
                                    case "extendedmateriallabel":
                                        var cntl9 = (ExtendedMaterialLabel)obj;
                                        var cntlId = cntl9.ClassId;
                                        if (cntlId.ToLower() == "file")
                                        {
                                            if (!(cntl9.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                                lstMndFields.Add(cntl9);
                                        }
                                        else if (cntlId.ToLower() == "image")
                                        {
                                            if (!(cntl9.Text.ToString().Trim().Length > 0 && strIsValid.ToLower() != "false"))
                                                lstMndFields.Add(cntl9);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // One failing control is enough to make the whole check fail.
                if (lstMndFields.Count > 0)
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first section control whose FieldName exactly matches, with case counting.
        /// It returns null when nothing matches or when a control lacks FieldName.
        /// </summary>
        public object FindElementByField(string strFieldName, List<object> AllSectionControls)
        {
            try
            {
                object obj = null;
                foreach (var obj1 in AllSectionControls)
                {
                    if (obj1.GetType().GetRuntimeProperty("FieldName").GetValue(obj1, null).ToString() == strFieldName)
                    {
                        obj = obj1;
                        break;
                    }
                }

                return obj;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike FindElementByField, this returns a new plain object when nothing matches, so
        /// callers cannot test the result for null. A control without FieldName throws here,
        /// because there is no catch.
        /// </summary>
        public object FindFooterElementByField(string strFieldName, List<object> AllOTMFooters)
        {
            object obj = new object();
            foreach (var obj1 in AllOTMFooters)
            {
                if (obj1.GetType().GetRuntimeProperty("FieldName").GetValue(obj1, null).ToString() == strFieldName)
                {
                    obj = obj1;
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Matches on the display name instead of FieldName. When nothing matches it returns a new
        /// plain object, and it has no exception handling.
        /// </summary>
        public object FindElementByFieldDispName(string strFieldDispName, List<object> AllSectionControls)
        {
            object obj = new object();
            foreach (var obj1 in AllSectionControls)
            {
                if (obj1.GetType().GetRuntimeProperty("FieldDispName").GetValue(obj1, null).ToString() == strFieldDispName)
                {
                    obj = obj1;
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// intRowID -1 means the field is outside any table, so the section list is searched.
        /// Otherwise the search covers only row intRowID of table intOTMID. It returns null when
        /// that row has no such field, and an index out of range throws.
        /// </summary>
        public object FindElementByFieldInOTM(string strFieldName, int intOTMID, int intRowID, List<List<List<object>>> AllTblControls, List<object> AllSectionControls)
        {
            object returnobj = null;
            if (intRowID == -1)
                returnobj = FindElementByField(strFieldName, AllSectionControls);
            else
            {
                foreach (var obj in AllTblControls[intOTMID][intRowID])
                {
                    if (obj.GetType().GetRuntimeProperty("FieldName").GetValue(obj, null).ToString() == strFieldName)
                    {
                        returnobj = obj;
                        break;
                    }
                }
            }

            return returnobj;
        }

        /// <summary>
        /// Collects the field's control from every row of table intOTMID, in row order. For
        /// intOTMID -1 it returns a one-item list holding the section lookup's result, which may be
        /// null.
        /// </summary>
        public List<object> FindAllElementByFieldInOTM(string strFieldName, int intOTMID, List<List<List<object>>> AllTblControls, List<object> AllSectionControls)
        {
            var returnobj = new List<object>();
            if (intOTMID != -1)
            {
                foreach (var list in AllTblControls[intOTMID])
                {
                    foreach (var obj in list)
                    {
                        if (obj.GetType().GetRuntimeProperty("FieldName").GetValue(obj, null).ToString() == strFieldName)
                        {
                            returnobj.Add(obj);
                        }
                    }
                }
            }
            else
                returnobj.Add(FindElementByField(strFieldName, AllSectionControls));

            return returnobj;
        }

        /// <summary>
        /// Returns the row position of cntl inside whichever table holds it, or -1. The table's own
        /// position is not returned. Matching uses reference equality, and if the same control sat
        /// in several rows, the last row found wins.
        /// </summary>
        public int FindRowIndexByControl(object cntl, List<List<List<object>>> AllTblControls)
        {
            int index = -1;
            try
            {
                foreach (List<List<object>> tbl in AllTblControls)
                {
                    foreach (var row in tbl)
                    {
                        if (row.FindIndex(i => i == cntl) != -1)
                        {
                            index = tbl.FindIndex(c => c == row);
                        }
                    }
                }
               
            }
            catch(Exception)
            {

            }
            return index;

        }

        /// <summary>
        /// ClassId is compared as text with the number's string form, so ClassId "3" matches 3.
        /// When no table matches, a new plain object is returned.
        /// </summary>
        public object FindOTMTableByID(int ClassId, List<RepeaterView> AllOTMTables)
        {
            object returnobj = new object();
            foreach (var newobj in AllOTMTables)
            {
                if (newobj.GetType().GetRuntimeProperty("ClassId").GetValue(newobj, null).ToString() == ClassId.ToString())
                {
                    returnobj = newobj;
                    break;
                }
            }

            return returnobj;
        }

        /// <summary>
        /// Tables are identified by StyleId. The comparison is exact, and a new plain object is
        /// returned when none matches.
        /// </summary>
        public object FindOTMTableByName(string strTableName, List<RepeaterView> AllOTMTables)
        {
            object returnobj = new object();
            foreach (var obj in AllOTMTables)
            {
                if (obj.GetType().GetRuntimeProperty("StyleId").GetValue(obj, null).ToString() == strTableName)
                {
                    returnobj = obj;
                    break;
                }
            }

            return returnobj;
        }

        /// <summary>
        /// Maps a currency symbol to an image name without extension. Any other symbol, or an empty
        /// one, gives "". CreateTextboxControl appends ".png" to the result.
        /// </summary>
        public string BindCurrencySymbol(string strCurrency)
        {
            string strImgURL = "";
            try
            {
                switch (strCurrency)
                {
                    case "$":
                        strImgURL = "ic_dollar";
                        break;
                    case "€":
                        strImgURL = "ic_euro";
                        break;
                    case "₱":
                        strImgURL = "ic_peso";
                        break;
                    case "£":
                        strImgURL = "ic_pound";
                        break;
                    case "₹":
                        strImgURL = "ic_rupee";
                        break;
                    case "¥":
                        strImgURL = "ic_yen";
                        break;
                }
                }
            catch (Exception)
            {
                
            }
            return strImgURL;
        }

        /// <summary>
        /// Turns a formula token into text for the current moment. Matching ignores case, so
        /// "#TODAY#" works. An unknown token gives "", and a null formula throws inside the try and
        /// also gives "".
        /// </summary>
        public string GetDefaultValueFromFormula(string strFormula, string strFormat = "")
        {
            string strDefVal = "";
            DateTime current = DateTime.Now;
            try
            {
                switch (strFormula.ToLower())
                {
                    case "#today#" :
                        // "#today#" uses the caller's format in the invariant culture. With the
                        // default empty format the result is the general date and time.
                        strDefVal = current.ToString(strFormat, CultureInfo.InvariantCulture);
                        break ;

                    // Twelve-hour time in the current culture, for example 14:05 gives "02:05 PM".
                    // CreateTimePickerControl passes this back through StringToTimeSpan.
                    case "#current time#":
                        strDefVal = current.ToString("hh:mm tt");
                        break;
                    // "dd" is the two-digit day of the month, not a full date, and "#current day#"
                    // gives the weekday name.
                    case "#current date#":
                        strDefVal = current.ToString("dd");
                        break;
                    case "#current day#":
                        strDefVal = current.ToString("dddd");
                        break;
                    case "#current month#":
                        strDefVal = DateTime.Now.ToString("MM");
                        break;
                    // "MMMM" and "dddd" give names in the current culture, while "#today#" uses
                    // the invariant culture.
                    case "#current month name#":
                        strDefVal = DateTime.Now.ToString("MMMM");
                        break;
                    case "#current year#":
                        strDefVal = DateTime.Now.ToString("yyyy");
                        break;
                }
            }
            catch(Exception)
            {
               
            }
            return strDefVal;
        }
        
        /// <summary>
        /// Function for forming the where condition while getting the look up column value
        /// </summary>
        /// <param name="fieldVal">field name</param>
        /// <param name="values">value</param>
        /// <param name="datatypeList">Fields data type</param>
        /// <param name="index">index</param>
        public string BuildConditionString(string[] fieldVal, string[] values, string[] datatypeList, string[] operators,
            string[] openBrackets, string[] closeBrackets, int index, string[] condValue = null) 
        {
            // Builds one bracketed comparison from position index of each parallel array. Field
            // and value are lowercased and trimmed, and the operator goes through HTMLDecode. Any
            // exception, such as a short array, gives "".
            string strWhere = "";
            try
            {
                if (fieldVal[index]?.GetType().Name == "object")
                {
                    var list = fieldVal[index].Split('~');
                    var pos = Array.IndexOf(list, values[index].ToString());
                    
                    if (pos > -1)
                    {
                        if (fieldVal[index].ToString().Length > 0 && values[index].Length > 0)
                        {
                            if (datatypeList[index].ToString().ToLower().IndexOf("decimal") != -1 || datatypeList[index].ToString().ToLower().IndexOf("integer") != -1)
                            {
                                strWhere += openBrackets[index] + "(" + commfns.FloorFigure("", commfns.ReplaceComma(list[pos].ToString().ToLower().Trim())) + ")" + commfns.HTMLDecode(operators[index]) + "(" + commfns.FloorFigure("", commfns.ReplaceComma(values[index].ToString().Replace('~', ',').ToLower().Trim())) + ")" + closeBrackets[index];
                            }
                            else
                            {
                                strWhere += openBrackets[index] + "'" + list[pos].ToString().ToLower().Trim() + "'" + commfns.HTMLDecode(operators[index]) + "'" + values[index].ToString().Replace('~', ',').ToLower().Trim() + "'" + closeBrackets[index];
                            }
                        }

                    }
                    else
                        strWhere += openBrackets[index] + "'" + fieldVal[index].ToString().ToLower().Trim() + "'" + commfns.HTMLDecode(operators[index]) + "'" + values[index].ToString().Replace('~', ',').ToLower().Trim() + "'" + closeBrackets[index];
                }
                else
                {
                    // condValue, when given, supplies the right-hand side, but the emptiness test
                    // below still looks at values.
                    var condVals = values;
                    if (condValue != null)
                        condVals = condValue;
                    // With both sides non-empty, the data type decides between a numeric and a
                    // quoted comparison. Otherwise both sides are quoted as they are, and tildes
                    // are not converted.
                    if (fieldVal[index].ToString().Length > 0 && values[index].Length > 0)
                    {
                        // Any type containing "decimal" or "integer" is compared numerically: both
                        // sides pass through ReplaceComma and FloorFigure and are wrapped in
                        // parentheses. Tildes on the right become commas first.
                        if (datatypeList[index].ToString().ToLower().IndexOf("decimal") != -1 || datatypeList[index].ToString().ToLower().IndexOf("integer") != -1)
                        {
                            strWhere += openBrackets[index] + "(" + commfns.FloorFigure("", commfns.ReplaceComma(fieldVal[index].ToString().ToLower().Trim())) + ")" + commfns.HTMLDecode(operators[index]) + "(" + commfns.FloorFigure("", commfns.ReplaceComma(condVals[index].ToString().Replace('~', ',').ToLower().Trim())) + ")" + closeBrackets[index];
                        }
                        else
                        {
                            // For example, fieldVal "Abc", value "x~y", brackets "(" and ")", and
                            // decoded operator = give "(('abc')=('x,y'))".
                            strWhere += openBrackets[index] + "('" + fieldVal[index].ToString().ToLower().Trim() + "')" + commfns.HTMLDecode(operators[index]) + "('" + condVals[index].ToString().Replace('~', ',').ToLower().Trim() + "')" + closeBrackets[index];
                        }
                    } else
                        strWhere += openBrackets[index] + "'" + fieldVal[index].ToString().ToLower().Trim() + "'" + commfns.HTMLDecode(operators[index]) + "'" + condVals[index].ToString().ToLower().Trim() + "'" + closeBrackets[index];
                }
                }
            catch (Exception)
            {
                
            }
            return strWhere;
        }

        /// <summary>
        /// Builds an in or not-in test in which the field comes first inside the parentheses,
        /// followed by each "~"-separated value. For example, field "Red", values "a~B", operator
        /// "in" and empty brackets give "in('red','a','b')". Any exception gives "".
        /// </summary>
        public string BuildContainsConditionString(string[] fieldVal, string[] values, string[] datatypeList, string[] operators,
            string[] openBrackets, string[] closeBrackets, int index, string[] condValue = null)
        {
            string strWhere = "";
            try
            {
                var condVals = values;
                if (condValue != null)
                    condVals = condValue;
                
                // condValue replaces values completely when given. An empty value string still
                // splits into one empty item, which gives ",''".
                var list = condVals[index].Split('~');
                strWhere += openBrackets[index];

                // Only "in" and "not in", ignoring case, add a prefix. Not-in is written as
                // "!in(".
                if (operators[index].ToString().ToLower() == "in")
                {
                    strWhere += "in(";

                }
                else if (operators[index].ToString().ToLower() == "not in")
                {
                    strWhere += "!in(";
                }

                strWhere += "'" + fieldVal[index].ToString().ToLower().Trim() + "'";

                for (int j = 0; j < list.Length; j++)
                {
                    strWhere += ",'" + list[j].ToLower().Trim() + "'";
                }

                strWhere += ")";
                strWhere += closeBrackets[index];
            }
            catch (Exception)
            {

            }
            return strWhere;
        }

        /// <summary>
        /// Returns a horizontal layout holding the display-name label followed by a red asterisk.
        /// On an exception, such as a null Mandatory, whatever labels were already added are
        /// returned.
        /// </summary>
        public StackLayout CreateFieldLabel(FieldDetails fld, string SectionType = "column")
        {
            StackLayout LblStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal
            };
            try
            {
                var nameLabel = new MaterialLabel
                {
                    Style = LabelStyle,
                    Text = fld.Display_Name,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The asterisk starts visible only for Mandatory "yes" and may be hidden below.
                var manLabel = new MaterialLabel
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Text = "*",
                    FontSize = 20,
                    TextColor = Material.GetResource<Color>("Material.Color.Error"),
                    FontFamily = (string)Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                    IsVisible = fld.Mandatory.ToLower().Equals("yes")
                };
                 // Visible "1" keeps the name label, but a hidden-type field in a table section
                 // loses its asterisk. Visible "2" hides both labels. Any other value, null
                 // included, leaves them as set.
                 if (fld.Visible?.ToLower() == "1")
                {
                    if (SectionType.ToLower() == "table" && fld.Field_Type.ToLower().Equals("hidden"))
                    {
                        manLabel.IsVisible = false;
                    }
                }
                else if (fld.Visible?.ToLower() == "2")
                {
                    nameLabel.IsVisible = manLabel.IsVisible = false;
                }
                LblStackLayout.Children.Add(nameLabel);
                LblStackLayout.Children.Add(manLabel);
            }
            catch(Exception)
            {
                
            }
            return LblStackLayout;
        }
        
        /// <summary>
        /// Returns a horizontal layout holding the text field followed by an eye icon. Only the
        /// text field is appended to txtCntl and AllControl, so lookups by field name find the
        /// field, not the layout. strValue is the stored value; when it is null, Default_Values is
        /// used.
        /// </summary>
        public StackLayout CreateTextboxControl(FieldDetails fDetails, ref List<ExtendedMaterialTextField> txtCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values.ToString();
                StackLayout returnobj = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false: true
                };
                // A tooltip becomes the placeholder; otherwise the placeholder text comes from the
                // data type. An empty Max_Length keeps MaterialTextField's default limit, and a
                // non-numeric Max_Length throws, which returns an empty layout.
                var newTextbox = new ExtendedMaterialTextField
                {
                    Style = TxtStyle,
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    Placeholder = !string.IsNullOrEmpty(fDetails.Tooltip.ToString()) ? fDetails.Tooltip.ToString() : commfns.GetDecimalPlaceholderText(fDetails.Data_Type.ToLower()),
                    DataType = fDetails.Data_Type.ToLower(),
                    IsRequired = fDetails.Mandatory.ToLower().Equals("yes"),
                    MinValue = fDetails.Min_Range,
                    MaxValue = fDetails.Max_Range,
                    MaxLength = string.IsNullOrEmpty(fDetails.Max_Length) ? (int)MaterialTextField.MaxLengthProperty.DefaultValue : Convert.ToInt32(fDetails.Max_Length),
                    IsRoundoff = fDetails.Round_Off.ToLower() == "true",
                    TableNo = fDetails.Table_No,
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false: true
                };

                // The eye icon stays hidden unless the field is encrypted and a stored value was
                // passed in.
                var txtEncImg = new MaterialLabel
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"],
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 25,
                    Margin = new Thickness(0, 7, 5, 5),
                    IsVisible = false
                };

                // An explicit isEditable overrides the field setting. Without it the control is
                // enabled exactly when Is_Enable is anything but "yes".
                newTextbox.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                newTextbox.Behaviors.Add(new MaterialRequireValidationBehavior());

                // The stored value is taken as ciphertext: it is kept in EncryptedText and shown
                // masked until the eye is tapped. With no strValue, such as on a new record, no
                // masking or icon is set up.
                if(fDetails.Is_Encrypted?.ToLower() == "true" && strValue!=null)
                {
                    txtEncImg.Text = "\uF06E";
                    txtEncImg.IsVisible =  fDetails.Visible?.ToLower() == "2" ? false: true;
                    newTextbox.EncryptedText = strValue;
                    newTextbox.InputType = MaterialTextFieldInputType.Password;
                    var eyeClick = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                    eyeClick.Tapped += EncryptTextTailTapGesture_Tapped;
                    txtEncImg.GestureRecognizers.Add(eyeClick);
                }

                returnobj.Children.Add(newTextbox);
                returnobj.Children.Add(txtEncImg);
                
                // A formula, if present, sets the initial text in place of the value. The decimal
                // case below then resets Text from the value, so formulas do not carry through for
                // decimal types.
                newTextbox.Text = fDetails.Formula?.Length > 0 ? GetDefaultValueFromFormula(fDetails.Formula,"") : strFieldValue;
                // Unknown or missing currencies give the icon name ".png".
                if(fDetails.Is_Currency.ToLower() == "true")
                {
                    newTextbox.LeadingIcon = BindCurrencySymbol(fDetails.Currency == null? "": fDetails.Currency)+ ".png";
                }
                newTextbox.IsEncrypt = fDetails.Is_Encrypted?.ToLower() == "true";
                // Validation behaviors and the input type depend on the lowercase data type. Types
                // not listed get only the required-field behavior added earlier.
                switch (fDetails.Data_Type.ToLower())
                {
                    case "decimal 2 digits":
                    case "decimal 3 digits":
                    case "decimal 4 digits":
                    case "decimal 5 digits":
                        // The value is reformatted to the type's number of decimals, with rounding
                        // when Round_Off is "true". Min and max checking is added only when a
                        // range bound is set.
                        newTextbox.Text = commfns.ConvertToDecimalPoint(fDetails.Data_Type.ToLower(), strFieldValue,newTextbox.IsRoundoff);
                        newTextbox.DataType = fDetails.Data_Type.ToLower();
                        newTextbox.Behaviors.Add(new MaterialDataTypeValidation());
                        if (fDetails.Min_Range.Length > 0 || fDetails.Max_Range.Length > 0)
                            newTextbox.Behaviors.Add(new MaterialMinMaxValidationBehavior());
                        break;
                    case "ipaddress":
                        newTextbox.Behaviors.Add(new MaterialIPAddressValidationBehavior());
                        // IsValid is seeded from the initial value so that CheckmandatoryFields
                        // sees a bad stored address before any edit.
                        newTextbox.IsValid = commfns.ValidateIPv4(strFieldValue);
                        break;
                    case "string":
                    case "alphabet":
                    case "integer":
                    case "alphabet+special character":  
                    case "number+special character":
                    case "alphanumeric":
                        newTextbox.Behaviors.Add(new MaterialDataTypeValidation());
                        break;
                    case "email":
                        newTextbox.InputType = MaterialTextFieldInputType.Email;
                        newTextbox.Behaviors.Add(new MaterialEmailValidatorBehavior());
                        break;
                    case "numeric":
                        newTextbox.InputType = MaterialTextFieldInputType.Numeric;
                        newTextbox.Behaviors.Add(new MaterialNumberValidationBehavior());
                        break;
                }
                returnobj.Children.Add(newTextbox);
                returnobj.Children.Add(txtEncImg);
                // These appends happen only after everything above has succeeded. On an exception
                // the caller gets an empty layout and its lists are unchanged.
                txtCntl.Add(newTextbox);
                AllControl.Add(newTextbox);
                return returnobj;
            }
            catch (Exception)
            {
                return new StackLayout();
            }
        }

        /// <summary>
        /// The tapped label must share its parent layout with the text field, which is that
        /// layout's first child. Decrypting replaces the
        /// masked text with plain text and clears EncryptedText, so a second tap decrypts an empty
        /// string.
        /// </summary>
        private void EncryptTextTailTapGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                var currFrame = (((MaterialLabel)sender).Parent as StackLayout).Children[0] as ExtendedMaterialTextField;
                currFrame.Text = cryptographer.Decrypt(currFrame.EncryptedText);
                currFrame.EncryptedText = "";
                currFrame.InputType = MaterialTextFieldInputType.Default;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Returns a picker whose options are the "~"-separated Valid_Values, with the stored or
        /// default value selected. An empty Valid_Values gives a single empty option.
        /// </summary>
        public ExtendedPicker CreateDropdownControl(FieldDetails fDetails, ref List<ExtendedPicker> pickerCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values.ToString();
                var dropValues = fDetails.Valid_Values.Split('~');

                ExtendedPicker pickerElement = new ExtendedPicker
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                pickerElement.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                pickerElement.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                pickerElement.Title = !string.IsNullOrEmpty(fDetails.Tooltip.ToString()) ? fDetails.Tooltip.ToString() : "Choose an item";
                pickerElement.TableNo = fDetails.Table_No;
                pickerElement.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;
                // A value not among the options is appended so that it can still be shown
                // selected. For example, Valid_Values "A~B" with value "C" gives A, B, C with C
                // selected.
                if (strFieldValue.Length > 0 && !dropValues.Contains(strFieldValue))
                {
                    dropValues = dropValues.Concat(new[] { strFieldValue }).ToArray();
                }

                pickerElement.ItemsSource = dropValues;
                pickerElement.SelectedItem = strFieldValue;
                pickerCntl.Add(pickerElement);
                AllControl.Add(pickerElement);
                return pickerElement;
            }
            catch (Exception)
            {
                return new ExtendedPicker();
            }
        }

        /// <summary>
        /// Returns a switch that is on only when the stored or default value is "yes", ignoring
        /// case. Any other value, including "true", leaves it off.
        /// </summary>
        public ExtendedMaterialSwitch CreateCheckboxControl(FieldDetails fDetails, ref List<ExtendedMaterialSwitch> checkboxCntl, ref List<object> AllControl, 
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values.ToString();
                ExtendedMaterialSwitch returnobj = new ExtendedMaterialSwitch
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name
                };
                returnobj.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                returnobj.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                returnobj.HorizontalOptions = LayoutOptions.StartAndExpand;
                returnobj.VerticalOptions = LayoutOptions.CenterAndExpand;
                returnobj.IsActivated = strFieldValue.ToLower().Equals("yes");
                returnobj.TableNo = fDetails.Table_No;
                returnobj.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;
                checkboxCntl.Add(returnobj);
                AllControl.Add(returnobj);
                return returnobj;
            }
            catch (Exception)
            {
                return new ExtendedMaterialSwitch();
            }
        }

        /// <summary>
        /// Returns a button that opens a multi-choice dialog when clicked. Options go in
        /// CommandParameter and the current selection, as a "~"-joined string, goes in ClassId.
        /// </summary>
        public ExtendedButton CreateMultiCheckboxControl(FieldDetails fDetails, ref List<ExtendedButton> multiSelectPickerCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values.ToString();
                var selValues = strFieldValue.Split('~');
                ExtendedButton returnobj = new ExtendedButton
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name
                };
                // ClassId holds the "~"-joined selection that the mandatory check, the chooser and
                // the save read. It is the same value as the button text, default or stored.
                returnobj.ClassId = strFieldValue;
                // Value "a~b" shows "a,b". An empty value shows "Choose an Item". After the dialog
                // is used, items are shown separated by a comma and a space instead.
                returnobj.Text = selValues.Length > 0 && selValues[0].ToString().Length > 0 ? string.Join(",", selValues) : "Choose an Item";
                returnobj.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                returnobj.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                returnobj.TableNo = fDetails.Table_No;
                returnobj.Style = BtnStyle;
                returnobj.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;
                returnobj.FontFamily = (string)Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular");
                // Selected values missing from Valid_Values are appended to the options so the
                // dialog can show them as checked.
                var dropValues = fDetails.Valid_Values.Split('~');

                if (selValues != null)
                {
                    foreach (var val in selValues)
                    {
                        if (val.Length > 0 && !dropValues.Contains(val))
                        {
                            dropValues = dropValues.Concat(new[] { val }).ToArray();
                        }
                    }
                }
                // The handler casts CommandParameter back to List<string>, so it must stay a list
                // of strings.
                returnobj.CommandParameter = dropValues.ToList();
                returnobj.Clicked += BtnBindableCheckbox_Clicked;
                multiSelectPickerCntl.Add(returnobj);
                AllControl.Add(returnobj);
                return returnobj;
            }
            catch (Exception)
            {
                return new ExtendedButton();
            }
        }

        /// <summary>
        /// Opens the Material choice dialog with the button's options and current selection. It
        /// writes the chosen items back to ClassId and the caption in the order of the returned
        /// indexes. Exceptions are swallowed.
        /// </summary>
        private async void BtnBindableCheckbox_Clicked(object sender, EventArgs e)
        {
            try
            {
                var btn = (ExtendedButton)sender;
                int[] chosenItems;
                var BindableData = (List<string>)btn.CommandParameter;
                // An empty ClassId means nothing is selected. Splitting it would otherwise give
                // one empty item.
                List<string> selValues = btn.ClassId.Length > 0 ? btn.ClassId.Split('~').ToList() : new List<string>();
                var radioObject = commfns.GetSelectedIndexes(BindableData, selValues);
                
                // A null result becomes an empty array.
                chosenItems = await MaterialDialog.Instance.SelectChoicesAsync("Select an Item", BindableData, radioObject) ?? new int[0];
                // An empty selection changes nothing, so unchecking every item in the dialog
                // leaves the previous selection in place.
                if (chosenItems != null && chosenItems?.Length > 0)
                {
                    string delimited = "";
                    for (var j = 0; j < chosenItems.Length; j++)
                    {
                        delimited += (j == 0 ? "" : "~") + BindableData[chosenItems[j]].ToString();
                    }
                    btn.ClassId = delimited;
                    btn.Text = delimited.Replace("~", ", ");
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Returns a time picker shown as "hh:mm tt".
        /// </summary>
        public ExtendedTimePicker CreateTimePickerControl(FieldDetails fDetails, ref List<ExtendedTimePicker> timeCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                ExtendedTimePicker timePicker = new ExtendedTimePicker
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name
                };
                timePicker.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                timePicker.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                timePicker.Format = "hh:mm tt";
                timePicker.TableNo = fDetails.Table_No;
                timePicker.IsVisible = fDetails.Visible?.ToLower() == "2" ? false: true;
                // A formula wins over both the stored and the default value, so a field with
                // "#current time#" always opens at the current time. With no formula and no value,
                // the time stays unset.
                if (fDetails.Formula?.ToString().Length>0)
                    timePicker.NullableTime = commfns.StringToTimeSpan(GetDefaultValueFromFormula(fDetails.Formula,""));
                else if ((strValue ?? fDetails.Default_Values).Length > 0)
                    timePicker.NullableTime = commfns.StringToTimeSpan(strValue ?? fDetails.Default_Values);
                else
                    timePicker.NullableTime = null;
                timeCntl.Add(timePicker);
                AllControl.Add(timePicker);
                return timePicker;
            }
            catch (Exception)
            {
                return new ExtendedTimePicker();
            }
        }

        /// <summary>
        /// Returns the date picker, which is placed with a clear icon in a horizontal layout. That
        /// layout is reached through the picker's Parent, not through the return value. DateFormat
        /// is used both for display and for parsing values.
        /// </summary>
        public ExtendedDatePicker CreateDatePickerControl(FieldDetails fDetails, ref List<ExtendedDatePicker> dtPickerCntl, ref List<object> AllControl, string DateFormat,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values;
                StackLayout DateStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                ExtendedDatePicker datepicker = new ExtendedDatePicker
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name
                };
                datepicker.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                datepicker.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                datepicker.Placeholder = !string.IsNullOrEmpty(fDetails.Tooltip.ToString()) ? fDetails.Tooltip.ToString() : "Select Date";
                datepicker.Format = DateFormat;
                datepicker.TableNo = fDetails.Table_No;
                datepicker.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;
                datepicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                var returnobj = datepicker;

                // The clear icon follows the picker's enable and visibility rules. A tap on it
                // empties the picker through ClearTapped_Tapped.
                Label clsLabel = new Label
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"],
                    Text = "\uF00D",
                    IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes"),
                    FontSize = 22,
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var clearTg = new TapGestureRecognizer();
                clearTg.Tapped += ClearTapped_Tapped;
                clsLabel.GestureRecognizers.Add(clearTg);

                DateStackLayout.Children.Add(datepicker);
                DateStackLayout.Children.Add(clsLabel);

                try
                {
                    // The stored or default value is parsed in the invariant culture with
                    // DateFormat. Only when it is empty is a formula used, formatted with the same
                    // DateFormat so that "#today#" parses back. A value that does not parse leaves
                    // NullableDate as it was, because the error is swallowed.
                    returnobj.NullableDate = DateTime.ParseExact((strFieldValue.Length > 0 ? strFieldValue : (fDetails.Formula?.Length > 0 ? GetDefaultValueFromFormula(fDetails.Formula,DateFormat) : strFieldValue)), DateFormat, CultureInfo.InvariantCulture);
                }
                catch { }

                // The picker, not its layout, goes into the lists, so CheckmandatoryFields reads
                // its NullableDate.
                dtPickerCntl.Add(returnobj);
                AllControl.Add(returnobj);
                return returnobj;
            }
            catch (Exception)
            {
                return new ExtendedDatePicker();
            }
        }

        /// <summary>
        /// The tapped label must be in the same layout as the picker, which is that layout's first
        /// child. Setting NullableDate to null makes the mandatory check treat the date as empty.
        /// </summary>
        private void ClearTapped_Tapped(object sender, EventArgs e)
        {
            try
            {
                var dtPick = (((((Label)sender).Parent) as StackLayout).Children[0] as ExtendedDatePicker);
                dtPick.NullableDate = null;
                dtPick.Unfocus();
            }
            catch(Exception)
            {
                 
            }
        }

        /// <summary>
        /// Returns a radio group built from the "~"-separated Valid_Values.
        /// </summary>
        public BindableRadioGroup CreateRadioButtonControl(FieldDetails fDetails, ref List<BindableRadioGroup> radioCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                BindableRadioGroup radioElement = new BindableRadioGroup
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    FontSize = 18
                };
                radioElement.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                radioElement.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                radioElement.TableNo = fDetails.Table_No;
                radioElement.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;

                var dropValues = fDetails.Valid_Values.Split('~');
                // A stored value that is missing from the options is appended and selected, like
                // in the dropdown.
                if (strValue != null)
                {
                    if (strValue.Length > 0 && !dropValues.Contains(strValue))
                    {
                       dropValues = dropValues.Concat(new[] { strValue }).ToArray();
                    }
                    radioElement.ItemsSource = dropValues;
                    radioElement.SelectedIndex = Array.IndexOf(dropValues, strValue);
                }
                else
                {
                    // Without a stored value, only the first "~" part of Default_Values is looked
                    // up, and it is not appended. For example, options "Yes~No" with default
                    // "No~x" select index 1, while a default not in the options gives -1, which
                    // means nothing is selected.
                    var defaultValues = fDetails.Default_Values.Split('~');

                    radioElement.ItemsSource = dropValues;
                    radioElement.SelectedIndex = Array.IndexOf(dropValues, defaultValues[0]);
                }
                
                radioCntl.Add(radioElement);
                AllControl.Add(radioElement);
                return radioElement;
            }
            catch (Exception)
            {
                return new BindableRadioGroup();
            }
        }

        /// <summary>
        /// Returns a growing, bordered multi-line editor filled with the stored or default value.
        /// </summary>
        public ExtendedEditor CreateMultilineTextboxControl(FieldDetails fDetails, ref List<ExtendedEditor> editorCntl, ref List<object> AllControl,
            bool? isEditable = null, string strValue = null)
        {
            try
            {
                var strFieldValue = strValue != null ? strValue : fDetails.Default_Values.ToString();
                ExtendedEditor editor = new ExtendedEditor
                {
                    BorderColor = Color.Gray,
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PlaceholderColor = Material.GetResource<Color>("Material.Color.Secondary"),
                    BackgroundColor = Material.GetResource<Color>("Material.Color.OnPrimary"),
                    Text = strFieldValue
                };
                editor.IsEnabled = isEditable ?? !fDetails.Is_Enable.ToLower().Equals("yes");
                editor.IsRequired = fDetails.Mandatory.ToLower().Equals("yes");
                editor.TableNo = fDetails.Table_No;
                editor.Visual = VisualMarker.Material;
                editor.Placeholder = "";
                editor.IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true;
                editor.AutoSize = EditorAutoSizeOption.TextChanges;

                // A length limit is added only when Max_Length is set. A non-numeric Max_Length
                // throws, and a blank editor is returned.
                if (!string.IsNullOrEmpty(fDetails.Max_Length.ToString()))
                {
                    var maxLengthValidate = new MaxLengthTxtEditorValidatorBehavior
                    {
                        MaxLength = Convert.ToInt32(fDetails.Max_Length)
                    };
                    editor.Behaviors.Add(maxLengthValidate);
                }
                editorCntl.Add(editor);
                AllControl.Add(editor);
                return editor;
            }
            catch (Exception)
            {
                return new ExtendedEditor();
            }
        }

        /// <summary>
        /// Returns a horizontal layout holding a URL editor followed by an internet icon that opens
        /// the editor's text. Only the editor is added to txtCntl and AllControl.
        /// </summary>
        public StackLayout CreateURLControl(FieldDetails fDetails, string strValue, ref List<ExtendedEditor> txtCntl, ref List<object> AllControl)
        {
            try
            {
                StackLayout URLStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true
                };
                // There is no isEditable override here: Is_Enable alone sets IsEnabled.
                ExtendedEditor uRLVal = new ExtendedEditor
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderColor = Color.Gray,
                    IsEnabled = !fDetails.Is_Enable.ToLower().Equals("yes"),
                    IsRequired = fDetails.Mandatory.ToLower().Equals("yes"),
                    TableNo = fDetails.Table_No,
                    Text = strValue,
                    AutoSize = EditorAutoSizeOption.TextChanges,
                    WidthRequest = 200,
                    MinimumHeightRequest = 100,
                    Visual = VisualMarker.Material,
                    Placeholder = "",
                    PlaceholderColor = Material.GetResource<Color>("Material.Color.Secondary"),
                    BackgroundColor = Material.GetResource<Color>("Material.Color.OnPrimary"),
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true
                };
                
                uRLVal.Behaviors.Add(new URLValidationBehavior());
                // The initial URL is validated now, so a stored bad URL already counts as invalid
                // for CheckmandatoryFields.
                uRLVal.IsValid = commfns.ValidateURL(strValue);
                txtCntl.Add(uRLVal);
                AllControl.Add(uRLVal);
                ImageButton errIcon = new ImageButton
                {
                    Source = "ic_internet.png",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Start,
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true
                };
                ImageButton returnobj = errIcon;
                // The handler finds the editor as the first child of the icon's parent layout, so
                // the add order below must be kept.
                returnobj.Clicked += TxtURL_RightImageClicked;

                URLStackLayout.Children.Add(uRLVal);
                URLStackLayout.Children.Add(returnobj);

                return URLStackLayout;
            }
            catch (Exception)
            {
                return new StackLayout();
            }
        }

        /// <summary>
        /// Opens the editor's text with the platform launcher. Empty or malformed text makes the
        /// Uri constructor throw, and the error is swallowed, so the tap does nothing.
        /// </summary>
        private void TxtURL_RightImageClicked(object sender, EventArgs e)
        {
            try
            {
                Launcher.OpenAsync(new Uri(((((sender as ImageButton).Parent) as StackLayout).Children[0] as ExtendedEditor).Text));
            }
            catch(Exception)
            {
                 
            }
        }
    }
}
