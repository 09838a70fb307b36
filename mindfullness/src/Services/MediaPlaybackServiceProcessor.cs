/*
 * Holds the playback steps a media service hands off: choosing a data source, attaching timed
 * plugins and toggling play/pause. ConsumeDataSource plays a locally cached encrypted copy when
 * one exists and otherwise streams from the url; if decrypting fails, it deletes the copy and
 * streams instead. SetupPlugins adds a watched-media report, a remaining-time broadcast and a
 * background cache download, in that order, to one aggregate the caller runs. OnPlayPause flips
 * the player, broadcasts the new state and reposts the notification.
 */
using System.Linq;
using Xamarin.Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Support.V4.Media.Session;
using System.IO;
using System.Threading.Tasks;
using App.Helpers.Portals;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Enums;
using App.Helpers.Helper;
using App.Background.Work.Helpers;
using App.Helpers.Settings;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using System.Threading.Tasks;
using System.IO;
using mindfullness.src.Services.ServicePlayers.ServiceTimePlugins;
using mindfullness.src.Services.ServicePlayers;
using static Android.Content.ClipData;

namespace mindfullness.src.Services
{
    public class MediaPlaybackServiceProcessor
    {
        public MediaPlaybackServiceProcessor()
        {
        }

        public async Task ConsumeDataSource(MediaPlayer player, Service service, Android.Net.Uri url)
        {
            //clip off the security toke
            var playUrl = url.ToString();
            // For example, ".../a.mp3?sv=..." becomes ".../a.mp3", so the cache path stays the
            // same whatever token the url carries.
            if (playUrl.Contains("?sv="))
            {
                var index = playUrl.IndexOf("?sv=", System.StringComparison.OrdinalIgnoreCase);
                playUrl = playUrl.Remove(index);
            }

            // The cache path depends on the stripped url and the local user's id, the same inputs
            // DownloadFileServiceExecutable uses for the path it writes.
            var filePath = App.Helpers.Helper.FilePathsCollection.MeditationCacheFolder(playUrl, LocalUser.Get(service).Id);
            // The encrypted copy is used only on Android 6 and later, where a MediaDataSource can
            // feed the player; otherwise the url is streamed.
            if (File.Exists(filePath) && Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                try
                {
                    // AesMediaSource decrypts the whole file into memory in its constructor, so
                    // this work runs off the calling thread; the key comes from the user, the path
                    // and the requested size.
                    var aesSource = await Task.Run(() =>
                    {
                        return new AesMediaSource(filePath,
                        (keySize) =>
                        {
                            return App.Helpers.Helper.Crypto.AesCryptoStreamHandler.GenerateKey(LocalUser.Get(service), filePath, keySize);
                        });
                    });
                    player.SetDataSource(aesSource);
                    player.PrepareAsync();
                }
                catch (System.ObjectDisposedException) { }
                catch (System.Exception)
                {
                    // Any other failure marks the cached copy as unusable. It is deleted so the
                    // next play streams instead and the download plugin can fetch it again.
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch
                    {
                        ErrorHandler.HandleBaseError(new System.Exception("failed to delete encrypted file"));
                    }

                    // This falls back to the original url with its token, since the stripped one
                    // serves only as a cache key.
                    try
                    {
                        player.SetDataSource(url.ToString());
                        player.PrepareAsync();
                        return;
                    }
                    catch (System.ObjectDisposedException) { return; }
                }
            }
            else
            {
                try
                {
                    // Only the stripped url goes to the console; the player receives the full url
                    // with its token.
                    System.Console.WriteLine(playUrl);
                    player.SetDataSource(url.ToString().Trim());
                }
                catch (System.Exception e)
                {
                    ErrorHandler.HandleBaseError(e);
                }
                // PrepareAsync runs even when SetDataSource failed and was logged.
                player.PrepareAsync();
            }
        }

        public TimeServiceExecutableBuilder SetupPlugins(MediaPlayer player, MediaServiceObject media, Service service)
        {
            // Plugins run in insertion order each time the aggregate's Execute is called.
            var executables = new TimeServiceExecutableBuilder();
            executables.Clear();

            // The trigger is fixed here from the current duration: a 600,000 ms track at the 0.7
            // default reports once playback passes 420,000 ms.
            executables.AddWatchedMediaPlugin
                (
                    player,
                    (long)(player.Duration * GetPercentViewed()),
                    media.PlayingMediaMediaId,
                    service
                );

            executables.AddIntentBroadcastServiceExecutable
                (
                    player,
                    service
                );

            // The download plugin derives its cache path from this url and the user, the same way
            // ConsumeDataSource does.
            executables.AddDownloadFileServiceExecutable
                (
                    player,
                    LocalUser.Get(service),
                    media.PlayingMediaUrl
                );

            return executables;
        }

        public double GetPercentViewed()
        {
            try
            {
                // A missing key, or a value that is not an ApplicationConfiguration, makes this
                // throw, and the catch supplies 0.7.
                return (GlobalSettings.Instance.Store["config"] as ApplicationConfiguration).PercentOfMediaAsBeingWatched;
            }
            catch
            {
                return 0.7;
            }
        }

        /// <summary>
        /// Toggles playback and returns the new playing state.
        /// </summary>
        public bool OnPlayPause(bool isPlaying, MediaPlayer player, Service service, MediaServiceObject media)
        {
            var nowPlaying = false;
            // The caller's flag, not the player's own state, decides the direction, so the flag
            // must match the real state.
            if (isPlaying)
            {
                player.Pause();
                nowPlaying = false;
            }
            else
            {
                player.Start();
                nowPlaying = true;
            }

            // Listeners receive the new state under the "isPlaying" extra.
            var playPauseBroadcast = new Android.Content.Intent("com.full.mind.mindfullness.PlayPauseBroadcast")
                .PutExtra("isPlaying", nowPlaying);
            service.SendBroadcast(playPauseBroadcast);

            // A fresh builder is made with the new state, so the play/pause label flips.
            var notification = new MediaPlaybackServiceNotification
                        ().UpdateNotification(service, media, nowPlaying);
            // MediaServiceConstants.ServiceId must match the id passed to StartForeground, so this
            // replaces the foreground notification instead of adding a second one.
            new MediaPlaybackServiceNotification().GetNotificationManager(service).Notify(MediaServiceConstants.ServiceId, notification.Build());
            return nowPlaying;
        }

    }

}
