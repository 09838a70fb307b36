/*
 * Two-state flag telling whether a download is currently running or idle.
 */
namespace App.Helpers.Worker.DownloadQueue;

public enum InternalDownloadStatus
{
    Downloading,
    Idle
}
