/*
 * Lists the non-folder files in the user's Google Drive in a modal page and hands the picked file
 * back to the uploader page that opened it. On appearing, a background task marshals to the main
 * thread, shows a loading dialog and requests the listing with a URL built from the locally stored
 * Google token. If the service answers "unauthorized", a token is fetched silently, and it is
 * saved and the load retried only when the Google account's email matches the stored client domain
 * and user name. Selecting a file passes its title and link to the uploader page and closes the
 * modal.
 */
using System;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json;
using XF.Material.Forms.UI.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleDriveFilesList : ContentPage
    {
        readonly GoogleService gserv;
        readonly WelbevikService welbevikService;
        readonly CommonFunctions commFunction;
        /// <summary>
        /// The uploader page that opened this one; it receives the chosen file's details.
        /// </summary>
        FileUploader PrevPage { get; set; }

        public GoogleDriveFilesList(FileUploader UploaderPage)
        {
            InitializeComponent();
            gserv = new GoogleService();
            welbevikService = new WelbevikService();
            commFunction = new CommonFunctions();
            BindingContext = this;
            PrevPage = UploaderPage;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing returns at once; GetDriveFiles itself moves back to the main thread
            // because the dialog and list binding are UI work.
            Task.Run(() =>
            {
                GetDriveFiles();
            });
        }
        public void GetDriveFiles()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                    using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Getting files from google drive... Please wait..."))
                    {
                        // A null response becomes an empty string, so neither branch below runs
                        // and the list is left unchanged.
                        var stream = await gserv.GetGDriveFiles(GenerateDriveURI()) ?? "";
                        if (stream.Length > 0 && stream == "unauthorized")
                        {
                            var AuthToken = await welbevikService.GetTokenSilent("Google");
                            if (!string.IsNullOrEmpty(AuthToken))
                            {
                                var gserv = new GoogleService();
                                var guserRes = await gserv.GetGoogleUserDetails(AuthToken);
                                if (guserRes != null)
                                {
                                    string Domain = Preferences.Get("Client", string.Empty);
                                    string Email = Preferences.Get("UserName", string.Empty);
                                    string domainTocheck = guserRes.Email?.Split('@')[1].ToString();
                                    if (Domain.ToLower() == domainTocheck.ToLower())
                                    {
                                        if (Email.ToLower() == guserRes?.Email.ToLower())
                                        {
                                            // The token is saved JSON-serialized, so it is wrapped
                                            // in quote characters that GenerateDriveURI strips;
                                            // the recursive call then reloads the listing with it.
                                            commFunction.SaveLocalSecureData("Google", JsonConvert.SerializeObject(AuthToken));
                                            GetDriveFiles();
                                        }
                                    }
                                }
                            }
                        }
                        else if (stream.Length > 0)
                        {
                            // Wrapping the single JSON object in brackets lets it deserialize as a
                            // one-element list, whose first entry holds the file collection.
                            var list = JsonConvert.DeserializeObject<System.Collections.Generic.List<GDriveFiles>>('[' + stream + ']', new JsonSerializerSettings
                            { NullValueHandling = NullValueHandling.Ignore });
                            if (list != null)
                            {
                                GFiles.ItemsSource = list[0].Files;
                            }
                        }
                    }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        public string GenerateDriveURI()
        {
            try
            {
                // Blocks on the asynchronous secure-storage read because this method is
                // synchronous.
                var authToken = commFunction.GetLocalSecureDataAsync("Google").Result;

                string access_token = authToken.ToString();
                // Replace binds to the interpolated query only, removing the serialized token's
                // quotes without touching Config.GDriveUrl; the query excludes the folder mime
                // type and asks for up to 1000 JSON results.
                var reqUrl = Config.GDriveUrl + $"?maxResults=1000&alt=json&q=mimeType != 'application/vnd.google-apps.folder'&access_token={access_token}".Replace("\"", "");
                return reqUrl;
            }
            catch (Exception)
            {
                // Any failure, such as no stored token, yields an empty URL.
                return "";
            }
        }
        private void GoBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync(true);
            }
            catch (Exception)
            {
            }
        }
        private void GFiles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection just below raises this handler again with a null item,
                // which this check returns from.
                if (!(e.SelectedItem is GFile item))
                    return;

                ((ListView)sender).SelectedItem = null;

                // Reports "success" with the file's title and alternate link before the modal is
                // popped.
                PrevPage.InsertToDatabase("success", item.Title, item.AlternateLink);
                Navigation.PopModalAsync(true);
            }
            catch (Exception)
            {
            }
        }
    }
}
