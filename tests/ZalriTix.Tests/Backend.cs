using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriTix.Tests;

/// <summary>
/// Starts the backend stand-in and s3rver once for all tests and points the app at them through
/// its settings (ZALRITIX_SERVER, ZALRITIX_S3).
/// </summary>
public sealed class Backend : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly HttpClient Http = new();
    public readonly string Url, S3Url;
    readonly Process server, s3;

    public Backend()
    {
        int serverPort = FreePort(), s3Port = FreePort();
        Url = $"http://127.0.0.1:{serverPort}/";
        S3Url = $"http://127.0.0.1:{s3Port}/";
        var s3Dir = Directory.CreateTempSubdirectory("zalritix-s3-").FullName;
        s3 = Run("node", Path.Combine(Root, "stubs/S3/start.js"), ("S3_PORT", s3Port.ToString()), ("S3_DIR", s3Dir));
        var dll = Directory.GetFiles(Path.Combine(Root, "stubs/Server/bin"), "Server.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        server = Run("dotnet", $"\"{dll}\" --urls {Url}", ("ZALRITIX_S3", S3Url));
        Environment.SetEnvironmentVariable("ZALRITIX_SERVER", Url);
        Environment.SetEnvironmentVariable("ZALRITIX_S3", S3Url);
        WaitFor(serverPort);
        WaitFor(s3Port);
    }

    /// <summary>Back to the seed data, as a new server would start.</summary>
    public void Reset() => Http.PostAsync(Url + "stand-in/reset", null).Result.EnsureSuccessStatusCode();

    /// <summary>The test's own call that marks a client paid, so the trial check lets it in.</summary>
    public void MarkPaid(string client) => Http.PostAsync(Url + "stand-in/paid/" + client, null).Result.EnsureSuccessStatusCode();

    public string Get(string path) => Http.GetStringAsync(Url + path).Result;

    public void Dispose()
    {
        foreach (var p in new[] { server, s3 })
            try { p.Kill(true); } catch (InvalidOperationException) { }
    }

    static Process Run(string file, string args, params (string, string)[] env)
    {
        var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var (k, v) in env) info.Environment[k] = v;
        var p = Process.Start(info);
        p.OutputDataReceived += (_, _) => { };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    static void WaitFor(int port)
    {
        for (var until = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(100))
        {
            try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); return; }
            catch (SocketException) when (DateTime.UtcNow < until) { }
        }
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Backend> { }

/// <summary>
/// A job run from the start, as a user runs it: a new phone with its own app-data folder, typed
/// lines, the screen that comes back.
/// </summary>
[Collection("app")]
public abstract class Job : IDisposable
{
    protected readonly Backend Backend;
    protected Host.Phone Phone;
    protected readonly string Data = Directory.CreateTempSubdirectory("zalritix-data-").FullName;

    protected Job(Backend backend)
    {
        Backend = backend;
        backend.Reset();
        Environment.SetEnvironmentVariable("ZALRITIX_DATA", Data);
    }

    /// <summary>Starts the app (again) on this phone's data; returns the first screen.</summary>
    protected string Start()
    {
        Phone?.Stop();
        Phone = new Host.Phone();
        Phone.Start(Host.Hooks.CreateApp);
        return Phone.Screen;
    }

    /// <summary>The test's own call marks demo paid; then a login from the start (or on the current start).</summary>
    protected string LogIn(string user, string pwd, bool start = true)
    {
        Backend.MarkPaid("demo");
        if (start) Start();
        return Do("set txtClientID demo", $"set txtUsername {user}", $"set txtPwd {pwd}", "tap Login");
    }

    /// <summary>Types each line in turn; returns the screen after the last one.</summary>
    protected string Do(params string[] lines)
    {
        string screen = null;
        foreach (var line in lines)
        {
            screen = Phone.Do(line);
            Assert.False(screen.StartsWith("error:"), line + " -> " + screen);
        }
        return screen;
    }

    public void Dispose()
    {
        Phone?.Stop();
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
