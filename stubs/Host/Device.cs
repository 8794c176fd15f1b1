// Stands in for the phone's Xamarin.Forms platform (what Forms.Init sets up on a device): the main
// (UI) thread with its message queue, the platform services, the device info and the system styles.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    // The main thread: runs posted work one item at a time, as a phone's UI looper does.
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        readonly Stopwatch clock = Stopwatch.StartNew();
        long last; int busy, ops;
        public readonly Thread Thread;
        public Action AfterEach;

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (cb, state) in queue.GetConsumingEnumerable())
            {
                busy = 1;
                // An exception from posted work is only written to the error stream, and the loop
                // goes on with the next item, whereas on a device an unhandled exception on the UI
                // thread ends the app.
                try { cb(state); AfterEach?.Invoke(); }
                catch (Exception e) { Console.Error.WriteLine("host: unhandled exception: " + e); }
                last = clock.ElapsedMilliseconds;
                busy = 0;
            }
        }

        public override void Post(SendOrPostCallback cb, object state)
        {
            last = clock.ElapsedMilliseconds;
            try { queue.Add((cb, state)); } catch (InvalidOperationException) { }
        }

        public override void Send(SendOrPostCallback cb, object state) => Invoke(() => { cb(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;
        // async void methods started on the main thread (commands, handlers, OnAppearing) count as work in progress.
        public override void OperationStarted() => Interlocked.Increment(ref ops);
        public override void OperationCompleted() => Interlocked.Decrement(ref ops);
        public int Pending => Volatile.Read(ref ops);
        public bool QuietFor(int ms) => queue.Count == 0 && busy == 0 && clock.ElapsedMilliseconds - last >= ms;

        public T Invoke<T>(Func<T> f)
        {
            if (Thread.CurrentThread == Thread) return f();
            if (queue.IsAddingCompleted) throw new InvalidOperationException("the phone is stopped");
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Stop() => queue.CompleteAdding();
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new();
        readonly MainLoop loop;
        readonly Phone phone;
        public PlatformServices(MainLoop loop, Phone phone) { this.loop = loop; this.phone = phone; }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        /// <summary>
        /// The theme is fixed at Light whatever the system setting, where a device reports its own.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new StillTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        // The browser is another app: the screen shows which address it was asked to open.
        public void OpenUriAction(Uri uri) => phone.ShowDialog("Browser", uri.ToString());
        public void QuitApplication() => Console.Error.WriteLine("host: the app asked to quit");
        /// <summary>
        /// Every native size is a fixed 100 by 40 whatever the view or constraints, unlike a
        /// device, which measures the platform control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 40));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
            NamedSize.Subtitle => 16, _ => 14,
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Next() => Task.Delay(interval).ContinueWith(_ => loop.Post(__ => { if (callback()) Next(); }, null));
            Next();
        }
    }

    // The app's own storage (the image cache of a URI image source): files under the app-data folder.
    sealed class AppStore : IIsolatedStorageFile
    {
        static string P(string path) => Path.Combine(Hooks.AppData, "store", path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(P(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    // No screen refresh here: animations finish at once, as with animations turned off on a phone.
    sealed class StillTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Screen size and scaling are fixed values for a single screen, where a device reports its
        /// own.
        /// </summary>
        public override Size PixelScreenSize => new(1080, 1920);
        public override Size ScaledScreenSize => new(411.43, 731.43);
        public override double ScalingFactor => 2.625;
    }

    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                d[key] = new Style(typeof(Label));
            return d;
        }
    }
}
