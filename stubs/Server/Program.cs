// Runs the replacement of the app's server on its own (`dotnet run --project stubs/Server`),
// with Azurite as its blob storage, until Ctrl+C or SIGTERM ends the process.
namespace Mindfullness.Server;

public static class Program
{
    public static void Main()
    {
        LocalBackend.EnsureStarted();
        Console.WriteLine($"API {LocalBackend.ApiUrl}, CDN {Cdn.ContainerUrl}. Ctrl+C stops.");
        Thread.Sleep(Timeout.Infinite);
    }
}
