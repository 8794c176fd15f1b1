// Stands in for Xamarin.Essentials' device facts: MainThread, Connectivity, DeviceInfo, AppInfo,
// Permissions (always granted here) and the exceptions the app catches.
using System;
using System.Threading.Tasks;
using PluginStandIns;
using XF = Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => XF.Device.BeginInvokeOnMainThread(action);
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => XF.Device.InvokeOnMainThreadAsync(funcTask);
    }

    public enum NetworkAccess { None, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here, whereas Essentials reports the device's current access and gives
        /// None when offline.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public override string ToString() => Name;
    }

    public readonly record struct DeviceIdiom(string Name)
    {
        public override string ToString() => Name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => new DevicePlatform(XF.Device.RuntimePlatform);
        public static DeviceIdiom Idiom => new DeviceIdiom(XF.Device.Idiom.ToString());
        /// <summary>
        /// This gives the operating system family, not the device maker that Essentials reports.
        /// </summary>
        public static string Manufacturer => Environment.OSVersion.Platform.ToString();
        public static string Model => Environment.MachineName;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
    }

    public static class AppInfo
    {
        /// <summary>
        /// Fixed in this stub, while Essentials reads the installed package's version.
        /// </summary>
        public static string VersionString => "1.0.0";
        public static void ShowSettingsUI() => Screen.Show("Settings", "App settings");
    }

    public enum PermissionStatus { Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }
        public class StorageWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException { }
}
