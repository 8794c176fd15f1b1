/*
 * Content page that only loads its XAML; menu items open it when no other target is set.
 */
using ZalriTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZalriTixMasterDetail : ContentPage
    {
        public ZalriTixMasterDetail()
        {
            InitializeComponent();
        }
    }
}
