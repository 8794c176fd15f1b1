// Stands in for the phone running the app: starts it, shows its pages (appearing/disappearing as on a
// device), keeps its dialogs open until answered, and takes the user's typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public sealed partial class Phone
    {
        public TimeSpan Timeout = TimeSpan.FromSeconds(30);
        public int QuietMs = 200;
        // Seams (see Hooks): services registered before the app is created, and a push notification opened.
        public Action<Phone> Register = Hooks.RegisterServices;
        public Action<Phone, IDictionary<string, object>> Notify = Hooks.Notify;
        public Application App { get; private set; }

        MainLoop loop;
        readonly List<object> dialogs = new();
        List<Page> shown = new();
        static int http;
        static IDisposable httpWatch;
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public void Start(Func<Application> create)
        {
            httpWatch ??= DiagnosticListener.AllListeners.Subscribe(new Watch<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(new Watch<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref http);
                        else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref http);
                    }), (name, a, b) => true);
            }));
            loop = new MainLoop { AfterEach = ShowPages };
            Device.PlatformServices = new PlatformServices(loop, this);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", Any)?.Invoke(null, null);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => Open(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => Open(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => Open(a));
            Register?.Invoke(this);
            loop.Invoke(() =>
            {
                App = create();
                // As on a phone, a new main page comes without the modal pages shown over the old one.
                var modals = (Lazy<List<Page>>)typeof(NavigationProxy).GetField("_modalStack", Any).GetValue(App.NavigationProxy);
                App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(App.MainPage)) modals.Value.Clear(); };
                App.SendStart();
                return 0;
            });
        }

        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            loop?.Stop();
            Application.Current = null;
        }

        // The screen once the app is idle.
        public string Screen { get { WaitIdle(); return loop.Invoke(Render); } }

        // Runs one typed command; answers the screen after it, or a one-line error.
        public string Do(string line)
        {
            line = line.Trim();
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line[..sp], rest = sp < 0 ? "" : line[(sp + 1)..].Trim();
            if (cmd == "quit") { Stop(); return ""; }
            string error = loop.Invoke(() => Run(cmd, rest));
            return error != null ? error + "\n" : Screen;
        }

        // A dialog of the phone's own (another app's screen, a toast): answered like the app's alerts.
        public void ShowDialog(string title, string message) => Open(new AlertArguments(title, message, null, "OK"));

        /// <summary>
        /// Dialogs are only queued here: nothing is drawn and nothing closes one by itself. The
        /// awaiting task of an alert, action sheet or prompt stays pending until Answer removes the
        /// dialog and calls SetResult. On a device, the platform shows a native dialog when the
        /// MessagingCenter signal arrives.
        /// </summary>
        void Open(object args) { lock (dialogs) dialogs.Add(args); }
        object TopDialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }
        // A dialog drawn as a modal page (a custom-content alert) also waits for the user.
        bool WaitsForUser => loop.Invoke(() => Modals().LastOrDefault() is XF.Material.Forms.UI.Internals.MaterialCustomContentPage);

        string Run(string cmd, string rest)
        {
            try
            {
                if (TopDialog != null && (cmd == "set" || cmd == "tap")) return "error: a dialog is open";
                switch (cmd)
                {
                    case "set": return Set(rest);
                    case "tap": return Find(rest, out var node) ?? Tap(node, rest);
                    case "answer": return Answer(rest == "" ? null : rest);
                    case "back": return TopDialog != null ? Answer(null) : Back();
                    // Resume is just the two lifecycle calls back to back, with no time asleep
                    // between them.
                    case "resume": App.SendSleep(); App.SendResume(); return null;
                    case "notify":
                        Notify?.Invoke(this, rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                            .ToDictionary(kv => kv.Split('=')[0], kv => (object)(kv.Contains('=') ? kv[(kv.IndexOf('=') + 1)..] : "")));
                        return null;
                    default: return $"error: unknown command \"{cmd}\"";
                }
            }
            catch (Exception e)
            {
                // An exception from a command is written to standard error, and the command
                // returns null, so Do goes on to answer the screen. On a device, an unhandled
                // exception would end the app instead.
                Console.Error.WriteLine("host: unhandled exception: " + e);
                return null;
            }
        }

        // Idle: the main queue quiet for QuietMs, no HTTP request in flight, and no async void work
        // pending unless a dialog (or a custom-content dialog page) waits for the user.
        void WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < Timeout)
            {
                if (loop.QuietFor(QuietMs) && Volatile.Read(ref http) <= 0 && (loop.Pending <= 0 || TopDialog != null || WaitsForUser)) return;
                Thread.Sleep(10);
            }
            Console.Error.WriteLine($"host: not idle after {Timeout.TotalSeconds}s");
        }

        // Pages shown, from the root to the visible one, with the flyout (menu) of a flyout page.
        List<Page> Visible(bool menu = true, Page root = null)
        {
            var list = new List<Page>();
            for (Page p = root ?? Modals().LastOrDefault() ?? App?.MainPage; p != null;)
            {
                list.Add(p);
                if (p is FlyoutPage f) { if (menu && f.Flyout != null) list.Add(f.Flyout); p = f.Detail; }
                else p = (p as IPageContainer<Page>)?.CurrentPage;
            }
            return list;
        }

        IReadOnlyList<Page> Modals() => App?.NavigationProxy.ModalStack ?? new List<Page>();

        static IEnumerable<Page> All(Page p)
        {
            if (p == null) yield break;
            yield return p;
            var children = p switch
            {
                FlyoutPage f => new[] { f.Flyout, f.Detail },
                NavigationPage n => n.Navigation.NavigationStack,
                MultiPage<Page> m => m.Children,
                _ => Enumerable.Empty<Page>(),
            };
            foreach (var c in children) foreach (var d in All(c)) yield return d;
        }

        // After each piece of main-thread work: pages get a platform, and the visible ones appear.
        void ShowPages()
        {
            for (int round = 0; round < 10; round++)
            {
                // Every page reachable from the main page and the modals is marked
                // IsPlatformEnabled on each pass. On a device, the platform does this when it
                // makes the page's renderer.
                foreach (var p in new[] { App?.MainPage }.Concat(Modals()).SelectMany(All)) p.IsPlatformEnabled = true;
                var now = Visible();
                var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
                var come = now.Where(p => !shown.Contains(p)).ToList();
                // Pages that left the chain get Disappearing leaf first, then new ones get
                // Appearing root first. A handler may change pages again, so the comparison
                // repeats, but unlike a device it gives up silently after 10 rounds.
                if (gone.Count == 0 && come.Count == 0) return;
                shown = now;
                foreach (var p in gone) p.SendDisappearing();
                foreach (var p in come) p.SendAppearing();
            }
        }

        string Back()
        {
            var root = Modals().LastOrDefault();
            // With a modal shown, a back press the modal leaves unhandled pops it. Otherwise the
            // press goes only to the main page, and nothing happens when that page leaves it
            // unhandled, unlike Android, which would leave the app.
            if (root != null) { if (!root.SendBackButtonPressed()) App.NavigationProxy.PopModalAsync(); }
            else App.MainPage?.SendBackButtonPressed();
            return null;
        }

        string Answer(string text)
        {
            bool Is(string s) => s != null && string.Equals(s.Trim(), text, StringComparison.OrdinalIgnoreCase);
            var top = TopDialog;
            if (top == null) return "error: no dialog";
            Action answer = null;
            switch (top)
            {
                case AlertArguments a when text == null || Is(a.Cancel): answer = () => a.SetResult(false); break;
                case AlertArguments a when Is(a.Accept): answer = () => a.SetResult(true); break;
                case ActionSheetArguments s when text == null: answer = () => s.SetResult(s.Cancel); break;
                case ActionSheetArguments s:
                    var pick = (s.Buttons ?? Enumerable.Empty<string>()).Append(s.Destruction).Append(s.Cancel).FirstOrDefault(Is);
                    if (pick != null) answer = () => s.SetResult(pick);
                    break;
                case PromptArguments p: answer = () => p.SetResult(text); break;
            }
            if (answer == null) return $"error: no button \"{text}\"";
            lock (dialogs) dialogs.Remove(top);
            answer();
            return null;
        }

        string Set(string rest)
        {
            // The element's name may have spaces: the shortest leading words naming an element win.
            var splits = new List<(string name, string value)>();
            if (rest.StartsWith('"') && rest.IndexOf('"', 1) is int q && q > 0) splits.Add((rest[1..q], rest[(q + 1)..].TrimStart()));
            else
                for (int i = 1; i <= rest.Length; i++)
                    if (i == rest.Length || rest[i] == ' ') splits.Add((rest[..i], i < rest.Length ? rest[(i + 1)..] : ""));
            Node node = null;
            var (name, value) = splits.FirstOrDefault(s => Find(s.name, out node, Settable) == null);
            if (node == null)
            {
                name = splits.Select(s => s.name).FirstOrDefault(n => Find(n, out _) == null);
                return name != null ? $"error: cannot set \"{name}\"" : $"error: no element \"{splits.FirstOrDefault().name ?? rest}\"";
            }
            var el = node.El;
            bool? on = value.ToLowerInvariant() switch { "on" or "true" => true, "off" or "false" => false, _ => null };
            var state = StateProp(el);
            var text = TextProp(el);
            Action set = null;
            switch (el)
            {
                case Picker p:
                    int i = p.Items.ToList().FindIndex(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));
                    if (i < 0) return $"error: no item \"{value}\" in \"{name}\"";
                    set = () => p.SelectedIndex = i;
                    break;
                case DatePicker d:
                    if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        && !DateTime.TryParse(value, out date)) return $"error: not a date \"{value}\"";
                    set = () => d.Date = date;
                    break;
                case SignaturePad.Forms.SignaturePadView pad:
                    // Strokes of x,y points, separated by ";": "20,20 120,60 ; 30,80 90,80".
                    var strokes = value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(st => st.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(pt => pt.Split(',')
                            .Select(c => double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (double?)null).ToList()).ToList()).ToList();
                    if (strokes.SelectMany(st => st).Any(xy => xy.Count != 2 || xy.Contains(null)))
                        return $"error: not strokes of x,y points \"{value}\"";
                    set = () => pad.Strokes = strokes.Select(st => st.Select(xy => new Point(xy[0].Value, xy[1].Value)).ToList()).ToList();
                    break;
                case TimePicker t:
                    if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time)) return $"error: not a time \"{value}\"";
                    set = () => t.Time = time;
                    break;
                default:
                    if (state != null) { if (on == null) return $"error: not on/off \"{value}\""; state.SetValue(el, on.Value); return null; }
                    set = () => text.SetValue(el, value);
                    break;
            }
            // As a user does: into the field, change it, leave it.
            if (el is VisualElement ve) ve.SetValue(VisualElement.IsFocusedPropertyKey, true);
            set();
            if (el is VisualElement ve2) ve2.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        // What a user can change: pickers, switches and check boxes, and views taking typed text.
        static bool Settable(Node n) => n.El is Picker or DatePicker or TimePicker or SignaturePad.Forms.SignaturePadView
            || n.El is View and not (Label or Button or ImageButton) && (StateProp(n.El) != null || TextProp(n.El) != null);
        static PropertyInfo StateProp(Element e) =>
            States.Select(s => e.GetType().GetProperties().FirstOrDefault(p => p.Name == s)).FirstOrDefault(p => p?.PropertyType == typeof(bool) && p.CanWrite);
        static PropertyInfo TextProp(Element e) =>
            e.GetType().GetProperties().FirstOrDefault(p => p.Name == "Text" && p.PropertyType == typeof(string) && p.CanWrite);

        string Tap(Node node, string name)
        {
            if (node.Tap != null) { node.Tap(); return null; }
            var el = node.El;
            if ((el as VisualElement)?.IsEnabled == false || (el as MenuItem)?.IsEnabled == false) return $"error: \"{name}\" is disabled";
            switch (el)
            {
                case Button b: b.SendClicked(); return null;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); return null;
                case MenuItem m: ((IMenuItemController)m).Activate(); return null;
                case ListView lv when lv.IsPullToRefreshEnabled: lv.SendRefreshing(); return null;
                case RefreshView rv: rv.IsRefreshing = true; return null;
                case SearchBar sb: sb.OnSearchButtonPressed(); return null;
            }
            for (var a = el; a != null && a is not Page; a = a.Parent)
            {
                if ((a as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g)
                {
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", Any).Invoke(g, new object[] { a });
                    return null;
                }
                if (a.Parent?.GetType().GetMethod("SendFlowItemTapped", new[] { typeof(object) }) is MethodInfo flow)
                {
                    flow.Invoke(a.Parent, new[] { a.BindingContext });
                    return null;
                }
                if (a is Cell c && c.Parent is ListView list)
                {
                    var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    if (list.IsGroupingEnabled)
                    {
                        for (int gi = 0; gi < items.Count; gi++)
                            if (items.GetGroup(gi).IndexOf(c) is int ii && ii >= 0) list.NotifyRowTapped(gi, ii, c);
                    }
                    else list.NotifyRowTapped(items.IndexOf(c), c);
                    return null;
                }
                if (a.Parent is SelectableItemsView sv && sv.SelectionMode != SelectionMode.None)
                {
                    if (sv.SelectionMode == SelectionMode.Single) sv.SelectedItem = a.BindingContext;
                    else sv.SelectedItems.Add(a.BindingContext);
                    return null;
                }
            }
            return $"error: \"{name}\" cannot be tapped";
        }

        sealed class Watch<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Watch(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
