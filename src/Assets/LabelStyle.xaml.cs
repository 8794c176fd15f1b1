using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelStyle : ResourceDictionary
    {
        public LabelStyle()
        {
            // Loads the XAML entries, which currently define no label styles at all.
            InitializeComponent();
        }
    }
}
