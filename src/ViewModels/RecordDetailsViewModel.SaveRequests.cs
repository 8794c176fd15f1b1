/*
 * Sends a record's form values to a backend service, either as a new record or as an update to an
 * existing one, and turns the service's JSON reply into dialogs. Both public methods take the same
 * path. They set IsBusy, check mandatory fields and attachments only when draftFlag is "0", and
 * run an inventory check for one department. Then they call the service, log the action through
 * tracker, and read three tables from the reply to choose between an error alert and a success
 * dialog followed by PopAsync. They read shared view model fields such as fValues, Client,
 * Username, GroupID, DeptID, DeptName and GroupName, which must be set before either is called.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using ZalriTix.Helpers;
using ZalriTix.CustomControls;
using ZalriTix.Services;
using ZalriTix.Views;
using ZalriTix.Models;
using XF.Material.Forms.UI.Dialogs;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using XF.Material.Forms.UI.Dialogs.Configurations;
using XF.Material.Forms.UI;
using XF.Material.Forms;
using Xamarin.Essentials;
using TEditor;
using TEditor.Abstractions;
using ZalriTix.Custom_Renderer;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms.Maps;
using System.Runtime.CompilerServices;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Saves a new record. A draftFlag of "0" means a full submit: mandatory fields are
        /// checked, and so is at least one attachment where the attachment area is visible and
        /// required. Any other value skips both checks and goes straight to the inventory check and
        /// the save. Outcomes reach the user only through dialogs, and the catch turns every
        /// exception into a connection alert, so none escapes to the caller.
        /// </summary>
        public async Task SaveRecordDetails(string draftFlag)
        {
            try
            {
                // Raised before any await so bindings can show a busy state during validation and
                // the network call.
                IsBusy = true;
                // Splits the submit path from the draft path. Both branches repeat the same save
                // and reply handling, so a change to one usually belongs in the other as well.
                if (draftFlag == "0")
                {
                    // Checks the controls in both the section and table collections. When this
                    // returns false, nothing is sent and the user sees only the mandatory-fields
                    // alert in the else below.
                    if (cflowfns.CheckmandatoryFields(AllSectionControls, AllTblControls))
                    {
                        // An attachment is demanded only when the attachment area is both visible
                        // and marked mandatory. With att empty in that case, the method returns
                        // before contacting the service.
                        if (draftFlag == "0" && isAttachmentsVisibile && isAttachmentMandatory && att.Count == 0)
                        {
                            await MaterialDialog.Instance.AlertAsync("A document must be attached before saving this request.", "Welbevik Alert", "OK", null);
                            return;
                        }

                        // The department comparison is case-insensitive through ToLower, so a name
                        // differing only in case still triggers the inventory check. DeptName must
                        // be non-null here, or the call throws and the catch shows the connection
                        // alert.
                        if (DeptName.ToLower() == "obretec enquiry and sales process")
                        {
                            var isAvail = await ValidateInventory();
                            // Any answer other than the exact string "allow" stops the save before
                            // the service call. This method shows no message of its own for that
                            // case.
                            if (isAvail != "allow")
                                return;
                        }

                        // Preferences.Get returns the empty string when no time zone name was
                        // stored, and that empty value is passed to the service unchanged.
                        var timeZoneName = Preferences.Get("TimeZoneName", string.Empty);
                        // The literal "0" and draftFlag are separate arguments. draftFlag is
                        // forwarded exactly as received.
                        var res = await welbevikServ.SaveRecord(fValues, Client, Username, GroupID, "0", draftFlag, timeZoneName, DateFormat, DeptID, GroupName);
                        // Logged as soon as the service returns and before the reply is inspected,
                        // so a save the server rejects is tracked the same way as one that
                        // succeeds. For a draft flag of "1" the text ends in "- Is Draft = 1".
                        await tracker.Track(this.Username, this.Client,"Save record", this.DeptName + " - Is Draft = " + draftFlag);
                        // The reply is read as a generic object and then turned back into text for
                        // JObject.Parse. The reply must therefore be a JSON object, and a parse
                        // failure lands in the catch as the connection alert.
                        dynamic Data = JsonConvert.DeserializeObject<object>(res.ToString(), new JsonSerializerSettings
                        { NullValueHandling = NullValueHandling.Ignore });

                        JObject obj = JObject.Parse(Data?.ToString());

                        // Table decides the outcome, while Table1 and Table2 only supply optional
                        // extra lines for the success dialog. All three keys must be present,
                        // because Count() on the null token of a missing key throws.
                        JToken jMsg = obj["Table"];
                        JToken jresponse = obj["Table1"];
                        JToken jCflowresponse = obj["Table2"];

                        // Only the first row of Table1 is read; any later rows are ignored.
                        string Msg = "";

                        if (jresponse.Count() > 0)
                        {
                            // Used as is with no filtering, so an empty Msg later adds no label
                            // while any other text is shown.
                            Msg += ((dynamic)jresponse[0])["Msg"].ToString();
                        }

                        string welbevikMsg = "";
                        if (jCflowresponse.Count() > 0)
                        {
                            // Keeps Table2's first Msg only when it exists and its text is neither
                            // empty nor the word "null" in any casing; otherwise welbevikMsg stays
                            // empty. For example, "NULL" yields "", while "Approved by Finance" is
                            // kept in its original casing, because ToLower is used only in the
                            // comparisons.
                            welbevikMsg = ((dynamic)jCflowresponse[0])["Msg"]?.ToString().ToLower() != null && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "null" && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "" ? ((dynamic)jCflowresponse[0])["Msg"].ToString() : "";
                        }

                        // An empty Table produces no dialog and no navigation: control falls
                        // through to clearing IsBusy.
                        if (jMsg.Count() > 0)
                        {
                            // The outcome word is compared in lower case, so "Session", "ERROR" or
                            // "Update Issue" reach the same branches. Any other value, including
                            // unrecognised text, is treated as success.
                            if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "session")
                            {
                                await MaterialDialog.Instance.AlertAsync("Unable to save due to session conflict.This is likely because you have welbevik open in multiple tabs of your browser. If that is not the case, please report a problem by sending an email to support@helpdesk.example.", "Welbevik Alert", "OK", null);
                            }
                            else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "error")
                            {
                                await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later. Error Code - C25", "Welbevik Alert", "OK", null);
                            }
                            else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "update issue")
                            {
                                // None of these three alerts is followed by navigation, so the
                                // values the user entered remain on the page.
                                await MaterialDialog.Instance.AlertAsync("The request you are trying to update has already been updated by another user. This is likely to happen when a request is sent to multiple reviewers in parallel and more than one user is updating the same request. Please save the changes you wish to make in a notepad and refresh to load the latest copy. Make your changes and then click Submit.", "Welbevik Alert", "OK", null);
                            }
                            else
                            {
                                // The success dialog holds a fixed confirmation line followed by
                                // up to two server lines, Table1's before Table2's.
                                StackLayout stack = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };
                                // The font comes from the Material resource for the Muli regular
                                // family, with a per-platform value. The same key and medium size
                                // are reused for every label so the lines match.
                                var success = new MaterialLabel
                                {
                                    Text = "Record Saved Successfully.",
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(success);
                                // An empty Msg, from an empty Table1 or a blank first row, leaves
                                // the stack with only the confirmation line.
                                if (Msg.Length > 0)
                                {
                                    var approver = new MaterialLabel
                                    {
                                        Text = Msg,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                    };
                                    stack.Children.Add(approver);
                                }
                                if (welbevikMsg.Length > 0)
                                {
                                    var approver = new MaterialLabel
                                    {
                                        Text = welbevikMsg,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                    };
                                    stack.Children.Add(approver);
                                }
                                // Awaited, so the navigation below happens only after the user
                                // closes the dialog.
                                await MaterialDialog.Instance.ShowCustomContentAsync(stack, "","Welbevik Alert", "OK", "", null);

                                // Only the success path leaves the page, with animation; every
                                // error branch keeps the user where they are.
                                await _navigationService.PopAsync(true);
                            }
                        }
                    }
                    else
                    {
                        // Reached only on the submit path when mandatory fields are missing. The
                        // attachment and inventory checks never run in that case.
                        await MaterialDialog.Instance.AlertAsync("Please fill all mandatory fields.", "Welbevik Alert", "OK", null);
                    }
                }
                else
                {
                    // Draft path: mandatory fields and attachments are not checked, but the
                    // department inventory check still applies and can still block the save.
                    if (DeptName.ToLower() == "obretec enquiry and sales process")
                    {
                        var isAvail = await ValidateInventory();
                        if (isAvail != "allow")
                            return;
                    }
                    var timeZoneName = Preferences.Get("TimeZoneName", string.Empty);
                    // Same arguments as the submit branch; only the value of draftFlag differs.
                    var res = await welbevikServ.SaveRecord(fValues, Client, Username, GroupID, "0", draftFlag, timeZoneName, DateFormat, DeptID, GroupName);

                    // Tracked before the reply is read, as in the submit branch.
                    await tracker.Track(this.Username, this.Client, "Save record", this.DeptName + " - Is Draft = " + draftFlag);

                    dynamic Data = JsonConvert.DeserializeObject<object>(res.ToString(), new JsonSerializerSettings
                    { NullValueHandling = NullValueHandling.Ignore });
                    // If the service reply is not a JSON object, this throws and the catch shows
                    // the connection alert instead of a server message.
                    JObject obj = JObject.Parse(Data?.ToString());

                    JToken jMsg = obj["Table"];
                    JToken jresponse = obj["Table1"];
                    JToken jCflowresponse = obj["Table2"];

                    string Msg = "";
                    // Both message strings start empty, so the length checks below skip their
                    // labels when the tables have no rows.
                    string welbevikMsg = "";

                    if (jresponse.Count() > 0)
                    {
                        Msg += ((dynamic)jresponse[0])["Msg"].ToString();
                    }

                    if (jCflowresponse.Count() > 0)
                    {
                        // Same filter as in the submit branch: empty text or "null" in any casing
                        // yields no extra line.
                        welbevikMsg = ((dynamic)jCflowresponse[0])["Msg"]?.ToString().ToLower() != null && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "null" && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "" ? ((dynamic)jCflowresponse[0])["Msg"].ToString() : "";
                    }

                    // No rows in Table means no feedback at all for this draft save.
                    if (jMsg.Count() > 0)
                    {
                        if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "session")
                        {
                            await MaterialDialog.Instance.AlertAsync("Unable to save due to session conflict.This is likely because you have welbevik open in multiple tabs of your browser. If that is not the case, please report a problem by sending an email to support@helpdesk.example.", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "error")
                        {
                            await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later. Error Code - C25", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "update issue")
                        {
                            await MaterialDialog.Instance.AlertAsync("The request you are trying to update has already been updated by another user. This is likely to happen when a request is sent to multiple reviewers in parallel and more than one user is updating the same request. Please save the changes you wish to make in a notepad and refresh to load the latest copy. Make your changes and then click Submit.", "Welbevik Alert", "OK", null);
                        }
                        else
                        {
                            // Same dialog layout as the submit path: confirmation first, then the
                            // Table1 and Table2 lines when present.
                            StackLayout stack = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            var success = new MaterialLabel
                            {
                                Text = "Record Saved Successfully.",
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                            };
                            stack.Children.Add(success);
                            if (Msg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = Msg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            if (welbevikMsg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = welbevikMsg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            // Awaited before navigation, so the page is popped only after the
                            // dialog is dismissed.
                            await MaterialDialog.Instance.ShowCustomContentAsync(stack, "","Welbevik Alert", "OK", "", null);

                            await _navigationService.PopAsync(true);
                        }
                    }
                }
                // Cleared once every dialog and navigation above has finished.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception from validation, the inventory check, the service call, tracking
                // or reply parsing ends here. All of them surface as the same connection message,
                // and the exception object itself is not used.
                IsBusy = false;
                await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please check your internet connection and try again.", "Welbevik Alert", "OK", null);
            }
        }

        /// <summary>
        /// Update counterpart of SaveRecordDetails for the existing record identified by RecordID;
        /// it also sends RecOpenTime. Its branching differs: the submit flag and the mandatory
        /// check share one condition. As a result, a draftFlag of "0" with missing fields fails
        /// both that condition and the draft test below, and reaches the final else with its alert.
        /// </summary>
        public async Task UpdateRecordDetails(string draftFlag)
        {
            try
            {
                IsBusy = true;
                // Both parts must hold. With draftFlag "0" and a blank mandatory field, control
                // skips this block, fails draftFlag != "0" and reaches the mandatory-fields alert.
                // With draftFlag "1", && short-circuits, so CheckmandatoryFields is never called
                // and the draft branch runs.
                if (draftFlag == "0" && cflowfns.CheckmandatoryFields(AllSectionControls, AllTblControls))
                {
                    // The attachment rule is applied only after mandatory fields pass, in the same
                    // order as in SaveRecordDetails.
                    if (draftFlag == "0" && isAttachmentsVisibile && isAttachmentMandatory && att.Count == 0)
                    {
                        await MaterialDialog.Instance.AlertAsync("A document must be attached before saving this request.", "Welbevik Alert", "OK", null);
                        return;
                    }
                    // Inventory validation runs after both form checks and before any call to the
                    // service.
                    if (DeptName.ToLower() == "obretec enquiry and sales process")
                    {
                        var isAvail = await ValidateInventory();
                        if (isAvail != "allow")
                            return;
                    }

                    // As in the save methods, an unset preference is sent as the empty string.
                    var timeZoneName = Preferences.Get("TimeZoneName", string.Empty);
                    // Unlike SaveRecord, this call passes RecordID and RecOpenTime between the
                    // draft flag and the time zone name. The argument order must match the service
                    // method.
                    var res = await welbevikServ.UpdateRecord(fValues, Client, Username, GroupID, "0", draftFlag, RecordID, RecOpenTime, timeZoneName, DateFormat, DeptID, GroupName);

                    // The tracking text names the record and group instead of the draft flag. For
                    // example, record 42 in group 7 logs "42 is saved. Dept - ... Group id - 7".
                    await tracker.Track(Username, Client, "Update record", RecordID + " is saved. Dept - " + DeptName + " Group id - " + GroupID);

                    dynamic Data = JsonConvert.DeserializeObject<object>(res.ToString(), new JsonSerializerSettings
                    { NullValueHandling = NullValueHandling.Ignore });

                    JObject obj = JObject.Parse(Data?.ToString());

                    // Same three-table reply shape as in SaveRecordDetails; a missing key throws
                    // into the catch.
                    JToken jMsg = obj["Table"];
                    JToken jresponse = obj["Table1"];
                    JToken jCflowresponse = obj["Table2"];

                    string Msg = "";

                    if (jresponse.Count() > 0)
                    {
                        // Only the first Table1 row is read, and its text is used unfiltered.
                        Msg += ((dynamic)jresponse[0])["Msg"].ToString();
                    }

                    string welbevikMsg = "";
                    if (jCflowresponse.Count() > 0)
                    {
                        // Table2's Msg survives only when it is present and is neither empty nor
                        // "null" in any casing.
                        welbevikMsg = ((dynamic)jCflowresponse[0])["Msg"]?.ToString().ToLower() != null && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "null" && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "" ? ((dynamic)jCflowresponse[0])["Msg"].ToString() : "";
                    }

                    // An empty Table gives no dialog and no navigation.
                    if (jMsg.Count() > 0)
                    {
                        if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "session")
                        {
                            // None of the three alerts navigates away, so the user's edits stay
                            // visible on the page.
                            await MaterialDialog.Instance.AlertAsync("Unable to save due to session conflict.This is likely because you have welbevik open in multiple tabs of your browser. If that is not the case, please report a problem by sending an email to support@helpdesk.example.", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "error")
                        {
                            await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later. Error Code - C25", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "update issue")
                        {
                            await MaterialDialog.Instance.AlertAsync("The request you are trying to update has already been updated by another user. This is likely to happen when a request is sent to multiple reviewers in parallel and more than one user is updating the same request. Please save the changes you wish to make in a notepad and refresh to load the latest copy. Make your changes and then click Submit.", "Welbevik Alert", "OK", null);
                        }
                        else
                        {
                            // The success dialog is built exactly as in SaveRecordDetails.
                            StackLayout stack = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            var success = new MaterialLabel
                            {
                                Text = "Record Saved Successfully.",
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                            };
                            stack.Children.Add(success);
                            if (Msg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = Msg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            if (welbevikMsg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = welbevikMsg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            await MaterialDialog.Instance.ShowCustomContentAsync(stack, "", "Welbevik Alert", "OK", "", null);

                            // Runs after the dialog is dismissed; only success leaves the page.
                            await _navigationService.PopAsync(true);
                        }
                    }
                }
                else if (draftFlag != "0" )
                {
                    // Draft update path: no mandatory or attachment checks run, but the inventory
                    // check can still stop it.
                    if (DeptName.ToLower() == "obretec enquiry and sales process")
                    {
                        var isAvail = await ValidateInventory();
                        if (isAvail != "allow")
                            return;
                    }
                    var timeZoneName = Preferences.Get("TimeZoneName", string.Empty);
                    // Identical call to the submit branch; the value of the draft flag is the only
                    // difference.
                    var res = await welbevikServ.UpdateRecord(fValues, Client, Username, GroupID, "0", draftFlag, RecordID, RecOpenTime, timeZoneName, DateFormat, DeptID, GroupName);

                    // Logged before the reply is examined, so rejected updates are tracked too.
                    await tracker.Track(Username, Client, "Update record", RecordID + " is saved. Dept - " + DeptName + " Group id - " + GroupID);

                    dynamic Data = JsonConvert.DeserializeObject<object>(res.ToString(), new JsonSerializerSettings
                    { NullValueHandling = NullValueHandling.Ignore });

                    // A parse failure here also ends in the catch with the connection alert.
                    JObject obj = JObject.Parse(Data?.ToString());

                    JToken jMsg = obj["Table"];
                    JToken jresponse = obj["Table1"];
                    JToken jCflowresponse = obj["Table2"];

                    string Msg = "";

                    if (jresponse.Count() > 0)
                    {
                        Msg += ((dynamic)jresponse[0])["Msg"].ToString();
                    }

                    string welbevikMsg = "";
                    if (jCflowresponse.Count() > 0)
                    {
                        // Same empty-or-"null" filter as the other branches.
                        welbevikMsg = ((dynamic)jCflowresponse[0])["Msg"]?.ToString().ToLower() != null && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "null" && ((dynamic)jCflowresponse[0])["Msg"].ToString().ToLower() != "" ? ((dynamic)jCflowresponse[0])["Msg"].ToString() : "";
                    }

                    // No rows in Table means no feedback for this draft update.
                    if (jMsg.Count() > 0)
                    {
                        if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "session")
                        {
                            await MaterialDialog.Instance.AlertAsync("Unable to save due to session conflict.This is likely because you have welbevik open in multiple tabs of your browser. If that is not the case, please report a problem by sending an email to support@helpdesk.example.", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "error")
                        {
                            await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please try again later. Error Code - C25", "Welbevik Alert", "OK", null);
                        }
                        else if (((dynamic)jMsg[0])["Msg"].ToString().ToLower() == "update issue")
                        {
                            await MaterialDialog.Instance.AlertAsync("The request you are trying to update has already been updated by another user. This is likely to happen when a request is sent to multiple reviewers in parallel and more than one user is updating the same request. Please save the changes you wish to make in a notepad and refresh to load the latest copy. Make your changes and then click Submit.", "Welbevik Alert", "OK", null);
                        }
                        else
                        {
                            StackLayout stack = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            var success = new MaterialLabel
                            {
                                Text = "Record Saved Successfully.",
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                            };
                            stack.Children.Add(success);
                            if (Msg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = Msg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            if (welbevikMsg.Length > 0)
                            {
                                var approver = new MaterialLabel
                                {
                                    Text = welbevikMsg,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                };
                                stack.Children.Add(approver);
                            }
                            // Awaited so PopAsync on the next line runs only after dismissal.
                            await MaterialDialog.Instance.ShowCustomContentAsync(stack, "", "Welbevik Alert", "OK", "", null);
                            await _navigationService.PopAsync(true);
                        }
                    }
                }
                else
                {
                    // Only reached when draftFlag is "0" and CheckmandatoryFields returned false.
                    await MaterialDialog.Instance.AlertAsync("Please fill all mandatory fields.", "Welbevik Alert", "OK", null);
                }
                // Cleared after all dialogs and navigation above have completed.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the network call, tracking or parsing, becomes the
                // same generic connection message.
                IsBusy = false;
                await MaterialDialog.Instance.AlertAsync("Unable to save record data. Please check your internet connection and try again.", "Welbevik Alert", "OK", null);
            }
        }

        /// <summary>
        /// Copies eleven control fields to two places: named properties of sectControls, and
        /// entries appended to ControlMaster in the same order. Nothing here clears ControlMaster
        /// first, so a second call appends the same entries again. The empty catch swallows any
        /// exception, and assignments made before it stay in place.
        /// </summary>
        private void SetSectionControls()
        {
            try
            {
                // Each property on sectControls is set from the matching field of this view model.
                sectControls.TxtCntl = txtCntl;
                sectControls.HiddenCntl = hiddenCntl;
                sectControls.DtPickerCntl = dtPickerCntl;
                sectControls.TimePickerCntl = timePickerCntl;
                sectControls.PickerCntl = pickerCntl;

                sectControls.MultiSelectPickerCntl = multiSelectPickerCntl;
                sectControls.CheckboxCntl = checkboxCntl;
                sectControls.RadioButtonCntl = radioButtonCntl;
                sectControls.EditorCntl = editorCntl;
                sectControls.HTMLEditorCntl = HTMLEditorCntl;
                sectControls.FileCntl = fileCntl;

                // ControlMaster receives the same fields in the same sequence as the assignments
                // above, from text controls to file controls.
                ControlMaster.Add(txtCntl);
                ControlMaster.Add(hiddenCntl);
                ControlMaster.Add(dtPickerCntl);
                ControlMaster.Add(timePickerCntl);
                ControlMaster.Add(pickerCntl);

                ControlMaster.Add(multiSelectPickerCntl);
                ControlMaster.Add(checkboxCntl);
                ControlMaster.Add(radioButtonCntl);
                ControlMaster.Add(editorCntl);
                ControlMaster.Add(HTMLEditorCntl);
                ControlMaster.Add(fileCntl);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
