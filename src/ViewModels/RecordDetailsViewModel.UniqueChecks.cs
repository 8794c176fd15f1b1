/*
 * Reads the form layout JSON held in FieldDetails and uses it in two ways. In that JSON, Table1
 * lists the sections, and Table2 onward hold each section's fields in the same order.
 * GetAndCheckUniqueinOTM collects values for each unique-marked field of a repeating (OTM)
 * section, one value per control found for that field. It joins them with "|!" and sends them to
 * welbevikServ.CheckUniqueOTM, stopping at the first reply that is not "allow". FunctionSettings
 * wires date comparisons, lookup bindings, footer totals and amount-in-words handlers onto
 * controls it looks up in AllSectionControls and AllTblControls, so those must already be built.
 * For a loaded record it also queues row validation and footer totals on the main thread, and
 * DecimalToWord is the amount-in-words handler it attaches.
 */
using ZalriTix.Constants;
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Checks each unique-marked field of every repeating (OTM) section with the server, one
        /// field at a time. Returns "allow" when every checked field passes, the server's reply for
        /// the first field that does not, an empty string when nothing was checked and "error" when
        /// any step threw.
        /// </summary>
        public async Task<string> GetAndCheckUniqueinOTM()
        {
            // Stays empty unless a field is actually sent; each passing check sets it to "allow",
            // so OTM sections with no unique fields return an empty string.
            string result = "";
            try
            {
                // The fields of section n (0-based in Table1) sit in Table(n+2), so section 0
                // reads Table2 and section 3 reads Table5.
                dynamic information = JObject.Parse(FieldDetails.ToString());
                dynamic grpDetails = information.Table1;

                // With no sections the method skips to the final return and gives an empty string.
                if (grpDetails.Count > 0)
                {
                    for (int secCnt = 0; secCnt < grpDetails.Count; secCnt++)
                    {
                        // The field table is read for every section, but only OTM sections use it
                        // below.
                        dynamic OTMFields = information["Table" + (2 + secCnt)];
                        // The section type is compared in lower case, so "OTM" and "otm" both
                        // qualify; other sections are skipped.
                        if (grpDetails[secCnt]["Section_Type"].ToString().ToLower() == "otm")
                        {
                            List<FieldDetails> OTMFields1 = new List<FieldDetails>();
                            // Null JSON values are kept, so a field with a null Unique or
                            // Field_Name reaches the checks below and can throw, ending in
                            // "error".
                            OTMFields1 = JsonConvert.DeserializeObject<List<FieldDetails>>(OTMFields.ToString(),
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Include
                            });

                            if (OTMFields1 != null && OTMFields1.Count > 0)
                            {
                                int otmID = 0;
                                List<OTMControls> otmCtrls1 = new List<OTMControls>();
                                // The first field's three-character prefix picks the table: "G3_"
                                // gives otmID 2 and Otm3Cntls. A name shorter than three
                                // characters throws in Substring, so the method returns "error".
                                // An unmatched prefix keeps the new empty list.
                                switch (OTMFields1[0].Field_Name.Substring(0, 3).ToString())
                                {
                                    case "G1_":
                                        // otmID is 0-based in this method; it is sent 1-based to
                                        // the server below.
                                        otmID = 0;
                                        otmCtrls1 = tblControls.Otm1Cntls;
                                        break;
                                    case "G2_":
                                        otmID = 1;
                                        otmCtrls1 = tblControls.Otm2Cntls;
                                        break;
                                    case "G3_":
                                        otmID = 2;
                                        otmCtrls1 = tblControls.Otm3Cntls;
                                        break;
                                    case "G4_":
                                        otmID = 3;
                                        otmCtrls1 = tblControls.Otm4Cntls;
                                        break;
                                    case "G5_":
                                        otmID = 4;
                                        otmCtrls1 = tblControls.Otm5Cntls;
                                        break;
                                    case "G6_":
                                        otmID = 5;
                                        otmCtrls1 = tblControls.Otm6Cntls;
                                        break;
                                    case "G7_":
                                        otmID = 6;
                                        otmCtrls1 = tblControls.Otm7Cntls;
                                        break;
                                    case "G8_":
                                        otmID = 7;
                                        otmCtrls1 = tblControls.Otm8Cntls;
                                        break;
                                }
                                // An empty control list, from an unmatched prefix or a table with
                                // no controls, skips the whole section without a request.
                                if (otmCtrls1.Count > 0)
                                {
                                    for (int i = 0; i < OTMFields1.Count; i++)
                                    {
                                        FieldDetails fld1 = OTMFields1[i];
                                        string sFldID1 = fld1.Field_ID.ToString(),
                                            sFldType1 = fld1.Field_Type.ToString(),
                                            sFldName1 = fld1.Field_Name.ToString();
                                        // Only fields whose Unique text reads "yes", in any case,
                                        // are sent for checking. A null Unique throws and returns
                                        // "error".
                                        if (fld1.Unique.ToLower() == "yes")
                                        {
                                            // Each control returned here adds one "|!"-terminated
                                            // value, in the order returned; no controls means no
                                            // request for this field.
                                            List<dynamic> allFlds1 = cflowfns.FindAllElementByFieldInOTM(
                                                            sFldName1,
                                                            otmID,
                                                            AllTblControls,
                                                            AllSectionControls
                                                        );
                                            if (allFlds1.Count > 0)
                                            {
                                                string fldNames = "";
                                                string fldValues = "";
                                                // Exactly one field name goes with each request, so
                                                // fldNames is this field's name and the length test
                                                // below passes whenever that name is non-empty.
                                                fldNames = fldNames + sFldName1;
                                                // With two controls holding "A1" and "B2", the loop
                                                // builds "A1|!B2|!" before trimming.
                                                for (int c = 0; c < allFlds1.Count; c++)
                                                {
                                                    // Field types other than those listed add nothing
                                                    // for that control.
                                                    switch (sFldType1.ToLower())
                                                    {
                                                        // Hidden fields are read as text boxes, so their
                                                        // control must be an ExtendedMaterialTextField or
                                                        // the cast throws and the method returns "error".
                                                        case "hidden":
                                                        case "textbox":
                                                            // Data_Type is matched exactly, with case, against
                                                            // these labels; any other label falls to the plain
                                                            // text case.
                                                            switch (fld1.Data_Type.ToString())
                                                            {
                                                                case "Decimal 2 digits":
                                                                case "Decimal 3 digits":
                                                                case "Decimal 4 digits":
                                                                case "Decimal 5 digits":
                                                                case "Integer":
                                                                    // A control of another type makes this cast throw,
                                                                    // which ends the method with "error".
                                                                    ExtendedMaterialTextField textBoxNumber = (ExtendedMaterialTextField)allFlds1[c];
                                                                    if (textBoxNumber != null)
                                                                    {
                                                                        // Numeric text is passed through
                                                                        // commfns.ReplaceComma and then
                                                                        // RemoveEmptyDecimalValue before it is added.
                                                                        fldValues = fldValues + commfns.RemoveEmptyDecimalValue(commfns.ReplaceComma(textBoxNumber.Text)) + "|!";
                                                                    }
                                                                    break;
                                                                case "Date":
                                                                    ExtendedDatePicker dp = (ExtendedDatePicker)allFlds1[c];
                                                                    string formattedDate = "";
                                                                    if (dp.NullableDate != null)
                                                                    {
                                                                        // The date is written in the form's DateFormat with
                                                                        // the invariant culture, the layout it is stored in. An
                                                                        // empty picker still adds "|!", which keeps row
                                                                        // positions aligned.
                                                                        formattedDate = dp.NullableDate.Value.ToString(this.DateFormat, CultureInfo.InvariantCulture);
                                                                    }
                                                                    fldValues = fldValues + formattedDate + "|!";
                                                                    break;
                                                                case "Time":
                                                                    // The picker is used without a null test, so a null
                                                                    // entry throws here and ends in "error".
                                                                    ExtendedTimePicker tp = (ExtendedTimePicker)allFlds1[c];
                                                                    // The time is written with its default ToString
                                                                    // form, not with a configured format.
                                                                    fldValues = fldValues + tp.NullableTime.ToString() + "|!";
                                                                    break;
                                                                default:
                                                                    // Other data types send the raw text unchanged.
                                                                    ExtendedMaterialTextField textBoxString = (ExtendedMaterialTextField)allFlds1[c];
                                                                    if (textBoxString != null)
                                                                    {
                                                                        fldValues = fldValues + textBoxString.Text + "|!";
                                                                    }
                                                                    break;
                                                            }
                                                            break;
                                                        case "textboxmultiline":
                                                            ExtendedEditor multiLineTextBox = (ExtendedEditor)allFlds1[c];
                                                            if (multiLineTextBox != null)
                                                            {
                                                                fldValues = fldValues + multiLineTextBox.Text + "|!";
                                                            }
                                                            break;
                                                        case "dropdownlist":
                                                            // A null picker adds no value at all for that
                                                            // control.
                                                            ExtendedPicker picker = (ExtendedPicker)allFlds1[c];
                                                            if (picker != null)
                                                            {
                                                                string selectedText = "";
                                                                // SelectedIndex -1 means nothing is chosen and sends
                                                                // an empty value.
                                                                if (picker.SelectedIndex >= 0)
                                                                {
                                                                    selectedText = picker.Items[picker.SelectedIndex];
                                                                }
                                                                // The chosen item text goes through the same commfns
                                                                // normalisers as numeric text boxes.
                                                                fldValues = fldValues + commfns.RemoveEmptyDecimalValue(commfns.ReplaceComma(selectedText)) + "|!";
                                                            }
                                                            break;
                                                        case "ms-dropdownlist":
                                                            ExtendedButton button = (ExtendedButton)allFlds1[c];
                                                            if (button != null)
                                                            {
                                                                // A multi-select keeps its choices in ClassId
                                                                // separated by '~', and they are sent
                                                                // comma-separated, so "A~B" becomes "A,B". Both
                                                                // branches below end the value with "|!".
                                                                string msText = button.ClassId.Replace('~', ',');
                                                                if (msText.Length > 0)
                                                                {
                                                                    fldValues = fldValues + msText + "|!";
                                                                }
                                                                else
                                                                {
                                                                    fldValues = fldValues + "|!";
                                                                }
                                                            }
                                                            break;
                                                    }
                                                }
                                                // The joined string is passed through
                                                // commfns.FnTrimParameter before it is sent.
                                                fldValues = commfns.FnTrimParameter(fldValues);
                                                if (fldNames.Length > 0)
                                                {
                                                    // One awaited request per unique field, in field
                                                    // order. The table number is sent 1-based, so otmID
                                                    // 2 goes as "3", together with RecordID, GroupID,
                                                    // Client and Username.
                                                    dynamic uniqueResult = await welbevikServ.CheckUniqueOTM(RecordID, GroupID, (otmID + 1).ToString(), fldNames, fldValues, this.Client, this.Username);
                                                    // The reply is compared in lower case, so "Allow"
                                                    // also passes and the loop moves to the next field.
                                                    if (uniqueResult.ToLower() == "allow")
                                                    {
                                                        result = "allow";
                                                    }
                                                    else
                                                    {
                                                        // The first reply that is not "allow" is returned as
                                                        // it stands, and no later field or section is
                                                        // checked.
                                                        result = uniqueResult;
                                                        return result;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached after all sections; the result is "allow" if at least one field was
                    // sent and all passed, otherwise empty.
                    return result;
                }
            }
            catch (Exception)
            {
                // Any exception clears the busy flag and returns "error", as a failed request
                // does, so SaveRecord shows it and does not save.
                this.IsBusy = false;
                return "error";
            }

            // Reached only when Table1 has no rows.
            return result;
        }

        /// <summary>
        /// Walks the sections in the layout JSON and attaches handlers and lookup bindings to the
        /// built controls, awaiting each lookup binding in turn. IsBusy is set for the run. Any
        /// exception stops the remaining sections and only clears IsBusy, so handlers already
        /// attached stay in place.
        /// </summary>
        public async Task FunctionSettings()
        {
            try
            {
                this.IsBusy = true;
                dynamic information = JObject.Parse(FieldDetails.ToString());
                dynamic HeaderDetails = information.Table;
                dynamic SectionDetails = information.Table1;

                if (SectionDetails != null && SectionDetails.Count > 0)
                {
                    for (int i = 0; i < SectionDetails.Count; i++)
                    {
                        // As in GetAndCheckUniqueinOTM, section i's fields are read from
                        // Table(i+2).
                        dynamic section = information["Table" + (2 + i)];
                        string sectionNo = SectionDetails[i]["Section"].ToString(),
                            sectionName = SectionDetails[i]["Section_Name"].ToString(),
                            sectionType = SectionDetails[i]["Section_Type"].ToString(),
                            pdfFlag = SectionDetails[i]["PDF_Flag"].ToString();
                        // The type is matched in lower case; section types other than those listed
                        // get no handlers.
                        switch (sectionType.ToLower())
                        {
                            case "section":
                            case "onecolumn":
                                List<FieldDetails> fDetails = new List<FieldDetails>();
                                fDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(section.ToString(),
                                new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Include
                                });

                                if (fDetails != null && fDetails.Count > 0)
                                {
                                    for (int fIndex = 0; fIndex < fDetails.Count; fIndex++)
                                    {
                                        // fld is declared inside the loop body, so each delegate
                                        // below captures its own field, not the last one in the
                                        // list.
                                        FieldDetails fld = fDetails[fIndex];

                                        // Rows with an empty Field_Name are skipped.
                                        if (fld.Field_Name != "")
                                        {
                                            if (fld.Data_Type.ToLower() == "date")
                                            {
                                                // Value names the other date field and Operator the
                                                // comparison; both must be non-empty before any date
                                                // handler is attached.
                                                if (fld.Value.Length > 0 && fld.Operator.Length > 0)
                                                {
                                                    // The related picker may be missing, and that is
                                                    // tested below. This field's own picker is cast and
                                                    // subscribed directly, so if it is missing setup
                                                    // throws and stops.
                                                    ExtendedDatePicker fldDateRelation = (ExtendedDatePicker)cflowfns.FindElementByField(fld.Value, AllSectionControls);
                                                    ((ExtendedDatePicker)cflowfns.FindElementByField(fld.Field_Name, AllSectionControls)).DateSelected += delegate
                                                    {
                                                        DateValidation(fld.Field_Name, fld.Value, fld.Operator);
                                                    };
                                                    if (fldDateRelation != null)
                                                    {
                                                        // Changing either date reruns the same comparison
                                                        // with the same three arguments.
                                                        fldDateRelation.DateSelected += delegate
                                                        {
                                                            DateValidation(fld.Field_Name, fld.Value, fld.Operator);
                                                        };
                                                    }
                                                    if (!this.IsReadonlyForm)
                                                    {
                                                        // On an editable form the comparison also runs once,
                                                        // queued on the main thread, so loaded dates are
                                                        // checked before any change.
                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {
                                                            DateValidation(fld.Field_Name, fld.Value, fld.Operator);
                                                        });
                                                    }
                                                }
                                            }
                                            // Any Flag other than "0", including a null one, binds
                                            // a lookup; plain sections pass Field_Type as the
                                            // third argument.
                                            if (fld.Flag?.ToString() != "0")
                                            {
                                                dynamic newCtrl = cflowfns.FindElementByField(fld.Field_Name, AllSectionControls);
                                                await BindLookupFunction(newCtrl, fld.Field_Name, fld.Field_Type, fld.Flag?.ToString());
                                            }

                                            // Amount_Word names the numeric source field. When its
                                            // text changes, DecimalToWord writes the words into
                                            // this field, with the source control as the sender.
                                            if (fld.Amount_Word?.Length > 0)
                                            {
                                                ((ExtendedMaterialTextField)cflowfns.FindElementByField(fld.Amount_Word, AllSectionControls)).TextUpdated += delegate (object s, EventArgs e)
                                                {
                                                    DecimalToWord(fld.Field_Name, s);
                                                };
                                            }
                                        }
                                    }
                                }
                                break;
                            case "largetextbox":
                                // Large text box sections bind lookups the same way, but pass
                                // Default_Values where plain sections pass Field_Type, and they
                                // get no date or amount handlers.
                                List<FieldDetails> fLargeDetails = new List<FieldDetails>();
                                fLargeDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(section.ToString(),
                                new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Include
                                });

                                if (fLargeDetails != null && fLargeDetails.Count > 0)
                                {
                                    for (int fIndex = 0; fIndex < fLargeDetails.Count; fIndex++)
                                    {
                                        FieldDetails fld = fLargeDetails[fIndex];

                                        if (fld.Field_Name != "")
                                        {
                                            if (fld.Flag?.ToString() != "0")
                                            {
                                                dynamic newCtrl = cflowfns.FindElementByField(fld.Field_Name, AllSectionControls);
                                                await BindLookupFunction(newCtrl, fld.Field_Name, fld.Default_Values, fld.Flag?.ToString());
                                            }
                                        }
                                    }
                                }
                                break;
                            case "otm":
                                if (section.Count > 0)
                                {
                                    // otmID is 1-based in this method, so "G1_" gives 1, unlike
                                    // the 0-based index in GetAndCheckUniqueinOTM. It stays 1 for
                                    // an unmatched prefix, and calls below subtract 1 where a
                                    // 0-based table index is needed.
                                    int otmID = 1;
                                    ObservableCollection<OTMTableRowDetails> otmRowDetails = new ObservableCollection<OTMTableRowDetails>();

                                    // The prefix is read from the raw JSON of the first field
                                    // before the list is deserialized.
                                    switch (section[0]["Field_Name"].ToString().Substring(0, 3).ToString())
                                    {
                                        case "G1_":
                                            otmID = 1;
                                            break;
                                        case "G2_":
                                            otmID = 2;
                                            break;
                                        case "G3_":
                                            otmID = 3;
                                            break;
                                        case "G4_":
                                            otmID = 4;
                                            break;
                                        case "G5_":
                                            otmID = 5;
                                            break;
                                        case "G6_":
                                            otmID = 6;
                                            break;
                                        case "G7_":
                                            otmID = 7;
                                            break;
                                        case "G8_":
                                            otmID = 8;
                                            break;
                                    }
                                    List<FieldDetails> fOTMDetails = new List<FieldDetails>();
                                    fOTMDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(section.ToString(),
                                    new JsonSerializerSettings
                                    {
                                        NullValueHandling = NullValueHandling.Include
                                    });
                                    if (fOTMDetails != null && fOTMDetails.Count > 0)
                                    {
                                        for (int fIndex = 0; fIndex < fOTMDetails.Count; fIndex++)
                                        {
                                            FieldDetails fld = fOTMDetails[fIndex];
                                            if (fld.Field_Name != "")
                                            {
                                                if (fld.Flag?.ToString() != "0")
                                                {
                                                    // Only row 0's control is looked up, and the row
                                                    // index 0 is passed to the binding as well.
                                                    dynamic newCtrl = cflowfns.FindElementByFieldInOTM(fld.Field_Name, otmID - 1, 0, AllTblControls, AllSectionControls);
                                                    await BindLookupFunctionOTM(newCtrl, fld.Field_Name, fld.Default_Values, fld.Flag?.ToString(), 0);
                                                }

                                                // A footer field recomputes its total when row 0's
                                                // text changes. The total field's name is the field
                                                // name plus " Total", so "G2_Amount" updates
                                                // "G2_Amount Total", and Alternate_Field is passed
                                                // along.
                                                if (fld.Footer == "1")
                                                {
                                                    ((ExtendedMaterialTextField)cflowfns.FindElementByFieldInOTM(fld.Field_Name, otmID - 1, 0, AllTblControls, AllSectionControls)).TextUpdated += delegate (object s, EventArgs e)
                                                    {
                                                        FooterHandler(fld.Field_Name, fld.Field_Name + " Total", fld.Alternate_Field);
                                                    };
                                                }

                                                // The source control for the words is searched in
                                                // the section controls, not in the table rows.
                                                if (fld.Amount_Word?.Length > 0)
                                                {
                                                    ((ExtendedMaterialTextField)cflowfns.FindElementByField(fld.Amount_Word, AllSectionControls)).TextUpdated += delegate (object s, EventArgs e)
                                                    {
                                                        DecimalToWord(fld.Field_Name, s);
                                                    };
                                                }
                                            }
                                        }
                                    }
                                    if (!this.IsAddNew)
                                    {
                                        // The stored rows after the first get the handlers that Add New gives a row.
                                        int tblIndex = i;
                                        // i is copied into tblIndex because the queued lambda runs
                                        // later, after the for loop has moved i on; otmID is
                                        // already a fresh variable per section. AllTblControls is
                                        // indexed 0-based, so table 3 reads AllTblControls[2], and
                                        // rows are validated one at a time from row 1.
                                        MainThread.BeginInvokeOnMainThread(async () =>
                                        {
                                            for (int rowIndex = 1; rowIndex < AllTblControls[otmID - 1].Count; rowIndex++)
                                                await ValidationOTMByIndex(tblIndex, otmID, rowIndex);
                                            // Footer totals are recalculated once, after every row
                                            // has been validated.
                                            FooterCalculationOnTable("", otmID, true);
                                        });

                                    }
                                }
                                break;
                        }
                    }
                }
                // Work queued on the main thread above may still be pending when IsBusy is cleared
                // here.
                this.IsBusy = false;
            }
            catch (Exception)
            {
                // Errors are swallowed; setup stops at the failing field and no message is shown.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the spelled-out amount of the sender's text, made by commfns.NumWordsWrapper,
        /// into the field named strOutputField. It then passes that control to
        /// TriggerControlChangeEvent. Empty sender text leaves the words as they were. Any
        /// exception, such as a missing output control or null text, is swallowed silently.
        /// </summary>
        private void DecimalToWord(string strOutputField, object sender)
        {
            try
            {
                ExtendedMaterialTextField amntInWordControl = (ExtendedMaterialTextField)cflowfns.FindElementByField(strOutputField, AllSectionControls);
                ExtendedMaterialTextField cntSender = (ExtendedMaterialTextField)sender;

                // A null sender gives null here, which fails the comparison, so nothing is
                // written.
                if (cntSender?.Text.Length > 0)
                {
                    amntInWordControl.Text = commfns.NumWordsWrapper(cntSender.Text);
                    // The output control is passed on only after its text has been replaced, so
                    // the event sees the new words.
                    TriggerControlChangeEvent(amntInWordControl);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
