/*
 * Wires three kinds of form rules from the JSON settings payload in FieldDetails onto the screen's
 * controls: calculated output fields, conditional read-only fields and conditional mandatory
 * fields. Each method finds its settings table at a fixed offset past the row count of Table1,
 * then works through the rules one row at a time. For each field a rule names, it resolves either
 * one control from AllSectionControls or every row copy from AllTblControls, subscribes change
 * handlers and runs the rule once. Lookups only see controls already present in those collections
 * when the method runs. IsBusy is raised for the whole pass and cleared on both success and
 * failure.
 */
using ZalriTix.CustomControls;
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json.Linq;
using NCalc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Interfaces;
using Rg.Plugins.Popup.Services;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        //Math Operations
        public async Task MATH_OPERATION()
        {
            // Has no await, so all wiring runs synchronously before the returned task completes.
            // Any exception, such as a missing column or a list shorter than Field, is swallowed
            // by the catch, which only clears IsBusy, so rules after the failing one are left
            // unwired.
            try
            {
                IsBusy = true;
                JObject settValues = JObject.Parse(this.FieldDetails.ToString());
                // The calculation table index depends on how many rows Table1 has: with 5 rows it
                // is 2 + 5 + 2 = 9, so "Table9" is read. The +6 and +8 offsets in the other two
                // methods follow the same scheme.
                int dtIndex = (2 + settValues["Table1"].Count() + 2);
                JToken SettingData = settValues["Table" + dtIndex + ""];
                // A table name missing from the payload gives a null token, Count() then throws,
                // and the method ends in the catch.
                if (SettingData.Count() > 0)
                {
                    for (int i = 0; i < SettingData.Count(); i++)
                    {

                        // Field, Field_Type, Operator, Type, Substring, From and To hold
                        // comma-separated lists whose entries line up by position.
                        string outputFieldName = SettingData[i]["Field_Name"].ToString();
                        int outputFieldTableIndex = commfns.GetTableIndexFromFieldName(outputFieldName);
                        string allControlNames = SettingData[i]["Field"].ToString();
                        string allFieldTypes = SettingData[i]["Field_Type"].ToString();
                        string allOperators = SettingData[i]["Operator"].ToString();
                        string allTypes = SettingData[i]["Type"].ToString();
                        string outputDataType = SettingData[i]["Data_Type"].ToString();
                        string allSubstring = SettingData[i]["Substring"].ToString();
                        string allFrom = SettingData[i]["From"].ToString();
                        string allTo = SettingData[i]["To"].ToString();
                        string outputFieldType = SettingData[i]["Main_Field_Type"].ToString();
                        string allFieldDataTypes = SettingData[i]["Data_Type1"].ToString();

                        // Position j in each array belongs to the j-th entry of Field, so the
                        // lists must be split the same way and kept in the same order.
                        string[] allControlNamesList = SettingData[i]["Field"].ToString().Split(',');
                        string[] allTypesList = SettingData[i]["Type"].ToString().Split(',');
                        string[] allOparatorsList = SettingData[i]["Operator"].ToString().Split(',');
                        string[] allSubstringsList = SettingData[i]["Substring"].ToString().Split(',');
                        string[] allFromList = SettingData[i]["From"].ToString().Split(',');
                        string[] allToList = SettingData[i]["To"].ToString().Split(',');
                        string[] allConditionControlNamesList = SettingData[i]["C_Field"].ToString().Split(',');
                        string[] allConditionOperatorssList = SettingData[i]["C_Operator"].ToString().Split(',');
                        string[] allConditionValuesList = SettingData[i]["C_Value"].ToString().Split(',');
                        string[] allConditionConjuctionstList = SettingData[i]["C_Conjunction"].ToString().Split(',');
                        string[] allConditionDataTypesList = SettingData[i]["C_Data_Type"].ToString().Split(',');
                        string[] allConditionFieldTypesList = SettingData[i]["C_Field_Type"].ToString().Split(',');
                        string operationType = SettingData[i]["Operation_Type"].ToString();


                        // One parameter object per rule: the field-level lists go in as whole
                        // strings, while substring ranges and condition parts go in already split.
                        // StrSectionType is "Main" when the output field has no table index (-1)
                        // and "OTM" otherwise, and StrTriggerIndex is the rule's row position, "0"
                        // for the first.
                        MathOperationsParams paramData = new MathOperationsParams
                        {
                            StrSectionType = outputFieldTableIndex == -1 ? "Main" : "OTM",
                            StrOutputFieldName = outputFieldName,
                            StrOutputDatatype = outputDataType,
                            StrOutputFieldType = outputFieldType,
                            StrField = allControlNames,
                            StrField_Type = allFieldTypes,
                            StrOperator = allOperators,
                            StrType = allTypes,
                            StrFieldDataType = allFieldDataTypes,
                            StrSubstringList = allSubstringsList,
                            StrFromList = allFromList,
                            StrToList = allToList,
                            StrCField = allConditionControlNamesList,
                            StrCOperator = allConditionOperatorssList,
                            StrCValue = allConditionValuesList,
                            StrCDataType = allConditionDataTypesList,
                            StrCFieldType = allConditionFieldTypesList,
                            StrCConjunction = allConditionConjuctionstList,
                            StrTriggerIndex = Convert.ToString(i),
                            StrOpenBrackets = SettingData[i]["C_Open_Bracket"].ToString(),
                            StrCloseBrackets = SettingData[i]["C_Close_Bracket"].ToString(),

                        };

                        // Only entries whose Type is "0" and whose name is not empty count as
                        // control references. With Field "A,B,C" and Type "0,1,0", controls A and
                        // C are wired and B is skipped. Type needs at least as many entries as
                        // Field, or allTypesList[j] throws and the catch ends the pass.
                        for (int j = 0; j < allControlNamesList.Length; j++)
                        {
                            if (allTypesList[j].ToString() == "0" && allControlNamesList[j] != "")
                            {
                                List<Object> ctrlList = new List<Object>();
                                // A table index of -1 means a single control in the main section;
                                // otherwise every row's copy of the field in that table is
                                // collected, so each row gets its own event.
                                int TableIndex = commfns.GetTableIndexFromFieldName(allControlNamesList[j]);
                                if (TableIndex != -1)
                                {
                                    ctrlList = cflowfns.FindAllElementByFieldInOTM(allControlNamesList[j], TableIndex, AllTblControls, AllSectionControls);
                                }
                                else
                                {
                                    ctrlList.Add(cflowfns.FindElementByField(allControlNamesList[j], AllSectionControls));
                                }
                                for (int k = 0; k < ctrlList.Count; k++)
                                {
                                    Object setCntl = ctrlList[k];
                                    // paramData is the same object for every control of this rule;
                                    // FromCntl is reassigned to the current control before each
                                    // call.
                                    paramData.FromCntl = setCntl;
                                    AddMathChangeEventToControl(paramData, operationType);

                                    // Change events are attached on read-only forms too, but only
                                    // editable forms compute the output while the rules are being
                                    // wired.
                                    if (IsReadonlyForm != true)
                                    {
                                        // Operation_Type "1" is concatenation, "2" a date and "3"
                                        // a time calculation, and any other value, including an
                                        // empty one, falls through to numeric MathOperations. The
                                        // computation runs once per resolved source control, so a
                                        // field found in three table rows computes three times.
                                        if (operationType == "1")
                                        {
                                            ConcadinationOperation(paramData);
                                        }
                                        else if (operationType == "2")
                                        {
                                            DateCalculation(paramData);
                                        }
                                        else if (operationType == "3")
                                        {
                                            TimeCalculation(paramData);
                                        }
                                        else
                                        {
                                            MathOperations(paramData);
                                        }
                                    }
                                }
                            }

                        }
                        // Condition fields only get the change event, with no immediate
                        // computation. Split always returns at least one element, so the per-entry
                        // length check below is what skips blanks: an empty C_Field becomes [""]
                        // and nothing is wired.
                        if (allConditionControlNamesList.Length > 0 && allConditionControlNamesList != null)
                        {
                            for (int l = 0; l < allConditionControlNamesList.Length; l++)
                            {
                                if (allConditionControlNamesList[l].Length > 0)
                                {
                                    int TableIndex = commfns.GetTableIndexFromFieldName(allConditionControlNamesList[l]);
                                    List<Object> ctrlList = new List<Object>();
                                    if (TableIndex == -1)
                                    {
                                        ctrlList.Add(cflowfns.FindElementByField(allConditionControlNamesList[l], AllSectionControls));
                                    }
                                    else
                                    {
                                        ctrlList = cflowfns.FindAllElementByFieldInOTM(allConditionControlNamesList[l], TableIndex, AllTblControls, AllSectionControls);
                                    }
                                    for (int m = 0; m < ctrlList.Count; m++)
                                    {
                                        Object setCntl = ctrlList[m];
                                        paramData.FromCntl = setCntl;
                                        AddMathChangeEventToControl(paramData, operationType);
                                    }

                                }
                            }

                        }

                    }

                }

                // IsBusy is cleared here on success and again in the catch, so it never stays set
                // after either path.
                IsBusy = false;

            }
            catch (Exception ex)
            {
                IsBusy = false;




            }

        }
        /// <summary>
        /// Reads the conditional read-only rules and subscribes ConditionReadonlyHandler or
        /// ConditionReadonly to every control each rule refers to. It then runs the rule once per
        /// resolved control. It has no await, and any exception is swallowed after IsBusy is
        /// cleared, leaving later rules unwired.
        /// </summary>
        public async Task CONDITIONAL_READONLY()
        {
            try
            {
                IsBusy = true;

                JObject settValues = JObject.Parse(this.FieldDetails.ToString());
                // With 5 rows in Table1 this gives 2 + 5 + 6 = 13, so "Table13" is read.
                int dtIndex = (2 + settValues["Table1"].Count() + 6);

                JToken SettingData = settValues["Table" + dtIndex + ""];
                if (SettingData.Count() > 0)
                {
                    for (int i = 0; i < SettingData.Count(); i++)
                    {
                        string outputFieldName = SettingData[i]["Field_Name"].ToString();
                        string[] allControlNamesList = SettingData[i]["Field"].ToString().Split(',');
                        // Every handler lambda below captures this one object. When a handler
                        // fires, FromCntl holds whichever control was assigned last for this rule,
                        // while the firing control arrives separately as the sender.
                        ConditionalOperationParams readonlyParams = new ConditionalOperationParams
                        {
                            StrOutputFieldName = outputFieldName,
                            StrOutputFieldType = SettingData[i]["Main_Field_Type"].ToString(),
                            StrOutputDataType = SettingData[i]["Main_Data_Type"].ToString(),
                            StrField = SettingData[i]["Field"].ToString(),
                            StrField_Type = SettingData[i]["Field_Type"].ToString(),
                            StrFieldDatatype = SettingData[i]["Data_Type"].ToString(),
                            StrOperator = SettingData[i]["Operator"].ToString(),
                            StrValue = SettingData[i]["Value"].ToString(),
                            StrConjuction = SettingData[i]["Conjunction"].ToString(),
                            StrOpenBrackets = SettingData[i]["Open_Bracket"].ToString(),
                            StrCloseBrackets = SettingData[i]["Close_Bracket"].ToString()
                        };

                        for (int j = 0; j < allControlNamesList.Length; j++)
                        {
                            // An entry of three or more characters whose first two are "R_" refers
                            // to the approval status control rather than a form field. "R_Status"
                            // matches, while a bare "R_" fails the length check and goes through
                            // the normal field lookup.
                            if (allControlNamesList[j].ToString().Length >= 3 && allControlNamesList[j].ToString().Substring(0, 2).Contains("R_"))
                            {
                                // Without an approval status control the entry is skipped
                                // entirely. Each matching entry adds another Clicked subscription,
                                // so two "R_" names in one rule evaluate it twice per click.
                                if (apprControls.ApprovalStatus != null)
                                {
                                    readonlyParams.FromCntl = apprControls.ApprovalStatus;
                                    // The int passed by Clicked is ignored; the handler receives
                                    // the approval control itself as the sender.
                                    @apprControls.ApprovalStatus.Clicked += (int s) => ConditionReadonlyHandler(readonlyParams, apprControls.ApprovalStatus);
                                    ConditionReadonly(readonlyParams);
                                }

                            }
                            else
                            {
                                List<Object> ctrlList = new List<Object>();
                                int TableIndex = commfns.GetTableIndexFromFieldName(allControlNamesList[j]);
                                if (TableIndex == -1)
                                {
                                    ctrlList.Add(cflowfns.FindElementByField(allControlNamesList[j], AllSectionControls));
                                }
                                else
                                {
                                    ctrlList = cflowfns.FindAllElementByFieldInOTM(allControlNamesList[j], TableIndex, AllTblControls, AllSectionControls);
                                }

                                for (int k = 0; k < ctrlList.Count; k++)
                                {
                                    Object setCntl = ctrlList[k];
                                    readonlyParams.FromCntl = setCntl;
                                    if (setCntl != null)
                                    {
                                        // The switch uses the exact runtime type name in lower
                                        // case, so a control of any other type, including a
                                        // subclass with a different name, gets no subscription but
                                        // is still evaluated once below.
                                        string ctrlType = setCntl.GetType().Name.ToString().ToLower();
                                        //********************Conditional Readonly********************
                                        switch (ctrlType)
                                        {
                                            case "extendedmateriallabel":
                                                // Labels are watched through PropertyChanged, and
                                                // only a property named "text" in any letter case
                                                // triggers the rule.
                                                ExtendedMaterialLabel lblCntl = (ExtendedMaterialLabel)setCntl;
                                                lblCntl.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionReadonly(readonlyParams);
                                                    }
                                                };
                                                break;
                                            case "extendedmaterialtextfield":
                                                ExtendedMaterialTextField txtCntl = (ExtendedMaterialTextField)setCntl;
                                                txtCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                            case "extendededitor":
                                                ExtendedEditor edCntl = (ExtendedEditor)setCntl;
                                                edCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                            case "extendedbutton":
                                                // Buttons are subscribed both through TextUpdated
                                                // and through PropertyChanged on "text", so either
                                                // path can trigger the rule.
                                                ExtendedButton btnCntl = (ExtendedButton)setCntl;
                                                btnCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                btnCntl.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionReadonly(readonlyParams);
                                                    }
                                                };
                                                break;
                                            case "extendeddatepicker":
                                                ExtendedDatePicker dtCntl = (ExtendedDatePicker)setCntl;
                                                dtCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                            case "extendedtimepicker":
                                                ExtendedTimePicker tpCntl = (ExtendedTimePicker)setCntl;
                                                tpCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                            case "extendedpicker":
                                                ExtendedPicker ddCntl = (ExtendedPicker)setCntl;
                                                ddCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;

                                            case "extendedmaterialswitch":
                                                ExtendedMaterialSwitch swCntl = (ExtendedMaterialSwitch)setCntl;
                                                swCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                            case "bindableradiogroup":
                                                BindableRadioGroup radCntl = (BindableRadioGroup)setCntl;
                                                radCntl.TextUpdated += (object s, EventArgs ev) => ConditionReadonlyHandler(readonlyParams, s);
                                                break;
                                        }
                                    }
                                    // Runs even when setCntl is null, once per resolved entry, so
                                    // the rule's current state is applied while the controls are
                                    // being wired.
                                    ConditionReadonly(readonlyParams);

                                }
                            }
                        }

                    }

                }
                // Cleared on success and in the catch alike.
                IsBusy = false;

            }
            catch (Exception ex)
            {
                IsBusy = false;

            }

        }
        //Mandatory
        public async Task MANDATORY()
        {
            // Follows the same pattern as CONDITIONAL_READONLY for mandatory rules, with two
            // differences: null controls are skipped rather than evaluated, and there is no "R_"
            // approval branch. It has no await, and any exception is swallowed after IsBusy is
            // cleared.
            try
            {
                IsBusy = true;
                // Accessed as dynamic, so member lookups such as Table1.Count are bound at runtime
                // and a missing member throws into the catch.
                dynamic settValues = JObject.Parse(this.FieldDetails.ToString());
                // With 5 rows in Table1 this gives 2 + 5 + 8 = 15, so "Table15" is read.
                int dtIndex = (2 + settValues.Table1.Count + 8);

                dynamic SettingData = settValues["Table" + dtIndex + ""];
                if (SettingData.Count > 0)
                {
                    for (int i = 0; i < SettingData.Count; i++)
                    {
                        // Convert.ToString turns each dynamic token into a string, and the Field
                        // value is split on commas into positional names.
                        string outputFieldName = Convert.ToString(SettingData[i]["Field_Name"]);
                        string[] allControlNamesList = Convert.ToString(SettingData[i]["Field"]).Split(',');
                        // As with the read-only rules, every lambda below captures this one
                        // object, and FromCntl holds the last control assigned for the rule.
                        ConditionalOperationParams param = new ConditionalOperationParams
                        {
                            StrOutputFieldName = outputFieldName,
                            StrOutputFieldType = Convert.ToString(SettingData[i]["Main_Field_Type"]),
                            StrOutputDataType = Convert.ToString(SettingData[i]["Main_Data_Type"]),
                            StrField = Convert.ToString(SettingData[i]["Field"]),
                            StrField_Type = Convert.ToString(SettingData[i]["Field_Type"]),
                            StrFieldDatatype = Convert.ToString(SettingData[i]["Data_Type"]),
                            StrOperator = Convert.ToString(SettingData[i]["Operator"]),
                            StrValue = Convert.ToString(SettingData[i]["Value"]),
                            StrConjuction = Convert.ToString(SettingData[i]["Conjunction"]),
                            StrOpenBrackets = Convert.ToString(SettingData[i]["Open_Bracket"]),
                            StrCloseBrackets = Convert.ToString(SettingData[i]["Close_Bracket"])
                        };

                        // Every name goes through the field lookup, including names with an "R_"
                        // prefix, since this method has no approval-status branch.
                        for (int j = 0; j < allControlNamesList.Length; j++)
                        {
                            List<Object> ctrlList = new List<Object>();
                            // A table index of -1 selects the single main-section control; any
                            // other index collects every row copy from the table.
                            int TableIndex = commfns.GetTableIndexFromFieldName(allControlNamesList[j]);
                            if (TableIndex == -1)
                            {
                                ctrlList.Add(cflowfns.FindElementByField(allControlNamesList[j], AllSectionControls));
                            }
                            else
                            {
                                ctrlList = cflowfns.FindAllElementByFieldInOTM(allControlNamesList[j], TableIndex, AllTblControls, AllSectionControls);
                            }

                            for (int k = 0; k < ctrlList.Count; k++)
                            {
                                Object setCntl = ctrlList[k];
                                if (setCntl == null)
                                {
                                    continue;
                                }
                                param.FromCntl = setCntl;
                                // A field that is not found on this screen is skipped above, so
                                // the remaining controls and rules are still wired.
                                string ctrlType = setCntl.GetType().Name.ToString().ToLower();
                                //********************Conditional Mandatory********************
                                switch (ctrlType)
                                {
                                    case "extendedmateriallabel":
                                        ExtendedMaterialLabel lblCntl = (ExtendedMaterialLabel)setCntl;
                                        // Labels wired by a mandatory rule always get Disabled set
                                        // to true before the handler is attached, whatever the
                                        // rule's outcome.
                                        lblCntl.Disabled = true;
                                        lblCntl.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                        {
                                            if (e.PropertyName.ToLower() == "text")
                                            {
                                                ConditionMandatory(param);
                                            }
                                        };
                                        break;


                                    case "extendedmaterialtextfield":
                                        ExtendedMaterialTextField txtCntl = (ExtendedMaterialTextField)setCntl;
                                        txtCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                    case "extendededitor":
                                        ExtendedEditor edCntl = (ExtendedEditor)setCntl;
                                        edCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                    case "extendedbutton":
                                        ExtendedButton btnCntl = (ExtendedButton)setCntl;
                                        btnCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        // As in the read-only wiring, buttons respond to both
                                        // TextUpdated and a "text" property change.
                                        btnCntl.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                        {
                                            if (e.PropertyName.ToLower() == "text")
                                            {
                                                ConditionMandatory(param);
                                            }
                                        };
                                        break;
                                    case "extendeddatepicker":
                                        ExtendedDatePicker dtCntl = (ExtendedDatePicker)setCntl;
                                        dtCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                    case "extendedtimepicker":
                                        ExtendedTimePicker tpCntl = (ExtendedTimePicker)setCntl;
                                        tpCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                    case "extendedpicker":
                                        ExtendedPicker ddCntl = (ExtendedPicker)setCntl;
                                        ddCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                    case "extendedmaterialswitch":
                                        ExtendedMaterialSwitch swCntl = (ExtendedMaterialSwitch)setCntl;
                                        // Switches, like labels, get Disabled set to true whenever
                                        // they appear in a mandatory rule.
                                        swCntl.Disabled = true;
                                        swCntl.TextUpdated +=(object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;


                                    case "bindableradiogroup":
                                        BindableRadioGroup radCntl = (BindableRadioGroup)setCntl;
                                        radCntl.TextUpdated += (object s, EventArgs ev) => ConditionMandatoryHandler(param, s);
                                        break;
                                }
                                // Evaluated once per non-null control, after its handlers are
                                // attached; a type missing from the switch is still evaluated
                                // here.
                                ConditionMandatory(param);
                            }
                        }

                    }

                }

                // Cleared on success and in the catch alike.
                IsBusy =false ;

            }
            catch (Exception ex)
            {
                IsBusy = false;

            }


        }

    }
}
