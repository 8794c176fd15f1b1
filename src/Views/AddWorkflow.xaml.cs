/*
 * Drives a page for picking a workflow template. The page binds to a view model built with its
 * Navigation and reloads all templates each time it appears. Tapping a category frame filters the
 * templates and highlights that category. Choosing a list item runs the view model's item command.
 * The highlighting code expects each category to be a StackLayout whose first child is a Frame,
 * with a StackLayout inside holding a name label and then a description label, so the XAML must
 * keep that shape.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddWorkflow : ContentPage
    {
        private readonly AddWorkflowViewModel vm;
        public ObservableCollection<WorkflowTemplatesModel> lst = new ObservableCollection<WorkflowTemplatesModel>();
        public AddWorkflow()
        {
            InitializeComponent();
            BindingContext = vm = new AddWorkflowViewModel(Navigation);
        }

        /// <summary>
        /// Blocks re-entrant taps while one is being handled; the finally block always clears it,
        /// even on early exit or exception.
        /// </summary>
        private bool isTapped = false;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Before reloading the unfiltered list, the highlight is reset to the frame whose
            // ClassId is "allusecases", so the colours match the data shown.
            if (vm.CmdGetAllWorkflowTemplates.CanExecute(null))
            {

                // Only StackLayout children count as categories; any other child type is skipped.
                foreach (var category in stCategories.Children.Where(x => x.GetType() == typeof(StackLayout)))
                {
                    var Categoryframe = (Frame)((StackLayout)category).Children[0];
                    var lblcategoryname = (((StackLayout)((Frame)Categoryframe).Content).Children[0] as Label);
                    var lblcategorydesc = (((StackLayout)((Frame)Categoryframe).Content).Children[1] as Label);

                    if (Categoryframe.ClassId?.ToString() == "allusecases")
                    {
                        Categoryframe.BackgroundColor = Color.FromHex("#75B6FF");
                        lblcategoryname.TextColor = lblcategorydesc.TextColor = Color.White;
                    }
                    else
                    {
                        Categoryframe.BackgroundColor = Color.White;
                        lblcategoryname.TextColor = lblcategorydesc.TextColor = Color.FromHex("#75B6FF");
                    }
                }

                vm.CmdGetAllWorkflowTemplates.Execute(null);
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isTapped)
            {
                return;
            }
            try
            {
                isTapped = true;
                var tappedframe = (Frame)sender;
                if (vm.CmdGetWorkflowTemplatesByCategory.CanExecute(null))
                {
                    // The frame's ClassId is passed as the category key; if ClassId is null, the
                    // command gets null.
                    vm.CmdGetWorkflowTemplatesByCategory.Execute(tappedframe.ClassId?.ToString());
                }

                // Goes up two parents from the tapped frame to reach the container that holds all
                // category StackLayouts.
                foreach (var category in ((StackLayout)((StackLayout)tappedframe.Parent).Parent).Children.Where(x => x.GetType() == typeof(StackLayout)))
                {
                    var Categoryframe = (Frame)((StackLayout)category).Children[0];
                    var lblcategoryname = (((StackLayout)((Frame)Categoryframe).Content).Children[0] as Label);
                    var lblcategorydesc = (((StackLayout)((Frame)Categoryframe).Content).Children[1] as Label);

                    if (Categoryframe.ClassId?.ToString() == tappedframe.ClassId?.ToString())
                    {
                        Categoryframe.BackgroundColor = Color.FromHex("#75B6FF");
                        lblcategorydesc.TextColor = lblcategoryname.TextColor = Color.White;
                    }
                    else
                    {
                        Categoryframe.BackgroundColor = Color.White;
                        lblcategorydesc.TextColor = lblcategoryname.TextColor = Color.FromHex("#75B6FF");
                    }
                }

                // Scrolls the filtered list back to its first item. If the list is empty or
                // ItemsSource is not this collection type, the exception is swallowed and the
                // handler returns.
                var obj = (lstTemplates.ItemsSource as ObservableCollection<WorkflowTemplatesModel>)[0];
                lstTemplates.ScrollTo(obj, ScrollToPosition.Start, true);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                isTapped = false;
            }
        }

        private void LstTemplates_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below fires this handler again with null, which returns
            // here; clearing it lets the same item be chosen again.
            if (e.SelectedItem == null)
            {
                return;
            }

            if (vm.cmdItemSelected != null)
            {
                if (vm.cmdItemSelected.CanExecute(e.SelectedItem))
                {
                    vm.cmdItemSelected.Execute(e.SelectedItem);
                }
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
