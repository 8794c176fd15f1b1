/*
 * Builds a compiled XAML content view and binds it to a FileAttachmentViewModel made from the
 * given attachment list, record and group identifiers, encryption status and key.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileAttachments : ContentView
    {
        public FileAttachments(ObservableCollection<AttachmentFields> AttList, string strRecID, string strGrpID, string strEncStatus, string strEncKey)
        {
            InitializeComponent();
            // The view's own Navigation goes to the view model with the other arguments.
            BindingContext = new FileAttachmentViewModel(AttList, strRecID,strGrpID,strEncStatus, strEncKey, Navigation);
        }
    }
}
