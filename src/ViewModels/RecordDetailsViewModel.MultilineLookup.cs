/*
 * Gathers the current values of a set of form fields, sends them with their names to a lookup
 * service, and uses the returned tables to rebuild matching one-to-many repeater tables on the
 * form. FnLookUpOTMMultiline walks three comma-separated lists in step and reads each field's
 * control according to its field type. It joins the names and the values into two strings
 * delimited by "|!". In the reply, the "Table" entry names the affected tables and later numbered
 * entries carry their rows. Each repeater found by name is cleared and refilled, and custom
 * activities and function settings are then reloaded; any exception is swallowed and only clears
 * IsBusy.
 */
using ZalriTix.Helpers;
using ZalriTix.Services;
using ZalriTix.CustomControls;
using ZalriTix.Models;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using ZalriTix.CustomControls.RadioButton;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its errors; its only visible
        /// results are the changes it makes to the form.
        /// </summary>
        public async void FnLookUpOTMMultiline(string strLookupFieldName, string strLookupFieldType, string strLookupDataType)
        {
            try
            {
                // The three lists are read by the same index i, so the type and data-type lists
                // need at least as many entries as the names; a shorter one throws inside the loop
                // and ends in the catch block.
                string[] FieldNameArray = strLookupFieldName.Split(',');
                string[] FieldTypeArray = strLookupFieldType.Split(',');
                string[] DataTypeArray = strLookupDataType.Split(',');

                string strData = "";
                string strNames = "";
                for (int i = 0; i < FieldNameArray.Length; i++)
                {
                    // Each name is appended before its control is looked up, so a field with no
                    // control still gets a name slot, paired with the empty value added in the
                    // else branch below.
                    strNames = strNames + FieldNameArray[i] + "|!";
                    var Ctrl = cflowfns.FindElementByField(FieldNameArray[i], AllSectionControls);
                    if (Ctrl != null)
                    {
                        switch (FieldTypeArray[i])
                        {
                            case "Hidden":
                            case "TextBox":
                                var ctl = (ExtendedMaterialTextField)Ctrl;
                                switch (DataTypeArray[i])
                                {
                                    case "Decimal 2 digits":
                                    case "Decimal 3 digits":
                                    case "Decimal 4 digits":
                                    case "Decimal 5 digits":
                                        // All four decimal precisions take the same ReplaceComma
                                        // conversion as the default branch.
                                        strData = strData + commfns.ReplaceComma(ctl.Text) + "|!";
                                        break;
                                    case "Date":
                                        var ctrldate = (ExtendedDatePicker)Ctrl;
                                        var date = ctrldate.NullableDate;
                                        if (date != null)
                                        {
                                            date = ctrldate.NullableDate;
                                            // The date is written with DateFormat in the invariant
                                            // culture, which drops the time of day.
                                            strData = strData + date.Value.ToString(DateFormat, CultureInfo.InvariantCulture) + "|!";
                                        }
                                        else
                                        {
                                            // A cleared date still adds a delimiter, so the value
                                            // positions stay in step with the names.
                                            strData = strData + "" + "|!";
                                        }
                                        break;
                                    case "Time":
                                        var cntrltime = (ExtendedTimePicker)Ctrl;
                                        var time = cntrltime.NullableTime;
                                        string timeStr = time.ToString();
                                        strData = strData + timeStr + "|!";
                                        break;
                                    default: strData = strData + commfns.ReplaceComma(ctl.Text) + "|!";
                                        break;
                                }
                                break;
                            case "DropDownList":
                                var cntrldropdownlist = (ExtendedPicker)Ctrl;
                                string strType = "";
                                // SelectedIndex is -1 when nothing is picked, which sends an empty
                                // value instead of indexing Items.
                                if (cntrldropdownlist.SelectedIndex >= 0)
                                {
                                    strType = cntrldropdownlist.Items[cntrldropdownlist.SelectedIndex];
                                }
                                strData = strData + strType + "|!";
                                break;
                            case "MS-DropDownList":
                            case "CheckBoxList":
                                var cntrlcheckboxlist = (ExtendedButton)Ctrl;
                                // The button shows the placeholder "Choose an Item" when nothing
                                // is chosen; removing it sends an empty value in that case, while
                                // selected text passes through unchanged.
                                strData = strData + cntrlcheckboxlist.Text.Replace("Choose an Item", "") + "|!";
                                break;
                            case "TextBoxMultiLine":
                                var cntrlmultiline = (ExtendedEditor)Ctrl;
                                strData = strData + cntrlmultiline.Text + "|!";
                                break;
                            case "CheckBox":
                                var switchtype1 = (ExtendedMaterialSwitch)Ctrl;
                                // The switch state is sent as the words Yes or No rather than as a
                                // boolean.
                                if (switchtype1.IsActivated)
                                {
                                    strData = strData + "Yes" + "|!";
                                }
                                else
                                { strData = strData + "No" + "|!"; }
                                break;
                            case "URL":
                                var cntrlcheckboxtext = (ExtendedEditor)Ctrl;
                                strData = strData + cntrlcheckboxtext.Text + "|!";
                                break;
                            case "Signature":
                                var label = (ExtendedMaterialLabel)Ctrl;
                                strData = strData + label.Text + "|!";
                                break;
                            case "RadioButtonList":
                                var radiobuttongroup = (BindableRadioGroup)Ctrl;
                                // An index of -1 means no option is selected, giving an empty
                                // value.
                                if (radiobuttongroup.SelectedIndex > -1)
                                {
                                    strData = strData + radiobuttongroup.Items[radiobuttongroup.SelectedIndex].Text + "|!";
                                }
                                else
                                {
                                    strData = strData + "" + "|!";
                                }
                                break;
                            // An unrecognised field type appends no value, although its name was
                            // already added above.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        strData = strData + "" + "|!";
                    }
                }

                strData = commfns.FnTrimParameter(strData);
                strNames = commfns.FnTrimParameter(strNames);
                var ret = await welbevikServ.GetLookUpMultiLineValues(strData, GroupID, strNames, Client, Username);
                // The reply is parsed as JSON unless it is null or its text is the literal "error"
                // or "null".
                if (ret != null && ret.ToString() != "error" && ret.ToString() != "null")
                {
                    JObject dsDetailslkup = JObject.Parse(ret.ToString());
                    JToken Tbl = dsDetailslkup["Table"];
                    if (Tbl.Count() > 0)
                    {
                        for (int tblCnt = 0; tblCnt < Tbl.Count(); tblCnt++)
                        {
                            // Tbl lists the tables touched by the lookup, each with a Table_Name;
                            // for entry n (counting from 0) the rows are under "Table{n+1}", so
                            // with two entries the rows come from Table1 and Table2.
                            var LkupRows = dsDetailslkup["Table" + (tblCnt + 1)];
                            if (LkupRows.Count() > 0)
                            {
                                string strLookup = "Table" + (Tbl.Count() + 1 + tblCnt);
                                var LookupField = dsDetailslkup[strLookup];
                                string strTblName = Tbl[tblCnt]["Table_Name"].ToString();
                                // A name with no matching repeater yields null, the next line then
                                // throws, and the whole method ends in the catch block.
                                RepeaterView rptr = (RepeaterView)cflowfns.FindOTMTableByName(strTblName, AllOTMTables);
                                // Convert.ToInt32 turns a null ClassId into 0, so that table is
                                // not rebuilt, while a non-numeric ClassId throws.
                                int classid = Convert.ToInt32(rptr.ClassId);
                                if (classid > 0)
                                {
                                    StackLayout par = (StackLayout)rptr.Parent;
                                    int index = rptr.Index;
                                    // Field definitions for a repeater sit under FieldDetails
                                    // entry "Table{Index+2}"; a repeater at Index 0 uses Table2.
                                    JToken fields = JObject.Parse(FieldDetails.ToString())["Table" + (index + 2)];
                                    // The parent layout is emptied first and then receives the
                                    // single view built from the lookup rows, so earlier rows are
                                    // replaced rather than appended to.
                                    par.Children.Clear();
                                    par.Children.Add(DynamicallyAddRowToTable(rptr, LkupRows, fields, classid));
                                }
                                // These run once for every table that returned rows, including one
                                // skipped because its ClassId is 0, so activities and settings are
                                // refreshed after each rebuild.
                                LoadCustomActivities();
                                await FunctionSettings();
                            }
                        }
                    }                    
                }
            }
            catch (Exception)
            {
                // Any failure, such as a malformed reply or a failed cast above, is swallowed
                // here; only IsBusy is reset, and tables rebuilt before the error stay as they
                // are.
                IsBusy = false;
            }
        }
    }
}
