/*
 * Table-report counterpart of ViewSystemReport, building a ViewTblReportViewModel from the same
 * three arguments.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewTableReport : ContentPage
    {
        public ViewTableReport(ReportsListModel rptDetails)
        {
            InitializeComponent();
            // stReportContainer is only assigned by InitializeComponent, so this order keeps the
            // view model from receiving null.
            this.BindingContext = new ViewTblReportViewModel(Navigation, rptDetails, stReportContainer);
        }
    }
}
