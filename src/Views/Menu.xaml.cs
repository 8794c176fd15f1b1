using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalriTix.Helpers;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        public ListView ListView;
        readonly LoginService loginServ;
        readonly CommonFunctions commfns;
        readonly SSTCryptographer cryptographer;
        public Menu()
        {
            InitializeComponent();
            BindingContext = new ZalriTixMasterMasterViewModel();
            cryptographer = new SSTCryptographer();
            loginServ = new LoginService();
            commfns = new CommonFunctions();
            ListView = MenuItemsListView;
            lblLogedinUserName.Text = Preferences.Get("UserFullName",string.Empty);
            lblLogedinUserEmail.Text = Preferences.Get("UserMailID", string.Empty);
            string client= Preferences.Get("Client", string.Empty);
            string photo= Preferences.Get("MyPhoto", string.Empty);
            // An empty MyPhoto, which is the value until an upload has succeeded, leaves the image
            // source untouched.
            if(photo.Length>0)
            {
                // If Appconfig is null, the string starts at "/UserPhotos/" with no host. For
                // example, client " c1 " and photo "me.jpg" give S3Path + "/UserPhotos/c1/me.jpg".
                string strImageURL = App.Appconfig?.S3Path + "/UserPhotos/" + client.Trim() + "/" + photo;
                // The lambda runs only when the image asks for its stream, so the download does
                // not happen inside the constructor.
                imgLogedinUserPic.Source = ImageSource.FromStream(
                        () => commfns.GetStreamFromUrl(strImageURL));
            }

            string trialFlag= Preferences.Get("TrailFlag", string.Empty);
            // Only the exact value "1" shows the trial frame, and any other or missing value hides
            // it.
            if (trialFlag == "1")
            {
                frTrial.IsVisible = true;
            }
            else
            {
                frTrial.IsVisible = false;
            }
        }

        public async Task ProcessProfilePic(string imageData)
        {
            try
            {
                // The file name is the last '/' segment, so "/data/pics/me.jpg" gives "me.jpg",
                // and a path with no '/' is used whole.
                string[] words = imageData.Split('/');
                if (words.Length > 0)
                {

                    string strClient= Preferences.Get("Client", string.Empty);
                    string strSavedFileName = words[words.Length - 1];

                    // The name is stored only after the upload succeeds, so the constructor looks
                    // for this photo next time only if it was uploaded.
                    string remoteLocation = "UserPhotos/" + strClient + "/" + strSavedFileName;
                    string uploadResult = await UploadFile(imageData, remoteLocation);
                    if (uploadResult != "success")
                    {
                        return;
                    }
                    Preferences.Set("MyPhoto", strSavedFileName);

                    // Runs only after UploadFile reports success, so the server is told of the
                    // photo only when the upload succeeded.
                    await loginServ.UploadProfilePic(Preferences.Get("UserName", string.Empty), strClient, strSavedFileName);


                }
            }
            catch (Exception) { }
        }


        public async Task<string> UploadFile(string filepath, string awsfilepath)
        {
            // The client is disposed when the method returns on every path, after the
            // TransferUtility is disposed.
            using (AmazonS3Client s3Client= commfns.ConfigureS3Client())
            {
                try
                {
                    using (TransferUtility util = new TransferUtility(s3Client))
                    {
                        // A default token is never cancelled, so the upload runs until it finishes
                        // or throws.
                        var ct = new System.Threading.CancellationToken();
                        // PublicRead makes the stored object publicly readable, which matches the
                        // constructor's fetch by plain URL.
                        var ftr = new TransferUtilityUploadRequest
                        {
                            BucketName = App.Appconfig?.BucketName,
                            Key = awsfilepath,
                            CannedACL = S3CannedACL.PublicRead,
                            FilePath = filepath, //Path for the actual file that is to be saved
                        };
                        await util.UploadAsync(ftr, ct);
                        return "success";
                    }
                }
                catch (AmazonS3Exception e)
                {
                    // S3 errors return their message and other exceptions return "error", and
                    // ProcessProfilePic checks only for "success".
                    return "Upload failed. " + e.Message;
                }
                catch (Exception)
                {
                    return "error";
                }
            }
        }


    }
}
