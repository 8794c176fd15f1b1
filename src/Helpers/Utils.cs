/*
 * Checks one runtime permission through Plugin.Permissions and, when it is not granted, either
 * points the user to app settings or requests it. On iOS, a Denied status is never requested: an
 * alert offers Settings and the method returns false whatever the choice. On other platforms,
 * Denied leads to a request, like any other status that is not Granted. A request that comes back
 * not granted shows a similar alert and returns false; every other path returns true.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public static class Utils
    {
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            bool requestPermission = false;

            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use this feature the {permission} permission is required. Please go into Settings and turn on {permission} for the app.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    // With no current application or main page, no alert can be shown, so the
                    // method returns false without opening settings.
                    var task = App.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();

                    // Returns false even when settings were opened, so the caller must check again
                    // after the user returns.
                    return false;
                }

                requestPermission = true;
            }

            // Reached for Denied on platforms other than iOS and for any other status that is not
            // Granted. A Granted status skips the request and returns true.
            if (requestPermission || status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                // If the results do not contain the requested permission, this block is skipped
                // and the method returns true.
                if (results.ContainsKey(permission) && results[permission] != PermissionStatus.Granted)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use the feature the {permission} permission is required.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = App.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();

                    return false;
                }
            }

            return true;
        }
    }
}
