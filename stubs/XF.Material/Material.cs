// Stands in for the XF.Material package's theme entry point (Material) and its configuration
// resources (MaterialConfiguration, MaterialColorConfiguration): only what the app and App.xaml use.
using Xamarin.Forms;

namespace XF.Material.Forms
{
    public static class Material
    {
        static Application app;

        public static void Init(Application application) => app = application;

        // Puts the configured colours into the application resources as "Material.Color.*".
        public static void Use(string configurationKey)
        {
            var res = (app ?? Application.Current).Resources;
            var c = ((Resources.MaterialConfiguration)res[configurationKey]).ColorConfiguration;
            res["Material.Color.Primary"] = c.PrimaryColor;
            res["Material.Color.PrimaryVariant"] = c.PrimaryVariant;
            res["Material.Color.Secondary"] = c.Secondary;
            res["Material.Color.SecondaryVariant"] = c.SecondaryVariant;
            res["Material.Color.Surface"] = c.Surface;
            res["Material.Color.OnPrimary"] = c.OnPrimary;
            res["Material.Color.Error"] = c.Error;
        }

        public static T GetResource<T>(string key) => (T)Application.Current.Resources[key];
    }
}

namespace XF.Material.Forms.Resources
{
    public class MaterialConfiguration
    {
        public MaterialColorConfiguration ColorConfiguration { get; set; }
    }

    public class MaterialColorConfiguration
    {
        public Color PrimaryColor { get; set; }
        public Color PrimaryVariant { get; set; }
        public Color Secondary { get; set; }
        public Color SecondaryVariant { get; set; }
        public Color Surface { get; set; }
        public Color OnPrimary { get; set; }
        public Color Error { get; set; }
    }
}
