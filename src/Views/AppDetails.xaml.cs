/*
 * Code-behind for a page that shows the installed app version and, on tap, hands a web or store
 * address to the system launcher so it opens outside the app.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppDetails : ContentPage
    {
        public AppDetails()
        {
            // Must run before the next line, because InitializeComponent creates lblVersion from
            // the markup. The label then reads, for example, "Version 1.2.0".
            InitializeComponent();
            lblVersion.Text = "Version " + AppInfo.VersionString;
        }

        void TapSupportForum_Tapped(object sender, System.EventArgs e)
        {
            // OpenAsync is not awaited, so the handler returns at once and its result is not
            // checked here.
            Launcher.OpenAsync(new System.Uri("https://portal.example/support/login"));
        }
        void TapWelbevikWebApp_Tapped(object sender, System.EventArgs e)
        {
            Launcher.OpenAsync(new System.Uri("https://portal.example/cflownew/login"));
        }
        void TapRateZalriTix_Tapped(object sender, System.EventArgs e)
        {            
            string url = "";
            // Chooses the store page by platform: iOS uses the itms-apps scheme to open the App
            // Store review screen, and Android opens the Play Store listing over https.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    url = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID?action=write-review";
                    break;
                case Device.Android:
                    url = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
                    break;
            }
            Launcher.OpenAsync(new System.Uri(url));
        }
    }
}
