/*
 * Shows workflows as tabs, and tapping a list entry opens a record-list page for that workflow,
 * titled with its display name.
 */
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Workflows : Xamarin.Forms.TabbedPage
	{
		public Workflows()
		{
			InitializeComponent();

			this.On<iOS>().SetUseSafeArea(true);
			BindingContext = new WorkflowListViewModel(new WelbevikService());
		}

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as WFList;
            // Setting SelectedItem to null on the next line raises this event again with no item,
            // and this check ends that second call.
            if (item == null)
                return;

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;

            // The page is pushed onto the current navigation stack.
            await Navigation.PushAsync(new WFRecordList(item) { Title = item.Disp_Name });

        }
    }
}
