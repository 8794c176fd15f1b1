/*
 * Compiled XAML resource dictionary whose constructor loads the entries declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppColors : ResourceDictionary
    {
        public AppColors()
        {
            InitializeComponent();
        }
    }
}
