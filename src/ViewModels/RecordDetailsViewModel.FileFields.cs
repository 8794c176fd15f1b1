/*
 * Builds the card for a file field on the record details form and handles taps on the icons of
 * file, image and signature fields. Each file card holds a visible label with the file name, a
 * hidden label with the raw stored value, and a row of upload, download and delete icons. The
 * handlers find these controls by going up two parents from the tapped icon and indexing Children,
 * so they depend on the exact layout order set here. Download splits the raw value on '~', gets
 * the file from the server, and decrypts it when the stored path is marked encrypted; external
 * values open in the platform launcher instead. The last region starts the form's conditional rule
 * passes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ZalriTix.Services;
using ZalriTix.Helpers;
using Path = System.IO.Path;

using Xamarin.Forms;
using System.Timers;
using Xamarin.Essentials;
using ZalriTix.Models;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using Plugin.FirebasePushNotification;
using System.IO.Compression;
using Plugin.Geolocator;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Permissions;
using System.Security.Cryptography;
using ZXing.Mobile;
using Color = Xamarin.Forms.Color;
using ZalriTix.CustomControls;
using Xamarin.Forms.Maps;
using System.Net.Http.Headers;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region UI Controls

        /// <summary>
        /// Uses strValue when given and otherwise the field's default value. Only the hidden value
        /// label goes into fileCntl and AllControl, so that label is what the rest of the form
        /// reads for this field. Any exception returns an empty card and adds nothing to either
        /// list.
        /// </summary>
        public MaterialCard CreateFileFieldControl(FieldDetails fDetails, ref List<ExtendedMaterialLabel> fileCntl, ref List<object> AllControl,
 bool isEditable, string strValue = null)
        {
            try
            {
                // The raw value has '~'-separated parts: path, file name, external flag and key,
                // in the order GestureDown_Tapped reads them. For example
                // "docs/a_Enc.pdf~a.pdf~0~k" shows "a.pdf", while "docs/a.pdf" with no '~' leaves
                // "No File".
                var strFieldValueOrg = strValue == null ? fDetails.Default_Values.ToString() : strValue;
                var strFieldValue = strFieldValueOrg.Split('~');
                string strFileName = "No File";
                if (strFieldValue.Length > 1)
                {
                    if (strFieldValue[1] != null)
                    {
                        if (strFieldValue[1] != "")
                        {
                            strFileName = strFieldValue[1].ToString();
                        }
                    }
                }

                var fileCard = new MaterialCard
                {
                    HasShadow = false,
                };
                // A Visible of "2", in any case, hides the card; null or any other value shows it.
                if (fDetails.Visible != null)
                {
                    fileCard.IsVisible = fDetails.Visible.ToLower() != "2";
                }
                else
                {
                    fileCard.IsVisible = true;
                }
                var fileCardStackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };

                // Shows only the file name. IsRequired is a case-insensitive match of Mandatory
                // against "yes"; a null Mandatory throws and falls to the catch.
                var _lblfileDetails = new ExtendedMaterialLabel()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TableNo = fDetails.Table_No,
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    Text = strFileName,
                    FontSize = 18,
                    IsValid = true,
                    IsRequired = fDetails.Mandatory.ToLower().Equals("yes"),
                };


                // Carries the same field metadata as the name label plus the whole raw value, and
                // is marked with ClassId "file". Delete clears it and download parses it, both
                // reaching it as Children[1] of the card's stack.
                var _lblfileValues = new ExtendedMaterialLabel()
                {
                    TableNo = fDetails.Table_No,
                    FieldID = fDetails.Field_ID,
                    FieldName = fDetails.Field_Name,
                    FieldDispName = fDetails.Display_Name,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = strFieldValueOrg,
                    IsVisible = false,
                    IsValid = true,
                    IsRequired = fDetails.Mandatory.ToLower().Equals("yes") ,
                    ClassId = "file",
                };

                // The order of the icon children is fixed: upload, download, delete. The delete
                // handler looks up the icons by index, 1 and 2, so reordering them breaks those
                // lookups.
                var _lblUploadFile = new MaterialLabel()
                {
                    IsVisible = false,
                    IsEnabled = isEditable,

                    Margin = new Thickness(10.0),
                    Text = "\uF574",
                    FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["FontAwesomeSolid"],
                    TextColor = Color.Black,
                    FontSize = 25,
                };

                var _lblDownloadFile = new MaterialLabel()
                {
                    IsVisible = false,

                    Margin = new Thickness(10.0),
                    Text = "\uF56D",
                    FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["FontAwesomeSolid"],
                    TextColor = Color.Black,
                    FontSize = 25,
                };

                var _lblDeleteFile = new MaterialLabel()
                {
                    IsVisible = false,
                    IsEnabled = isEditable,

                    Margin = new Thickness(10.0),
                    Text = "\uF1F8",
                    FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["FontAwesomeSolid"],
                    TextColor = Color.FromHex("#FF5722"),
                    FontSize = 25,
                };

                var take_gestureUpload = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };

                // The tapped icon is saved in UploadFielFieldControl before the uploader opens
                // with this view model. That field is the shared state that ties an upload to its
                // field, and the next upload tap overwrites it. The modal push is not awaited.
                take_gestureUpload.Tapped += (s, arg) =>
                {
                    UploadFielFieldControl = (Label)s;
                    _navigationService.PushModalAsync(new Views.FileUploader(this, "file", this.EncStatus, this.EncKey));
                };

                var take_gestureDownload = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };

                take_gestureDownload.Tapped += GestureDown_Tapped;
               

                var take_gestureDelete = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };

                take_gestureDelete.Tapped += GestureDelete_Tapped;

                _lblUploadFile.GestureRecognizers.Add(take_gestureUpload);
                _lblDeleteFile.GestureRecognizers.Add(take_gestureDelete);
                _lblDownloadFile.GestureRecognizers.Add(take_gestureDownload);

               
                var iconStackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                };

                iconStackLayout.Children.Add(_lblUploadFile);
                iconStackLayout.Children.Add(_lblDownloadFile);
                iconStackLayout.Children.Add(_lblDeleteFile);

                // The upload and trailing icons appear only when isEditable is true. The
                // trailing icon also needs a file to be present.
                if (isEditable)
                {
                    _lblDeleteFile.IsVisible = strFileName != "No File";
                    _lblUploadFile.IsVisible = true;
                }

                // Download does not depend on isEditable, so a read-only form can still fetch an
                // existing file.
                _lblDownloadFile.IsVisible = strFileName != "No File";

                // Child order is name label at 0, value label at 1 and icon row at 2; the delete
                // and download handlers index into exactly this order.
                fileCardStackLayout.Children.Add(_lblfileDetails);
                fileCardStackLayout.Children.Add(_lblfileValues);
                fileCardStackLayout.Children.Add(iconStackLayout);

                fileCard.Content = fileCardStackLayout;

                fileCntl.Add(_lblfileValues);
                AllControl.Add(_lblfileValues);


                
                return fileCard;
            }
            catch (Exception ex) { return new MaterialCard(); }
        }

        /// <summary>
        /// The tree is walked from the tapped image up two parents. Children[0] is the preview
        /// image, Children[1].Children[0] is the delete icon, and Children[2] holds the value
        /// label.
        /// </summary>
        private async void DeleteImageInField_Tapped(object sender, EventArgs e)
        {
            try
            {
                var action = await MaterialDialog.Instance.ConfirmAsync(
                    message: "You are attempting to delete an image. Do you really want to delete this image file?",
                    title: "Attention",
                    confirmingText: "Yes, Delete",
                    dismissiveText: "No");

                if (action == true)
                {
                    StackLayout ctrlParent = (StackLayout)(((StackLayout)((Image)sender).Parent).Parent);
                    (ctrlParent.Children[0] as Image).Source = "default_profile.png";
                    Image imgSignatureDelete = (Image)((StackLayout)ctrlParent.Children[1]).Children[0];
                    ExtendedMaterialLabel _lblImageFile = (ExtendedMaterialLabel)ctrlParent.Children[2];
                    imgSignatureDelete.IsVisible = false;
                    // Clearing the value label is what empties the field's stored value. The
                    // preview switches to the bundled default picture rather than to no image.
                    _lblImageFile.Text = "";
                }
            }
            catch (Exception ex) { }
        }

        #region File Section
        /// <summary>
        /// Goes from the tapped delete icon through the icon row up to the card stack. It resets
        /// the name to "No File", clears the stored value, and hides the download and delete icons.
        /// Upload stays as it was so a new file can be added. Only the labels change in this
        /// method.
        /// </summary>
        private async void GestureDelete_Tapped(object sender, EventArgs e)
        {
            try
            {
                var action = await MaterialDialog.Instance.ConfirmAsync(
                    message: "You are attempting to delete a file. Do you really want to delete this file?",
                    title: "Attention",
                    confirmingText: "Yes, Delete",
                    dismissiveText: "No");

                if (action == true)
                {
                    StackLayout sll = (StackLayout)((StackLayout)((Label)sender).Parent).Parent;
                    ExtendedMaterialLabel _lblFileDetails = (sll.Children[0]) as ExtendedMaterialLabel;
                    ExtendedMaterialLabel _lblFileValues = (sll.Children[1]) as ExtendedMaterialLabel;
                    _lblFileDetails.Text = "No File";
                    _lblFileValues.Text = "";
                    StackLayout iconStackLayout = (StackLayout)sll.Children[2];
                    Label _lblDownloadFile = (Label)(iconStackLayout).Children[1];
                    (((Label)(iconStackLayout).Children[2])).IsVisible = false;
                    _lblDownloadFile.IsVisible = false;

                }
            }
            catch (Exception ex) { }
        }

        private async void GestureDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                // With no connection the tap does nothing and shows no message.
                if (commfns.DoIHaveInternet())
                {
                    StackLayout _lbl = (StackLayout)((StackLayout)((Label)sender).Parent).Parent;
                    ExtendedMaterialLabel lblFileDetails = (_lbl.Children[1]) as ExtendedMaterialLabel;

                    if (lblFileDetails.Text.Length > 0)
                    {
                        // The value needs at least four parts. With fewer, an index exception goes
                        // to the catch below and the tap ends silently. For
                        // "docs/a_Enc.pdf~a.pdf~0~k" the path is docs/a_Enc.pdf, the name is
                        // a.pdf, the flag is 0 and the key is k.
                        string[] arr = lblFileDetails.Text.Split('~');
                        string strFilePath = arr[0];
                        string strFileName = arr[1];
                        string IsExternal = arr[2];
                        string strEncKey = arr[3]?.ToString();

                        // A flag of "1" marks the path as a URI to open with the launcher; any
                        // other flag downloads from the server.
                        if (IsExternal != "1")
                        {
                            // If storage write permission is not granted, the tap ends with no
                            // message.
                            if (await PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.StorageWrite()) == PermissionStatus.Granted)
                            {

                                // Server location from the trimmed Client and the stored path:
                                // client " c1 " with path "docs/a.pdf" gives
                                // "uploadedfiles/c1/docs/a.pdf".
                                string strLocation = "uploadedfiles/" + @Client.Trim() + "/" + strFilePath;

                                string encryptedFilePath = null;
                                string decryptedFilePath = null;
                                // An encrypted file is recognised by "_Enc." in its stored path.
                                // The encrypted copy is expected at Config.PathApp plus the path,
                                // and the decrypted result is written to Config.PathApp plus the
                                // file name.
                                if (strFilePath.Contains("_Enc."))
                                {
                                    encryptedFilePath = Path.Combine(Config.PathApp, strFilePath);
                                    decryptedFilePath = Path.Combine(Config.PathApp, strFileName);

                                    // Both the stored path and the name come from the record
                                    // value, so either one could hold ".." or be rooted. If either
                                    // resolves outside the app folder, an alert is shown and
                                    // nothing is downloaded.
                                    if (!IsPathInsideFolder(Config.PathApp, encryptedFilePath) || !IsPathInsideFolder(Config.PathApp, decryptedFilePath))
                                    {
                                        await MaterialDialog.Instance.AlertAsync(
                                               message: "Error Code - 33. Unable to download a file.",
                                               title: "Welbevik Alert",
                                               acknowledgeText: "OK");
                                        return;
                                    }
                                }

                                commfns.ShowToastMessage("Downloading...");

                                // An encrypted file is requested by its stored path so the local
                                // copy matches encryptedFilePath; a plain file is requested by its
                                // display name.
                                string filePathName = strFilePath.Contains("_Enc.") ? strFilePath : strFileName;

                                var downloadStatus = await welbevikServ.DownloadFile(string.Empty, filePathName, strLocation, Username);
                                await tracker.Track(Username, Client, "Downloading " + lblFileDetails.FieldDispName + " Field's File", strFileName);
                                if (strFilePath.Contains("_Enc."))
                                {
                                    // The key from the value goes through cryptographer.Decrypt
                                    // before the file is decrypted. The encrypted copy is then
                                    // removed so only the readable file remains.
                                    commfns.Decrypt(encryptedFilePath, decryptedFilePath, cryptographer.Decrypt(strEncKey));

                                    if (File.Exists(encryptedFilePath))
                                    {
                                        File.Delete(encryptedFilePath);
                                    }
                                    
                                }
                                // Only the exact strings "error" and "access denied" count as
                                // failures; any other status is treated as success.
                                if (downloadStatus == "error")
                                {
                                    await MaterialDialog.Instance.AlertAsync(
                                           message: "Error Code - 33. Unable to download a file.",
                                           title: "Welbevik Alert",
                                           acknowledgeText: "OK");
                                    return;
                                }
                                if (downloadStatus == "access denied")
                                {
                                    await MaterialDialog.Instance.AlertAsync(
                                           message: "Please enable app storage permission then try again.",
                                           title: "Welbevik Alert",
                                           acknowledgeText: "OK");
                                    return;
                                }
                                // On iOS the file is opened right after download; other platforms
                                // only show a toast naming the file.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    commfns.ShowToast("The file " + strFileName + " has been downloaded successfully", strFileName);
                                    commfns.ViewFile(strFileName);
                                }
                                else
                                {
                                    commfns.ShowToast("The file " + strFileName + " has been downloaded to Device's download folder.", strFileName);
                                }
                            }

                        }
                        else //external 
                        {
                            await Launcher.OpenAsync(new Uri(strFilePath));
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Both arguments are normalised with GetFullPath before comparing, and an empty or null
        /// base means the current directory. For example, base "/data/app" gives root "/data/app/",
        /// and "/data/app/../etc/x" resolves to "/data/etc/x", which returns false.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling folder that shares the prefix from matching,
            // such as "/data/app2/x" against "/data/app".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The ordinal comparison is case-sensitive, so paths that differ only in letter case
            // do not match.
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }
        
        
        #endregion File Section

        #region Sign Section
        private async void GestureSign_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Saves the tapped label in UploadSignFieldControl so the signature page, which
                // gets this view model, writes back to this field. The two-second delay runs after
                // the modal push finishes.
                UploadSignFieldControl = (MaterialLabel)sender;
                await _navigationService.PushModalAsync(new Views.SignaturePage(this), true);
                await Task.Delay(2000);
            }
            catch (Exception ex) { }
        }

        private async void GestureDeleteSign_Tapped(object sender, EventArgs e)
        {
            try
            {
                var action = await MaterialDialog.Instance.ConfirmAsync(
                    message: "You are attempting to delete a signature. Do you really want to delete this signature?",
                    title: "Attention",
                    confirmingText: "Yes, Delete",
                    dismissiveText: "No");

                if (action == true)
                {
                    // The card stack holds the signature image at 0, the icon row at 1 and the
                    // value label at 2. The delete icon hidden here is Children[1] of that row.
                    StackLayout ctrlParent = (StackLayout)(((StackLayout)((MaterialLabel)sender).Parent).Parent);
                    Image signatureImg = (ctrlParent.Children[0]) as Image;
                    StackLayout sl = (ctrlParent.Children[1]) as StackLayout;
                    ExtendedMaterialLabel _lblSign = (ctrlParent.Children[2]) as ExtendedMaterialLabel;

                    signatureImg.Source = "";
                    _lblSign.Text = "";
                    ((MaterialLabel)sl.Children[1]).IsVisible = false;
                }
            }
            catch (Exception ex) { }
        }

        #endregion Sign Section

        #region Image File Section

        /// <summary>
        /// Unlike file fields, image fields keep their value label at Children[2] of the card
        /// stack. Only three '~' parts are read, so no key is used and nothing is decrypted.
        /// </summary>
        private async void ImageFileFieldDownload_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (commfns.DoIHaveInternet())
                {
                    StackLayout ctrlParent = (StackLayout)((StackLayout)((Image)sender).Parent).Parent;
                    ExtendedMaterialLabel lblImageFileDetails = (ctrlParent.Children[2]) as ExtendedMaterialLabel;
                    
                    if(lblImageFileDetails.Text.Length > 0)
                    {
                        string[] arr = lblImageFileDetails.Text.Split('~');
                        string strFilePath = arr[0];
                        string strFileName = arr[1];
                        string IsExternal = arr[2];
                        

                        if (IsExternal != "1")
                        {
                            if (await PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.StorageWrite()) == PermissionStatus.Granted)
                            {

                                // Images come from the "resized" folder under the client, for
                                // example "uploadedfiles/c1/resized/img.jpg", and are requested by
                                // file name.
                                string strLocation = "uploadedfiles/" + @Client.Trim() + "/resized/" + strFilePath;

                                commfns.ShowToastMessage("Downloading...");
                                var downloadStatus = await welbevikServ.DownloadFile(string.Empty, strFileName, strLocation, Username);
                                await tracker.Track(Username, Client, "Downloading " + lblImageFileDetails.FieldDispName + " Image Field's File", strFileName);

                                if (downloadStatus == "error")
                                {
                                    await MaterialDialog.Instance.AlertAsync(
                                           message: "Error Code - 33. Unable to download a file.",
                                           title: "Welbevik Alert",
                                           acknowledgeText: "OK");
                                    return;
                                }
                                if (downloadStatus == "access denied")
                                {
                                    await MaterialDialog.Instance.AlertAsync(
                                           message: "Please enable app storage permission then try again.",
                                           title: "Welbevik Alert",
                                           acknowledgeText: "OK");
                                    return;
                                }
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    commfns.ShowToast("The file " + strFileName + " has been downloaded successfully", strFileName);
                                    commfns.ViewFile(strFileName);
                                }
                                else
                                {
                                    commfns.ShowToast("The file " + strFileName + " has been downloaded to Device's download folder.", strFileName);
                                }
                            }

                        }
                        else //external 
                        {
                            await Launcher.OpenAsync(new Uri(strFilePath));
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }
        #endregion Image File Section



        #endregion UI Controls

        #region Conditional Part

        /// <summary>
        /// Wires the form's rule tables (math, conditional mandatory, read-only and invisible, web
        /// API) onto the controls built so far.
        /// </summary>
        private Task LoadCustomActivities()
        {
            // Each Run method is async void, so the passes start in this order but each runs
            // synchronously only up to its first await. The returned task is already complete, so
            // callers that await LoadCustomActivities do not wait for the passes to finish.
            RunMathOperations();
            RunConditionalMandatory();
            RunConditionalReadonly();
            RunConditionalInvisible();
            RunWebAPI();
            return Task.CompletedTask;
        }

        private async void RunMathOperations()
        {
            await MATH_OPERATION();
        }

        private async void RunConditionalMandatory()
        {
            await ConditionalMandatory_Async();
        }

        private async void RunConditionalReadonly()
        {
            await CONDITIONAL_READONLY();
        }


        private async void RunConditionalInvisible()
        {
            await ConditionalInvisible_Async();
        }



        /// <summary>
        /// Unlike the passes above, BindWebAPI is called directly, with no async wrapper.
        /// </summary>
        private void RunWebAPI()
        {
            BindWebAPI();
        }


        #endregion Conditional Part
    }
}
