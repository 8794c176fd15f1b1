/*
 * Builds a sign-up page with no navigation bar, whose bindings come from a view model that is
 * handed this page's navigation.
 */
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSignUp : ContentPage
    {
        public NewSignUp()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            BindingContext = new SignupViewModel(Navigation);
        }
    }
}
