namespace App.Helpers.Worker.DownloadQueue
{
    /// <summary>
    /// Values handed to InternetConnectionStateChanged.
    /// </summary>
    public static class InternetConnectionStatus
    {
        public const int NoInternet = 0;
        public const int Connected = 1;
    }
}
