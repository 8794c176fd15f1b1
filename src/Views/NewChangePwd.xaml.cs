/*
 * A change-password page bound to a new ChangePwdViewModel, with a tap handler that shows or hides
 * a password field's text by switching its input type.
 */
using ZalriTix.Converters;
using ZalriTix.CustomControls;
using ZalriTix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewChangePwd : ContentPage
    {
        public NewChangePwd()
        {
            InitializeComponent();
            BindingContext = new ChangePwdViewModel();
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Any such failure is swallowed here, so the tap simply does nothing.
            try
            {

                var icon = sender as XF.Material.Forms.UI.MaterialIcon;
                // The tapped icon's parent must be a StackLayout whose first child is the
                // MaterialTextField; a different layout makes a cast or lookup fail.
                var parentGrid = ((StackLayout)icon.Parent).Children[0] as XF.Material.Forms.UI.MaterialTextField;
                if (parentGrid.InputType == XF.Material.Forms.UI.MaterialTextFieldInputType.Password)
                    parentGrid.InputType = XF.Material.Forms.UI.MaterialTextFieldInputType.Text;
                else
                    parentGrid.InputType = XF.Material.Forms.UI.MaterialTextFieldInputType.Password;

            }
            catch (Exception ex)
            {
            }
        }


    }
}
