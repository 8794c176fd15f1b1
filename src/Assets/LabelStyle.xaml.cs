using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelStyle : ResourceDictionary
    {
        public LabelStyle()
        {
            // Loads the XAML entries: the primary-dark label styles.
            InitializeComponent();
        }
    }
}
