// Stands in for Plugin.Permissions: every permission is granted on this machine; the settings app
// is shown as an alert.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using PluginStandIns;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only Camera, Denied and Granted are declared here, while Plugin.Permissions has more values
    /// in both enums, such as Location and Unknown.
    /// </summary>
    public enum Permission { Camera }
    public enum PermissionStatus { Denied, Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public class PermissionsStandIn : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        public bool OpenAppSettings() { Screen.Show("Settings", "App settings"); return true; }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsStandIn();
    }
}
