/*
 * Builds a page that adds a custom picker and a material radio-button group, both fed the same
 * subject list, to the stContainer layout, and downloads a file when a button is clicked.
 * DownloadFile starts the download through the cross-platform download manager on a worker thread
 * and polls IsDownloading until the status leaves the in-progress states. It then shows an alert
 * back on the caller's context if the download completed.
 */
using ZalriTix.Helpers;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.Views
{
    public partial class SampleControl : ContentPage
    {
        string[] choices = { "Biology", "Psychology", "Phsyics", "Chemistry" };
        string[] keys = {"YOUR_GOOGLE_CLIENT_ID",
                        "YOUR_GOOGLE_CLIENT_SECRET"};

        public SampleControl()
        {
            InitializeComponent();
            Cryptography crypto = new Cryptography();
            SSTCryptographer SSTGenerator = new SSTCryptographer();
            foreach (var key in keys)
            {
                crypto.Encrypt(key.ToString(), "YOUR_ENCRYPTION_PASSPHRASE");
                SSTGenerator.Encrypt(key.ToString());
            }

            // The radio group and the picker share the same choices array, so both show the same
            // four entries in the same order.
            XF.Material.Forms.UI.MaterialRadioButtonGroup materialRadioButtonGroup
               = new XF.Material.Forms.UI.MaterialRadioButtonGroup
               {
                   Choices = choices
               };

            var Picker = new CustomControls.CustomPicker
            {
                FieldDispName = "TEst1",
                FieldID = "123",
                ValueChangeTriggeredIndex = "1",
                TableNo = "12",
                ItemSource = choices,
                SelectedItem = "Biology"
            };

            Picker.TextUpdated += Picker_SelectedIndexChanged;

            stContainer.Children.Add(Picker);
            stContainer.Children.Add(materialRadioButtonGroup);            

            // Binding the page to itself lets XAML bindings resolve against this page's own public
            // members.
            BindingContext = this;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedValue = ((CustomControls.ExtendedPicker)sender).SelectedItem.ToString();
            
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var downloadfilename = "https://community.tableau.com/servlet/JiveServlet/downloadBody/1236-102-2-15278/Sample%20-%20Superstore.xls";

            DownloadFile(downloadfilename);
        }

        public async void DownloadFile(string FileName)
        {
            // isDownloading is captured by the lambda below and written on the worker thread, so
            // after the await it holds the result of the last status check.
            var isDownloading = true;
            IDownloadFile file = null;
            // Yielding makes DownloadFile return to the click handler before any download work
            // starts.
            await Task.Yield();
            // The polling loop blocks a thread-pool thread instead of the UI thread, and the await
            // resumes on the original context, where DisplayAlert can run.
            await Task.Run(() =>
            {
                var downloadManager = CrossDownloadManager.Current;
                file = downloadManager.CreateDownloadFile(FileName);
                downloadManager.Start(file, true);

                // Re-reads the status on each pass, for example RUNNING or PAUSED keeps the loop
                // going, while COMPLETED, CANCELED or FAILED ends it.
                while (isDownloading)
                {
                    isDownloading = IsDownloading(file);
                }
            });
            // After the loop exits the flag is always false, so the alert shows only when the
            // download actually completed.
            if (!isDownloading && file != null && file.Status == DownloadFileStatus.COMPLETED)
            {
                await DisplayAlert("Welbevik", "File downloaded", "OK");
            }
        }

        /// <summary>
        /// A null file counts as not downloading, and any status outside the seven listed values
        /// throws rather than being treated as finished.
        /// </summary>
        private bool IsDownloading(IDownloadFile file)
        {
            if (file == null)
            {
                return false;
            }
            switch (file.Status)
            {
                case DownloadFileStatus.INITIALIZED:
                case DownloadFileStatus.PAUSED:
                case DownloadFileStatus.PENDING:
                case DownloadFileStatus.RUNNING:
                    return true;
                case DownloadFileStatus.COMPLETED:
                case DownloadFileStatus.CANCELED:
                case DownloadFileStatus.FAILED:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
