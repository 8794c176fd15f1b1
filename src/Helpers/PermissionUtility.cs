using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace ZalriTix.Helpers
{
  /// <summary>
  /// Provides helper methods for use with device Permissions
  /// </summary>
  public static class PermissionUtility
  {
    /// <summary>
    /// Checks if app has permission and requests it if not.
    /// </summary>
    /// <typeparam name="T">Permission type.</typeparam>
    /// <param name="permission">The instance of the permission to check and request.</param>
    /// <returns></returns>
    /// <example>
    /// var status = await CheckAndRequestPermissionAsync(new Permissions.Camera());
    /// 
    /// if (status != PermissionStatus.Granted)
    /// {
    ///     await DisplayAlert("Permission Denied", "Unable to take photos.", "OK");
    ///     return;
    /// }
    /// </example>
    public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : BasePermission
    {
      // Only a status that is not Granted triggers a request prompt.
      var status = await permission.CheckStatusAsync();
      if (status != PermissionStatus.Granted)
      {
        status = await permission.RequestAsync();
      }
      // The status after any request; a denied request returns that status rather than throwing.
      return status;
    }
  }
}
