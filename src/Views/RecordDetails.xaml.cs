using System;
using ZalriTix.Services;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    /// <summary>
    /// The record form: one tab per page of the view model (sections, tables, approvals, files,
    /// comments) and the save, export and inventory commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordDetails : ContentPage
    {
        public RecordDetails()
        {
            InitializeComponent();
        }

        public RecordDetails(string deptName, string grpID, string recID, string deptID)
        {
            InitializeComponent();
            BindingContext = new RecordDetailsViewModel(new WelbevikService(), deptName, grpID, recID, deptID, Navigation, this);
        }

        private void Tab_Tapped(object sender, EventArgs e)
        {
            ((RecordDetailsViewModel)BindingContext).CurrentPage = (CarouselViewModel)((BindableObject)sender).BindingContext;
        }
    }
}
