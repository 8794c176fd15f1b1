/*
 * Backs the attachment list of one record, with Attach holding the files shown and three commands
 * acting on a single AttachmentFields item passed from the view. Each command does nothing when
 * offline, and its can-execute check returns false while IsBusy is set. Deleting asks for
 * confirmation, calls the service and removes the item from Attach. Downloading either opens a
 * hosted document by its URL or saves the file locally, decrypting it when its stored path marks
 * it as encrypted. Listing versions fills AttFileVersions and pushes a modal FileVersions page
 * that receives this view model.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ZalriTix.ViewModels
{
    public class FileAttachmentViewModel : BaseViewModel
    {
        readonly WelbevikTracking tracker;
        readonly WelbevikService welbevikServ;
        readonly SSTCryptographer cryptographer;
        private readonly INavigation _navigationService;
        private readonly CommonFunctions commfns = new CommonFunctions();
        public ObservableCollection<AttachmentFields> AttFileVersions { get; set; }
        public string Username { get; set; }
        public string Client { get; set; }
        public string RecordID { get; set; }
        public string GroupID { get; set; }
        /// <summary>
        /// EncStatus and EncKey are passed on to the FileVersions page when versions are shown.
        /// </summary>
        public string EncStatus { get; set; }
        public string EncKey { get; set; }
        private ObservableCollection<AttachmentFields> attach;
        public ICommand AttDeleteCommand { get; set; }
        public ICommand AttDownloadCommand { get; set; }
        public ICommand AttVersionCommand { get; set; }


        public ObservableCollection<AttachmentFields> Attach
        {
            get { return attach; }
            set
            {
                attach = value;
                OnPropertyChanged("Attach");
            }
        }

        public FileAttachmentViewModel(ObservableCollection<AttachmentFields> AttList, string strRecID, 
            string strGrpID, string strEncStatus,string strEncKey, INavigation Nav)
        {
            tracker = new WelbevikTracking();
            welbevikServ = new WelbevikService();
            cryptographer = new SSTCryptographer();
            Client = Preferences.Get("Client", string.Empty);
            Username = Preferences.Get("UserName", string.Empty);
            Attach = AttList;
            RecordID = strRecID;
            GroupID = strGrpID;
            EncKey = strEncKey;
            EncStatus = strEncStatus;
            _navigationService = Nav;
            AttFileVersions = new ObservableCollection<AttachmentFields>();

            AttDeleteCommand = new Command<AttachmentFields>(async (attach) =>
            {
                if (commfns.DoIHaveInternet() == true)
                {
                    await DeleteAttach(attach);
                }
            },
                (attach) => { return !IsBusy; }
            );

            AttDownloadCommand = new Command<AttachmentFields>(async (attach) =>
            {
                if (commfns.DoIHaveInternet() == true)
                {
                    await DownloadAttach(attach);
                }
            },
                (attach) => { return !IsBusy; }
            );

            AttVersionCommand = new Command<AttachmentFields>(async (attach) =>
            {
                if (commfns.DoIHaveInternet() == true)
                {
                    await GetFileVersions(attach);
                }
            },
                (attach) => { return !IsBusy; }
            );
        }
     private async Task DeleteAttach(AttachmentFields attach)
        {
            try
            {
                if (!IsBusy)
                {
                    bool? response = await MaterialDialog.Instance.ConfirmAsync("You are attempting to delete a file. Do you really want to delete this file?",
                        "Attention", "Yes, Delete", "No");

                    // A null answer, like a No, leaves the file in place.
                    if (response.HasValue)
                    {
                        if (response == true)
                        {
                                // The service gets both the file's id and its stored path; the
                                // reply is compared as text, and only "error" counts as failure.
                                dynamic delStatus = await welbevikServ.DeleteFile(attach.File_ID, attach.File_Path, "0", Username, Client);

                                await tracker.Track(Username, Client, "Deleting attachment", attach.File_Name);

                                if (delStatus.ToString() == "error")
                                {
                                    await MaterialDialog.Instance.AlertAsync("Error Code - 32. Unable to delete a file.",
                                        "Welbevik Alert",
                                        "OK");

                                    return;
                                }

                                // Removing the item from the bound collection updates the list on
                                // screen. If the item is no longer in Attach, IndexOf returns -1
                                // and RemoveAt throws, and the catch block absorbs that.
                                Attach.RemoveAt(Attach.IndexOf(attach));

                                await MaterialDialog.Instance.SnackbarAsync("Successfully deleted.", "Got It");
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

         async Task DownloadAttach(AttachmentFields attach)
        {
            try
            {
                // Files flagged as Office or Google documents are opened by URL instead of
                // downloaded, with File_Path holding the address. The flags match "yes" or "true"
                // in any case, so a boolean true, whose text is "True", also qualifies.
                if (attach.Is_Office.ToString().ToLower() == "yes" || attach.Is_Office.ToString().ToLower() == "true" ||
                    attach.Is_Google.ToString().ToLower() == "yes" || attach.Is_Google.ToString().ToLower() == "true")
                {
                    await Launcher.OpenAsync(new Uri(attach.File_Path));

                    return;
                }

                // If storage-write permission is not granted, the method ends here with no
                // message.
                var permissionStatus = await PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.StorageWrite());

                if (permissionStatus == PermissionStatus.Granted)
                {
                    // Builds the server-side path from the trimmed client and the stored path; for
                    // example, client " c1 " and path "a.pdf" give "uploadedfiles/c1/a.pdf".
                    string strFilePath = "uploadedfiles/" + Client.Trim() + "/" + attach.File_Path;

                    commfns.ShowToastMessage("Downloading...");

                    string strFileName = "";

                    // A stored path containing "_Enc." marks an encrypted file. It is fetched
                    // under its stored name so that the decrypted copy can take the real file
                    // name.
                    if (attach.File_Path.Contains("_Enc."))
                    {
                        strFileName = attach.File_Path;
                    }
                    else
                    {
                        strFileName = attach.File_Name;
                    }

                    var downloadStatus = await welbevikServ.DownloadFile(attach.File_ID, strFileName, strFilePath,
                        Username);

                    if (attach.File_Path.Contains("_Enc."))
                    {
                        string strDecryptedFilePath = System.IO.Path.Combine(Config.PathApp, attach.File_Path);
                        string strRegFilePath = System.IO.Path.Combine(Config.PathApp, attach.File_Name);

                        // Decrypts the downloaded file into File_Name inside Config.PathApp, using
                        // the attachment's own key after passing it through the cryptographer. It
                        // then deletes the encrypted copy, so only the readable file remains.
                        commfns.Decrypt(strDecryptedFilePath, strRegFilePath,
                            cryptographer.Decrypt(attach.Encryption_Key));

                        if (System.IO.File.Exists(strDecryptedFilePath))
                        {
                            System.IO.File.Delete(strDecryptedFilePath);
                        }
                    }

                    await tracker.Track(Username, Client, "Downloading File", attach.File_Name);

                    // The status is checked only after any decryption and the tracking call;
                    // "error" and "access denied" each end the method with an alert.
                    if (downloadStatus == "error")
                    {
                        await MaterialDialog.Instance.AlertAsync("Error Code - 33. Unable to download a file.",
                            "Welbevik Alert",
                            "OK");

                        return;
                    }

                    if (downloadStatus == "access denied")
                    {
                        await MaterialDialog.Instance.AlertAsync("Please enable app storage permission then try again.",
                            "Welbevik Alert",
                            "OK");

                        return;
                    }

                    // On iOS the saved file is opened at once through ISharedFileService on the
                    // main thread; on other platforms a toast only reports where the file went.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        commfns.ShowToast("The file " + attach.File_Name + " has been downloaded successfully", attach.File_Name);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            var service = DependencyService.Get<ISharedFileService>();

                            string strPath = System.IO.Path.Combine(Config.PathApp, attach.File_Name);

                            // The extension is the text after the last dot, so "report.v2.pdf"
                            // gives "pdf", and a name with no dot passes the whole name.
                            string[] FileType = attach.File_Name.ToString().Split('.');

                            service.ViewFile(attach.File_Name, strPath, FileType[FileType.Length - 1].ToString());
                        });
                    }
                    else
                    {
                        commfns.ShowToast("The file " + attach.File_Name + " has been downloaded to Device's download folder.", attach.File_Name);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Shows a loading dialog while it fetches the versions of the named file for this record
        /// and group, then navigates; the using block closes the dialog before the modal page is
        /// pushed.
        /// </summary>
        private async Task GetFileVersions(AttachmentFields attach)
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;

                    using (var dialog = await MaterialDialog.Instance.LoadingDialogAsync("Getting file versions... Please wait..."))
                    {
                        List<AttachmentFields> attFile = new List<AttachmentFields>();

                        // The collection is cleared rather than replaced, so the same instance is
                        // handed to the FileVersions page on every call.
                        AttFileVersions.Clear();

                        attFile = await welbevikServ.GetFileVersions(RecordID, GroupID, attach.File_Name,
                            Username, Client);

                        await tracker.Track(Username, Client, "Getting File Versions", attach.File_Name);

                        foreach (AttachmentFields item in attFile)
                        {
                            AttFileVersions.Add(item);
                        }
                    }

                    // IsBusy is cleared before navigation, so the commands' can-execute checks
                    // return true again while the modal page is open.
                    IsBusy = false;

                    await _navigationService.PushModalAsync(new FileVersions(AttFileVersions,
                        attach, EncStatus, EncKey, this));
                }
            }
            catch (Exception ex)
            {
                // Resets IsBusy on any failure, such as a failed service call or navigation, so
                // the commands are not left blocked.
                IsBusy = false;
            }
        }
    }
}
