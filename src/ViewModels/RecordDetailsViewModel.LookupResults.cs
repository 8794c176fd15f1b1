/*
 * Pushes lookup results and web-API bindings onto the form's controls. FnlookupIntermediate takes
 * a JSON result with "Table" and "Table1" arrays and, for each named field, swaps the choices of
 * picker or multi-select button controls and sets their value, keeping the previous value when
 * none is given. DateValidation bounds one date picker by another picker's date or by today, and
 * clears a date that falls outside the new bound. BindWebAPI reads the web-API definitions from
 * FieldDetails and either calls each one at once or hooks it to change events on the controls it
 * lists. All three work on the AllSectionControls and AllTblControls collections and swallow any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region Others

        /// <summary>
        /// Entries in "Table" update single controls in AllSectionControls; entries in "Table1"
        /// update table controls, either every row or only the row of fromCntl. fromCntl may be
        /// null, in which case the row-specific branch does nothing.
        /// </summary>
        public void FnlookupIntermediate(JObject data, object fromCntl)
        {
            try
            {
                // If either key is missing, Count() on the null token throws before any control
                // changes, and the empty catch ends the method.
                JToken inputfields = data["Table"];
                JToken processfields = data["Table1"];
                if (inputfields.Count() > 0)
                {
                    for (var i = 0; i < inputfields.Count(); i++)
                    {
                        // Entries with an empty Field are skipped. The Field_Type text is compared
                        // in lower case, so "DropDownList" and "dropdownlist" match the same case.
                        if (inputfields[i]["Field"].ToString() != "")
                        {
                            string controlType = inputfields[i]["Field_Type"].ToString();
                            string oldValue = "";
                            // Only section controls are searched here, and a null result skips the
                            // entry.
                            var control = cflowfns.FindElementByField(inputfields[i]["Field"].ToString(), AllSectionControls);
                            if (control != null)
                            {
                                switch (controlType.ToLower())
                                {
                                    case "dropdownlist":
                                        // The cast throws if the found control is not an
                                        // ExtendedPicker. The outer catch then stops processing of
                                        // all remaining entries in both tables.
                                        var ccntl = (CustomControls.ExtendedPicker)control;
                                        // The current selection text is read before ItemsSource is
                                        // replaced, so it can be reselected when the entry carries
                                        // no Value.
                                        if (ccntl.SelectedIndex >= 0)
                                        {
                                            oldValue = ccntl.Items[ccntl.SelectedIndex];
                                        }
                                        if (inputfields[i]["Valid_Values"].ToString() != "")
                                        {
                                            // For example, Valid_Values "A~B~C" gives the items A,
                                            // B and C. An empty Valid_Values keeps the existing
                                            // items.
                                            var validvalues = inputfields[i]["Valid_Values"].ToString().Split('~');
                                            ccntl.ItemsSource = validvalues;
                                        }
                                        // Traced: the items become A, B, C, Value is "" and the
                                        // old selection was "B", so "B" is selected again. A Value
                                        // of "C" would select "C" instead.
                                        ccntl.SelectedItem = !string.IsNullOrEmpty((inputfields[i]["Value"]).ToString())
                                                    ? (inputfields[i]["Value"]).ToString() : oldValue;
                                        break;
                                    case "ms-dropdownlist":
                                        // A multi-select control is an ExtendedButton: its choices
                                        // travel as a List<string> in CommandParameter and its
                                        // displayed value is Text.
                                        var bcntl = (CustomControls.ExtendedButton)control;
                                        oldValue = bcntl.Text;
                                        if (inputfields[i]["Valid_Values"].ToString() != "")
                                        {
                                            var validvalues = inputfields[i]["Valid_Values"].ToString().Split('~');
                                            bcntl.CommandParameter = validvalues.ToList();
                                        }
                                        bcntl.Text = !string.IsNullOrEmpty((inputfields[i]["Value"]).ToString())
                                                ? (inputfields[i]["Value"]).ToString() : oldValue;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                if (processfields.Count() > 0)
                {
                    for (var i = 0; i < processfields.Count(); i++)
                    {
                        // The flag is recomputed for each entry, but it depends only on fromCntl.
                        // It is true when fromCntl's field maps to a table index, and only then is
                        // the update limited to fromCntl's row.
                        var isssamequeueserialnumber = false;
                        if (fromCntl != null)
                        {
                            // FieldName is read by reflection, so fromCntl can be any control type
                            // that exposes that property. A type without it yields a null
                            // PropertyInfo, and the resulting exception is swallowed by the outer
                            // catch.
                            string fromControlFieldName = fromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(fromCntl, null).ToString();
                            if (commfns.GetTableIndexFromFieldName(fromControlFieldName) != -1)
                            {
                                 isssamequeueserialnumber=true;
                            }
                            else
                            {
                                isssamequeueserialnumber = false;
                            }
                        }
                        if (processfields[i]["Field"].ToString() != "")
                        {
                            string controlType = processfields[i]["Field_Type"].ToString();
                            string oldValue = "";
                            // The table index decides which table's controls the OTM lookups
                            // search. The same value is passed to both the all-rows branch and the
                            // single-row branch.
                            var tableIndex = commfns.GetTableIndexFromFieldName(processfields[i]["Field"].ToString());
                            switch (controlType.ToLower())
                            {
                                case "dropdownlist":
                                    if (isssamequeueserialnumber == false)
                                    {
                                        // Not triggered from a table row, so every matching
                                        // control across the table's rows gets the new items and
                                        // value.
                                        var allcontrol = cflowfns.FindAllElementByFieldInOTM(processfields[i]["Field"].ToString(), tableIndex, AllTblControls, AllSectionControls);
                                        if (allcontrol.Count > 0)
                                        {
                                            for (var j = 0; j < allcontrol.Count; j++)
                                            {
                                                var ccntl = (CustomControls.ExtendedPicker)allcontrol[j];
                                                // oldValue is reset per control, so a row with no
                                                // selection falls back to "" rather than to the
                                                // previous row's selection.
                                                oldValue = "";
                                                if (ccntl.SelectedIndex >= 0)
                                                {
                                                    oldValue = ccntl.Items[ccntl.SelectedIndex];
                                                }
                                                if (processfields[i]["Valid_Values"].ToString() != "")
                                                {
                                                    var validvalues = processfields[i]["Valid_Values"].ToString().Split('~');
                                                    ccntl.ItemsSource = validvalues;
                                                }
                                                ccntl.SelectedItem = !string.IsNullOrEmpty((processfields[i]["Value"]).ToString()) ? (processfields[i]["Value"]).ToString() : oldValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (fromCntl != null)
                                        {
                                            // Locates fromCntl's row, so that only the control in
                                            // the same row as the triggering control is refreshed.
                                            var fromCntlRowIndex = cflowfns.FindRowIndexByControl(fromCntl, AllTblControls);
                                            // No null check precedes the use of ccntl. A missing
                                            // control throws, and the outer catch ends the method.
                                            var ccntl = (CustomControls.ExtendedPicker)cflowfns.FindElementByFieldInOTM(processfields[i]["Field"].ToString(), tableIndex, fromCntlRowIndex, AllTblControls, AllSectionControls);

                                            if (ccntl.SelectedIndex >= 0)
                                            {
                                                oldValue = ccntl.Items[ccntl.SelectedIndex];
                                            }
                                            if (processfields[i]["Valid_Values"].ToString() != "")
                                            {
                                                var validvalues = processfields[i]["Valid_Values"].ToString().Split('~');
                                                ccntl.ItemsSource = validvalues;
                                            }
                                            ccntl.SelectedItem = !string.IsNullOrEmpty((processfields[i]["Value"]).ToString()) ? (processfields[i]["Value"]).ToString() : oldValue;

                                        }
                                    }
                                  
                                    break;
                                case "ms-dropdownlist":
                                    if (isssamequeueserialnumber == false)
                                    {
                                        var allcontrolmore = cflowfns.FindAllElementByFieldInOTM(processfields[i]["Field"].ToString(), tableIndex, AllTblControls, AllSectionControls);
                                        if (allcontrolmore.Count > 0)
                                        {
                                            for (var j = 0; j < allcontrolmore.Count; j++)
                                            {
                                                var rb = (CustomControls.ExtendedButton)allcontrolmore[j];
                                                oldValue = rb.Text;
                                                if (processfields[i]["Valid_Values"].ToString() != "")
                                                {
                                                    var validvalues = processfields[i]["Valid_Values"].ToString().Split('~');
                                                    rb.CommandParameter = validvalues.ToList();
                                                }
                                                // Same rule as the picker path: a non-empty Value
                                                // replaces Text, otherwise the earlier Text is
                                                // written back.
                                                if (processfields[i]["Value"].ToString() != "")
                                                {
                                                    rb.Text = processfields[i]["Value"].ToString();
                                                }
                                                else
                                                {
                                                    rb.Text = oldValue;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (fromCntl != null)
                                        {
                                            var fromCntlRowIndex = cflowfns.FindRowIndexByControl(fromCntl, AllTblControls);
                                            // Same single-row lookup as the picker case, cast to
                                            // ExtendedButton.
                                            var rb = (CustomControls.ExtendedButton)cflowfns.FindElementByFieldInOTM(processfields[i]["Field"].ToString(), tableIndex, fromCntlRowIndex, AllTblControls, AllSectionControls);

                                            oldValue = rb.Text;
                                            if (processfields[i]["Valid_Values"].ToString() != "")
                                            {
                                                var validvalues = processfields[i]["Valid_Values"].ToString().Split('~');
                                                rb.CommandParameter = validvalues.ToList();
                                            }
                                            rb.Text = ((processfields[i]["Value"]).ToString() != "") ? (processfields[i]["Value"]).ToString() : oldValue;
                                        }
                                    }                                       
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex){
            }


        }

        /// <summary>
        /// Constrains the picker for strFieldName relative to a reference date. The reference is
        /// today when strValidationFieldName is "today", otherwise the date in the
        /// strValidationFieldName picker. strOperator must be one of "&lt;=", "&gt;=", "&lt;" or
        /// "&gt;"; any other value leaves the picker unchanged.
        /// </summary>
        public void DateValidation(string strFieldName, string strValidationFieldName, string strOperator)
        {
            try
            {
                // Both controls are looked up before the "today" check. A non-date-picker control
                // makes the cast throw, and the empty catch swallows it.
                var fromControl = (CustomControls.ExtendedDatePicker)cflowfns.FindElementByField(strValidationFieldName, AllSectionControls);
                var eReceiptDate = (CustomControls.ExtendedDatePicker)cflowfns.FindElementByField(strFieldName, AllSectionControls);
                string strfrmDate = "";
                string streReceiptDate = "";
               
                // Compared case-insensitively, so "Today" also selects the current date.
                if (strValidationFieldName.ToLower() == "today")
                {
                    strfrmDate = DateTime.Now.Date.ToString(DateFormat);
                }
                else if (fromControl.NullableDate != null)
                {
                    // Only the text before the first space is parsed, which drops any time part.
                    // Reformatting it through DateFormat lets the later ParseExact calls compare
                    // whole days.
                    strfrmDate = DateTime.Parse(fromControl.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
                }

                // An empty reference, meaning the other picker has no date, leaves the bounds and
                // the value untouched.
                if (strfrmDate.Length > 0)
                {
                    if (eReceiptDate.NullableDate != null)
                    {
                        streReceiptDate = DateTime.Parse(eReceiptDate.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
                    }

                    // Each operator sets one bound and clears a current value that breaks it. For
                    // example, with "<=" and a reference of the 10th, MaximumDate becomes the
                    // 10th, and a picked date of the 12th is cleared.
                    switch (strOperator)
                    {
                        case "<=":
                            eReceiptDate.MaximumDate = DateTime.ParseExact(strfrmDate, DateFormat, null);
                            if (streReceiptDate.Length > 0)
                            {
                                if (DateTime.ParseExact(strfrmDate, DateFormat, null) < DateTime.ParseExact(streReceiptDate, DateFormat, null))
                                {
                                    eReceiptDate.NullableDate = null;
                                }
                            }
                            break;
                        case ">=":
                            eReceiptDate.MinimumDate = DateTime.ParseExact(strfrmDate, DateFormat, null);
                            if (streReceiptDate.Length > 0)
                            {
                                if (DateTime.ParseExact(strfrmDate, DateFormat, null) > DateTime.ParseExact(streReceiptDate, DateFormat, null))
                                {
                                    eReceiptDate.NullableDate = null;
                                }
                            }
                            break;
                        case "<":
                            // Strict "<" excludes the reference day itself. A reference of the
                            // 10th gives a MaximumDate of the 9th, and a picked date of the 10th
                            // or later is cleared.
                            eReceiptDate.MaximumDate = DateTime.ParseExact(strfrmDate, DateFormat, null).AddDays(-1);
                            if (streReceiptDate.Length > 0)
                            {
                                if (DateTime.ParseExact(strfrmDate, DateFormat, null) <= DateTime.ParseExact(streReceiptDate, DateFormat, null))
                                {
                                    eReceiptDate.NullableDate = null;
                                }
                            }
                            break;
                        case ">":
                            // Strict ">" mirrors this. A reference of the 10th gives a MinimumDate
                            // of the 11th, and a picked date of the 10th or earlier is cleared.
                            eReceiptDate.MinimumDate = DateTime.ParseExact(strfrmDate, DateFormat, null).AddDays(+1);
                            if (streReceiptDate.Length > 0)
                            {
                                if (DateTime.ParseExact(strfrmDate, DateFormat, null) >= DateTime.ParseExact(streReceiptDate, DateFormat, null))
                                {
                                    eReceiptDate.NullableDate = null;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { }
        }

        private void BindWebAPI()
        {
            try
            {
                // IsBusy is set back to false at the end of the method and in the catch block, so
                // an exception does not leave it set.
                IsBusy = true;
                // FieldDetails is turned into a string and parsed again, giving a JObject whose
                // tables are looked up by key name.
                JObject fieldData = JObject.Parse(((dynamic)FieldDetails).ToString());
                var APICnt = fieldData["Table1"].Count();
                // The web-API table key is derived from the number of Table1 entries. For example,
                // 3 entries give 2 + 3 + 13 = 18, so the key is "Table18".
                var APItables = "Table" + (2 + APICnt + 13);
                var lvAPIdata = fieldData[APItables];
                var listAPI = new List<Models.WebAPIFields>();

                // Null JSON values are skipped during deserialisation, so those properties keep
                // their model defaults.
                listAPI = JsonConvert.DeserializeObject<List<Models.WebAPIFields>>(lvAPIdata.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (listAPI.Count > 0)
                {
                    foreach (var APIitem in listAPI)
                    {
                        // A true Form_Load calls the API once, immediately. Any other value binds
                        // the API to change events on the listed fields instead. A null Form_Load
                        // throws here, and the catch ends the binding for all remaining items.
                        if (APIitem.Form_Load.ToLower() == "true")
                        {
                            WebAPICaller(APIitem);
                        }
                        else
                        {
                            // Field holds a comma-separated list of field names, and each one is
                            // bound separately to the same API item.
                            string[] arrfields = APIitem?.Field?.Split(',');
                            for (int a = 0; a < arrfields.Length; a++)
                            {
                                List<object> arrCntl = new List<object>();
                                var tableIndex = commfns.GetTableIndexFromFieldName(arrfields[a]);
                                // An index of -1 means the name is looked up as one section
                                // control. Otherwise every matching control across the table's
                                // rows is collected.
                                if (tableIndex == -1)
                                {
                                    arrCntl.Add(cflowfns.FindElementByField(arrfields[a], AllSectionControls));
                                }
                                else
                                {
                                    arrCntl = cflowfns.FindAllElementByFieldInOTM(arrfields[a], tableIndex, AllTblControls, AllSectionControls);
                                }
                                for (int t = 0; t < arrCntl.Count; t++)
                                {
                                    var control = arrCntl[t];
                                    // Field names with no matching control are skipped.
                                    if (control == null)
                                    {
                                        continue;
                                    }
                                    // FromCntl is overwritten for each control, so after the loop
                                    // it holds the last control bound. The handlers all share this
                                    // one APIitem.
                                    APIitem.FromCntl = control;
                                    // The handler is chosen by the control's runtime type name in
                                    // lower case. A type not listed here gets no handler.
                                    switch (control.GetType().Name.ToString().ToLower())
                                    {
                                        case "extendedmateriallabel":
                                            CustomControls.ExtendedMaterialLabel mlcntl = (CustomControls.ExtendedMaterialLabel)control;
                                            // Labels call the API directly whenever their Text
                                            // property changes. Each call to BindWebAPI adds
                                            // another subscription, and nothing in this method
                                            // removes them.
                                            mlcntl.PropertyChanged += (sender, e) =>
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                {
                                                    WebAPICaller(APIitem);
                                                }
                                            };
                                            break;
                                        case "extendedmaterialtextfield":
                                            CustomControls.ExtendedMaterialTextField etcntl = (CustomControls.ExtendedMaterialTextField)control;
                                            etcntl.TextUpdated += (s, ev) =>
                                            {
                                                // TextUpdated passes the sender to APIHandler, so
                                                // the handler sees the control that changed,
                                                // whatever FromCntl holds at that moment.
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            CustomControls.ExtendedEditor ecntl = (CustomControls.ExtendedEditor)control;
                                            ecntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;

                                        case "extendedbutton":
                                            CustomControls.ExtendedButton cntl = (CustomControls.ExtendedButton)control;
                                            // Buttons get both hooks: TextUpdated goes through
                                            // APIHandler, and a Text property change calls
                                            // WebAPICaller directly.
                                            cntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            cntl.PropertyChanged += (sender, e) =>
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                {
                                                    WebAPICaller(APIitem);
                                                }
                                            };
                                            break;
                                        case "extendeddatepicker":
                                            CustomControls.ExtendedDatePicker edntl = (CustomControls.ExtendedDatePicker)control;
                                            edntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            CustomControls.ExtendedTimePicker ettcntl = (CustomControls.ExtendedTimePicker)control;
                                            ettcntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                        case "extendedpicker":
                                            CustomControls.ExtendedPicker acntl = (CustomControls.ExtendedPicker)control;
                                            acntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            CustomControls.ExtendedMaterialSwitch amscntl = (CustomControls.ExtendedMaterialSwitch)control;
                                            amscntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                        case "bindableradiogroup":
                                            CustomControls.RadioButton.BindableRadioGroup brgcntl = (CustomControls.RadioButton.BindableRadioGroup)control;
                                            brgcntl.TextUpdated += (s, ev) =>
                                            {
                                                APIHandler(APIitem, s);
                                            };
                                            break;
                                    }

                                }

                            }
                        }
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
        #endregion

      
    }
}
