/*
 * Defines a download job that runs through one awaitable Execute call and reports progress,
 * failure and completion through three events typed by BackgroundExecuter delegates.
 */
namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs;

using System.Threading.Tasks;

public interface IDownloadJob
{
    Task Execute();

    event BackgroundExecuter.JobStatus UpdateProgressEvent;

    event BackgroundExecuter.JobFailed JobFailedEvent;

    event BackgroundExecuter.JobStatusCompleted JobCompleted;
}
