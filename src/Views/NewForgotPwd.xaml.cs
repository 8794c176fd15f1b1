/*
 * Sets up a page with its navigation bar hidden, builds its XAML-defined layout, then binds that
 * layout to a view model.
 */
using System.CodeDom.Compiler;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;
using MaterialTextField = XF.Material.Forms.UI.MaterialTextField;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewForgotPwd : ContentPage
    {
        public NewForgotPwd()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The view model gets this page's Navigation object and becomes the source for the
            // page's bindings.
            BindingContext = new ForgotPwdViewModel(Navigation);
        }
    }
}
