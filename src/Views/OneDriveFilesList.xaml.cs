/*
 * Shows a list of OneDrive items in a modal page and passes the tapped item back to the page that
 * opened it. The constructor binds the given list and keeps the opener. Selecting an item records
 * its name and web URL through the opener's InsertToDatabase with a "Success" status, then closes
 * the modal.
 */
using ZalriTix.Models;
using DLToolkit.Forms.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneDriveFilesList : ContentPage
    {
        public OneDriveItems FileToUpload { get; set; }
        FileUploader PrevPage { get; set; }
        public OneDriveFilesList(List<OneDriveItems> DataSource, FileUploader UploaderPage)
        {
            InitializeComponent();
            BindingContext = this;
            lstOneDriveFiles.ItemsSource = DataSource;
            PrevPage = UploaderPage;
        }

        void LstOneDriveFiles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var oneDriveItems = e.SelectedItem as OneDriveItems;
                // Clearing the selection on the next line fires this handler again with a null
                // item, and this check makes that second call return at once.
                if (oneDriveItems == null) return;
                ((ListView)sender).SelectedItem = null;
                PrevPage.InsertToDatabase("Success", oneDriveItems.Name, oneDriveItems.WebUrl);
                Navigation.PopModalAsync(true);
            }
            catch (Exception)
            {
            }
        }

        private void GoBack_Clicked(object sender, EventArgs e)
        {
            // Closes the modal without recording any item.
            Navigation.PopModalAsync(true);
        }
    }
}
