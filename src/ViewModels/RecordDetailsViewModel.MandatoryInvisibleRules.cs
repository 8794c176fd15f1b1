/*
 * Wires up conditional "mandatory" and "invisible" rules for the record form, using rule rows that
 * sit in the FieldDetails JSON at table positions computed from the size of Table1. For each rule
 * row, both methods build one ConditionalOperationParams, find the form controls for every field
 * named in the row's comma-separated Field list, and subscribe those controls' change events to
 * the matching evaluator. Every control found is also evaluated once right away, so the form
 * reflects the rule before the user edits anything. Fields prefixed "R_" are tied to the approval
 * status control instead of a section or table control. The two methods mirror each other and
 * differ in which JSON table they read and which evaluator and handler they call.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region Conditional Workflow
        #region Mandatory
        /// <summary>
        /// Reads the mandatory rule table and attaches ConditionMandatory /
        /// ConditionMandatoryHandler to every control a rule depends on. The method contains no
        /// await, so all of its work runs synchronously before the returned task completes. It only
        /// adds handlers and removes none, so calling it again on the same controls subscribes them
        /// a second time.
        /// </summary>
        public async Task ConditionalMandatory_Async()
        {
            try
            {
                // IsBusy stays true for the whole setup and is cleared on both the normal and the
                // exception path.
                IsBusy = true;
                // FieldDetails is reparsed on every call; the JSON is expected to hold properties
                // named "Table1", "Table2" and so on.
                JObject MandatoryDetails = JObject.Parse(FieldDetails.ToString());
                JToken jold = MandatoryDetails["Table1"];
                // The mandatory table's position depends on how many entries Table1 has. For
                // example, if Table1 holds 3 entries, this gives 2 + 3 + 7 = 12, so rules are read
                // from "Table12". The invisible rules use +8 and therefore sit in the next table.
                int mandaindex = 2 + jold.Count() + 7;
                string jString2 = "Table" + (mandaindex.ToString());
                JToken Mandatoryarray = MandatoryDetails[jString2];
                // If the computed table is absent, the token is null and Count() throws, which
                // lands in the catch with no rule wired.
                if (Mandatoryarray.Count() > 0)
                {
                    for (int i = 0; i < Mandatoryarray.Count(); i++)
                    {
                        var OutputFieldname = (Mandatoryarray[i]["Field_Name"]).ToString();
                        // Field can name several trigger fields, for example "Amount,Status"
                        // yields two entries, and each one gets its own event wiring below.
                        var conFlds = (Mandatoryarray[i]["Field"]).ToString().Split(',');

                        // A single params object per rule row is captured by every handler
                        // subscribed for that row, so all of them evaluate against the same
                        // operator, value, conjunction and bracket data.
                        var Newparams = new ConditionalOperationParams
                        {
                            StrOutputFieldName = OutputFieldname,
                            StrOutputFieldType = (Mandatoryarray[i]["Main_Field_Type"]).ToString(),
                            StrOutputDataType = (Mandatoryarray[i]["Main_Data_Type"]).ToString(),
                            StrField = (Mandatoryarray[i]["Field"]).ToString(),
                            StrField_Type = (Mandatoryarray[i]["Field_Type"]).ToString(),
                            StrFieldDatatype = (Mandatoryarray[i]["Data_Type"]).ToString(),
                            StrOperator = (Mandatoryarray[i]["Operator"]).ToString(),
                            StrValue = (Mandatoryarray[i]["Value"]).ToString(),
                            StrConjuction = (Mandatoryarray[i]["Conjunction"]).ToString(),
                            StrOpenBrackets = (Mandatoryarray[i]["Open_Bracket"]).ToString(),
                            StrCloseBrackets = (Mandatoryarray[i]["Close_Bracket"]).ToString()
                        };


                        for (int j = 0; j < conFlds.Length; j++)
                        {
                            // The first two characters equal "R_" only when the name starts with
                            // "R_", and the name must be at least 3 characters long. For example,
                            // "R_1" takes this branch, while "R_" alone falls to the control
                            // lookup below.
                            if (conFlds[j].ToString().Length >= 3 && conFlds[j].ToString().Substring(0, 2).Contains("R_"))
                            {
                                // With no approval status control on the form, an "R_" field is
                                // skipped entirely and neither subscribes nor evaluates.
                                if (apprControls.ApprovalStatus != null)
                                {
                                    Newparams.FromCntl = apprControls.ApprovalStatus;
                                    // The handler receives the approval control itself rather than
                                    // the event argument, so the evaluation always refers to that
                                    // control.
                                    this.apprControls.ApprovalStatus.Clicked += (s => ConditionMandatoryHandler(Newparams, apprControls.ApprovalStatus));
                                    ConditionMandatory(Newparams);
                                }
                            }
                            else
                            {
                                List<object> allElementByFields = new List<object>();
                                // An index of -1 means the field is not inside a table, so one
                                // control is looked up among the section controls. Any other index
                                // means the field lives in a table, and every matching control
                                // across that table's rows is gathered.
                                int index = commfns.GetTableIndexFromFieldName(conFlds[j]);
                                if (index == -1)
                                {
                                    // The lookup result is added even if it is null; the null
                                    // check below then skips subscribing but still runs the
                                    // evaluation.
                                    allElementByFields.Add(cflowfns.FindElementByField(conFlds[j], AllSectionControls));
                                }
                                else
                                {
                                    allElementByFields = cflowfns.FindAllElementByFieldInOTM(conFlds[j], index, AllTblControls, AllSectionControls);
                                }
                                for (int m = 0; m < allElementByFields.Count; m++)
                                {
                                    var EventControl = allElementByFields[m];
                                    // FromCntl is overwritten for each control. Because the
                                    // handlers share this params object, it holds whichever
                                    // control was assigned last, while the TextUpdated handlers
                                    // also receive the firing control as the sender.
                                    Newparams.FromCntl = EventControl;
                                    if (EventControl != null)
                                    {
                                        // Dispatch uses the runtime type's exact class name in
                                        // lower case, so a subclass with a different name matches
                                        // no case and gets no subscription.
                                        switch (EventControl.GetType().Name.ToString().ToLower())
                                        {
                                            // Labels raise no TextUpdated here. Instead, any
                                            // property change is filtered to the Text property,
                                            // and the evaluator is called directly rather than
                                            // through the handler.
                                            case ("extendedmateriallabel"):
                                                ((ExtendedMaterialLabel)EventControl).PropertyChanged += (sender, e) =>
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionMandatory(Newparams);
                                                    }
                                                };
                                                break;
                                            case ("extendedmaterialtextfield"):
                                                ((ExtendedMaterialTextField)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            case ("extendededitor"):
                                                ((ExtendedEditor)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            case ("extendedbutton"):
                                                var efw = (ExtendedButton)EventControl;
                                                efw.TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                // Buttons are wired twice: TextUpdated goes through
                                                // the handler, and a Text property change calls the
                                                // evaluator directly. A single text change that
                                                // raises both will evaluate the rule twice.
                                                efw.PropertyChanged += (sender, e) =>
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionMandatory(Newparams);
                                                    }
                                                };
                                                break;
                                            case ("extendeddatepicker"):
                                                ((ExtendedDatePicker)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            case ("extendedtimepicker"):
                                                ((ExtendedTimePicker)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            case ("extendedpicker"):
                                                ((ExtendedPicker)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            // For switches the mandatory rule listens to
                                            // Activated, whereas the invisible rule further down
                                            // listens to TextUpdated.
                                            case ("extendedmaterialswitch"):
                                                ((ExtendedMaterialSwitch)EventControl).Activated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;
                                            case ("bindableradiogroup"):
                                                ((BindableRadioGroup)EventControl).TextUpdated += (s, ev) => ConditionMandatoryHandler(Newparams, s);
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    // This runs for every control found, including null ones, so a
                                    // rule row with several trigger controls is evaluated once per
                                    // control during setup.
                                    ConditionMandatory(Newparams);
                                }
                            }

                        }
                    }

                }
                IsBusy = false;
            }
            catch (Exception)
            {
                // Any failure while reading or wiring rules is swallowed. Subscriptions made
                // before the failure remain in place, and later rows are not processed.
                IsBusy = false;
            }
        }
        #endregion

        #region Invisible
        /// <summary>
        /// Same procedure as ConditionalMandatory_Async, but it reads the invisible rule table and
        /// routes every change to ConditionInvisible / ConditionInvisibleHandler. Like that method,
        /// it runs synchronously, adds handlers without removing any, and clears IsBusy on every
        /// exit path.
        /// </summary>
        public async Task ConditionalInvisible_Async()
        {
            try
            {
                IsBusy = true;
                JObject InvisibleDetails = JObject.Parse(FieldDetails.ToString());
                JToken jold = InvisibleDetails["Table1"];
                // One table beyond the mandatory one. For example, with 3 entries in Table1 this
                // reads "Table13".
                int invisibleindex = 2 + jold.Count() + 8;
                string jString2 = "Table" + (invisibleindex.ToString());
                JToken Invisiblearray = InvisibleDetails[jString2];
                if (Invisiblearray.Count() > 0)
                {
                    for (int i = 0; i < Invisiblearray.Count(); i++)
                    {
                        var OutputFieldname = (Invisiblearray[i]["Field_Name"]).ToString();
                        // As with mandatory rules, each comma-separated name in Field is wired on
                        // its own, while all of them share the params object built next.
                        var conFlds = (Invisiblearray[i]["Field"]).ToString().Split(',');

                        var invisibleParams = new ConditionalOperationParams
                        {
                            StrOutputFieldName = OutputFieldname,
                            StrOutputFieldType = (Invisiblearray[i]["Main_Field_Type"]).ToString(),
                            StrOutputDataType = (Invisiblearray[i]["Main_Data_Type"]).ToString(),
                            StrField = (Invisiblearray[i]["Field"]).ToString(),
                            StrField_Type = (Invisiblearray[i]["Field_Type"]).ToString(),
                            StrFieldDatatype = (Invisiblearray[i]["Data_Type"]).ToString(),
                            StrOperator = (Invisiblearray[i]["Operator"]).ToString(),
                            StrValue = (Invisiblearray[i]["Value"]).ToString(),
                            StrConjuction = (Invisiblearray[i]["Conjunction"]).ToString(),
                            StrOpenBrackets = (Invisiblearray[i]["Open_Bracket"]).ToString(),
                            StrCloseBrackets = (Invisiblearray[i]["Close_Bracket"]).ToString()
                        };

                        for (int j = 0; j < conFlds.Length; j++)
                        {
                            // Only names beginning with "R_" and at least 3 characters long are
                            // bound to the approval status control. Shorter names go through the
                            // control lookup instead.
                            if (conFlds[j].ToString().Length >= 3 && conFlds[j].ToString().Substring(0, 2).Contains("R_"))
                            {
                                if (apprControls.ApprovalStatus != null)
                                {
                                    invisibleParams.FromCntl = apprControls.ApprovalStatus;
                                    // The approval control is passed explicitly so the evaluator
                                    // always receives it as the originating control.
                                    this.apprControls.ApprovalStatus.Clicked += (s => ConditionInvisibleHandler(invisibleParams, apprControls.ApprovalStatus));
                                    ConditionInvisible(invisibleParams);
                                }
                            }
                            else
                            {
                                List<object> allElementByFields = new List<object>();
                                // A return of -1 selects the single-control lookup in the section
                                // controls. Any other value gathers every instance of the field in
                                // that table.
                                int index = commfns.GetTableIndexFromFieldName(conFlds[j]);
                                if (index == -1)
                                {
                                    allElementByFields.Add(cflowfns.FindElementByField(conFlds[j], AllSectionControls));
                                }
                                else
                                {
                                    allElementByFields = cflowfns.FindAllElementByFieldInOTM(conFlds[j], index, AllTblControls, AllSectionControls);
                                }
                                for (int m = 0; m < allElementByFields.Count; m++)
                                {
                                    var EventControl = allElementByFields[m];
                                    // The shared params object's FromCntl ends up pointing at the
                                    // last control processed. Handlers that take a sender also
                                    // pass the firing control separately.
                                    invisibleParams.FromCntl = EventControl;
                                    if (EventControl != null)
                                    {
                                        // Only these exact lower-cased class names get a
                                        // subscription; anything else is still evaluated once
                                        // below but will not re-trigger the rule.
                                        switch (EventControl.GetType().Name.ToString().ToLower())
                                        {
                                            // Text changes on a label call the evaluator directly,
                                            // without going through ConditionInvisibleHandler.
                                            case ("extendedmateriallabel"):
                                                ((ExtendedMaterialLabel)EventControl).PropertyChanged += (sender, e) =>
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionInvisible(invisibleParams);
                                                    }
                                                };
                                                break;
                                            case ("extendedmaterialtextfield"):
                                                ((ExtendedMaterialTextField)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            case ("extendededitor"):
                                                ((ExtendedEditor)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            case ("extendedbutton"):
                                                var efa = (ExtendedButton)EventControl;
                                                efa.TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                // Buttons subscribe both TextUpdated and a Text
                                                // property filter, so one change can evaluate the
                                                // rule twice.
                                                efa.PropertyChanged += (sender, e) =>
                                                {
                                                    if (e.PropertyName.ToLower() == "text")
                                                    {
                                                        ConditionInvisible(invisibleParams);
                                                    }
                                                };
                                                break;
                                            case ("extendeddatepicker"):
                                                ((ExtendedDatePicker)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            case ("extendedtimepicker"):
                                                ((ExtendedTimePicker)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            case ("extendedpicker"):
                                                ((ExtendedPicker)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            // Here the switch's TextUpdated event is used rather
                                            // than Activated.
                                            case ("extendedmaterialswitch"):
                                                ((ExtendedMaterialSwitch)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            case ("bindableradiogroup"):
                                                ((BindableRadioGroup)EventControl).TextUpdated += (s, ev) => ConditionInvisibleHandler(invisibleParams, s);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    // This initial evaluation sets the visibility from the current
                                    // values even for null lookups, which only skipped
                                    // subscribing.
                                    ConditionInvisible(invisibleParams);
                                }
                            }
                        }
                    }
                }

                IsBusy = false;
            }
            catch (Exception)
            {
                // Errors are discarded after clearing IsBusy. Rules wired before the failure stay
                // active, and later rows are not processed.
                IsBusy = false;
            }
        }
        #endregion
        #endregion
    }
}
