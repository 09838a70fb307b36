/*
 * Caches an encrypted copy of audio that is being streamed. The constructor turns the url into a
 * per-user cache path. ShouldExecute allows one attempt once at least 30 percent has played, on
 * Android 6 or later, for non-mp4 files that are not yet cached or queued. Execute creates the
 * cache folder and, if enough space is free, queues an encrypted download whose key inputs match
 * the ones ConsumeDataSource uses to decrypt.
 */
using Android.Media;
using App.Helpers.Portals;
using App.Helpers.Objects;
using System.IO;
using App.Helpers.Entities;
using App.Helpers.Helper.Crypto;
using mindfullness.src.Helpers;
using App.Helpers.Helper;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Worker;
using Java.Interop;
using Android.OS;

namespace mindfullness.src.Services.ServicePlayers.ServiceTimePlugins
{
    public class DownloadFileServiceExecutable : ITimeServiceExecutable
    {
        private MediaPlayer Player { get; set; }

        private string FilePath { get; set; }

        private string Url { get; set; }

        private bool IsVideo { get; set; }

        private User CurrentUser { get; set; }

        private bool HasExecuted { get; set; }

        public DownloadFileServiceExecutable(MediaPlayer player, User user, string url)
        {
            Player = player;
            Url = url;

            // The "?sv=" query is cut so the cache path stays stable across tokens, while Url
            // keeps the full value for the download.
            var stripUrl = "";
            if (url.Contains("?sv="))
            {
                var index = url.IndexOf("?sv=", System.StringComparison.OrdinalIgnoreCase);
                stripUrl = url.Remove(index);
            }
            else
            {
                stripUrl = Url;
            }
            FilePath = App.Helpers.Helper.FilePathsCollection.MeditationCacheFolder(stripUrl, user.Id);
            // Files ending in .mp4, in any letter case, count as video and are never cached here.
            IsVideo = FilePath.EndsWith(".mp4", System.StringComparison.OrdinalIgnoreCase);
            CurrentUser = user;
        }

        public bool ShouldExecute
        {
            get
            {
                // For example, 180,000 ms played of 600,000 gives 0.3 and qualifies; the queue
                // check stops a second request for a url that is already waiting.
                return
                (
                    //should compile the file at least on android 6 for security purposes. No actiosn on lower versions
                    !HasExecuted && 
                    global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M &&
                    !System.IO.File.Exists(FilePath) && 
                    !IsVideo && 
                    ((double)Player.CurrentPosition / (double)Player.Duration) >= 0.3 && 
                    !string.IsNullOrWhiteSpace(Url) && 
                    !DownloadQueue.Instance.IsInQueue(Url)
                );
            }
        }
        
        public void Execute()
        {
            try
            {
                var fileName = App.Helpers.Worker.StringHelper.GetFileNameFromPath(FilePath);
                // The folder is the path with the file name text removed.
                var dirFile = FilePath.Replace(fileName, "");
                if (!System.IO.Directory.Exists(dirFile))
                {
                    System.IO.Directory.CreateDirectory(dirFile);
                }

                // for here, we want to make sure we dont hamper content users may want to download with available space,
                if (new Android.OS.StatFs(dirFile).AvailableBytes / 1024 / 1024 > 50)
                {
                    // This is reached only when free space in whole megabytes, after integer
                    // division, exceeds 50: 52,428,800 bytes gives exactly 50 and is skipped.
                    DownloadQueue.Instance.AddToQueue(new EncryptedFileDownloadTarget()
                    {
                        TargetUrl = Url,
                        OutputFile = FilePath,
                        Generator = (size) =>
                        {
                            // These are the same inputs as the decrypt key in ConsumeDataSource,
                            // so a file written here can be read back for the same user and path.
                            return App.Helpers.Helper.Crypto.AesCryptoStreamHandler.GenerateKey(CurrentUser, FilePath, size);
                        }
                    });
                }
            }
            catch (System.Exception e) 
            {
                var dict = new System.Collections.Generic.Dictionary<string, string>();
                dict.Add("Player == null", (Player == null).ToString());
                dict.Add("FilePath", FilePath);
                // Only the part before '?' is logged, which leaves the token out of the report.
                dict.Add("Url", Url?.Split('?')[0]);
                dict.Add("CurrentUser == null", (CurrentUser == null).ToString());
                dict.Add("Android", Build.VERSION.SdkInt.ToString());
                dict.Add("Model", Build.Model);
                dict.Add("Manufacturer", Build.Manufacturer);
                App.Background.Work.Helpers.ErrorHandler.HandleBaseError(e, dict);
            }
            // This is set whether the download was queued, skipped for lack of space or failed, so
            // no retry happens before Reset.
            HasExecuted = true;
        }

        public void Reset()
        {
            HasExecuted = false;
        }
    }
}
