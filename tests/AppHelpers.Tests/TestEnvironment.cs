using System.Net;
using System.Runtime.CompilerServices;

namespace AppHelpers.Tests;

static class TestEnvironment
{
    /// <summary>
    /// Documents (MyDocuments) lives under a fresh HOME, so the library's caches and logs stay out
    /// of the user's folders.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "apphelpers-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    public static async Task<T> Within<T>(this TaskCompletionSource<T> tcs, int seconds = 20)
    {
        await Task.WhenAny(tcs.Task, Task.Delay(seconds * 1000));
        Assert.True(tcs.Task.IsCompleted, "timed out");
        return tcs.Task.Result;
    }
}

/// <summary>
/// A local HTTP file host that serves fixed bytes, with their length or chunked (length unknown),
/// and counts the requests it gets.
/// </summary>
sealed class FileHost : IDisposable
{
    readonly HttpListener _listener = new();
    public int Hits;
    public string Url { get; }

    public FileHost(byte[] body, bool chunked = false)
    {
        var port = new Random().Next(20000, 40000);
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var ctx = await _listener.GetContextAsync();
                Interlocked.Increment(ref Hits);
                if (chunked) ctx.Response.SendChunked = true;
                else ctx.Response.ContentLength64 = body.Length;
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
