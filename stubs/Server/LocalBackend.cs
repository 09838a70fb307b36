// Starts the local stand-ins of the app's back end, for the tests, CI, the device and the
// standalone server alike: Azurite (the blob storage, from stubs/node_modules) and the server
// replacement (in this process). Either is left alone when its port already answers.
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Mindfullness.Server;

public static class LocalBackend
{
    public static int ApiPort => Port("MINDFULLNESS_SERVER_PORT", 5080);

    public static int BlobPort => Port("MINDFULLNESS_BLOB_PORT", 10000);

    public static string ApiUrl => $"http://127.0.0.1:{ApiPort}/";

    static readonly object Gate = new();
    static bool _started;
    static Process _azurite;
    static string _data;
    static WebApplication _web;
    static PosixSignalRegistration[] _signals;

    /// <summary>Starts what is not running yet, waits until both answer, and points the app's
    /// hosts at them (MINDFULLNESS_CDN_HOST, MINDFULLNESS_API_HOST) for this process. What it
    /// started is stopped when the process exits.</summary>
    public static void EnsureStarted()
    {
        lock (Gate)
        {
            if (_started) return;
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Stop();
            _signals = [PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => Stop()), PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => Stop())];
            if (!Answers(BlobPort)) StartAzurite();
            Wait(BlobPort);
            if (!Answers(ApiPort)) _web = Api.Start(ApiPort).GetAwaiter().GetResult();
            Wait(ApiPort);
            Environment.SetEnvironmentVariable("MINDFULLNESS_CDN_HOST", Cdn.ContainerUrl);
            Environment.SetEnvironmentVariable("MINDFULLNESS_API_HOST", ApiUrl);
            _started = true;
        }
    }

    static void StartAzurite()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "package.json"))) dir = dir.Parent;
        var main = Path.Combine(dir?.FullName ?? ".", "stubs", "node_modules", "azurite", "dist", "src", "blob", "main.js");
        if (!File.Exists(main)) throw new FileNotFoundException("Azurite is not installed: run `npm ci --prefix stubs`.", main);
        _data = Directory.CreateTempSubdirectory("azurite-").FullName;
        _azurite = Process.Start(new ProcessStartInfo("node")
        {
            ArgumentList = { main, "--blobHost", "127.0.0.1", "--blobPort", BlobPort.ToString(), "--location", _data, "--silent", "--skipApiVersionCheck", "--loose" },
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        });
        _azurite.OutputDataReceived += (_, _) => { };
        _azurite.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine("azurite: " + e.Data); };
        _azurite.BeginOutputReadLine();
        _azurite.BeginErrorReadLine();
    }

    static void Stop()
    {
        _web?.StopAsync().Wait(2000);
        if (_azurite is { HasExited: false }) _azurite.Kill(true);
        _azurite?.WaitForExit(2000);
        if (_data != null) try { Directory.Delete(_data, true); } catch (IOException) { }
    }

    static int Port(string variable, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(variable), out var p) ? p : fallback;

    static bool Answers(int port)
    {
        try
        {
            using var c = new TcpClient();
            return c.ConnectAsync("127.0.0.1", port).Wait(300) && c.Connected;
        }
        catch (Exception) { return false; }
    }

    static void Wait(int port)
    {
        for (var t = Stopwatch.StartNew(); !Answers(port); Thread.Sleep(200))
            if (t.Elapsed > TimeSpan.FromSeconds(30) || _azurite is { HasExited: true }) throw new TimeoutException($"Nothing answers on 127.0.0.1:{port}.");
    }
}
