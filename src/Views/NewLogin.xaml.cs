/*
 * Shows a login page without a navigation bar, bound to a new LoginViewModel that receives this
 * page's navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalriTix.Helpers;
using XF.Material.Forms.UI;
using ZalriTix.ViewModels;

namespace ZalriTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewLogin : ContentPage
	{
        readonly LoginViewModel vm;

        public NewLogin()
		{
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            BindingContext = this.vm = new LoginViewModel();

            // Hands the page's INavigation to the view model so that it can navigate from this
            // page.
            vm.NavService = Navigation;
        }
    }
}
