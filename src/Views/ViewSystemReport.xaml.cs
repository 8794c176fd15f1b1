/*
 * Page that displays a system report by handing its details, the page's navigation and its report
 * container to a view model.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewSystemReport : ContentPage
    {
        public ViewSystemReport(ReportsListModel rptDetails)
        {
            InitializeComponent();
            // This runs after InitializeComponent because that call sets the XAML-named
            // stReportContainer field.
            this.BindingContext = new ViewSystemReportViewModel(Navigation, rptDetails, stReportContainer);
        }

    }
}
