// Shared by the stand-ins of this project: the app-data folder, and the page dialogs through which the user
// answers for the phone's hardware and other apps.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PluginStandIns
{
    internal static class Screen
    {
        // ZALRITIX_DATA when set, else <LocalApplicationData>/ZalriTix (the app's Config.PathApp rule).
        public static string DataFolder => Environment.GetEnvironmentVariable("ZALRITIX_DATA") is string dir && dir.Length > 0
            ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriTix");

        // A prompt on the main page; null when cancelled.
        public static Task<string> Ask(string title, string message, string initial = "") =>
            Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayPromptAsync(title, message, initialValue: initial ?? ""));

        // An alert naming what another app was handed; the caller does not wait for it to close.
        public static void Show(string title, string message) =>
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(title, message, "OK"));
    }
}
