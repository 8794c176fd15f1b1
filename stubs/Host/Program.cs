// Stands in for the phone: the program's start. Typed commands come from standard input, one a line,
// and each answer (the screen, or a one-line error) goes to standard output.
//   set <element> <value>   text, picker item, date yyyy-MM-dd, time HH:mm, switch/check box on|off,
//                           signature pad strokes of x,y points separated by ";" (20,20 120,60 ; 30,80 90,80)
//   tap <element>           button, tap gesture, toolbar/menu item, list item, tab, a list (pull to refresh),
//                           a search bar (its search key)
//   answer [<text>]         the latest dialog: a button's text, an option, a prompt's text; none = cancel
//   back | resume | notify key=value ... | quit
// An element is named by x:Name / StyleId / FieldName (a form field) / ClassId, else by its text or placeholder,
// else (nameless and textless, e.g. "list") by its kind; "#n" picks the n-th.
// The screen: "== <title> ==", then one line per visible element: <kind> [<name>] ["<text>"] [key="value"...]
// [on|off] [disabled] [tap]; list items indented under their list, each item's first line marked "- ";
// then "-- menu --" (a flyout page's menu) and "-- dialog --" (open dialogs, the latest last).
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Host
{
    public static class Program
    {
        public static void Main() => Run(Hooks.CreateApp);

        public static void Run(Func<Application> create, Phone phone = null)
        {
            phone ??= new Phone();
            phone.Start(create);
            Console.Write(phone.Screen);
            for (string line; (line = Console.ReadLine()) != null;)
            {
                line = line.Trim();
                if (line == "") continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (line == "quit") break;
                Console.Write(phone.Do(line));
            }
            phone.Stop();
        }
    }

    // The app's wiring, as a phone's platform project does it.
    public static class Hooks
    {
        // The app's data folder on this machine.
        public static string AppData => Environment.GetEnvironmentVariable("ZALRITIX_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriTix");

        public static Application CreateApp() => new ZalriTix.App();

        // Before the app is created: what the platform project hands in through DependencyService.
        public static void RegisterServices(Phone phone)
        {
            Directory.CreateDirectory(AppData);
            // A new start is a new process: the push plugin starts without the handlers of an earlier app.
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current = new Plugin.FirebasePushNotification.FirebasePushNotificationStandIn();
            var toast = new Toast(phone);
            DependencyService.RegisterSingleton<ZalriTix.Interfaces.IFileStore>(new FileStore());
            DependencyService.RegisterSingleton<ZalriTix.Interfaces.ISharedFileService>(new FileViewer(phone));
            DependencyService.RegisterSingleton<ZalriTix.Interfaces.IToastMessage>(toast);
            DependencyService.RegisterSingleton<Plugin.Toasts.IToastNotificator>(toast);
            DependencyService.RegisterSingleton<ZalriTix.Interfaces.IGeoLocation>(new GeoLocation());
            DependencyService.RegisterSingleton<ZalriTix.Interfaces.ILatestVersion>(new LatestVersion(phone));
        }

        // A push notification opened with this data.
        public static void Notify(Phone phone, IDictionary<string, object> data) =>
            ((Plugin.FirebasePushNotification.FirebasePushNotificationStandIn)Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current).RaiseNotificationOpened(data);
    }
}
