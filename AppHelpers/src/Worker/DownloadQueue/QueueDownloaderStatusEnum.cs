/*
 * Lists four downloader states and declares a callback that receives an integer connection state.
 */
namespace App.Helpers.Worker.DownloadQueue;

public enum QueueDownloaderStatusEnum
{
    Available, Working, Suspended, NoInternet
}

public delegate void InternetConnectionStateChanged(int state); 
