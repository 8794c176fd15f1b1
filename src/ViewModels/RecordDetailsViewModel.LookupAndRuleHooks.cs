/*
 * Attaches change listeners to form controls so that changing one field reruns lookups, read-only
 * rules or web calls that depend on it. The two lookup methods read a lookup table from the
 * FieldDetails JSON and ask cflowfns which target fields depend on the given source field. They
 * can run the lookup once at load, then subscribe to whichever change event the control's concrete
 * type raises. AddReadonlyHandler and AddWebAPIHandler do the same for each entry in
 * conditionalFields and WebAPIFields; the web calls first find their controls by field name in
 * AllSectionControls. Every method picks its event by the lower-cased runtime type name, adds
 * listeners with += so repeated calls stack duplicates, and on any exception clears IsBusy,
 * leaving listeners already attached in place.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region Lookup and Readonly
        /// <summary>
        /// To add multiline lokup call for the available fields
        /// </summary>
        /// <param name="strFieldName">Form field name</param>
        /// <param name="Cntl">form field control name</param>
        public async Task LookupMultiline(string strFieldName, object Cntl, string IsExecute, string strDefaultValue)
        {
            // The method contains no await, so it runs synchronously on the caller's thread and
            // the returned Task is already complete when it returns. IsExecute and strDefaultValue
            // only gate the one-off lookup at load; the listeners are attached whatever their
            // values. Calling it again for the same control adds a second set of listeners, so
            // each later change would run every lookup twice.
            try
            {
                // The parsed object must contain a Table1 entry; if it is missing, the Count call
                // below gets null, throws, and the catch ends the method before any listener is
                // attached.
                Newtonsoft.Json.Linq.JObject lookupData = Newtonsoft.Json.Linq.JObject.Parse(FieldDetails.ToString());
                // The lookup table's position is counted from the size of Table1: with 4 entries
                // in Table1 the name is Table + (2 + 4 + 3) = Table9. The repeat-section variant
                // adds 4 instead of 3, so it reads the table right after this one (Table10 in the
                // same example).
                var lastTab = lookupData["Table" + (2 + lookupData["Table1"].Count() + 3).ToString()];
                // The result is used as four parallel lists: target field names, field types, data
                // types and multiline flags. If it holds fewer than four lists, the indexing below
                // throws and no listener is attached.
                var lookupFields = cflowfns.GetLookupDynamicFields(strFieldName, lastTab);

                // No dependent fields means there is nothing to wire, so the control gets no
                // listener and no load-time lookup.
                if (lookupFields == null || lookupFields?.Count == 0)
                    return;

                // Position i in each of the four lists describes the same dependent field; any
                // list shorter than fields throws at that index inside the loop, after earlier
                // fields have already been wired.
                List<string> fields = lookupFields[0];
                List<string> fieldTypes = lookupFields[1];
                List<string> dataTypes = lookupFields[2];
                List<string> isMultilines = lookupFields[3];
                // The switches below match the exact runtime class name, lower-cased; a control of
                // any other class, including a subclass with its own name, is passed over without
                // error and gets no listener.
                string strCntlType = Cntl.GetType().Name.ToString();

                for (int i = 0; i < fields.Count; i++)
                {
                    // Copying into locals is required: the lambdas below capture these
                    // per-iteration variables, whereas capturing i would leave every handler
                    // reading fields[i] with the final value of i, which equals fields.Count and
                    // is out of range.
                    var strValue = fields[i];
                    var strType = fieldTypes[i];
                    var strDataType = dataTypes[i];

                    // The comparison is case-insensitive, so True or TRUE also select the
                    // multiline path; a null flag or any other text falls to the single-lookup
                    // path.
                    if (isMultilines[i]?.ToLower() == "true")
                    {
                        // On load lookup call 
                        if (IsExecute == "0" && strDefaultValue != "")
                        {
                            // Unlike the single-lookup path, this load-time call does not check
                            // for a network connection first.
                            LookupMultiLineHandler(strValue, strType, strDataType);
                        }

                        // Each case subscribes a handler that reruns the multiline lookup for this
                        // one target field. Here the text field and the editor use TextChanged,
                        // not the TextUpdated event that the single-lookup path uses for them.
                        switch (strCntlType.ToLower())
                        {
                            case "extendedmaterialtextfield":
                                {
                                    var Data = (ExtendedMaterialTextField)Cntl;
                                    Data.TextChanged += (s, ev) =>
                                    {
                                        // The handler ignores the event arguments and reruns the
                                        // lookup on each change the event reports; nothing
                                        // debounces or deduplicates the calls.
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }
                            case "extendededitor":

                                {
                                    var Data = (ExtendedEditor)Cntl;
                                    Data.TextChanged += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };

                                    break;
                                }
                            case "extendedbutton":

                                {
                                    var Data = (ExtendedButton)Cntl;
                                    // The button is given no value event here, so the handler
                                    // filters PropertyChanged down to the Text property, compared
                                    // case-insensitively; any other property change is ignored.
                                    Data.PropertyChanged += (sender, e) =>
                                    {
                                        if (e.PropertyName.ToLower() == "text")
                                        {
                                            LookupMultiLineHandler(strValue, strType, strDataType);
                                        }
                                    };

                                    break;
                                }
                            case "extendeddatepicker":

                                {
                                    var Data = (ExtendedDatePicker)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }
                            case "extendedtimepicker":

                                {
                                    var Data = (ExtendedTimePicker)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }

                            case "extendedpicker":

                                {
                                    var Data = (ExtendedPicker)Cntl;
                                    Data.SelectedIndexChanged += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }
                            case "extendedmaterialswitch":
                                {
                                    var Data = (ExtendedMaterialSwitch)Cntl;
                                    Data.Activated += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }
                            case "bindableradiogroup":
                                {
                                    var Data = (BindableRadioGroup)Cntl;
                                    Data.CheckedChanged += (s, ev) =>
                                    {
                                        LookupMultiLineHandler(strValue, strType, strDataType);
                                    };
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // On load lookup call 
                        if (IsExecute == "0" && strDefaultValue != "" && commfns.DoIHaveInternet())
                        {
                            // Passes 0 and 0 as the last two arguments. When offline, no load-time
                            // lookup happens and only a later value change triggers one.
                            FnLookup(Cntl, fields[i], fieldTypes[i], dataTypes[i], 0, 0);
                        }

                        // On change call for user interactable controls other than EM failback
                        switch (strCntlType.ToLower())
                        {
                            case "extendedmaterialtextfield":
                                {
                                    ExtendedMaterialTextField Data = (ExtendedMaterialTextField)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        // The sender is forwarded, so LookupHandler receives the
                                        // control that raised the event along with the captured
                                        // target field, type and data type.
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }
                            case "extendededitor":

                                {
                                    ExtendedEditor Data = (ExtendedEditor)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };

                                    break;
                                }
                            case "extendedbutton":

                                {
                                    // The button is wired twice: TextUpdated passes the sender,
                                    // while the Text property handler passes the captured btn. If
                                    // one text change raises both events, LookupHandler runs twice
                                    // for it.
                                    ExtendedButton btn = (ExtendedButton)Cntl;
                                    btn.TextUpdated += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    btn.PropertyChanged += (sender, e) =>
                                    {
                                        if (e.PropertyName.ToLower() == "text")
                                        {
                                            LookupHandler(strValue, strType, strDataType, 0, 0, btn);
                                        }
                                    };

                                    break;
                                }
                            case "extendeddatepicker":

                                {
                                    ExtendedDatePicker Data = (ExtendedDatePicker)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }
                            case "extendedtimepicker":

                                {
                                    ExtendedTimePicker Data = (ExtendedTimePicker)Cntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }

                            case "extendedpicker":

                                {
                                    ExtendedPicker Data = (ExtendedPicker)Cntl;
                                    Data.SelectedIndexChanged += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }
                            case "extendedmaterialswitch":
                                {
                                    ExtendedMaterialSwitch Data = (ExtendedMaterialSwitch)Cntl;
                                    Data.Activated += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }
                            case "bindableradiogroup":
                                {
                                    BindableRadioGroup Data = (BindableRadioGroup)Cntl;
                                    Data.CheckedChanged += (s, ev) =>
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                    };
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing table, too few lists or a failed cast, ends
                // wiring for the remaining fields; listeners already attached for earlier fields
                // stay. The exception itself is discarded.
                IsBusy = false;
            }
        }

        /// <summary>
        /// To add multiline lokup call for repeate section for the available fields
        /// </summary>
        /// <param name="strFieldName">Form field name</param>
        /// <param name="Cntl">form field control name</param>
        public async Task LookupMultilineRepeat(string strFieldName, object Cntl, int intRowIndex, string IsExecute, string strDefaultValue)
        {
            // Follows the same flow as LookupMultiline, but it reads the next lookup table, sends
            // every dependent field through FnLookup and LookupHandler with no multiline path, and
            // can run the lookup twice at load. It also contains no await and completes
            // synchronously.
            try
            {
                Newtonsoft.Json.Linq.JObject lookupData = Newtonsoft.Json.Linq.JObject.Parse(FieldDetails.ToString());
                // With 4 entries in Table1 this selects Table + (2 + 4 + 4) = Table10, one past
                // the table that LookupMultiline reads.
                var lastTab = lookupData["Table" + (2 + lookupData["Table1"].Count() + 4).ToString()];
                var lookupFields = cflowfns.GetLookupDynamicFields(strFieldName, lastTab);

                if (lookupFields == null || lookupFields?.Count == 0)
                    return;

                List<string> fields = lookupFields[0];
                List<string> fieldTypes = lookupFields[1];
                List<string> dataTypes = lookupFields[2];
                List<string> isMultilines = lookupFields[3];
                string strCntlType = Cntl.GetType().Name.ToString();

                for (int i = 0; i < fields.Count; i++)
                {

                    // Copied to locals for the same reason as in LookupMultiline: the handlers
                    // must capture this iteration's values, not the shared loop index.
                    var strValue = fields[i];
                    var strType = fieldTypes[i];
                    var strDataType = dataTypes[i];

                    // Runs only for the first row of a record that already exists, is editable and
                    // is online, and passes 1 as the fifth argument, unlike the load-time call
                    // below, which passes 0. Example: row 0 of an existing editable record with a
                    // non-empty default and IsExecute "0" gets both calls, the one with 1 first.
                    if (intRowIndex == 0 && !IsAddNew && !IsReadonlyForm && commfns.DoIHaveInternet())
                    {
                        FnLookup(Cntl, fields[i], fieldTypes[i], dataTypes[i], 1, 0);
                    }

                    // On change call for user interactable controls other than EM failback
                    switch (strCntlType.ToLower())
                    {
                        case "extendedmaterialtextfield":
                            {
                                ExtendedMaterialTextField Data = (ExtendedMaterialTextField)Cntl;
                                Data.TextUpdated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }
                        case "extendededitor":

                            {
                                ExtendedEditor Data = (ExtendedEditor)Cntl;
                                Data.TextUpdated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };

                                break;
                            }
                        case "extendedbutton":

                            {
                                // As in LookupMultiline, the button listens to both TextUpdated
                                // and the Text property change, so a text change that raises both
                                // runs LookupHandler twice.
                                ExtendedButton btn = (ExtendedButton)Cntl;
                                btn.TextUpdated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                btn.PropertyChanged += (sender, e) =>
                                {
                                    if (e.PropertyName.ToLower() == "text")
                                    {
                                        LookupHandler(strValue, strType, strDataType, 0, 0, btn);
                                    }
                                };

                                break;
                            }
                        case "extendeddatepicker":

                            {
                                ExtendedDatePicker Data = (ExtendedDatePicker)Cntl;
                                Data.TextUpdated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }
                        case "extendedtimepicker":

                            {
                                ExtendedTimePicker Data = (ExtendedTimePicker)Cntl;
                                Data.TextUpdated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }

                        case "extendedpicker":

                            {
                                ExtendedPicker Data = (ExtendedPicker)Cntl;
                                Data.SelectedIndexChanged += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }
                        case "extendedmaterialswitch":
                            {
                                ExtendedMaterialSwitch Data = (ExtendedMaterialSwitch)Cntl;
                                Data.Activated += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }
                        case "bindableradiogroup":
                            {
                                BindableRadioGroup Data = (BindableRadioGroup)Cntl;
                                Data.CheckedChanged += (s, ev) =>
                                {
                                    LookupHandler(strValue, strType, strDataType, 0, 0, s);
                                };
                                break;
                            }
                    }

                    // This load-time call comes after the listeners are attached, the reverse of
                    // the order in LookupMultiline. It is gated the same way there, plus the
                    // network check.
                    if (IsExecute == "0" && strDefaultValue != "" && commfns.DoIHaveInternet())
                    {
                        FnLookup(Cntl, fields[i], fieldTypes[i], dataTypes[i], 0, 0);
                    }
                }
            }
            catch (Exception)
            {
                // As in LookupMultiline, a failure leaves earlier fields wired and later ones
                // unwired, and the exception is discarded.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Holds rules whose source control drives a read-only condition. AddReadonlyHandler walks
        /// this list once, so entries added afterwards get no listener unless it runs again, and
        /// running it again re-adds listeners to the earlier entries. Only the reference is
        /// readonly; the list itself can change.
        /// </summary>
        private readonly List<ConditionalOperationParams> conditionalFields = new List<ConditionalOperationParams>();
        /// <summary>
        /// Holds the web-call definitions that AddWebAPIHandler consumes. Each entry's Field holds
        /// one or more comma-separated field names whose controls trigger that call. The same
        /// once-only wiring rule applies as for conditionalFields.
        /// </summary>
        public List<WebAPIFields> WebAPIFields { get; } = new List<WebAPIFields>();

        /// <summary>
        /// To add readonly condition on fields by change event
        /// </summary>
        public void AddReadonlyHandler()
        {
            // The foreach variable is scoped to each iteration, so every lambda below keeps its
            // own readonlyParams entry rather than the last one. An entry whose FromCntl is null
            // throws at GetType and also stops the loop.
            try
            {
                // Each entry in conditionalFields is wired by the runtime type of its FromCntl; a
                // cast that fails throws and ends wiring for all remaining entries.
                foreach (ConditionalOperationParams readonlyParams in conditionalFields)
                {
                    // The branch depends on whether StrField is set. Only the branch below
                    // handles a button group, and its text field listens to TextUpdated.
                    if (readonlyParams.StrField != null)
                    {
                        // On change call for user interactable controls other than EM failback
                        switch (readonlyParams.FromCntl.GetType().Name.ToLower())
                        {
                            case "extendedmaterialtextfield":
                                {
                                    var Data = (ExtendedMaterialTextField)readonlyParams.FromCntl;

                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        // The handler gets the whole rule and the control that
                                        // raised the event, so one method serves every control
                                        // type.
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendededitor":
                                {
                                    var Data = (ExtendedEditor)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedbutton":
                                {
                                    // Both subscriptions call ConditionReadonlyHandler, so a text
                                    // change that raises TextUpdated and the Text property
                                    // notification evaluates the rule twice.
                                    var Data = (ExtendedButton)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    Data.PropertyChanged += (sender, e) =>
                                    {
                                        if (e.PropertyName.ToLower() == "text")
                                        {
                                            ConditionReadonlyHandler(readonlyParams, sender);
                                        }
                                    };
                                    break;
                                }
                            case "extendeddatepicker":
                                {
                                    var Data = (ExtendedDatePicker)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedtimepicker":
                                {
                                    var Data = (ExtendedTimePicker)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedpicker":
                                {
                                    var Data = (ExtendedPicker)readonlyParams.FromCntl;
                                    Data.SelectedIndexChanged += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedmaterialswitch":
                                {
                                    var Data = (ExtendedMaterialSwitch)readonlyParams.FromCntl;
                                    Data.Activated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "bindableradiogroup":
                                {
                                    var Data = (BindableRadioGroup)readonlyParams.FromCntl;
                                    Data.CheckedChanged += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "buttongroup":
                                {
                                    var Data = (ButtonGroup)readonlyParams.FromCntl;
                                    // The clicked index is ignored. The handler receives the
                                    // approval status from apprControls instead of a control, so
                                    // that status must already be updated when Clicked is
                                    // raised.
                                    Data.Clicked += (int s) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, apprControls.ApprovalStatus);
                                    };
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // On change call for user interactable controls other than EM failback
                        switch (readonlyParams.FromCntl.GetType().Name.ToLower())
                        {
                            case "extendedmaterialtextfield":
                                {
                                    // When StrField is null, the text field reacts to any
                                    // Text property change, including changes made in code.
                                    // TextUpdated is not used here.
                                    var Data = (ExtendedMaterialTextField)readonlyParams.FromCntl;

                                    Data.PropertyChanged += (sender, e) =>
                                    {
                                        if (e.PropertyName.ToLower() == "text")
                                        {
                                            ConditionReadonlyHandler(readonlyParams, sender);
                                        }
                                    };
                                    break;
                                }
                            case "extendededitor":
                                {
                                    var Data = (ExtendedEditor)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedbutton":
                                {
                                    // Same double wiring as the button in the other branch: one
                                    // text change may evaluate the rule once per event raised.
                                    var Data = (ExtendedButton)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    Data.PropertyChanged += (sender, e) =>
                                    {
                                        if (e.PropertyName.ToLower() == "text")
                                        {
                                            ConditionReadonlyHandler(readonlyParams, sender);
                                        }
                                    };
                                    break;
                                }
                            case "extendeddatepicker":
                                {
                                    var Data = (ExtendedDatePicker)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedtimepicker":
                                {
                                    var Data = (ExtendedTimePicker)readonlyParams.FromCntl;
                                    Data.TextUpdated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedpicker":
                                {
                                    var Data = (ExtendedPicker)readonlyParams.FromCntl;
                                    Data.SelectedIndexChanged += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "extendedmaterialswitch":
                                {
                                    var Data = (ExtendedMaterialSwitch)readonlyParams.FromCntl;
                                    Data.Activated += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                            case "bindableradiogroup":
                                {
                                    var Data = (BindableRadioGroup)readonlyParams.FromCntl;
                                    Data.CheckedChanged += (s, ev) =>
                                    {
                                        ConditionReadonlyHandler(readonlyParams, s);
                                    };
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On failure only IsBusy is touched; nothing is reported to the caller or the
                // user.
                IsBusy = false;
            }
        }
        #endregion

        #region WebAPI
        /// <summary>
        /// To add Web call for Available Fields
        /// </summary>
        public async Task AddWebAPIHandler()
        {
            // IsBusy is raised for the loop and lowered on both the normal and the failure path.
            // Because nothing is awaited, both happen before the method returns.
            try
            {
                IsBusy = true;

                foreach (WebAPIFields APIitem in WebAPIFields)
                {
                    // Names are split on commas with no trimming, so "Qty, Price" looks up "Qty"
                    // and " Price" with its leading space. A null Field throws here and ends
                    // wiring for all later entries.
                    foreach (string strField in APIitem.Field.Split(','))
                    {
                        // A name with no matching control in AllSectionControls is skipped
                        // silently. A control named twice, in one Field or across entries, gets
                        // one set of listeners for each mention.
                        var Cntl = cflowfns.FindElementByField(strField, AllSectionControls);

                        if (Cntl != null)
                        {
                            switch (Cntl.GetType().Name.ToString().ToLower())
                            {
                                case "extendedmaterialtextfield":
                                    {
                                        ExtendedMaterialTextField Data = (ExtendedMaterialTextField)Cntl;

                                        // The text field is wired two ways: TextUpdated goes
                                        // through APIHandler with the sender, while a Text
                                        // property change calls WebAPICaller directly without any
                                        // control. One edit that raises both runs both paths.
                                        Data.TextUpdated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };

                                        Data.PropertyChanged += (sender, e) =>
                                        {
                                            if (e.PropertyName.ToLower() == "text")
                                            {
                                                WebAPICaller(APIitem);
                                            }
                                        };

                                        break;
                                    }
                                case "extendededitor":
                                    {

                                        // From here on, each control type has only its one value
                                        // event, routed through APIHandler with the sender; only
                                        // the text field and the button also call WebAPICaller
                                        // directly.
                                        ExtendedEditor Data = (ExtendedEditor)Cntl;

                                        Data.TextUpdated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };

                                        break;
                                    }
                                case "extendedbutton":
                                    {
                                        ExtendedButton btn = (ExtendedButton)Cntl;

                                        btn.TextUpdated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };

                                        // As with the text field, the button's Text property
                                        // change bypasses APIHandler and calls WebAPICaller
                                        // directly with just the entry.
                                        btn.PropertyChanged += (sender, e) =>
                                        {
                                            if (e.PropertyName.ToLower() == "text")
                                            {
                                                WebAPICaller(APIitem);
                                            }
                                        };

                                        break;
                                    }
                                case "extendeddatepicker":

                                    {
                                        ExtendedDatePicker Data = (ExtendedDatePicker)Cntl;
                                        Data.TextUpdated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };
                                        break;
                                    }
                                case "extendedtimepicker":

                                    {
                                        ExtendedTimePicker Data = (ExtendedTimePicker)Cntl;
                                        Data.TextUpdated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };
                                        break;
                                    }

                                case "extendedpicker":

                                    {
                                        ExtendedPicker Data = (ExtendedPicker)Cntl;
                                        Data.SelectedIndexChanged += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };
                                        break;
                                    }
                                case "extendedmaterialswitch":
                                    {
                                        ExtendedMaterialSwitch Data = (ExtendedMaterialSwitch)Cntl;
                                        Data.Activated += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };
                                        break;
                                    }
                                case "bindableradiogroup":
                                    {
                                        BindableRadioGroup Data = (BindableRadioGroup)Cntl;
                                        Data.CheckedChanged += (s, ev) =>
                                        {
                                            APIHandler(APIitem, s);
                                        };
                                        break;
                                    }
                            }
                        }
                    }
                }

                // Reached only when every entry was wired. A failure part-way leaves earlier
                // controls wired and jumps to the catch, which clears the flag as well.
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
