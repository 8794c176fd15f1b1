/*
 * Signs the user in through a web authentication flow and passes the resulting token to a Google
 * user-details lookup. Two buttons call OnAuthenticate with the schemes "Google" and "Microsoft".
 * It stores the access token, or the ID token when there is none, in AuthToken, and clears it on
 * failure. A third button opens the app's own callback URI with a token fragment.
 */
using ZalriTix.Helpers;
using ZalriTix.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.Views
{
    public partial class SampleGoogleLogin : ContentPage
    {
        private const string authenticationUrl = "https://test.example/Authenticator/mobileauth/";
        string accessToken = string.Empty;

        public SampleGoogleLogin()
        {
            InitializeComponent();
        }

        public string AuthToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                await OnAuthenticate("Google");
            }
            catch (Exception ex)
            {                
            }
        }

        async System.Threading.Tasks.Task OnAuthenticate(string scheme)
        {
            try
            {
                WebAuthenticatorResult r = null;
                var google = new GoogleService();
                // The native sign-in is used only for "Apple" on iOS 13 or later; every other
                // case, including "Apple" on other platforms, goes through WebAuthenticator.
                if (scheme.Equals("Apple")
                        && DeviceInfo.Platform == DevicePlatform.iOS
                        && DeviceInfo.Version.Major >= 13)
                {
                    // Make sure to enable Apple Sign In in both the 
                    // entitlements and the provisioning profile.
                    r = await AppleSignInAuthenticator.AuthenticateAsync();
                }
                else
                {
                    // The scheme is appended with no separator, so a base ending in "/" and the
                    // scheme "Google" give a URL whose last path segment is Google.
                    var authUrl = new Uri(Config.WelbevikAuthenticationUrl + scheme);
                    // WebAuthenticator finishes only when the browser redirects to this URI, so it
                    // must match the URI scheme the app registers.
                    var callbackUrl = new Uri("welbevik://");

                    r = await WebAuthenticator.AuthenticateAsync(authUrl, callbackUrl);
                }
                // If r is null or carries neither token, AuthToken becomes null and
                // GetGoogleUserDetails receives null.
                var accessToken = r?.AccessToken ?? r?.IdToken;
                AuthToken = accessToken;
                await google.GetGoogleUserDetails(AuthToken);
            }
            catch (Exception ex)
            {
                // Any failure in sign-in or in the details lookup resets the token before the
                // alert, so a failed attempt leaves AuthToken empty.
                AuthToken = string.Empty;
                await DisplayAlert("Welbevik", "Failed: " + ex.Message, "OK");
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            try
            {
                await OnAuthenticate("Microsoft");
            }
            catch (Exception ex)
            {             
            }
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {

            // The link is opened only when some app can handle the welbevik scheme; its fragment
            // has the same access_token and expires form that a redirect to the callback URI would
            // carry.
            if (await Launcher.CanOpenAsync("welbevik://"))
            {
                await Launcher.OpenAsync("welbevik://#access_token=YOUR_ACCESS_TOKEN&expires=1588057337");
            }
        }
    }
}
