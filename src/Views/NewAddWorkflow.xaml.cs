/*
 * Code-behind that binds an AddWorkflowViewModel to the page and highlights whichever chip the
 * user picks among the chips in the same FlexLayout. Tapping a chip also passes the chip's text to
 * the view model's category command.
 */
using System;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAddWorkflow : ContentPage
    {
        /// <summary>
        /// Kept in a field so the tap handler can reach the category command.
        /// </summary>
        private readonly AddWorkflowViewModel vm;
        public NewAddWorkflow()
        {
            InitializeComponent();
            // The view model gets this page's Navigation, so any navigation it performs uses this
            // page's stack.
            BindingContext = vm = new AddWorkflowViewModel(this.Navigation);
        }

        void MaterialChip_ActionImageTapped(object sender, EventArgs e)
        {
            try
            {
                MaterialChip mc = (MaterialChip)sender;
                var PreviousStack = (FlexLayout)mc.Parent;

                foreach (MaterialChip item in PreviousStack.Children)
                {
                    // Chips are matched by Text rather than by reference, so two chips with the
                    // same text would both turn blue.
                    item.BackgroundColor = mc.Text == item.Text ? Color.Blue : Color.LightGray;
                }
            }
            catch (Exception ex)
            {
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                MaterialChip mc = (MaterialChip)sender;
                var PreviousStack = (FlexLayout)mc.Parent;

                foreach (MaterialChip item in PreviousStack.Children)
                {
                    // Uses the same matching rule, with colors read from the app's PrimaryDark and
                    // Primary resources on every tap.
                    item.BackgroundColor = mc.Text == item.Text ? (Color)Application.Current.Resources["PrimaryDark"] : (Color)Application.Current.Resources["Primary"];
                }

                //....load new...
                if (vm.CmdGetWorkflowTemplatesByCategory.CanExecute(mc.Text))
                {
                    vm.CmdGetWorkflowTemplatesByCategory.Execute(mc.Text);
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
