/*
 * Loads employee numbers into new records and gathers, checks and lists inventory rows for the
 * record details screen, and builds the signature field. StaticActivities walks the section list
 * in the form definition JSON and, for each employee_no field, calls GetEmployeeNo, which fetches
 * the number on the main thread, writes it into the control and starts a lookup.
 * GetInventoryTableValues packs the per-row controls into parallel delimited strings held in
 * shared fields; ValidateInventory fills them first and then sends them for a stock check.
 * GetInventoryTable refills InventoryData for the current location, and CreateSignatureControl
 * returns an image with edit and delete icons plus a hidden label that carries the stored file
 * name.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using X = Xamarin.Forms;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;
using ZXing.Net.Mobile.Forms;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Table1 lists the sections in order, and the fields of the section at position i sit in
        /// table "Table" + (2 + i), so i = 0 reads Table2 and i = 3 reads Table5. The table number
        /// follows the position in Table1 even when a section of another type is skipped. Any
        /// exception ends the walk and clears IsBusy without rethrowing.
        /// </summary>
        public async Task StaticActivities()//DISPLAY RECORD
        {
            try
            {
                JObject information = JObject.Parse(FieldDetails.ToString());

                JToken SectionDetails = information["Table1"];

                if (SectionDetails?.Count() > 0)
                {
                    for (int i = 0; i < SectionDetails.Count(); i++)
                    {
                        string type = SectionDetails[i]["Section_Type"].ToString();
                        if (type.ToLower() == "section"  || type.ToLower() == "onecolumn")
                        {
                            string sectionTableno = ("Table" + (2 + i).ToString());

                            JToken Fieldsdetails = information[sectionTableno];

                            List<FieldDetails> FieldDetails;

                            //EmpNo
                            FieldDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(Fieldsdetails.ToString(), new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });


                            if (FieldDetails != null && FieldDetails.Count > 0)
                            {
                                // Matches employee_no in any letter case, so "Employee_No" also
                                // counts; the checks below then narrow to hidden or textbox
                                // fields.
                                List<FieldDetails> ConditionFields = FieldDetails.Where(s => s.Field_Name.ToLower() == "employee_no")?.ToList();
                                if (ConditionFields.Count > 0)
                                {
                                    for (int fIndex = 0; fIndex < ConditionFields.Count; fIndex++)
                                    {
                                        FieldDetails f = ConditionFields[fIndex];
                                        if (f.Field_Name != "")
                                        {
                                            if (f.Field_Type.ToLower() == "hidden" || f.Field_Type.ToLower() == "textbox")
                                            {
                                                if (f.Field_Name.ToLower() == "employee_no")
                                                {
                                                    // The number is only fetched when adding a new
                                                    // record and the device is online, so an existing
                                                    // record keeps its stored employee number.
                                                    if (IsAddNew)
                                                    {
                                                        if (commfns.DoIHaveInternet())
                                                        {
                                                            var ctrl = cflowfns.FindElementByField(f.Field_Name, AllSectionControls);
                                                            await GetEmployeeNo(ctrl, f.Field_Name, f.Field_Type, f.Data_Type);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            //End EmpNo
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The work is posted to the main thread and not awaited, so a caller awaiting this method
        /// goes on before the number arrives. sender must be the field's control; for textbox or
        /// hidden types it is cast to ExtendedMaterialTextField, and an error there is caught
        /// inside the posted lambda, where it only clears IsBusy.
        /// </summary>
        public async Task GetEmployeeNo(object sender, string strSenderFieldName, string strSenderFieldType, string strSenderDataType)
        {
            #region "Main function"

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    object information = await welbevikServ.GetEmployeeNo(Client, Username);

                    if (information != null)
                    {
                        JObject JSelect = JObject.Parse(information.ToString());
                       JToken jTable = JSelect["Table"];

                        if (jTable.Count() > 0)
                        {

                            // Only the first row's "Employee No" column is used; an empty Table
                            // leaves the control unchanged.
                            string strEmpNo = jTable[0]["Employee No"].ToString();

                            if (strSenderFieldType.ToLower() == "textbox" || strSenderFieldType.ToLower() == "hidden")
                            {
                                ExtendedMaterialTextField lblSenderCntrl = (ExtendedMaterialTextField)sender;
                                lblSenderCntrl.Text = strEmpNo;
                                // Raising the change event after setting Text lets handlers that
                                // depend on this field react as if the user had typed the number.
                                TriggerControlChangeEvent(lblSenderCntrl);
                            }

                            // The lookup runs with the two trailing arguments as 0 and only when a
                            // number came back and the device is still online.
                            if (!string.IsNullOrEmpty(strEmpNo) && commfns.DoIHaveInternet())
                            {
                                FnLookup(sender, strSenderFieldName, strSenderFieldType, strSenderDataType, 0, 0);
                            }



                        }
                    }

                }
                catch (Exception ex)
                {
                    IsBusy = false;
                }

            });
            #endregion
        }


        //INVENTORY
        void GetInventoryTableValues()
        {
            try
            {
                IsBusy = true;
                List<OTMControls> otmCntls = tblControls.Otm1Cntls;

                if (otmCntls.Count > 0)
                {
                    // All column strings are reset only when rows exist, so each call starts its
                    // segments from an empty string.
                    strCategoryVal = strProduct_typeVal = strProduct_nameVal = strQuantityVal = strProduct_codeVal = strLocationVal = "";
                    // Column field names carry the group id, so with GroupID 7 the category picker
                    // is "G1_7_Category"; a control with another name is treated as absent for
                    // that row.
                    var Category = "G1_" + GroupID + "_Category";
                    var Product_Type = "G1_" + GroupID + "_Product_Type";
                    var Product_Name = "G1_" + GroupID + "_Product";
                    var Product_Code = "G1_" + GroupID + "_Product_Code";
                    var Quantity = "G1_" + GroupID + "_ObretecQuantity";

                    for (int te = 0; te < otmCntls.Count; te++)
                    {
                        ExtendedMaterialTextField editProduct_code = otmCntls[te].TxtOTMCntl.Find(x => x.FieldName == Product_Code);
                        strProduct_codeVal += editProduct_code != null ? editProduct_code.Text + "|!" : "|!";

                        // A missing or empty quantity is sent as "0", so two rows holding "5" and
                        // nothing give "5|!0|!".
                        ExtendedMaterialTextField editQuantity = otmCntls[te].TxtOTMCntl.Find(x => x.FieldName == Quantity);
                        if (editQuantity != null)
                            strQuantityVal += !string.IsNullOrEmpty(editQuantity.Text) ? editQuantity.Text + "|!" : "0|!";
                        else
                            strQuantityVal += "0|!";

                        ExtendedPicker pickerProduct_Name = otmCntls[te].PickerOTMCntl.Find(x => x.FieldName == Product_Name);
                        // Pickers contribute the text of the selected item; with nothing selected
                        // (SelectedIndex -1) or no picker, the row gets an empty segment so the
                        // positions stay aligned.
                        if (pickerProduct_Name != null && pickerProduct_Name.SelectedIndex >= 0)
                            strProduct_nameVal += pickerProduct_Name.Items[pickerProduct_Name.SelectedIndex] + "|!";
                        else
                            strProduct_nameVal += "|!";

                        ExtendedPicker pickerProduct_Type = otmCntls[te].PickerOTMCntl.Find(x => x.FieldName == Product_Type);
                        if (pickerProduct_Type != null && pickerProduct_Type.SelectedIndex >= 0)
                            strProduct_typeVal += pickerProduct_Type.Items[pickerProduct_Type.SelectedIndex] + "|!";
                        else
                            strProduct_typeVal += "|!";

                        ExtendedPicker pickerCategory = otmCntls[te].PickerOTMCntl.Find(x => x.FieldName == Category);
                        if (pickerCategory != null && pickerCategory.SelectedIndex >= 0)
                            strCategoryVal += pickerCategory.Items[pickerCategory.SelectedIndex] + "|!";
                        else
                            strCategoryVal += "|!";
                    }
                }

                ExtendedMaterialTextField txtLocation = (ExtendedMaterialTextField)cflowfns.FindElementByField("Location", AllSectionControls);
                // Location is a single value taken from the form, not per row, so it gets no
                // separator and is not passed to FnTrimParameter like the column strings.
                strLocationVal += txtLocation?.Text;

                strCategoryVal = commfns.FnTrimParameter(strCategoryVal);
                strProduct_typeVal = commfns.FnTrimParameter(strProduct_typeVal);
                strProduct_nameVal = commfns.FnTrimParameter(strProduct_nameVal);
                strQuantityVal = commfns.FnTrimParameter(strQuantityVal);
                strProduct_codeVal = commfns.FnTrimParameter(strProduct_codeVal);
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                throw;
            }
        }

        /// <summary>
        /// Returns one of three strings: "allow" when the service approves the quantities, "dont
        /// allow" after telling the user stock is short, and "error" after a configuration alert
        /// for any other status. An exception here or from GetInventoryTableValues, or a response
        /// without a first row, also gives "error" but shows no dialog.
        /// </summary>
        private async Task<string> ValidateInventory()
        {
            try
            {
                GetInventoryTableValues();

                var information = await welbevikServ.ValidateInventoryBalance(RecordID, strCategoryVal, strProduct_typeVal, strProduct_nameVal, strProduct_codeVal, strQuantityVal, strLocationVal, Username, Client);
                JObject JSelect = JObject.Parse(information.ToString());
                JToken jTable = JSelect["Table"];

                // The status is compared in lower case, so "Allow" or "DONT ALLOW" from the
                // service match as well.
                if (jTable[0]["Status"].ToString().ToLower() == "allow")
                {
                    return "allow";
                }
                else if (jTable[0]["Status"].ToString().ToLower() == "dont allow")
                {
                    await MaterialDialog.Instance.AlertAsync(message: "You do not have enough quantity in stock. Please enter the correct quantity and try again.",
                        title: "Welbevik Alert",
                        confirmingText: "OK", configuration: null);

                    return "dont allow";
                }
                else
                {
                    await MaterialDialog.Instance.AlertAsync(message: "There seems to be an error in the configuration. Please contact Welbevik Support.",
                        title: "Welbevik Alert",
                        confirmingText: "OK", configuration: null);

                    return "error";
                }
            }
            catch (Exception ex)
            {
                return "error";
            }
        }


        /// <summary>
        /// Refreshes the inventory list for this record at the location currently typed in the
        /// form, or at an empty location when no Location control exists.
        /// </summary>
        private async Task GetInventoryTable()
        {
            try
            {
                strLocationVal = "";
                ExtendedMaterialTextField txtLocation = (ExtendedMaterialTextField)cflowfns.FindElementByField("Location", AllSectionControls);
                if (txtLocation != null)
                {
                    strLocationVal += txtLocation.Text;
                }
                // The list is cleared before the request, so a failed call leaves it empty instead
                // of showing rows from an earlier location; the failure itself is swallowed.
                InventoryData.Clear();
                var lstInvtDetail = await welbevikServ.GetInventoryList(RecordID, strLocationVal, Username, Client);

                foreach (InventoryListModel ilm in lstInvtDetail)
                {
                    InventoryData.Add(ilm);
                }


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the signature field as a horizontal row of image, icon column and a hidden label,
        /// and registers that label in both ref lists so it is read and checked like other fields.
        /// The label's Text holds the stored file name, falling back to the field's default value.
        /// If anything throws, an empty StackLayout is returned and neither list gets the label.
        /// </summary>
        private StackLayout CreateSignatureControl(FieldDetails fDetails, string strValue, ref List<ExtendedMaterialLabel> lblCntl, ref List<object> AllControl)
        {
            try
            {
                ExtendedMaterialLabel StaticLabel = new ExtendedMaterialLabel()
                {
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = fDetails.Default_Values,
                    IsVisible = false,
                    IsValid = true,
                    IsRequired = fDetails.Mandatory.ToLower().Equals("yes") ? true : false,
                    ClassId = "image",
                    TableNo = fDetails.Table_No
                };

                Xamarin.Forms.Image signImg = new Xamarin.Forms.Image() { HeightRequest = 100, WidthRequest = 200, BackgroundColor = Color.FromHex("#F2F2F2"), HorizontalOptions = LayoutOptions.Start, IsVisible = true };
                // The image is streamed from S3Path + "/uploadedfiles/" + trimmed client + "/" +
                // file name, so S3Path "P", client " c1 " and value "s.png" give
                // "P/uploadedfiles/c1/s.png". With no stored value the image source is an empty
                // string and only the grey box shows.
                if (strValue != null && strValue.Length > 0)
                {
                    StaticLabel.Text = strValue;
                    signImg.Source = ImageSource.FromStream(() => commfns.GetStreamFromUrl((App.Appconfig?.S3Path + "/uploadedfiles/" + Client.Trim()) + "/" + strValue));
                }
                else
                    signImg.Source = "";

                MaterialLabel deleteFASign = new MaterialLabel() { Text = "\uf1f8", FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"], Margin = new Thickness(15), FontSize = 20, IsVisible = false };
                MaterialLabel editFASign = new MaterialLabel() { Text = "\uf5b7", FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"], Margin = new Thickness(15), FontSize = 25, IsVisible = false };

                TapGestureRecognizer singdeleteFASignTapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // The two icons share the handlers GestureDeleteSign_Tapped and
                // GestureSign_Tapped, so those handlers must find the field from the tapped label
                // and not from state set here.
                singdeleteFASignTapGestureRecognizer.Tapped += GestureDeleteSign_Tapped;

                TapGestureRecognizer signeditFASignTapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                signeditFASignTapGestureRecognizer.Tapped += GestureSign_Tapped;

                editFASign.GestureRecognizers.Add(signeditFASignTapGestureRecognizer);
                deleteFASign.GestureRecognizers.Add(singdeleteFASignTapGestureRecognizer);

                // Icons start hidden and stay hidden on a read-only form. Otherwise they are shown
                // only when Is_Enable is not "yes" in any letter case.
                if (!IsReadonlyForm)
                {
                    if (fDetails.Is_Enable.ToLower().Equals("yes"))
                    {
                        deleteFASign.IsVisible = editFASign.IsVisible = false;
                    }
                    else
                    {
                        deleteFASign.IsVisible = editFASign.IsVisible = true;
                    }
                }

                var FALayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Children = { editFASign, deleteFASign }
                };

                StackLayout YesNoStackLayout;
                // A Visible value of "2" hides the whole row, while a null or any other value
                // shows it.
                YesNoStackLayout = new StackLayout
                {
                    IsVisible = fDetails.Visible?.ToLower() == "2" ? false : true,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Children =
                {
                     signImg, FALayout,StaticLabel
                }
                };

                // The same label object goes into both lists, so a change made through one list is
                // seen through the other.
                lblCntl.Add(StaticLabel);

                AllControl.Add(StaticLabel);
                return YesNoStackLayout;
            }
            catch (Exception ex)
            {
                return new StackLayout();
            }
        }

    }
}
