// Stands in for Plugin.Toasts (Toasts.Forms.Plugin): the option types the app fills in; the host
// registers an IToastNotificator in DependencyService.
using System;
using System.Collections.Generic;
using Toasts.Forms.Plugin.Abstractions;

namespace Toasts.Forms.Plugin.Abstractions
{
    /// <summary>
    /// Empty in this stub, while in Plugin.Toasts the result carries the notification's Id and the
    /// Action that ended it.
    /// </summary>
    public interface INotificationResult { }
}

namespace Plugin.Toasts
{
    public class WindowsOptions
    {
        public string LogoUri { get; set; }
    }

    public class AndroidOptions
    {
        public string HexColor { get; set; }
        public bool ForceOpenAppOnNotificationTap { get; set; }
    }

    public class NotificationOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsClickable { get; set; }
        public bool ClearFromHistory { get; set; }
        public bool AllowTapInNotificationCenter { get; set; }
        public WindowsOptions WindowsOptions { get; set; }
        public AndroidOptions AndroidOptions { get; set; }
        public IDictionary<string, string> CustomArgs { get; set; }
    }

    public interface IToastNotificator
    {
        void Notify(Action<INotificationResult> callback, NotificationOptions options);
    }
}
