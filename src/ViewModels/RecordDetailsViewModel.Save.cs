/*
 * Wires form controls to recalculation handlers and runs the save flow for a record's details
 * screen. AddMathChangeEventToControl subscribes a source control's update events so that editing
 * it reruns a concatenation, date, time or math calculation. SetGroupValues copies group settings
 * from the first JSON entry into view-model properties that control encryption, attachments, table
 * row editing and location tracking. SaveRecord collects field values, checks uniqueness with the
 * service, then saves a new record or updates an existing one. It shows a loading dialog
 * throughout and uses IsBusy to stop a second save from starting while one is running.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XF.Material.Forms.UI.Dialogs;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        //To Add event handler for fields
        public void AddMathChangeEventToControl(MathOperationsParams mathParams, string strOperationType)
        {
            // Any exception raised while wiring is swallowed, so a control that fails to cast is
            // left without a handler and nothing reports it.
            try
            {
                // The match is on the lower-cased runtime type name, so only these exact types are
                // wired, and a subclass with a different name is skipped. A null FromCntl gives a
                // null key that matches no case. In every case the operation code works the same
                // way: "1" selects concatenation, "2" date, "3" time, and any other value,
                // including null, selects the math handler.
                switch (mathParams.FromCntl?.GetType().Name.ToString().ToLower())
                {
                    case "extendedmateriallabel":
                        ExtendedMaterialLabel label = (ExtendedMaterialLabel)mathParams.FromCntl;
                        // Each call adds another handler and none is removed, so wiring the same
                        // control twice makes each update run the calculation twice.
                        if (strOperationType == "1")
                            label.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            label.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            label.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            label.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;

                    case "extendedmaterialtextfield":
                        ExtendedMaterialTextField text = (ExtendedMaterialTextField)mathParams.FromCntl;
                        if (strOperationType == "1")
                            text.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            text.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            text.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            text.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;

                    case "extendededitor":
                        ExtendedEditor editor = (ExtendedEditor)mathParams.FromCntl;
                        if (strOperationType == "1")
                            editor.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            editor.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            editor.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            editor.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;

                    case "extendedbutton":
                        ExtendedButton button = (ExtendedButton)mathParams.FromCntl;
                        // Buttons are the only control here that also listen to PropertyChanged,
                        // so that setting the Text property directly recalculates as well.
                        if (strOperationType == "1")
                            button.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            button.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            button.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            button.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        //To trigger if text chnaged through button.lbl_val.Text = ""

                        button.PropertyChanged += (sender, e) =>
                        {
                            // This compares the property name without regard to case. It calls the
                            // operation methods directly rather than the handler methods used for
                            // TextUpdated, and the mapping from operation code to operation is the
                            // same.
                            if (e.PropertyName.ToLower() == "text")
                            {
                                if (strOperationType == "1")
                                    ConcadinationOperation(mathParams);
                                else if (strOperationType == "2")
                                    DateCalculation(mathParams);
                                else if (strOperationType == "3")
                                    TimeCalculation(mathParams);
                                else
                                    MathOperations(mathParams);
                            }
                        };
                        break;

                    case "extendeddatepicker":
                        ExtendedDatePicker datePicker = (ExtendedDatePicker)mathParams.FromCntl;
                        if (strOperationType == "1")
                            datePicker.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            datePicker.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            datePicker.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            datePicker.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;

                    case "extendedtimepicker":
                        ExtendedTimePicker timePicker = (ExtendedTimePicker)mathParams.FromCntl;
                        if (strOperationType == "1")
                            timePicker.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            timePicker.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            timePicker.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            timePicker.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;

                    case "extendedpicker":
                        ExtendedPicker picker = (ExtendedPicker)mathParams.FromCntl;
                        if (strOperationType == "1")
                            picker.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            picker.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            picker.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            picker.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;
                    case "extendedmaterialswitch":
                        ExtendedMaterialSwitch materialSwitch = (ExtendedMaterialSwitch)mathParams.FromCntl;
                        if (strOperationType == "1")
                            materialSwitch.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            materialSwitch.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            materialSwitch.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            materialSwitch.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;
                    case "bindableradiogroup":
                        BindableRadioGroup bindableRadio = (BindableRadioGroup)mathParams.FromCntl;
                        if (strOperationType == "1")
                            bindableRadio.TextUpdated += async (s, ev) => await ConcadinationHandler(mathParams, s);
                        else if (strOperationType == "2")
                            bindableRadio.TextUpdated += (s, ev) => DateCalculationHandler(mathParams, s);
                        else if (strOperationType == "3")
                            bindableRadio.TextUpdated += (s, ev) => TimeCalculationHandler(mathParams, s);
                        else
                            bindableRadio.TextUpdated += (s, ev) => MathOpeartionHandler(mathParams, s);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the first element of grpDetails is read. If grpDetails is null or empty, the
        /// indexer throws and the exception is swallowed, so every property keeps its previous
        /// value. A missing key yields null through the ?. operator, which turns a flag into false
        /// and leaves a string property null.
        /// </summary>
        public void SetGroupValues(JToken grpDetails)
        {
            try
            {
                // The comparison ignores case, so "TRUE" and "True" both enable encryption.
                if (grpDetails[0]["File_Encryption"]?.ToString().ToLower() == "true")
                {
                    EncStatus = "true";
                    // The preference is written only when encryption is on. The false branch does
                    // not change the stored "EncDec" value, so a value stored by an earlier group
                    // stays in place.
                    Preferences.Set("EncDec", EncStatus);
                }
                else
                {
                    EncStatus = "false";
                }
                isAttachmentMandatory = grpDetails[0]["Attachment_Mandatory"]?.ToString().ToLower() == "true" ? true : false;
                isAttachmentsVisibile = grpDetails[0]["Attachment_Visible"]?.ToString().ToLower() == "true" ? true : false;
                // This flag checks for "yes", unlike the other flags, which check for "true". A
                // value of "true" therefore leaves table add and delete hidden.
                ShowTblAddDelete = grpDetails[0]["OTM_Delete"]?.ToString().ToLower() == "yes" ? true : false;
                LocationTracking = grpDetails[0]["Location_Tracking"]?.ToString().ToLower() == "true" ? true : false;
                Is_Lookup = grpDetails[0]["Is_Lookup"]?.ToString();
                ApprovalID = grpDetails[0]["Approval_ID"]?.ToString();
                GroupType = grpDetails[0]["Group_Type"]?.ToString();
                WorkflowName = grpDetails[0]["Dept_Name"]?.ToString();
                MainGroupID = grpDetails[0]["Main_Group_ID"]?.ToString();
                GroupName = grpDetails[0]["Group_Name"]?.ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// draftFlag is passed unchanged to the save or update call. The loading dialog opens
        /// before the busy check, so a call made during another save only shows and dismisses the
        /// dialog.
        /// </summary>
        public async Task SaveRecord(string draftFlag)
        {
            var dialog = await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting Field values... Please wait...");
            try
            {
                // This guard stops overlapping saves. IsBusy is reset on both the normal path and
                // the exception path.
                if (!IsBusy)
                {
                    IsBusy = true;

                    //Get Field Values
                    GetFieldValues();

                    //Check Unique ID
                    dialog.MessageText = "Checking unique values... Please wait";
                    string uniqueStatus = await welbevikServ.CheckUnique(Client, RecordID, GroupID, strUniqueVal, strUniqueField, "0", Username);
                    // The OTM uniqueness check runs even when the main check has already failed,
                    // so both service calls always complete before any decision is made.
                    string strUniqueOTMstatus = await GetAndCheckUniqueinOTM();
                    // The main status is compared without regard to case. The OTM status below is
                    // compared exactly, as "" or "allow".
                    if (uniqueStatus.ToLower() == "allow")
                    {
                        // Saving proceeds only when the OTM check returns an empty string or
                        // "allow". For example, "allow" from both checks leads to a save, while an
                        // OTM status of "Duplicate row" stops the save and is shown as the alert
                        // text.
                        if (strUniqueOTMstatus == "" || strUniqueOTMstatus == "allow")
                        {
                            //Save/Update Recorddata
                            dialog.MessageText = "Updating your details... Please wait...";
                            // IsAddNew decides between creating a new record and updating the
                            // existing one.
                            if (IsAddNew)
                                await SaveRecordDetails(draftFlag);
                            else
                                await UpdateRecordDetails(draftFlag);
                        }
                        else
                        {
                            await MaterialDialog.Instance.AlertAsync(strUniqueOTMstatus, "Welbevik Alert", "OK");
                        }
                    }
                    else if (uniqueStatus.ToLower() == "session")
                    {
                        await MaterialDialog.Instance.AlertAsync("Unable to save due to session conflict." +
                            "This is likely because you have welbevik open in multiple tabs of your browser. If that is not the case, please report a problem by sending an email to support@helpdesk.example.", "Welbevik Alert", "OK");
                    }
                    else if (uniqueStatus.ToLower() == "error")
                    {
                        await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later. Error Code - C25", "Welbevik Alert", "OK");
                    }
                    else
                    {
                        // The returned status text is itself used as the message shown to the
                        // user.
                        await MaterialDialog.Instance.AlertAsync(uniqueStatus, "Welbevik Alert", "OK");
                    }
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                // If uniqueStatus is null, ToLower throws and the save ends here with a general
                // alert.
                IsBusy = false;
                // The catch does not rethrow, so execution continues to the dialog dismissal and
                // the loading dialog closes on every path.
                await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later.", "Welbevik Alert", "OK");
            }
            await dialog.DismissAsync();
        }
    }
}
