/*
 * Shows a caller-supplied inventory collection in a popup list whose rows can't stay selected, and
 * closes the popup from its close button.
 */
using ZalriTix.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        ObservableCollection<InventoryListModel> InventoryData { get; set; }

        public InventoryPopup(ObservableCollection<InventoryListModel> filteredInventoryData)
        {
            InitializeComponent();
            // The list binds to the caller's collection itself, so items the caller adds or
            // removes appear live.
            InventoryData = filteredInventoryData;
            lstInventory.ItemsSource = InventoryData;
            // Clearing the selection at once keeps rows from staying highlighted.
            lstInventory.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; }; 
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost popup from the popup stack.
            Navigation.PopPopupAsync();
        }
    }
}
