/*
 * Handles one queued HTTP object per call through a single awaitable method.
 */
namespace App.Helpers.Worker.HttpHandler;

using System.Threading.Tasks;

public interface IHttpRequestHandler
{
    Task Request(HttpQueueObject toProcess);
}
