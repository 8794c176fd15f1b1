/*
 * Binds the rule tables of a form's field definitions to the controls of one multisection (OTM)
 * row, so that math operations and readonly, mandatory and invisible conditions react when their
 * source controls change. ExecuteAddMultiSectionRecords parses FieldDetails as JSON and finds each
 * rule table by a fixed offset from the number of entries in Table1. It then walks the four tables
 * in a set order: math, readonly, mandatory, invisible. For each rule that targets this row's
 * table, it builds one parameter object, finds every source control either among the section
 * controls or in the row, and attaches change handlers that call the matching view-model method.
 * Most rules are also evaluated once right away, so the new row starts in a state that fits the
 * current values. IsBusy stays raised for the whole pass and is cleared both on success and on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZalriTix.ViewModels;
using ZalriTix.Models;
using ZalriTix.Services;
using System.Net.Http;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using ZalriTix.CustomControls;
using ZXing.Net.Mobile.Forms;
using Toasts.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using SignaturePad.Forms;
using Rg.Plugins.Popup.Services;
using Amazon.S3.Transfer;
using TEditor;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Binds all rule handlers for one newly added row. otmID is one-based: the output-table
        /// checks and row lookups compare against otmID - 1, so otmID 3 matches fields whose
        /// GetTableIndexFromFieldName result is 2. rowIndex picks the row passed to
        /// FindElementByFieldInOTM; only the invisible rules leave it out. The body has no await,
        /// so it runs to the end synchronously on the caller's thread, and the returned task is
        /// already complete when the caller receives it.
        /// </summary>
        protected async Task ExecuteAddMultiSectionRecords(int otmID, int rowIndex)
        {
            // One try covers all four sections. An exception anywhere, such as a missing table, a
            // missing column, a short Type list or a null control, skips every rule and section
            // after that point. Handlers attached before the throw stay attached.
            try
            {
                // Raised before any parsing. It is cleared at the end of the try and again in the
                // catch, so it does not stay set after a failure.
                IsBusy = true;
                // FieldDetails.ToString() must yield the text of a JSON object. Otherwise
                // JObject.Parse throws, and the catch ends the call with no handlers attached.
                JObject Result = JObject.Parse(FieldDetails.ToString());

                // Table1 is read only for its entry count. That count shifts where every rule
                // table sits, because each action table follows it at a fixed offset.
                JToken MSectionCustomControl = Result["Table1"];
                // Example: with 5 entries in Table1, the math table is "Table" + (2 + 5 + 2) =
                // Table9, and the readonly, mandatory and invisible tables below become Table13,
                // Table14 and Table15. If Table1 itself is missing, Enumerable.Count receives null
                // and throws, ending the call in the catch.
                string ActionTableNameGP = "Table" + (2 + Enumerable.Count(MSectionCustomControl) + 2);    //Get MathOperations Data & Add ChangeEvent To MathOperations Source Control 
                // Indexing a JObject by a key it lacks yields null. Enumerable.Count then throws
                // on that null, so a form whose JSON lacks this table skips the math rules and
                // every later section too.
                JToken MOPTable = Result[ActionTableNameGP];

                if (Enumerable.Count(MOPTable) > 0)
                {
                    // Each j is one math rule. j doubles as StrTriggerIndex, so the first rule is
                    // tagged "0", the second "1", and so on.
                    for (var j = 0; j < Enumerable.Count(MOPTable); j++)
                    {
                        // Every column read below must exist in the rule row. A missing key gives
                        // a null token, and calling ToString on it throws into the catch.
                        string OutputFieldName = MOPTable[j]["Field_Name"].ToString();
                        int OutputTableId = commfns.GetTableIndexFromFieldName(OutputFieldName); //Get Output Control Table Id
                        // The raw comma-separated strings are kept alongside the split arrays.
                        // Field, Field_Type, Operator and Type go unsplit into the params, while
                        // Substring, From and To are split again inside the initializer.
                        string strField = MOPTable[j]["Field"].ToString();
                        string strFieldType = MOPTable[j]["Field_Type"].ToString();
                        string strOperator = MOPTable[j]["Operator"].ToString();
                        string strType = MOPTable[j]["Type"].ToString();
                        string strDataType = MOPTable[j]["Data_Type"].ToString();
                        string Substring = MOPTable[j]["Substring"].ToString();
                        string From = MOPTable[j]["From"].ToString();
                        string To = MOPTable[j]["To"].ToString();
                        // Main_Field_Type becomes the output field type and Data_Type1 the field
                        // data type. The output data type in the params comes from Data_Type,
                        // whereas the condition sections take it from Main_Data_Type.
                        string MainFieldType = MOPTable[j]["Main_Field_Type"].ToString();
                        string DataType1 = MOPTable[j]["Data_Type1"].ToString();

                        // Field and Type are parallel comma lists: entry k of Type classifies
                        // entry k of Field. Example: Field "A,B" with Type "0,1" looks up and
                        // binds only A.
                        string[] MOPField1 = MOPTable[j]["Field"].ToString().Split(',');        //Determines which source control has to bind change event
                        string[] MOPType = MOPTable[j]["Type"].ToString().Split(',');           //Determines Dynamic Or StaticType

                        string[] MOPOperator = MOPTable[j]["Operator"].ToString().Split(',');
                        string[] MOPSubstring = MOPTable[j]["Substring"].ToString().Split(',');
                        string[] MOPFrom = MOPTable[j]["From"].ToString().Split(',');
                        string[] MOPTo = MOPTable[j]["To"].ToString().Split(',');
                        // The C_ columns are parallel comma lists describing a condition, and each
                        // list goes whole into the params. C_Field also drives the second binding
                        // loop below. Splitting an empty column gives a one-element array holding
                        // an empty string, never an empty array.
                        string[] MOPCField = MOPTable[j]["C_Field"].ToString().Split(',');
                        string[] MOPCOperator = MOPTable[j]["C_Operator"].ToString().Split(',');
                        string[] MOPCValue = MOPTable[j]["C_Value"].ToString().Split(',');
                        string[] MOPCConjunction = MOPTable[j]["C_Conjunction"].ToString().Split(',');
                        string[] MOPCDataType = MOPTable[j]["C_Data_Type"].ToString().Split(',');
                        string[] MOPCFieldType = MOPTable[j]["C_Field_Type"].ToString().Split(',');

                        // Chooses which calculation runs for this rule. Any value other than "1",
                        // "2" or "3", including an empty string, falls through to MathOperations.
                        string OperationType = MOPTable[j]["Operation_Type"].ToString();

                        // One params object is built per rule and reused for every source of that
                        // rule. Only FromCntl changes between the AddMathChangeEventToControl
                        // calls below, and each call receives this same object. StrSectionType is
                        // fixed to the literal "OTM" for every rule bound by this method.
                        var MathParams = new ZalriTix.Models.MathOperationsParams
                        {
                            StrSectionType = "OTM",
                            StrOutputFieldName = OutputFieldName,
                            StrOutputDatatype = strDataType,
                            StrOutputFieldType = MainFieldType,
                            StrField = strField,
                            StrField_Type = strFieldType,
                            StrOperator = strOperator,
                            StrType = strType,
                            StrFieldDataType = DataType1,
                            StrSubstringList = Substring.Split(','),
                            StrFromList = From.Split(','),
                            StrToList = To.Split(','),
                            StrCField = MOPCField,
                            StrCOperator = MOPCOperator,
                            StrCValue = MOPCValue,
                            StrCDataType = MOPCDataType,
                            StrCFieldType = MOPCFieldType,
                            StrCConjunction = MOPCConjunction,
                            StrTriggerIndex = j.ToString(),
                            StrOpenBrackets = MOPTable[j]["C_Open_Bracket"].ToString(),
                            StrCloseBrackets = MOPTable[j]["C_Close_Bracket"].ToString()
                        };


                        // The loop runs over the Field list, not the Type list. If Type has fewer
                        // entries than Field, MOPType[k] throws IndexOutOfRangeException and the
                        // whole call ends in the catch.
                        for (var k = 0; k < MOPField1.Length; k++)    //Get the Input Controls & Bind ChangeEvent
                        {
                            // Entries marked as static bind nothing here. Their values reach the
                            // calculation only through StrField and StrType in the params.
                            if (MOPType[k].ToString() == "0")
                            {                                                           //Operation Type 0:Field, 1: Static
                                // The result routes the lookup: -1 means a section control, and
                                // otmID - 1 means a control in this row's table.
                                int TableID = commfns.GetTableIndexFromFieldName(MOPField1[k]);

                                object FromCntl = new object();
                                if (TableID == -1)      //Section Field
                                {
                                    // Section sources are searched in AllSectionControls alone,
                                    // with no row index, so the same section control can be bound
                                    // once for each row added.
                                    FromCntl = cflowfns.FindElementByField(MOPField1[k], AllSectionControls);
                                }
                                else if (TableID == otmID - 1)   //Multisection Field     
                                {
                                    // Finds the field's control in table otmID - 1 at rowIndex, so
                                    // the calculation is tied to the new row's own control rather
                                    // than another row's control.
                                    FromCntl = cflowfns.FindElementByFieldInOTM(MOPField1[k], otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                }

                                // A lookup that returned null leaves this source unbound and skips
                                // its initial calculation. The rest of the rule's sources are
                                // still processed.
                                if (FromCntl != null)
                                {
                                    // Assigned before each call, because the same params object
                                    // serves every source of this rule.
                                    MathParams.FromCntl = FromCntl;
                                    AddMathChangeEventToControl(MathParams, OperationType);

                                    // On an editable form, each bound source triggers one
                                    // immediate calculation. A rule with three control sources
                                    // therefore calculates three times here, and the output
                                    // reflects the last run.
                                    if (!IsReadonlyForm) //Default Math Operation call for readonly form is restricted
                                    {
                                        //1:Concadination, 2: Date Calculation, 3: Time Calculation
                                        if (OperationType == "1")
                                            ConcadinationOperation(MathParams);
                                        else if (OperationType == "2")
                                            DateCalculation(MathParams);
                                        else if (OperationType == "3")
                                            TimeCalculation(MathParams);
                                        else
                                            MathOperations(MathParams);
                                    }
                                }
                            }
                        }

                        // Split always returns at least one element, so this length test passes
                        // even for an empty C_Field. The empty-string check inside is what skips
                        // rules with no condition fields: an empty column splits to [""] and binds
                        // nothing.
                        if (MOPCField.Length > 0)      //Get the Control From Condition & Bind ChangeEvent
                        {
                            for (var k = 0; k < MOPCField.Length; k++)
                            {
                                if (MOPCField[k] != "")
                                {
                                    // Uses the same table routing as the source loop above.
                                    // However, there is no null check on the result, and no
                                    // immediate calculation runs for condition fields; only the
                                    // change handler is attached.
                                    int TableID = commfns.GetTableIndexFromFieldName(MOPCField[k]);
                                    object FromCntl = new object();
                                    if (TableID == -1)      //Section Field
                                    {
                                        FromCntl = cflowfns.FindElementByField(MOPCField[k], AllSectionControls);
                                    }
                                    else if (TableID == otmID - 1)     //Multisection Field
                                    {
                                        FromCntl = cflowfns.FindElementByFieldInOTM(MOPCField[k], otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                    }
                                    MathParams.FromCntl = FromCntl;
                                    AddMathChangeEventToControl(MathParams, OperationType);
                                }
                            }
                        }
                    }
                }
                //END

                //ACTION 1: READONLY

                string ActionTableNameRd = "Table" + (2 + Enumerable.Count(MSectionCustomControl) + 6);    //Get Readonly Data & Add ChangeEvent To Readonly Source Control 
                // With 5 entries in Table1 this reads Table13. The four tables between the math
                // table and this one are not read by this method.
                JToken rdTable = Result[ActionTableNameRd];

                if (Enumerable.Count(rdTable) > 0)
                {
                    for (var i = 0; i < Enumerable.Count(rdTable); i++)     //Rule loop iterator
                    {
                        // Field_Name is the rule's output control. The table it belongs to decides
                        // whether this row handles the rule at all.
                        string OutputFieldName = rdTable[i]["Field_Name"].ToString();
                        int OutputTableId = commfns.GetTableIndexFromFieldName(OutputFieldName); //Get Output Control Table Id

                        // Example: with otmID 2, only rules whose output field maps to table index
                        // 1 are kept. An output with index -1, meaning a section field, is
                        // skipped.
                        if (OutputTableId == otmID - 1)   //Only OTM Readonly Rules
                        {
                            string[] ReadOnlyField1 = (rdTable[i]["Field"].ToString()).Split(',');        //Determines which source control has to bind change event
                            // The lambdas below call through app, which is the same instance as
                            // this. Each handler captures readonlyParams itself, not a copy. After
                            // the loop, its FromCntl holds the last source assigned, while the
                            // control that fired still arrives as the sender argument.
                            RecordDetailsViewModel app = this;
                            ZalriTix.Models.ConditionalOperationParams readonlyParams = new ConditionalOperationParams
                            {
                                StrOutputFieldName = OutputFieldName,
                                StrOutputFieldType = rdTable[i]["Main_Field_Type"].ToString(),
                                StrOutputDataType = rdTable[i]["Main_Data_Type"].ToString(),
                                StrField = rdTable[i]["Field"].ToString(),
                                StrField_Type = rdTable[i]["Field_Type"].ToString(),
                                StrFieldDatatype = rdTable[i]["Data_Type"].ToString(),
                                StrOperator = rdTable[i]["Operator"].ToString(),
                                StrValue = rdTable[i]["Value"].ToString(),
                                StrConjuction = rdTable[i]["Conjunction"].ToString(),
                                StrOpenBrackets = rdTable[i]["Open_Bracket"].ToString(),
                                StrCloseBrackets = rdTable[i]["Close_Bracket"].ToString(),
                            };

                            for (var k = 0; k < ReadOnlyField1.Length; k++) //Get All Condition Controls which used to execute the rule
                            {
                                int TableID = commfns.GetTableIndexFromFieldName(ReadOnlyField1[k]); //Get Field Control Table Id

                                // Every non-section field is searched in row rowIndex of table
                                // otmID - 1, whatever index TableID actually holds.
                                if (TableID != -1)     //Condition Source Fields are from the Multisection table
                                {
                                    // The found control becomes FromCntl before the switch, so the
                                    // immediate ConditionReadonly call after the switch evaluates
                                    // against this source.
                                    object FromCntl = cflowfns.FindElementByFieldInOTM(ReadOnlyField1[k], otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                    readonlyParams.FromCntl = FromCntl;
                                    // Dispatch uses the runtime type name in lower case, so only
                                    // these exact class names match. A subclass with another name,
                                    // or any other control, gets no handler but is still evaluated
                                    // once after the switch. A null FromCntl throws at GetType and
                                    // ends the call.
                                    string CntlType = FromCntl.GetType().Name.ToString().ToLower();
                                    switch (CntlType)
                                    {
                                        // A label is watched through PropertyChanged, filtered to
                                        // the Text property. The property name is lower-cased
                                        // before comparing, so "Text" matches "text".
                                        case "extendedmateriallabel":
                                            ExtendedMaterialLabel extlblReadOnly = (ExtendedMaterialLabel)FromCntl;
                                            extlblReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionReadonlyHandler(readonlyParams, sender);
                                            };
                                            break;
                                        // The extended input controls raise TextUpdated. These
                                        // cases forward the sender, so the handler knows which
                                        // control changed.
                                        case "extendedmaterialtextfield":
                                            ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                            extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                            extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        // A button gets two subscriptions. TextUpdated goes
                                        // through ConditionReadonlyHandler with the sender, while
                                        // a Text property change calls ConditionReadonly directly
                                        // with the shared params. If one edit raises both events,
                                        // the rule is evaluated twice.
                                        case "extendedbutton":
                                            ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                            extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionReadonly(readonlyParams);
                                            };
                                            break;

                                        case "extendeddatepicker":
                                            ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                            extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                            extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedpicker":
                                            ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                            extPickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                            extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        // For the radio group, the captured group itself is passed
                                        // to the handler rather than the sender.
                                        case "bindableradiogroup":
                                            ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbReadonly = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                            rbReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, rbReadonly);
                                            };
                                            break;

                                    }
                                    // Runs once for each source control right after binding, so
                                    // the output's readonly state matches current values without
                                    // waiting for an edit. A rule with two table sources is
                                    // evaluated twice here.
                                    ConditionReadonly(readonlyParams);
                                }
                                else if (ReadOnlyField1[k].ToString().Length >= 3 && ReadOnlyField1[k].ToString().Substring(0, 2).Contains("R_"))
                                {
                                    // Reached for field names of at least three characters that
                                    // start with "R_". Substring(0, 2) is exactly the first two
                                    // characters, so Contains works as a prefix test: "R_A"
                                    // matches, while "R_" alone is too short and falls through to
                                    // the section lookup. If ApprovalStatus is null, the field
                                    // gets no binding and no evaluation.
                                    if (apprControls.ApprovalStatus != null)
                                    {
                                        readonlyParams.FromCntl = apprControls.ApprovalStatus;
                                        // Clicked supplies an int that the handler ignores. It
                                        // always passes the view model's approval status control
                                        // instead.
                                        apprControls.ApprovalStatus.Clicked += delegate (int s)
                                        {
                                            app.ConditionReadonlyHandler(readonlyParams, app.apprControls.ApprovalStatus);
                                        };
                                        ConditionReadonly(readonlyParams);
                                    }
                                }
                                else
                                {
                                    // For a section field, the lookup covers all section controls
                                    // rather than the row. The result is used without a null
                                    // check, so a field name that is not found throws at GetType
                                    // and ends the call.
                                    object FromCntl = cflowfns.FindElementByField(ReadOnlyField1[k], AllSectionControls);
                                    readonlyParams.FromCntl = FromCntl;
                                    string CntlType = FromCntl.GetType().Name.ToString().ToLower();
                                    // Uses the same per-type wiring as the table branch, followed
                                    // by the same immediate evaluation.
                                    switch (CntlType)
                                    {
                                        case "extendedmateriallabel":
                                            ExtendedMaterialLabel extlblReadOnly = (ExtendedMaterialLabel)FromCntl;
                                            extlblReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionReadonlyHandler(readonlyParams, sender);
                                            };
                                            break;
                                        case "extendedmaterialtextfield":
                                            ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                            extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                            extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedbutton":
                                            ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                            extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionReadonly(readonlyParams);
                                            };
                                            break;

                                        case "extendeddatepicker":
                                            ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                            extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                            extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedpicker":
                                            ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                            extPickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                            extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, s);
                                            };
                                            break;
                                        case "bindableradiogroup":
                                            ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbReadonly = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                            rbReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionReadonlyHandler(readonlyParams, rbReadonly);
                                            };
                                            break;

                                    }
                                    // Section sources are evaluated once after binding as well, so
                                    // the row's output starts out consistent with the section's
                                    // current values.
                                    ConditionReadonly(readonlyParams);
                                }
                            }
                        }
                    }
                }
                //END

                //ACTION 2: MANDATORY

                string ActionTableNameMand = "Table" + (2 + Enumerable.Count(MSectionCustomControl) + 7);    //Get Mandatory Data & Add ChangeEvent To Mandatory Source Control 
                // With 5 entries in Table1 this reads Table14, directly after the readonly table.
                JToken mandTable = Result[ActionTableNameMand];

                if (Enumerable.Count(mandTable) > 0)
                {
                    for (var i = 0; i < Enumerable.Count(mandTable); i++)
                    {
                        string OutputFieldName = mandTable[i]["Field_Name"].ToString();
                        int OutputTableId = commfns.GetTableIndexFromFieldName(OutputFieldName); //Get Output Control Table Id

                        // Uses the same filter as the readonly rules: only outputs in table otmID
                        // - 1 are handled for this row.
                        if (OutputTableId == otmID - 1)
                        {
                            string[] MandatoryField1 = (mandTable[i]["Field"].ToString()).Split(',');        //Determines which source control has to bind change event

                            // Built per rule and shared by all of its sources and handlers. The
                            // handlers capture this object, so at event time its FromCntl is
                            // whichever source was assigned last.
                            var param = new ZalriTix.Models.ConditionalOperationParams
                            {
                                StrOutputFieldName = OutputFieldName,
                                StrOutputFieldType = mandTable[i]["Main_Field_Type"].ToString(),
                                StrOutputDataType = mandTable[i]["Main_Data_Type"].ToString(),

                                StrField = mandTable[i]["Field"].ToString(),
                                StrField_Type = mandTable[i]["Field_Type"].ToString(),
                                StrFieldDatatype = mandTable[i]["Data_Type"].ToString(),
                                StrOperator = mandTable[i]["Operator"].ToString(),
                                StrValue = mandTable[i]["Value"].ToString(),
                                StrConjuction = mandTable[i]["Conjunction"].ToString(),
                                StrOpenBrackets = mandTable[i]["Open_Bracket"].ToString(),
                                StrCloseBrackets = mandTable[i]["Close_Bracket"].ToString(),

                            };
                            RecordDetailsViewModel app = this;

                            for (var k = 0; k < MandatoryField1.Length; k++) //Get All Condition Controls which used to execute the rule
                            {
                                int TableID = commfns.GetTableIndexFromFieldName(MandatoryField1[k]); //Get Field Control Table Id

                                // As in the readonly section, any non-section field is looked up
                                // in row rowIndex of table otmID - 1.
                                if (TableID != -1)     //Condition Source Fields are from the Multisection table
                                {
                                    object FromCntl = cflowfns.FindElementByFieldInOTM(MandatoryField1[k], otmID - 1, rowIndex, AllTblControls, AllSectionControls);
                                    param.FromCntl = FromCntl;
                                    // Unlike the readonly section, the rule is evaluated before
                                    // the handlers are attached. This evaluation also runs for
                                    // control types the switch does not recognise.
                                    ConditionMandatory(param);

                                    // There is no null guard here, unlike the section branch
                                    // below, so a null lookup result throws and ends the call.
                                    string CntlType = FromCntl.GetType().Name.ToString().ToLower();     //Get the control type
                                    switch (CntlType)
                                    {
                                        case "extendedmateriallabel":
                                            ExtendedMaterialLabel extlblReadOnly = (ExtendedMaterialLabel)FromCntl;
                                            extlblReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionMandatoryHandler(param, sender);
                                            };
                                            break;
                                        case "extendedmaterialtextfield":
                                            ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                            extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                            extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        // Both button subscriptions go through
                                        // ConditionMandatoryHandler here. The PropertyChanged path
                                        // passes the captured button, while TextUpdated passes the
                                        // sender.
                                        case "extendedbutton":
                                            ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                            extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };

                                            extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionMandatoryHandler(param, extendedBtnReadOnly);
                                            };
                                            break;

                                        case "extendeddatepicker":
                                            ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                            extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                            extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedpicker":
                                            ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                            extPickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                            extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        // Unlike the readonly and invisible sections, the
                                        // mandatory radio group passes the sender rather than the
                                        // captured group.
                                        case "bindableradiogroup":
                                            ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbMandatory = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                            rbMandatory.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                    }
                                }
                                else if (MandatoryField1[k].ToString().Length >= 3 && MandatoryField1[k].ToString().Substring(0, 2).Contains("R_"))
                                {
                                    // Follows the same "R_" prefix rule as the readonly section:
                                    // the rule is bound to approval-status clicks and evaluated
                                    // once, or skipped when that control is absent.
                                    if (apprControls.ApprovalStatus != null)
                                    {
                                        param.FromCntl = apprControls.ApprovalStatus;
                                        apprControls.ApprovalStatus.Clicked += delegate (int s)
                                        {
                                            app.ConditionMandatoryHandler(param, app.apprControls.ApprovalStatus);
                                        };
                                        ConditionMandatory(param);
                                    }
                                }
                                else
                                {
                                    // A section lookup whose result may be null. The next two
                                    // steps tolerate a null result.
                                    object FromCntl = cflowfns.FindElementByField(MandatoryField1[k], AllSectionControls);
                                    param.FromCntl = FromCntl;
                                    // Runs before the type check, so a field that was not found
                                    // still reaches ConditionMandatory, with a null FromCntl.
                                    ConditionMandatory(param);

                                    // The null-conditional makes CntlType null when the control is
                                    // missing. A null switch value matches no case, so nothing is
                                    // subscribed and no exception is thrown.
                                    string CntlType = FromCntl?.GetType().Name.ToString().ToLower();     //Get the control type
                                    switch (CntlType)
                                    {
                                        // In this section branch, a label is watched through
                                        // TextUpdated, whereas the table branch above uses the
                                        // Text property change.
                                        case "extendedmateriallabel":
                                            ExtendedMaterialLabel extlblReadOnly = (ExtendedMaterialLabel)FromCntl;
                                            extlblReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedmaterialtextfield":
                                            ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                            extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                            extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedbutton":
                                            ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                            extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };

                                            extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionMandatoryHandler(param, extendedBtnReadOnly);
                                            };
                                            break;

                                        case "extendeddatepicker":
                                            ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                            extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                            extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        // The section picker is watched through
                                        // SelectedIndexChanged, whereas the table branch uses
                                        // TextUpdated.
                                        case "extendedpicker":
                                            ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                            extPickerReadonly.SelectedIndexChanged += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                            extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                        case "bindableradiogroup":
                                            ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbMandatory = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                            rbMandatory.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionMandatoryHandler(param, s);
                                            };
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                //END

                //ACTION 3: INVISIBLE

                string ActionTableNameIn = "Table" + (2 + Enumerable.Count(MSectionCustomControl) + 8);    //Get Invisible Data & Add ChangeEvent To Invisible Source Control 
                // With 5 entries in Table1 this reads Table15, the last action table this method
                // reads.
                JToken invisibleTable = Result[ActionTableNameIn];

                if (Enumerable.Count(invisibleTable) > 0)
                {
                    for (var i = 0; i < Enumerable.Count(invisibleTable); i++)
                    {
                        string OutputFieldName = invisibleTable[i]["Field_Name"].ToString();
                        int OutputTableId = commfns.GetTableIndexFromFieldName(OutputFieldName); //Get Output Control Table Id

                        // Uses the same output filter as the other condition sections: only rules
                        // whose output sits in table otmID - 1 are bound.
                        if (OutputTableId == otmID - 1)
                        {
                            string[] InvisibleField1 = (invisibleTable[i]["Field"].ToString()).Split(',');        //Determines which source control has to bind change event
                            // Shared by all sources and handlers of this rule. Only FromCntl is
                            // reassigned as each source is bound.
                            var invisibleParams = new ZalriTix.Models.ConditionalOperationParams
                            {
                                StrOutputFieldName = OutputFieldName,
                                StrOutputFieldType = invisibleTable[i]["Main_Field_Type"].ToString(),
                                StrOutputDataType = invisibleTable[i]["Main_Data_Type"].ToString(),

                                StrField = invisibleTable[i]["Field"].ToString(),
                                StrField_Type = invisibleTable[i]["Field_Type"].ToString(),
                                StrFieldDatatype = invisibleTable[i]["Data_Type"].ToString(),
                                StrOperator = invisibleTable[i]["Operator"].ToString(),
                                StrValue = invisibleTable[i]["Value"].ToString(),
                                StrConjuction = invisibleTable[i]["Conjunction"].ToString(),
                                StrOpenBrackets = invisibleTable[i]["Open_Bracket"].ToString(),
                                StrCloseBrackets = invisibleTable[i]["Close_Bracket"].ToString(),

                            };

                            RecordDetailsViewModel app = this;

                            for (var k = 0; k < InvisibleField1.Length; k++) //Get All Condition Controls which used to execute the rule
                            {
                                int TableID = commfns.GetTableIndexFromFieldName(InvisibleField1[k]); //Get Field Control Table Id

                                // For table fields, the invisible rules differ from the other
                                // sections. FindAllElementByFieldInOTM is called with TableID
                                // itself and without rowIndex, so every control it returns for
                                // that field is bound, not only the one in the new row.
                                if (TableID != -1)     //Condition Source Fields are from the Multisection table
                                {
                                    List<object> FromCntlList = cflowfns.FindAllElementByFieldInOTM(InvisibleField1[k], TableID, AllTblControls, AllSectionControls);
                                    // Each returned control gets its own subscriptions and its own
                                    // immediate evaluation. With three controls returned, this
                                    // source evaluates the rule three times.
                                    for (var p = 0; p < FromCntlList.Count; p++)
                                    {
                                        object FromCntl = FromCntlList[p];
                                        // Reassigned for each control. At event time the shared
                                        // params hold the last control set here, and the sender
                                        // identifies the one that changed.
                                        invisibleParams.FromCntl = FromCntl;
                                        string CntlType = FromCntl.GetType().Name.ToString().ToLower();     //Get the control type
                                        switch (CntlType)
                                        {
                                            case "extendedmateriallabel":
                                                ExtendedMaterialLabel extlblInvisible = (ExtendedMaterialLabel)FromCntl;
                                                extlblInvisible.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                        app.ConditionInvisibleHandler(invisibleParams, sender);
                                                };
                                                break;
                                            case "extendedmaterialtextfield":
                                                ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                                extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            case "extendededitor":
                                                ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                                extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            // The button is bound through both TextUpdated and the
                                            // Text property change. Both paths call
                                            // ConditionInvisibleHandler, one with the sender and
                                            // one with the captured button.
                                            case "extendedbutton":
                                                ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                                extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };

                                                extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                        app.ConditionInvisibleHandler(invisibleParams, extendedBtnReadOnly);
                                                };
                                                break;

                                            case "extendeddatepicker":
                                                ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                                extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            case "extendedtimepicker":
                                                ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                                extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            case "extendedpicker":
                                                ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                                extPickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            case "extendedmaterialswitch":
                                                ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                                extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, s);
                                                };
                                                break;
                                            // The radio group hands the captured group to the
                                            // handler rather than the sender, matching the
                                            // readonly section.
                                            case "bindableradiogroup":
                                                ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbInvisible = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                                rbInvisible.TextUpdated += delegate (object s, EventArgs ev)
                                                {
                                                    app.ConditionInvisibleHandler(invisibleParams, rbInvisible);
                                                };
                                                break;
                                        }
                                        // Runs inside the per-control loop, once for each returned
                                        // control, after that control's handlers are attached.
                                        ConditionInvisible(invisibleParams);
                                    }
                                }
                                else if (InvisibleField1[k].ToString().Length >= 3 && InvisibleField1[k].ToString().Substring(0, 2).Contains("R_"))
                                {
                                    // Follows the same "R_" prefix rule: the rule is bound to
                                    // approval-status clicks and evaluated once, and skipped
                                    // entirely when that control is null.
                                    if (apprControls.ApprovalStatus != null)
                                    {
                                        invisibleParams.FromCntl = apprControls.ApprovalStatus;
                                        apprControls.ApprovalStatus.Clicked += delegate (int s)
                                        {
                                            app.ConditionInvisibleHandler(invisibleParams, app.apprControls.ApprovalStatus);
                                        };
                                        ConditionInvisible(invisibleParams);
                                    }
                                }
                                else
                                {
                                    // Section fields use the single-control lookup. Unlike the
                                    // mandatory section, there is no null guard, so a field that
                                    // is not found throws at GetType and ends the call.
                                    object FromCntl = cflowfns.FindElementByField(InvisibleField1[k], AllSectionControls);
                                    invisibleParams.FromCntl = FromCntl;
                                    string CntlType = FromCntl.GetType().Name.ToString().ToLower();     //Get the control type
                                    switch (CntlType)
                                    {
                                        // As in the mandatory section branch, a section label is
                                        // watched through TextUpdated rather than PropertyChanged.
                                        case "extendedmateriallabel":
                                            ExtendedMaterialLabel extlblInvisible = (ExtendedMaterialLabel)FromCntl;
                                            extlblInvisible.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendedmaterialtextfield":
                                            ExtendedMaterialTextField extMtrlEntReadOnly = (ExtendedMaterialTextField)FromCntl;
                                            extMtrlEntReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendededitor":
                                            ExtendedEditor extEditorReadonly = (ExtendedEditor)FromCntl;
                                            extEditorReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendedbutton":
                                            ExtendedButton extendedBtnReadOnly = (ExtendedButton)FromCntl;
                                            extendedBtnReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };

                                            extendedBtnReadOnly.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
                                            {
                                                if (e.PropertyName.ToLower() == "text")
                                                    app.ConditionInvisibleHandler(invisibleParams, extendedBtnReadOnly);
                                            };
                                            break;

                                        case "extendeddatepicker":
                                            ExtendedDatePicker extDateReadOnly = (ExtendedDatePicker)FromCntl;
                                            extDateReadOnly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendedtimepicker":
                                            ExtendedTimePicker extendedTimePickerReadonly = (ExtendedTimePicker)FromCntl;
                                            extendedTimePickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendedpicker":
                                            ExtendedPicker extPickerReadonly = (ExtendedPicker)FromCntl;
                                            extPickerReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "extendedmaterialswitch":
                                            ExtendedMaterialSwitch extMSwitchReadonly = (ExtendedMaterialSwitch)FromCntl;
                                            extMSwitchReadonly.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, s);
                                            };
                                            break;
                                        case "bindableradiogroup":
                                            ZalriTix.CustomControls.RadioButton.BindableRadioGroup rbInvisible = (ZalriTix.CustomControls.RadioButton.BindableRadioGroup)FromCntl;
                                            rbInvisible.TextUpdated += delegate (object s, EventArgs ev)
                                            {
                                                app.ConditionInvisibleHandler(invisibleParams, rbInvisible);
                                            };
                                            break;
                                    }
                                    // The section control is evaluated once after binding, so the
                                    // row's visibility reflects the current section values
                                    // immediately.
                                    ConditionInvisible(invisibleParams);
                                }
                            }
                        }
                    }
                }
                //END

                IsBusy = false;
            }
            catch (Exception)
            {
                // The exception is discarded and the returned task still completes normally. Rules
                // bound before the failure keep their handlers, and the remaining rules stay
                // unbound.
                IsBusy = false;
            }
        }
    }
}
