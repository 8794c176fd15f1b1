/*
 * A page that lets the user choose a file from the device, take a photo or browse OneDrive or
 * Google Drive, and then uploads the chosen content and reports the result to the record's view
 * model. TakePhotoAsync and Handle_Clicked each open two read streams on the content and pass them
 * to UploadFileData. UploadFileData builds a randomised object key and sends the content either to
 * an S3 bucket through UploadFile (optionally encrypted) or to OneDrive through InsertMS365Files.
 * InsertToDatabase then takes the status string and either fills a field on the view model or
 * registers an attachment through LoadAttachmentsList. The field type, the Microsoft and Google
 * preference flags and the encryption status set in the constructor choose each branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileUploader : ContentPage
    {
        /// <summary>
        /// View model of the record being edited. Successful uploads are written into it as field
        /// details or as a reloaded attachment list.
        /// </summary>
        private readonly RecordDetailsViewModel mView;
        /// <summary>
        /// Field kind that drives every branch: "image" and "file" fill a field, and any other
        /// value adds an attachment. It is compared case-insensitively throughout.
        /// </summary>
        public string strFieldType;
        private readonly WelbevikTracking tracker = new WelbevikTracking();
        readonly CommonFunctions commFunction = new CommonFunctions();
        readonly WelbevikService welbevikServ = new WelbevikService();

        readonly SSTCryptographer cryptographer = new SSTCryptographer();
        /// <summary>
        /// Holds the text "true" when non-image uploads should be encrypted with EncKey. No other
        /// value turns encryption on.
        /// </summary>
        public string EncStatus { get; set; }
        public string EncKey { get; set; }
        public string IsMicrosoft { get; set; }
        public string IsGoogle { get; set; }
        /// <summary>
        /// Microsoft access token read from secure storage in the constructor. An empty value makes
        /// InsertMS365Files skip OneDrive.
        /// </summary>
        public string MSACC { get; set; }
        public FileUploader(RecordDetailsViewModel vm, string fieldType, string strEncStatus, string strEncKey)
        {
            InitializeComponent();

            mView = vm;
            strFieldType = fieldType;

            EncStatus = strEncStatus;
            EncKey = strEncKey;
            // Both flags default to "No" when the preference has never been saved.
            IsMicrosoft = Preferences.Get("IsMicrosoft", "No");
            IsGoogle = Preferences.Get("IsGoogle", "No");

            lblUploadStatus.IsVisible = false;
            MSACC = commFunction.GetLocalSecureDataAsync("MSAuthToken").Result.ToString();
            // Button visibility: OneDrive appears only when IsMicrosoft is "yes" in any case.
            // Local picking and the camera appear only when IsGoogle is "no". Any other Google
            // value, such as "Yes", shows the Google Drive button in their place.
            btnOneDriveFiles.IsVisible = IsMicrosoft.ToLower() == "yes";
            btnPickFiles.IsVisible = btnTakePhoto.IsVisible = IsGoogle.ToLower() == "no";
            btnGoogleDriveFiles.IsVisible = !btnPickFiles.IsVisible;
            btnTakePhoto.Clicked += async (sender, args) => await TakePhotoAsync();
        }

        private async Task TakePhotoAsync()
        {
            try
            {
                if (commFunction.DoIHaveInternet())
                {
                    var photo = await MediaPicker.CapturePhotoAsync();
                    // A null result means no photo was returned, for example when the user
                    // cancels, so nothing is uploaded.
                    if (photo == null)
                        return;
                    var strFileName = "Capture_" + commFunction.Randomgeneration() + ".jpg";

                    // Two separate streams are opened because the image path may upload the same
                    // photo twice, once to the resized key and once to the main key. Photos skip
                    // the size limits that Handle_Clicked applies.
                    var dataStreamToUpload = await photo.OpenReadAsync();
                    var PhotossResize = await photo.OpenReadAsync();
                   await UploadFileData(strFileName, dataStreamToUpload, PhotossResize);
                }
            }
            catch (FeatureNotSupportedException)
            {
                await DisplayAlert("Welbevik", "This feature is not supported on this device", "OK");
            }
            catch (PermissionException)
            {
                await DisplayAlert("Welbevik", "Please enable required storage permissions", "OK");
                // Opens the app's system settings page so the user can grant the permission.
                AppInfo.ShowSettingsUI();
            }
            catch (Exception ex)
            {

            }


        }
        private async void Handle_Clicked(object sender, EventArgs args)
        {
            try
            {
                FileResult pickedFile = await FilePicker.PickAsync(new PickOptions() { PickerTitle = "Please select a file" });

                if (pickedFile != null)
                {
                    // Spaces and "%20" both become underscores, so "my%20scan 1.pdf" is stored as
                    // "my_scan_1.pdf".
                    string strFileName = pickedFile.FileName.ToString().Replace("%20", "_").Replace(" ", "_");
                    var dataStreamToUpload = await pickedFile.OpenReadAsync();
                    var dataStreamToUploadResize = await pickedFile.OpenReadAsync();
                    long imageSize = dataStreamToUpload.Length;
                    // The casts below truncate, so the limits are on whole units. 511,999 bytes
                    // gives 499 KB and passes the image check, while 512,000 bytes gives 500 and
                    // is refused.
                    float dblImageSizeMB = imageSize / 1024f / 1024f;
                    float dblImageSize = imageSize / 1024f;
                    if (strFieldType.ToLower() == "image")
                    {
                        if ((long)dblImageSize < 500)
                        {
                            await UploadFileData(strFileName, dataStreamToUpload, dataStreamToUploadResize);
                        }
                        else
                        {
                            await DisplayAlert("Welbevik", "File size should be less 500 KB.", "OK");
                        }
                    }
                    else
                    {

                        // Limit in MB from preferences. A saved "0" falls back to 20. With 20, a
                        // file of 20.9 MB truncates to 20 and is refused, while 19.99 MB truncates
                        // to 19 and is accepted. A non-numeric value throws, and the handler ends
                        // in the catch below.
                        long MaxFileSize = Convert.ToInt32(Preferences.Get("MaxFileUploadSize", "20")); // 20 MB.
                        if (MaxFileSize == 0)
                            MaxFileSize = 20;

                        if ((long)dblImageSizeMB < MaxFileSize)
                        {
                            // Non-image fields pass no resize stream, and UploadFileData only
                            // reads it for images.
                            await UploadFileData(strFileName, dataStreamToUpload, null);
                        }
                        else
                        {
                            await DisplayAlert("Welbevik", "File size should be less " + MaxFileSize + " MB.", "OK");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public async Task UploadFileData(string strFileName, Stream fileStream, Stream resizeStream)
        {
            lblUploadStatus.IsVisible = true;
            lblUploadStatus.Text = "";
            try
            {

                string strClient = Preferences.Get("Client", string.Empty);
                progressUploadStatus.IsVisible = true;
                // Starts the bar at 10% so the user sees activity before any transfer progress
                // arrives.
                progressUploadStatus.Progress = 0.1;
                lblUploadStatus.Text = "Uploading file. Please wait...";
                Stream dataStreamToUpload = fileStream;



                string[] StrName = strFileName.Split('.');
                // Only the last dot splits the name, so "report.v2.pdf" gives base "report.v2" and
                // extension "pdf". A name with no dot makes Substring throw, and the catch reports
                // that the file could not be uploaded.
                string newfilename = strFileName.Substring(0, strFileName.LastIndexOf('.'));
                string fileExt = StrName[StrName.Length - 1].ToString();
                // A random suffix is added so that repeated uploads of the same name get distinct
                // keys, for example "uploadedfiles/<client>/report.v2_<random>.pdf".
                string savedfilename = newfilename + "_" + commFunction.Randomgeneration() + "." + fileExt.ToString();
                string strAWSKey = "uploadedfiles/" + strClient.Trim() + "/" + savedfilename;
                // The resized copy goes under the same saved name in a "resized" subfolder, so
                // both keys share one file name.
                string strAWSKeyResize = "uploadedfiles/" + strClient.Trim() + "/resized/" + savedfilename;

                string strUploadStatus = "";

                if (strFieldType.ToLower() == "image")
                {
                    // Images with any other extension end the upload here. Nothing is sent and the
                    // view model is not updated.
                    if (fileExt.ToLower() == "jpg" || fileExt.ToLower() == "png" || fileExt.ToLower() == "jpeg")
                    {
                        // In Microsoft mode no resized copy goes to S3. The result of the resized
                        // upload is not checked.
                        if (IsMicrosoft != "Yes")
                            await UploadFile(strAWSKeyResize, resizeStream);
                    }
                    else
                    {
                        return;
                    }
                }

                // Compared with exactly "Yes", unlike the case-insensitive check in the
                // constructor.
                if (IsMicrosoft == "Yes")
                {
                    var strUploadedFileData = await InsertMS365Files(strFileName, dataStreamToUpload);

                    await progressUploadStatus.ProgressTo(1, 250, Easing.Linear);
                    // A null result leaves strUploadStatus empty, so InsertToDatabase reports a
                    // failure.
                    if (strUploadedFileData != null)
                    {
                        dynamic FileData = JObject.Parse(strUploadedFileData.ToString());
                        // For OneDrive the stored name becomes the item's web URL taken from the
                        // response JSON.
                        savedfilename = FileData["webUrl"].ToString();
                        strUploadStatus = "success";
                    }
                }
                else
                {
                    if (EncStatus == "true" && strFieldType.ToLower() != "image")
                    {
                        // Encrypted uploads get a fresh random suffix plus "_Enc", and the key is
                        // rebuilt to match.
                        savedfilename = newfilename + "_" + commFunction.Randomgeneration() + "_Enc." + fileExt.ToString();
                        strAWSKey = "uploadedfiles/" + strClient.Trim() + "/" + savedfilename;

                        // Encrypted with the key and salt that the download decrypts with, whole, from the start.
                        strUploadStatus = await UploadFile(strAWSKey, commFunction.EncryptFileFromStream(EncKey, fileStream));
                    }
                    else
                        strUploadStatus = await UploadFile(strAWSKey, dataStreamToUpload);
                }
                // Runs for every outcome that reaches this point. InsertToDatabase shows the
                // failure message when the status is not "success".
                InsertToDatabase(strUploadStatus, strFileName, savedfilename);

            }
            catch (Exception ex)
            {
                lblUploadStatus.Text = "Not able to upload the file " + strFileName;
            }
        }

        /// <summary>
        /// Returns "success" once TransferUtility finishes. An S3 error returns "Upload failed. "
        /// followed by the service message, and any other exception returns "error". Callers only
        /// treat "success" (any case) as done.
        /// </summary>
        public async Task<string> UploadFile(string awsfilepath, Stream filestream)
        {
            Stream fileTransferUtilityRequest = filestream;

            using (var s3Client = commFunction.ConfigureS3Client())
            {

                try
                {
                    using (TransferUtility fileTransferUtility = new TransferUtility(s3Client))
                    {
                        // A default token means the upload cannot be cancelled.
                        var CancelToken = default(System.Threading.CancellationToken);
                        var fileTransferUtilityRequest1 = new TransferUtilityUploadRequest
                        {
                            BucketName = App.Appconfig?.BucketName,
                            Key = awsfilepath,
                            InputStream = fileTransferUtilityRequest,
                        };

                        if (strFieldType.ToLower() == "image")
                        {
                            // Image objects are made publicly readable, while other files keep the
                            // bucket's default access.
                            fileTransferUtilityRequest1.CannedACL = S3CannedACL.PublicRead;
                        }

                        fileTransferUtilityRequest1.UploadProgressEvent += Request_UploadProgressEvent;
                        await fileTransferUtility.UploadAsync(fileTransferUtilityRequest1, CancelToken);

                        return "success";
                    }
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    return "Upload failed. " + amazonS3Exception.Message;
                }
                catch (Exception ex)
                {
                    return "error";
                }
            }
        }

        private void Request_UploadProgressEvent(object sender, UploadProgressArgs e)
        {
            // PercentDone runs from 0 to 100 and the bar from 0 to 1, so 45 becomes 0.45, animated
            // over 250 ms.
            progressUploadStatus.ProgressTo((Convert.ToDouble(e.PercentDone) / 100), 250, Easing.Linear);
        }

        private async void GoBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
        public void InsertToDatabase(string strUploadStatus, string strFileName, string strSavedFileName)
        {
            try
            {
                // Upload status strings are compared case-insensitively, so only "success" in any
                // case counts.
                if (strUploadStatus.ToLower() == "success")
                {
                    lblUploadStatus.IsVisible = true;
                    lblUploadStatus.Text = "File " + strFileName + " uploaded successfully";

                    string IsMicrosoftUploaded = "0";
                    // The third part of each stored record is "1" when the content went through
                    // Microsoft or Google mode and "0" otherwise.
                    if (IsMicrosoft == "Yes" || IsGoogle == "Yes")
                        IsMicrosoftUploaded = "1";

                    if (strFieldType.ToLower() == "file")
                    {
                        // The record is "saved~original~flag~key", for example
                        // "report_123.pdf~report.pdf~0~". The fourth part holds the encrypted
                        // EncKey only when EncStatus is "true".
                        mView.UploadedFileFieldDetails = (EncStatus == "true" ? strSavedFileName + "~" + strFileName + "~" + IsMicrosoftUploaded + "~" + cryptographer.Encrypt(EncKey) : strSavedFileName + "~" + strFileName + "~" + IsMicrosoftUploaded + "~" + "");
                        mView.SetUploadedFielFieldDetails();
                    }
                    else if (strFieldType.ToLower() == "image")
                    {
                        // Image records always end with an empty key part.
                        mView.UploadedImageFieldDetails = strSavedFileName + "~" + strFileName + "~" + IsMicrosoftUploaded + "~";
                        mView.SetImageFieldDetails();
                    }
                    else
                        LoadAttachmentsList(strSavedFileName, strFileName);
                }
                else
                {
                    lblUploadStatus.Text = ("Not able to upload the file " + strFileName);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public async void LoadAttachmentsList(string filePath, string fileName)
        {
            try
            {
                IsBusy = true;
                // If both flags are "yes", the Microsoft check below runs last and wins, sending
                // "1" for Microsoft and "0" for Google.
                var strIsMicrosoft = IsMicrosoft.ToLower() == "yes" ? "1" : "0";
                var strIsGoogle = "0";
                if (IsGoogle.ToLower() == "yes")
                {
                    strIsMicrosoft = "0";
                    strIsGoogle = "1";
                }
                if (IsMicrosoft.ToLower() == "yes")
                {
                    strIsMicrosoft = "1";
                    strIsGoogle = "0";
                }
                // The service receives the encrypted EncKey whatever EncStatus holds. It returns
                // JSON whose "Table" holds the refreshed attachment list.
                var Files =
                    await welbevikServ.GetUploadedFiles(mView.RecordID, mView.GroupID, fileName, filePath,
                        cryptographer.Encrypt(EncKey), mView.Username, strIsMicrosoft, mView.Client, strIsGoogle);

                // The tracking call runs before the response is checked, so it is made even when
                // Files is null.
                await tracker.Track (mView.Username, mView.Client, "New file uploaded", fileName);

                if (Files != null)
                {
                    dynamic table = JObject.Parse(Files.ToString())["Table"];
                    mView.LoadUploadedFiles(table);
                    lblUploadStatus.IsVisible = true;
                    lblUploadStatus.Text = "File " + fileName + " uploaded successfully";
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        private async Task<dynamic> InsertMS365Files(string strFileName, Stream content)
        {
            try
            {

                dynamic strFilePath;
                // Without a token OneDrive is not called, and the null result is treated by
                // UploadFileData as a failed upload.
                if (MSACC.Length > 0)
                    strFilePath = await welbevikServ.InsertFileToOneDrive(strFileName, content, MSACC);
                else
                    strFilePath = null;

                return strFilePath;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private async void OneDriveFiles_Clicked(object sender, EventArgs e)
        {

            try
            {
                IsBusy = true;
                lblUploadStatus.IsVisible = true;
                lblUploadStatus.Text = "Please wait... getting files from one drive.";
                dynamic Files = await welbevikServ.GetDriveFiles(MSACC);

                if (Files != null)
                {

                    // The listing's "value" array becomes OneDriveItems, and null JSON values are
                    // skipped.
                    IEnumerable<OneDriveItems> oItems = JsonConvert.DeserializeObject<List<OneDriveItems>>(
                                  JObject.Parse(Files.ToString())["value"].ToString(),
                                new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });

                    // Items with a Folder value are dropped, so only files are offered for
                    // selection.
                    List<OneDriveItems> strFilteredItems = oItems
                        .Where(t => t.Folder == null)
                        .ToList();

                    // This page is passed to the list page along with the filtered files.
                    await Navigation.PushModalAsync(new OneDriveFilesList(strFilteredItems, this));
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        private void btnGoogleDriveFiles_Clicked(object sender, EventArgs e)
        {
            // Opens the Google Drive list modally and passes this page to it. The navigation call
            // is not awaited.
            Navigation.PushModalAsync(new GoogleDriveFilesList(this));
        }
    }
}
