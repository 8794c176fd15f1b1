// Stands in for Plugin.DownloadManager: a download is a real HTTP GET, written to the path that
// PathNameForDownloadedFile names (else the app-data folder), its Status moving on as it goes.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;
using PluginStandIns;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus { INITIALIZED, PENDING, RUNNING, PAUSED, COMPLETED, CANCELED, FAILED }

    public interface IDownloadFile
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new global::DownloadManager.Downloader();
    }
}

// The app also imports this namespace; it holds the implementation.
namespace DownloadManager
{
    internal class DownloadFile : IDownloadFile
    {
        volatile DownloadFileStatus status;
        public DownloadFile(string url) => Url = url;
        public string Url { get; }
        public DownloadFileStatus Status { get => status; set => status = value; }
    }

    internal class Downloader : IDownloadManager
    {
        static readonly HttpClient http = new HttpClient();
        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        /// <summary>
        /// mobileNetworkAllowed is ignored here; in Plugin.DownloadManager it decides whether the
        /// download may run over a mobile network.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var f = (DownloadFile)file;
            var path = PathNameForDownloadedFile?.Invoke(f) ?? Path.Combine(Screen.DataFolder, Path.GetFileName(new Uri(f.Url).LocalPath));
            f.Status = DownloadFileStatus.PENDING;
            Task.Run(async () =>
            {
                try
                {
                    f.Status = DownloadFileStatus.RUNNING;
                    var bytes = await http.GetByteArrayAsync(f.Url);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    await File.WriteAllBytesAsync(path, bytes);
                    f.Status = DownloadFileStatus.COMPLETED;
                }
                catch (Exception)
                {
                    f.Status = DownloadFileStatus.FAILED;
                }
            });
        }
    }
}
