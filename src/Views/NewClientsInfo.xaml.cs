/*
 * Shows a full-screen page for new client info, built from compiled XAML and bound to its own view
 * model.
 */
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewClientsInfo : ContentPage
    {
        public NewClientsInfo()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Each new page instance gets a fresh view model.
            this.BindingContext = new ClientInfoViewModel();
        }
    }
}
