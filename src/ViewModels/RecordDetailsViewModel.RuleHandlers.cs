/*
 * Runs form rules on the record details screen. Most public handlers store the control that raised
 * the event in param.FromCntl and hand the rule to the UI thread. ConcadinationOperation builds a
 * string from literal parts and from other controls' values, with optional substring cuts, and
 * writes it into an output control; when the rule's conditions fail, it clears that output
 * instead. WebAPICaller gathers input control values into a key:value list and fills ##name##
 * placeholders in the URL. It then calls an external service and writes each returned field/value
 * pair back into the matching control. Controls are found by field name through commfns and
 * cflowfns in the shared AllTblControls and AllSectionControls collections, and a table index of
 * -1 means the field is outside any table.
 */
using ZalriTix.Constants;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Models;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using TEditor;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ZalriTix.Helpers.WelbevikFunctions;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the sending control in param.FromCntl and queues the concatenation rule on the UI
        /// thread. The method has no await, so its task finishes once the work is handed off rather
        /// than tracking it.
        /// </summary>
        public async Task ConcadinationHandler(MathOperationsParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                ConcadinationOperation(param);
            });
        }

        /// <summary>
        /// Same pattern as the other handlers, but the UI-thread callback is async so it can await
        /// MathOperations. This method returns without waiting for the calculation.
        /// </summary>
        public void MathOpeartionHandler(MathOperationsParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                param.FromCntl = s;
                await MathOperations(param);
            });
        }

        /// <summary>
        /// Records the firing control so the time rule can resolve table rows relative to it, then
        /// runs the rule on the UI thread.
        /// </summary>
        public void TimeCalculationHandler(MathOperationsParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                TimeCalculation(param);
            });
        }

        /// <summary>
        /// Records the firing control so the date rule can resolve table rows relative to it, then
        /// runs the rule on the UI thread.
        /// </summary>
        public void DateCalculationHandler(MathOperationsParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                DateCalculation(param);
            });
        }

        /// <summary>
        /// Hands the web API rule to the UI thread. WebAPICaller is async void, so neither this
        /// handler nor the callback waits for the HTTP call or sees its errors.
        /// </summary>
        public void APIHandler(WebAPIFields param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                WebAPICaller(param);
            });
        }


        /// <summary>
        /// Unlike the other handlers, this one runs FooterCalculation directly on the calling
        /// thread and has no sending control to record.
        /// </summary>
        public void FooterHandler(string strFieldName, string strFooter, string strAlternateFooter)
        {
            FooterCalculation(strFieldName, strFooter, strAlternateFooter);
        }


        /// <summary>
        /// The conditional handlers share one pattern: the control that fired becomes
        /// param.FromCntl, and the rule runs on the UI thread, where Xamarin.Forms controls may be
        /// changed.
        /// </summary>
        public void ConditionMandatoryHandler(ConditionalOperationParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                ConditionMandatory(param);
            });
        }


        public void ConditionInvisibleHandler(ConditionalOperationParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                ConditionInvisible(param);
            });
        }


        public void ConditionReadonlyHandler(ConditionalOperationParams param, object s)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                param.FromCntl = s;
                ConditionReadonly(param);
            });
        }

        /// <summary>
        /// Evaluates one concatenation rule. The comma lists in param are parallel by position:
        /// StrField holds either literal text or a field name, and StrType marks literals with "1".
        /// Values are read into FArr, joined with optional substring cuts, and written to the
        /// output control with StrTriggerIndex stamped on it. A later failing condition then clears
        /// only output that this rule produced.
        /// </summary>
        public void ConcadinationOperation(MathOperationsParams param)
        {
            try
            {
                // Stays 0 unless a source field lives in a table; the last table row found is then
                // reused when locating a table output control.
                var rowIndex = 0;
                // Holds control types only for the non-literal entries, so it is shorter than strF
                // whenever literals are present; see the i - ot index below.
                string[] arrF_Type = param.StrField_Type.Split(',');
                string[] strF = param.StrField.Split(',');
                var FArr = new string[strF.Length];
                string[] arrT = param.StrType.Split(',');
                // The bracket lists are only passed through to the condition evaluator.
                string[] arrOB = param.StrOpenBrackets.Split(',');
                string[] arrCB = param.StrCloseBrackets.Split(',');

                // Counts the literal entries seen so far, to map a position in strF to its
                // position in arrF_Type.
                int ot = 0;
                #region Conditions
                var cflag = true;
                // Left null unless the conditions pass; null is what later selects the
                // clear-output branch instead of the write branch.
                string strResult = null;
                var ThisContlName = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                // Conditions are checked only when the joined condition-field text is non-empty;
                // otherwise cflag stays true and the rule always applies.
                if (string.Join(",", param.StrCField).Length > 0)
                {
                    cflag = this.ConditionMathCalculation(param.FromCntl, param.StrOutputFieldName, param.StrCField,
                                           param.StrCFieldType, param.StrCOperator, param.StrCValue,
                                           param.StrCConjunction, param.StrCDataType, arrOB, arrCB);
                }
                #endregion

                if (cflag)
                {
                    if (param.FromCntl != null && (commfns.GetTableIndexFromFieldName(param.StrOutputFieldName) != -1))
                    {
                        var otmName = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                        var tblIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);

                        if (tblIndex == -1)
                        {
                            for (int i = 0; i < strF.Length; i++)
                            {
                                if (arrT[i].ToString() != "1")
                                {
                                    if (commfns.GetTableIndexFromFieldName(strF[i]) != -1)
                                    {
                                        var conCntlObjs = this.cflowfns.FindAllElementByFieldInOTM(strF[i], tblIndex, AllTblControls, AllSectionControls);
                                        for (int j = 0; j < conCntlObjs.Count; j++)
                                        {
                                            MathOperationsParams parameters = param;
                                            parameters.FromCntl = conCntlObjs[j];
                                            ConcadinationOperation(parameters);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Fills FArr position by position. Literals are copied as they are, and field
                    // entries are read from the matching control. Controls that yield no value
                    // leave their slot null.
                    for (int i = 0; i < strF.Length; i++)
                    {
                        if (arrT[i].ToString() == "1")
                        {
                            FArr[i] = strF[i].ToString();
                            ot++;
                        }
                        else
                        {
                            // A field inside a table is looked up in the same row as the control
                            // that fired, so each row computes from its own values. Other fields
                            // are looked up among the section controls.
                            var tblIndex = commfns.GetTableIndexFromFieldName(strF[i]);
                            var cntlObj = new object();
                            if (tblIndex != -1)
                            {
                                rowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                cntlObj = cflowfns.FindElementByFieldInOTM(strF[i], tblIndex, rowIndex, AllTblControls, AllSectionControls);
                            }
                            else
                                cntlObj = cflowfns.FindElementByField(strF[i], AllSectionControls);

                            // Example: with StrType "1,0,1,0" and StrField_Type
                            // "TextBox,DropDownList", at i=1 ot is 1, giving type index 0
                            // (TextBox). At i=3 ot is 2, giving type index 1 (DropDownList).
                            switch (arrF_Type[i - ot].ToString())
                            {
                                case nameof(WelbevikControlTypes.Hidden):
                                case nameof(WelbevikControlTypes.TextBox):
                                    {
                                        // Hidden and TextBox entries can be backed by date or time
                                        // pickers, so the runtime class decides how the value is
                                        // read.
                                        var ctype = cntlObj.GetType().Name.ToString();
                                        if (ctype.ToLower() == nameof(ControlName.ExtendedDatePicker).ToLower())
                                        {
                                            string strDate = "";
                                            var edt = (ExtendedDatePicker)cntlObj;

                                            // Keeps the text before the first space of the date's
                                            // string form, reparses it and reformats it with
                                            // DateFormat, the same format used when dates are
                                            // written back below.
                                            if (edt.NullableDate != null)
                                                strDate = DateTime.Parse(edt.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
                                            FArr[i] = strDate;
                                        }
                                        else if (ctype.ToLower() == nameof(ControlName.ExtendedTimePicker).ToLower())
                                        {
                                            FArr[i] = ((ExtendedTimePicker)cntlObj).NullableTime.ToString();
                                        }
                                        else
                                        {
                                            // Any other control class is treated as an
                                            // ExtendedMaterialTextField.
                                            FArr[i] = ((ExtendedMaterialTextField)cntlObj)?.Text;
                                        }
                                        break;
                                    }
                                case nameof(WelbevikControlTypes.DropDownList):
                                    {
                                        var edp = (ExtendedPicker)cntlObj;
                                        // With no selection the slot stays null and is skipped
                                        // when joining.
                                        if (edp.SelectedIndex > -1)
                                        {
                                            FArr[i] = edp.Items[edp.SelectedIndex];
                                        }
                                        break;
                                    }
                                case nameof(WelbevikControlTypes.URL):
                                    {
                                        FArr[i] = ((ExtendedEditor)cntlObj)?.Text;
                                        break;
                                    }
                            }
                        }
                    }


                    // Joins FArr in order. For field entries, StrSubstringList picks the cut:
                    // empty means the whole value, "ending" means a cut measured from the end, and
                    // any other value, null included, means a cut from StrFromList to StrToList.
                    for (int i = 0; i < FArr.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(FArr[i]))
                        {
                            if (arrT[i].ToString() == "1")
                            {
                                strResult = strResult + FArr[i];
                            }
                            else if (param.StrSubstringList[i] == "")
                            {
                                strResult = strResult + FArr[i];
                            }
                            else if (param.StrSubstringList[i] != "ending")
                            {
                                // StrFromList is 1-based, so "0" and "1" both start at index 0.
                                // Example: from "3" and to "5" call Slice(value, 2, 5).
                                if (param.StrFromList[i] == "0")
                                {
                                    strResult = strResult + commfns.Slice(FArr[i], Convert.ToInt32(param.StrFromList[i]), Convert.ToInt32(param.StrToList[i]));
                                }
                                else
                                {
                                    strResult = strResult + commfns.Slice(FArr[i], Convert.ToInt32(param.StrFromList[i]) - 1, Convert.ToInt32(param.StrToList[i]));
                                }
                            }
                            else if (param.StrSubstringList[i] != null)
                            {
                                // Example: value "ABCDEF" with StrToList "2" calls Slice(value, 4,
                                // 6), counting back from the end.
                                strResult = strResult + commfns.Slice(FArr[i], FArr[i].Length - Convert.ToInt32(param.StrToList[i]), FArr[i].Length);
                            }
                            else
                            {
                                strResult = strResult + FArr[i];
                            }
                        }
                        else
                        {
                            // An empty piece still makes strResult non-null. Once the conditions
                            // pass, the output is therefore always written, even as an empty
                            // string, rather than going to the clear branch.
                            strResult = strResult ?? "";
                        }
                    }

                }

                // Write branch. The output control is found using the rowIndex from the source
                // lookup, or 0 when no source field sat in a table. Its class is chosen by
                // StrOutputFieldType and StrOutputDatatype, and StrTriggerIndex is stored on it.
                if (strResult != null)
                {
                    var tblIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                    var cntlObj = new object();
                    if (tblIndex != -1)
                    {
                        cntlObj = cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, tblIndex, rowIndex, AllTblControls, AllSectionControls);
                    }
                    else
                        cntlObj = cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);

                    // A multiline output is always an ExtendedEditor, whatever the data type.
                    if (param.StrOutputFieldType.ToLower() == nameof(WelbevikControlTypes.TextBoxMultiline).ToLower())
                    {
                        var vm = (ExtendedEditor)cntlObj;
                        vm.Text = strResult;
                        vm.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                    }
                    else
                    {
                        switch (param.StrOutputDatatype.ToLower())
                        {
                            case "date":
                                {
                                    var vm = (ExtendedDatePicker)cntlObj;
                                    // Non-empty text must match DateFormat exactly; with a null
                                    // provider, ParseExact uses the current culture. An empty
                                    // result clears the date instead.
                                    if (strResult.Length > 0)
                                        vm.Date = DateTime.ParseExact(strResult, DateFormat, null);
                                    else
                                        vm.NullableDate = null;

                                    vm.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                                    break;
                                }
                            case "time":
                                {
                                    var vm = (ExtendedTimePicker)cntlObj;
                                    // An empty result leaves the existing time untouched, though
                                    // the trigger index is still stamped.
                                    if (strResult.Length > 0)
                                        vm.NullableTime = commfns.StringToTimeSpan(strResult);

                                    vm.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                                    break;
                                }
                            default:
                                {
                                    var vm = (ExtendedMaterialTextField)cntlObj;
                                    vm.Text = strResult;
                                    vm.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    // Clear branch, reached when the conditions fail. The output is emptied only
                    // if its ValueChangeTriggeredIndex still equals this rule's StrTriggerIndex,
                    // so values stamped by a different rule are kept.
                    var tblIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);

                    // The row comes straight from the firing control here, because the source loop
                    // did not run.
                    rowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                    var cntlObj = new object();
                    if (tblIndex != -1)
                    {
                        cntlObj = cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, tblIndex, rowIndex, AllTblControls, AllSectionControls);
                    }
                    else
                        cntlObj = cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);

                    if (param.StrOutputFieldType.ToLower() == nameof(WelbevikControlTypes.TextBoxMultiline).ToLower())
                    {
                        var vm = (ExtendedEditor)cntlObj;
                        if (vm.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            vm.Text = "";
                    }
                    else
                    {
                        switch (param.StrOutputDatatype.ToLower())
                        {
                            case "date":
                                {
                                    var vm = (ExtendedDatePicker)cntlObj;
                                    if (vm.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                                        vm.NullableDate = null;
                                    break;
                                }
                            case "time":
                                {
                                    var vm = (ExtendedTimePicker)cntlObj;
                                    // The time is reset by converting an empty string with
                                    // StringToTimeSpan.
                                    if (vm.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                                        vm.NullableTime = commfns.StringToTimeSpan("");
                                    break;
                                }
                            default:
                                {
                                    var vm = (ExtendedMaterialTextField)cntlObj;
                                    if (vm.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                                        vm.Text = "";
                                    break;
                                }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure ends the rule after resetting IsBusy. Controls written earlier in
                // the same run keep their values.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Runs one web API rule. It builds a key:value list from the input controls, substitutes
        /// ##name## placeholders in the URL query, calls the external service and writes each
        /// returned field/value pair into its control. Because it is async void with a catch-all,
        /// callers cannot await it, and any failure stops the remaining steps without notice.
        /// </summary>
        private async void WebAPICaller(WebAPIFields param)
        {
            try
            {
                // Input_Value and Input_Key are parallel comma lists. If param or Input_Value is
                // null, arrField is null; the loop below then compares against a null length,
                // which is false, so the loop runs zero times.
                string[] arrField = param?.Input_Value?.Split(',');
                string[] arrField_Key = param?.Input_Key?.Split(',');
                string finalURL = param?.URL;

                string objInputParams = string.Empty;

                for (int i = 0; i < arrField?.Length; i++)
                {
                    // Empty field names are skipped together with their key, so the two lists stay
                    // aligned by position.
                    if (arrField[i].Length > 0)
                    {
                        var tblIndex = commfns.GetTableIndexFromFieldName(arrField[i]);
                        object cntl;
                        if (tblIndex != -1)
                        {
                            // Table fields are resolved to a row by field name here, because no
                            // firing control is involved.
                            var rowIndex = cflowfns.FindRowIndexByControl(arrField[i], AllTblControls);
                            cntl = cflowfns.FindElementByFieldInOTM(arrField[i], tblIndex, rowIndex, AllTblControls, AllSectionControls);
                        }
                        else
                            cntl = cflowfns.FindElementByField(arrField[i], AllSectionControls);

                        // A missing control still contributes its key with an empty value, such as
                        // "Qty:".
                        string txt = "";
                        if (cntl != null)
                        {
                            var ctype = cntl.GetType().Name.ToString();
                            switch (ctype.ToLower())
                            {
                                case "extendedmateriallabel":
                                    {
                                        txt = ((ExtendedMaterialLabel)cntl).Text;
                                        break;
                                    }
                                case "extendedmaterialtextfield":
                                    {
                                        txt = ((ExtendedMaterialTextField)cntl).Text;
                                        break;
                                    }
                                case "extendededitor":
                                    {
                                        txt = ((ExtendedEditor)cntl).Text;
                                        break;
                                    }
                                case "extendedbutton":
                                    {
                                        var edu = (ExtendedButton)cntl;
                                        // Button and radio-group values carry their own trailing
                                        // comma, and switches send Yes|! or No|!, so the service
                                        // receives these markers inside the value.
                                        if (edu.ClassId.Length > 0)
                                            txt = edu.ClassId + ",";
                                        else
                                            txt = ",";

                                        break;
                                    }
                                case "extendeddatepicker":
                                    {
                                        var edt = (ExtendedDatePicker)cntl;
                                        if (edt.NullableDate != null)
                                            txt = DateTime.Parse(edt.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
                                        break;
                                    }
                                case "extendedtimepicker":
                                    {
                                        txt = ((ExtendedTimePicker)cntl).NullableTime.ToString();
                                        break;
                                    }
                                case "extendedpicker":
                                    {
                                        var edp = (ExtendedPicker)cntl;
                                        // A picker with no selection contributes an empty value.
                                        txt = edp.SelectedIndex >= 0 ? edp.Items[edp.SelectedIndex] : "";
                                        break;
                                    }
                                case "extendedmaterialswitch":
                                    {
                                        txt = ((ExtendedMaterialSwitch)cntl).IsActivated ? "Yes" + "|" + "!" : "No" + "|" + "!";
                                        break;
                                    }
                                case "bindableradiogroup":
                                    {
                                        var edr = (BindableRadioGroup)cntl;
                                        string strSelValue = "";
                                        if (edr.SelectedIndex >= 0)
                                        {
                                            strSelValue = edr.Items[edr.SelectedIndex].Text;
                                        }
                                        txt = strSelValue.Length > 0 ? strSelValue + "," : ",";
                                        break;
                                    }
                            }
                        }

                        // Example: keys "Name,Qty" with texts "Ann" and "2" build
                        // "Name:Ann,Qty:2,", which the TrimEnd below turns into "Name:Ann,Qty:2".
                        objInputParams = objInputParams + arrField_Key[i] + ":" + txt + ",";
                    }
                }
                // TrimEnd removes every trailing comma, including a button's or radio group's own
                // comma when it is the last value.
                objInputParams = objInputParams.TrimEnd(',');

                // Placeholders are searched for only when the URL contains ##.
                if (param.URL.Contains("##"))
                {
                    // ParseQueryString receives the whole URL and yields URL-decoded values. Only
                    // values that both start and end with ## count as placeholders.
                    NameValueCollection nvc = HttpUtility.ParseQueryString(param.URL);

                    foreach (string key in nvc.AllKeys)
                    {
                        string value = nvc[key];
                        string txt = "";
                        if (value.StartsWith("##") && value.EndsWith("##"))
                        {
                            // Example: the value "##Customer##" gives the field name "Customer".
                            // Every occurrence of "##Customer##" in finalURL is replaced with that
                            // control's text, inserted as it is.
                            string fieldName = value.Replace("##", string.Empty);
                            // Placeholders are matched by display name, and only among section
                            // controls, not table controls.
                            var editor = cflowfns.FindElementByFieldDispName(fieldName, AllSectionControls);
                            var ctype = editor.GetType().Name.ToString();
                            switch (ctype.ToLower())
                            {
                                case "extendedmateriallabel":
                                    {
                                        txt = ((ExtendedMaterialLabel)editor).Text;
                                        break;
                                    }
                                case "extendedmaterialtextfield":
                                    {
                                        txt = ((ExtendedMaterialTextField)editor).Text;
                                        break;
                                    }
                                case "extendededitor":
                                    {
                                        txt = ((ExtendedEditor)editor).Text;
                                        break;
                                    }
                                case "extendedbutton":
                                    {
                                        txt = ((ExtendedButton)editor).Text;
                                        break;
                                    }
                                case "extendeddatepicker":
                                    {
                                        // Unlike the input list, dates and times here use their
                                        // plain ToString form without DateFormat.
                                        txt = ((ExtendedDatePicker)editor).NullableDate.ToString();
                                        break;
                                    }
                                case "extendedtimepicker":
                                    {
                                        txt = ((ExtendedTimePicker)editor).NullableTime.ToString();
                                        break;
                                    }
                                case "extendedpicker":
                                    {
                                        var edr = (ExtendedPicker)editor;
                                        txt = edr.SelectedIndex >= 0 ? edr.Items[edr.SelectedIndex] : "";
                                        break;
                                    }
                                case "extendedmaterialswitch":
                                    {
                                        // Switches give Yes or No here, without the |! suffix used
                                        // in the input list.
                                        txt = ((ExtendedMaterialSwitch)editor).IsActivated ? "Yes" : "No";
                                        break;
                                    }
                                case "bindableradiogroup":
                                    {
                                        var edr = (BindableRadioGroup)editor;
                                        txt = edr.SelectedIndex > -1 ? edr.Items[edr.SelectedIndex].Text : "";
                                        break;
                                    }
                            }
                            finalURL = finalURL.Replace(value, txt);
                        }
                    }
                }


                // The response is compared with "error" without regard to case. Anything else is
                // parsed as a JSON array of WebApiResult entries, each with a field and a value.
                string res = Convert.ToString(await this.welbevikServ.ExternalAPI(param, objInputParams, finalURL));
                if (res?.ToLower() != "error")
                {
                    // With NullValueHandling.Ignore, JSON nulls are skipped, so those members keep
                    // their defaults.
                    var settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    var results = JsonConvert.DeserializeObject<List<WebApiResult>>(res, settings);

                    // Results are applied in order, so a field listed twice ends with the later
                    // value. Fields with no matching control are ignored.
                    foreach (var result in results)
                    {
                        var tblIndex = commfns.GetTableIndexFromFieldName(result.field);
                        var cntlObj = new object();
                        if (tblIndex != -1)
                        {
                            var rowIndex = cflowfns.FindRowIndexByControl(result.field, AllTblControls);
                            cntlObj = cflowfns.FindElementByFieldInOTM(result.field, tblIndex, rowIndex, AllTblControls, AllSectionControls);
                        }
                        else
                            cntlObj = cflowfns.FindElementByField(result.field, AllSectionControls);

                        if (cntlObj != null)
                        {
                            var ctype = cntlObj.GetType().Name.ToString();
                            switch (ctype.ToLower())
                            {
                                case "extendedmateriallabel":
                                    {
                                        ((ExtendedMaterialLabel)cntlObj).Text = result.value;
                                        break;
                                    }
                                case "extendedmaterialtextfield":
                                    {
                                        ((ExtendedMaterialTextField)cntlObj).Text = result.value;
                                        break;
                                    }
                                case "extendededitor":
                                    {
                                        ((ExtendedEditor)cntlObj).Text = result.value;
                                        break;
                                    }
                                case "extendedbutton":
                                    {
                                        var txt = result.value;
                                        List<string> arrField2;
                                        // A ~-separated value becomes the button's item list:
                                        // "A~B" sets ClassId "A~B", Text "A,B" and
                                        // CommandParameter [A, B]. An empty value falls back to
                                        // the list already in CommandParameter, and if that list
                                        // has items, ClassId and Text are cleared.
                                        if (txt.Length > 0)
                                            arrField2 = txt.Split('~').ToList();
                                        else
                                            arrField2 = (List<string>)((ExtendedButton)cntlObj).CommandParameter;

                                        if (arrField2.Count > 0)
                                        {
                                            ((ExtendedButton)cntlObj).ClassId = result.value.Length > 0 ? result.value : "";
                                            ((ExtendedButton)cntlObj).Text = arrField2.Count() > 1 ? result.value.Replace('~', ',') : txt;
                                            ((ExtendedButton)cntlObj).CommandParameter = arrField2.ToList();
                                        }
                                        break;
                                    }
                                case "extendeddatepicker":
                                    {
                                        var txt = result.value;
                                        // Incoming dates must match DateFormat exactly under the
                                        // invariant culture; an empty value leaves the date as it
                                        // is.
                                        if (txt.Length > 0)
                                        {
                                            ((ExtendedDatePicker)cntlObj).NullableDate = DateTime.ParseExact(txt, DateFormat, CultureInfo.InvariantCulture);
                                        }
                                        break;
                                    }
                                case "extendedtimepicker":
                                    {
                                        var txt = result.value;
                                        // An empty value leaves the existing time unchanged.
                                        if (txt.Length > 0)
                                        {
                                            ((ExtendedTimePicker)cntlObj).NullableTime = this.commfns.StringToTimeSpan(txt);
                                        }
                                        break;
                                    }
                                case "extendedpicker":
                                    {
                                        var cntl = ((ExtendedPicker)cntlObj);
                                        // The current selection text is captured before the items
                                        // are replaced, so it can be selected again.
                                        var strText = cntl.SelectedIndex >= 0 ? cntl.Items[cntl.SelectedIndex] : null;
                                        var strItem = result.value;
                                        if (strItem.Length > 0) // if json result contain dropdown items
                                        {
                                            // Example: "X~Y~Z" replaces the items and selects the
                                            // previously chosen text again, while a single-item
                                            // value "X" selects X itself. An empty value leaves
                                            // the picker unchanged.
                                            var arrField2 = strItem.Split('~');

                                            ((ExtendedPicker)cntlObj).ItemsSource = null;
                                            ((ExtendedPicker)cntlObj).ItemsSource = arrField2;

                                            ((ExtendedPicker)cntlObj).SelectedItem = arrField2.Length > 1 ? strText : strItem;
                                        }

                                        break;
                                    }
                                case "extendedmaterialswitch":
                                    {
                                        var txt = result.value;
                                        ((ExtendedMaterialSwitch)cntlObj).IsActivated = (txt.Length > 0 && (txt.ToLower() == "yes" || txt.ToLower() == "true")) ? true : false;
                                        break;
                                    }
                                case "bindableradiogroup":
                                    {
                                        var txt = result.value;
                                        var edr = (BindableRadioGroup)cntlObj;
                                        // ItemsSource entries must be strings for this cast. A
                                        // value not among them makes IndexOf return -1, which is
                                        // assigned as the selected index.
                                        string[] itemTexts = edr.ItemsSource.Cast<string>().ToArray();
                                        edr.SelectedIndex = Array.IndexOf(itemTexts, txt);
                                        break;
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
