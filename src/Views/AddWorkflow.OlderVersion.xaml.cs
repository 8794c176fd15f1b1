/*
 * Lets a page pick a workflow template: tapping a category loads that category's templates through
 * the view model and highlights the tapped category, and selecting a list item hands it to the
 * view model's add command.
 */
using System;
using ZalriTix.Helpers;
using ZalriTix.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddWorkflow : ContentPage
    {
        public AddWorkflow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because vm reads BindingContext, which has to hold
            // a WorkflowVM by then.
            Initialize();
        }

        private void LstTemplates_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            vm.AddWorkflowCommand.Execute(e.SelectedItem);
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped element's ClassId, read by reflection, is the category key passed to the
            // view model.
            object clickedItem = sender.GetType().GetProperty("ClassId").GetValue(sender, null);
            await vm.GetWorkflowTemplates(clickedItem.ToString());
            // The tapped element's parent must be a StackLayout whose first child is a Frame.
            setColoringForClickedStackLayout(((Element)sender).Parent);
        }

        void Initialize()
        {
            lstTemplates.ItemsSource = vm.WorkflowTemplates;
            BindingContext = vm;            
        }

        private ViewModel.WorkflowVM vm => BindingContext as ViewModel.WorkflowVM;

        void setColoringForClickedStackLayout(object clickedElement)
        {
            StackLayout stCategories = (StackLayout)this.FindByName("stCategories");
            StackLayout selectedSL = (StackLayout)clickedElement;
            // Resets every category's frame to the base color first, so only the tapped one keeps
            // the highlight.
            foreach (StackLayout item in stCategories.Children)
            {
                if (item.Children.Count > 0)
                {
                    Frame frm = (Frame)item.Children[0];
                    frm.BackgroundColor = Color.FromHex("#75B6FF");
                }
            }
            Frame frame = (Frame)selectedSL.Children[0];
            frame.BackgroundColor = Color.FromHex("#2B888B");
        }
    }
}
