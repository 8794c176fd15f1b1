/*
 * Displays one workflow template by loading the page's compiled XAML and binding it to a view
 * model built from the passed template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalriTix.Models;
using ZalriTix.ViewModels;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewTemplate : ContentPage
    {
        public ViewTemplate(WorkflowTemplatesModel WorkflowTemplates)
        {
            InitializeComponent();
            // The XAML bindings resolve against this new view model.
            BindingContext = new ViewWFTemplateViewModel(WorkflowTemplates);
        }
    }
}
