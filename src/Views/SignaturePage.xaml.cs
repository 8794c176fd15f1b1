/*
 * Captures the signature drawn on the pad as a PNG and stores it in an S3 bucket under a key built
 * from the client and user preferences. The save handler drives the flow: it renders the image
 * stream, builds the key, and passes both to UploadFile. UploadFile reports its outcome as a
 * string instead of throwing. Only when that string is "success" does the handler log a tracking
 * event, hand the file name to the record view model, and close the modal page.
 */
using System;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Amazon.S3.Transfer;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalriTix.ViewModels;
using Xamarin.Essentials;
using ZalriTix.Helpers;
using SignaturePad.Forms;
using System.IO;

namespace ZalriTix.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePage : ContentPage
    {
        private readonly WelbevikTracking tracker;
        private readonly SSTCryptographer cryptographer;
        /// <summary>
        /// Receives the stored signature's file name once an upload succeeds.
        /// </summary>
        private readonly RecordDetailsViewModel mView;
        private readonly CommonFunctions commFunctions;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignaturePage"/> class.
        /// </summary>
        /// <param name="vm">Vm.</param>
        public SignaturePage(RecordDetailsViewModel vm)
        {
            InitializeComponent();
            mView = vm;
            tracker = new WelbevikTracking();
            cryptographer = new SSTCryptographer();
            commFunctions = new CommonFunctions();
        }

        /// <summary>
        /// Handles click of Save button
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void SignSaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The loader stays visible for the whole save, and each exit path hides it again:
                // upload failure, success and any exception.
                aiLoader.IsVisible = aiLoader.IsRunning = true;

                Stream streamImage;
                // The pad's strokes are rendered into a PNG stream, which is passed unchanged as
                // the upload's input.
                streamImage = await SignPad.GetImageStreamAsync(SignatureImageFormat.Png);

                string strClient = Preferences.Get("Client", string.Empty);
                string strUsername = Preferences.Get("UserName", string.Empty);
                // The name is only as distinct as the user name plus the millisecond timestamp
                // from Randomgeneration.
                string strFileName = "Signature_" + strUsername + "_" + Randomgeneration() + ".png";
                // The client value is trimmed but the user name is not; a client of " acme " gives
                // "uploadedfiles/acme/Signature_...".
                string awsfilepath = "uploadedfiles/" + strClient.Trim() + "/" + strFileName;

                // The result string is checked so the record is only updated and the page only
                // closes when the upload succeeded.
                var uploadRes = await UploadFile(awsfilepath, streamImage);
                if (uploadRes != "success")
                {
                    // On a failed upload the page stays open so the user can save again; the
                    // failure text is discarded.
                    aiLoader.IsVisible = aiLoader.IsRunning = false;
                    return;
                }
                // Tracking runs before the view model update, so an exception here leaves the file
                // uploaded but the record unchanged.
                await tracker.Track(strUsername, strClient, "Signature Updated", "User updated signature field");

                // Only the file name is passed on, not the full S3 key with its client folder.
                mView.SetSignFieldDetails(strFileName);
                await Navigation.PopModalAsync();

                aiLoader.IsVisible = aiLoader.IsRunning = false;
            }
            catch (Exception)
            {
                // Any exception is swallowed and the page stays open.
                aiLoader.IsVisible = aiLoader.IsRunning = false;
            }
        }

        /// <summary>
        /// Handles click of GoBack button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoBackButton_Clicked(object sender, EventArgs e)
        {
            // Closes this modal without saving, leaving the view model untouched.
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Upload to desination folders
        /// </summary>
        /// <param name="awsfilepath"></param>
        /// <param name="filestream"></param>
        /// <returns></returns>
        public async Task<string> UploadFile(string awsfilepath, Stream filestream)
        {
            //awsfilepath will contain original filename + path. Example: //uploadedfiles/testclient/filename.png
            using (var s3Client = commFunctions.ConfigureS3Client())
            {
                // Returns "success", "Upload failed. " plus the S3 message, or "error"; the caller
                // compares only against "success".
                try
                {
                    using (var fileTransferUtility = new TransferUtility(s3Client))
                    {
                        // A default token can never be cancelled, so the upload runs until it
                        // completes or fails.
                        var cts = new CancellationToken();
                        var uploadRequest = new TransferUtilityUploadRequest()
                        {
                            BucketName = App.Appconfig?.BucketName,
                            Key = awsfilepath, //file name up in S3
                            InputStream = filestream,
                            CannedACL = S3CannedACL.Private
                        };
                        uploadRequest.UploadProgressEvent += new EventHandler<UploadProgressArgs>(Request_UploadProgressEvent);

                        await fileTransferUtility.UploadAsync(uploadRequest, cts);
                        // Reached only after UploadAsync has finished.
                        return "success";
                    }
                }
                catch (AmazonS3Exception e)
                {
                    // This S3-specific catch must stay before the general one, which would
                    // otherwise absorb it.
                    return "Upload failed. " + e.Message;
                }
                catch (Exception)
                {
                    return "error";
                }
            }
        }

        private void Request_UploadProgressEvent(object sender, UploadProgressArgs e)
        {

        }

        public string Randomgeneration()
        {
            // Yields 17 local-time digits: year, month, day, 12-hour hour, minutes, seconds and
            // milliseconds.
            return DateTime.Now.ToString("yyyyMMddhhmmssfff");
        }
    }
}
