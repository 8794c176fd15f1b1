/*
 * Shows the versions of one attachment on a modal page and lets the user delete or download each
 * version. The constructor binds the caller's version collection to the stFileVersions layout. The
 * delete handler removes a version from that collection and from the parent view model's Attach
 * list once the service reports success. The download handler either opens Office or Google files
 * in the browser, or fetches the file through the service and decrypts it locally when its stored
 * path marks it as encrypted. Both handlers read the user and client names from Preferences and do
 * nothing while offline.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using Plugin.DownloadManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileVersions : ContentPage
    {
        private readonly IWelbevikService welbevikServ;
        private readonly CommonFunctions commFunction;
        private readonly SSTCryptographer cryptographer;
        /// <summary>
        /// Parent view model whose Attach list is kept in step with deletions made on this page.
        /// </summary>
        private readonly FileAttachmentViewModel vm;
        /// <summary>
        /// The page stores a reference to the caller's collection, not a copy, so removals made
        /// here also show wherever the caller displays it.
        /// </summary>
        public FileVersions(ObservableCollection<AttachmentFields> attFileVer, AttachmentFields attach, string strEncStatus, string strEncKey, FileAttachmentViewModel attchVM)
        {
            InitializeComponent();
            EncStatus = strEncStatus;
            EncKey = strEncKey;
            AttFileVersions = attFileVer;
            welbevikServ = new WelbevikService();
            commFunction = new CommonFunctions();
            cryptographer = new SSTCryptographer();
            vm = attchVM;

            // This must follow InitializeComponent, which creates stFileVersions and lblFileName
            // from the XAML.
            BindableLayout.SetItemsSource(stFileVersions, AttFileVersions);
            lblFileName.Text = attach.File_Name;
        }
        private async void DeleteGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (commFunction.DoIHaveInternet())
                {
                    // Nothing is deleted unless the user confirms in this dialog.
                    var isConfirm = await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.ConfirmAsync($"You are attempting to delete a file version. Do you really want to delete this file?", $"Attention", "Yes, Delete", "No");
                    if (isConfirm == true)
                    {
                        var att = (e as TappedEventArgs)?.Parameter as AttachmentFields;
                        string userID = Preferences.Get("UserName", string.Empty);
                        string hostName = Preferences.Get("Client", string.Empty);
                        var FileResult = await welbevikServ.DeleteFile(att.File_ID, att.File_Path, "1", userID, hostName);
                        // A result whose string form is "error" counts as failure, and any other
                        // result counts as success.
                        if (Convert.ToString(FileResult) == "error")
                        {
                            await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync($"Error Code - 32. Unable to delete a file.", "Welbevik Alert", "OK");
                            return;
                        }
                        else
                        {
                            await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.SnackbarAsync($"Successfully deleted.", $"Got It", -1);
                            AttFileVersions.Remove(att);
                            // The parent entry is matched by File_ID rather than by reference. If
                            // no entry matches, FirstOrDefault yields null and Remove changes
                            // nothing.
                            vm.Attach.Remove(vm.Attach.FirstOrDefault(a => a.File_ID == att.File_ID));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private async void DownloadGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (commFunction.DoIHaveInternet())
                {
                    var att = (e as TappedEventArgs)?.Parameter as AttachmentFields;
                    // The flags are compared as lower-cased strings, so "Yes", "yes", "True" and
                    // "true" all count. Such files are opened from File_Path as a web link instead
                    // of being downloaded.
                    if (att.Is_Office.ToString().ToLower() == "yes" || att.Is_Office.ToString().ToLower() == "true" || att.Is_Google.ToString().ToLower() == "yes" || att.Is_Google.ToString().ToLower() == "true")
                    {
                        var url = new Uri(att.File_Path);
                        await Browser.OpenAsync(url);
                        return;
                    }
                    // The download goes ahead only if storage write permission is granted;
                    // otherwise the handler ends without a message.
                    if (await PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.StorageWrite()) == PermissionStatus.Granted)
                    {
                        string Hostname = Preferences.Get("Client", string.Empty);
                        string LoggedUser = Preferences.Get("UserName", string.Empty);
                        // The client name is trimmed before building the server path. For example,
                        // client "c1 " and file path "a_Enc.pdf" give
                        // "uploadedfiles/c1/a_Enc.pdf".
                        string path = "uploadedfiles/" + Hostname.Trim() + "/" + att.File_Path;
                        commFunction.ShowToastMessage($"Downloading...");


                        string filename = "";
                        // Encrypted versions are fetched under their stored path name so they can
                        // be decrypted afterwards into a file named after File_Name.
                        if (att.File_Path.Contains("_Enc."))
                        {
                            filename = att.File_Path;
                        }
                        else
                        {
                            filename = att.File_Name;
                        }
                        var filepath = await welbevikServ.DownloadFile(att.File_ID, filename, path, LoggedUser);
                        if (att.File_Path.Contains("_Enc."))
                        {
                            // The key is first unwrapped with cryptographer.Decrypt and then used
                            // to decrypt the copy in Config.PathApp. The encrypted copy is then
                            // deleted, so only the plain file stays.
                            string file1 = Path.Combine(Config.PathApp, att.File_Path);
                            string file2 = Path.Combine(Config.PathApp, att.File_Name);

                            commFunction.Decrypt(file1, file2, cryptographer.Decrypt(att.Encryption_Key));
                            if (File.Exists(file1))
                            {
                                File.Delete(file1);
                            }
                        }
                        if (filepath == "error")
                        {
                            await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.AlertAsync($"Error Code - 32. Unable to download a file.", "Welbevik Alert", "OK");
                            return;
                        }
                        // On iOS the downloaded file is also opened for viewing; on other
                        // platforms only a notice pointing to the download folder is shown.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            commFunction.ShowToast($"The file {att.File_Name} has been downloaded successfully", att.File_Name);
                            commFunction.ViewFile(att.File_Name);
                        }
                        else
                        {
                            commFunction.ShowToast($"The file {att.File_Name} has been downloaded to Device's download folder.", att.File_Name);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void MaterialButton_Clicked(object sender, EventArgs e)
        {
            // Closes this modal page with animation; the returned task is not awaited.
            this.Navigation.PopModalAsync(true);
        }
        /// <summary>
        /// Holds the version entries shown by the page, shared with the caller through the
        /// constructor.
        /// </summary>
        ObservableCollection<AttachmentFields> AttFileVersions { get; set; }
        public string EncStatus { get; set; }
        public string EncKey { get; set; }
    }
}
