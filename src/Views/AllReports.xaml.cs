/*
 * Shows a tabbed list of reports and, when one is tapped, opens either a table view or a system
 * view of it, titled with its display name.
 */
using System;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllReports : Xamarin.Forms.TabbedPage
    {
        public AllReports()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Bindings in the XAML resolve against this view model.
            BindingContext = new ReportsViewModel();
        }

        async void Report_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var _Item = e.SelectedItem as ReportsListModel;
            // Clearing the selection below raises this event again with a null item, which this
            // check ignores.
            if (_Item == null)
                return;

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            // The comparison ignores case, and a null Report_Type falls through to the system
            // report view.
            if (_Item.Report_Type?.ToLower() == "table report")
                await Navigation.PushAsync(new ViewTableReport(_Item) { Title = _Item.Disp_Name });
            else
                await Navigation.PushAsync(new ViewSystemReport(_Item) { Title = _Item.Disp_Name });
        }
    }
}
