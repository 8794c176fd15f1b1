// Stands in for the phone's platform project: the services it hands to the app through
// DependencyService (file store, file viewer, toasts, reverse geocoding, the app store's version).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Toasts;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using ZalriTix.Interfaces;

namespace Host
{
    class FileStore : IFileStore
    {
        public string GetFilePath(string strFileName) => Path.Combine(Hooks.AppData, strFileName);
    }

    class FileViewer : ISharedFileService
    {
        readonly Phone phone;
        public FileViewer(Phone phone) => this.phone = phone;
        public bool ViewFile(string filename, string filepath, string extension)
        {
            if (!File.Exists(filepath)) return false;
            phone.ShowDialog("Viewer", filename + " (" + new FileInfo(filepath).Length + " bytes)");
            return true;
        }
    }

    class Toast : IToastMessage, IToastNotificator
    {
        readonly Phone phone;
        public Toast(Phone phone) => this.phone = phone;
        public void LongMessage(string strMessage) => phone.ShowDialog("Toast", strMessage);
        public void ShortMessage(string strMessage) => phone.ShowDialog("Toast", strMessage);
        public void Notify(Action<INotificationResult> callback, NotificationOptions options) => phone.ShowDialog(options.Title, options.Description);
    }

    // No geocoder on this machine: a position has no known address.
    class GeoLocation : IGeoLocation
    {
        public Task<List<Address>> GetAddressesForPositionAsync(Position position) => Task.FromResult(new List<Address>());
    }

    // The store stand-in: the newest version is the setting ZALRITIX_STORE_VERSION, else the installed one.
    class LatestVersion : ILatestVersion
    {
        readonly Phone phone;
        public LatestVersion(Phone phone) => this.phone = phone;
        public string InstalledVersionNumber => AppInfo.VersionString;
        string Newest => Environment.GetEnvironmentVariable("ZALRITIX_STORE_VERSION") is { Length: > 0 } v ? v : InstalledVersionNumber;
        public Task<bool> IsUsingLatestVersion() => Task.FromResult(Newest == InstalledVersionNumber);
        public Task<string> GetLatestVersionNumber() => Task.FromResult(Newest);
        public Task<string> GetLatestVersionNumber(string appName) => Task.FromResult(Newest);
        public Task OpenAppInStore() => OpenAppInStore("ZalriTix");
        public Task OpenAppInStore(string appName) { phone.ShowDialog("Store", appName); return Task.CompletedTask; }
    }
}
