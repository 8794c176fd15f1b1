// Stands in for Xamarin.Essentials' hand-offs to the phone's other apps and hardware: Launcher,
// Browser, Share (an alert names what was handed over), FilePicker and MediaPicker (a prompt asks
// for a file path), WebAuthenticator (a prompt asks the account's email; the sign-in URL answers
// a JSON object of strings) and AppleSignInAuthenticator (not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using PluginStandIns;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Always true in this stub, while Essentials answers whether some installed app can handle
        /// the URI.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);
        public static Task<bool> OpenAsync(string uri) { Screen.Show("Launcher", uri); return Task.FromResult(true); }
        public static Task<bool> OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode mode = BrowserLaunchMode.SystemPreferred) { Screen.Show("Browser", uri); return Task.FromResult(true); }
        public static Task<bool> OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) { Screen.Show("Share", request.Title + ": " + request.File?.FullPath); return Task.CompletedTask; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

        internal static async Task<FileResult> Ask(string title, string message)
        {
            var path = await Screen.Ask(title, message);
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null) => FileResult.Ask("File picker", (options?.PickerTitle ?? "Select a file") + ": file path");
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => FileResult.Ask("Camera", "Photo file path");
    }

    public class WebAuthenticatorResult
    {
        readonly Dictionary<string, string> properties;
        public WebAuthenticatorResult(Dictionary<string, string> properties) => this.properties = properties;
        public string AccessToken => properties.GetValueOrDefault("access_token");
        public string IdToken => properties.GetValueOrDefault("id_token");
    }

    public static class WebAuthenticator
    {
        /// <summary>
        /// callbackUrl is ignored and no browser opens: the token fields come straight from the
        /// GET's JSON body, while Essentials waits for the browser to return to callbackUrl and
        /// reads them from that redirect.
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            var email = await Screen.Ask("Sign in", "Email of the account");
            if (string.IsNullOrEmpty(email))
                throw new TaskCanceledException("User canceled authentication");
            using var http = new HttpClient();
            var json = await http.GetStringAsync(url.AbsoluteUri + "?email=" + Uri.EscapeDataString(email));
            return new WebAuthenticatorResult(JsonSerializer.Deserialize<Dictionary<string, string>>(json));
        }
    }

    public static class AppleSignInAuthenticator
    {
        public static Task<WebAuthenticatorResult> AuthenticateAsync() => throw new FeatureNotSupportedException("Apple sign-in needs iOS 13");
    }
}
