/*
 * Runs media playback as a started service driven by intents. OnStartCommand reads the extras into
 * the shared PlayingInfo, then either starts a first player or acts on the intent's action:
 * restart, stop, toggle, swap media, seek or report the duration. Once a player is prepared, the
 * time plugins are installed, playback starts for start commands, and a 500 ms timer begins
 * running those plugins. Completion, player errors and caught exceptions end in OnStop, which
 * clears static state, stops the timer, releases the player and Wi-Fi lock, leaves the foreground
 * and disposes the service.
 */
using Android.Net.Wifi;

namespace mindfullness.src.Services {
    using System;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Media;
    using Android.OS;
    using Android.Runtime;
    using App.Background.Work.Helpers;
    using mindfullness.src.Services.ServicePlayers.ServiceTimePlugins;

    [Service
        (
        Label = "MediaPlaybackService",
        Enabled = true,
        Icon = "@mipmap/ic_launcher_foreground"
        )]
    public class MediaPlaybackService : BaseService {

        WifiManager.WifiLock InternetLock { get; set; }

        /// <summary>
        /// PlayingInfo, IsPlaying and IsUp are static, so other code can read them without binding.
        /// Nullify resets all three, and IntentParser.ReadExtras receives the previous PlayingInfo
        /// together with each intent.
        /// </summary>
        public static MediaServiceObject PlayingInfo { get; set; }
        public static bool IsPlaying { get; set; }
        public static bool IsUp { get; set; }
        protected MediaPlayer Player { get; set; }
        protected System.Threading.Thread Thread { get; set; }
        protected System.Threading.Timer Timer { get; set; }

        protected string IntentAction { get; set; }
        /// <summary>
        /// Fraction of the media duration that SetupPlugins passes to the watched-media plugin.
        /// </summary>
        protected double PercentViewed { get; set; }

        TimeServiceExecutableBuilder PluginBuilder = new TimeServiceExecutableBuilder();

        public MediaPlaybackService() {

        }

        public MediaPlaybackService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public override void OnCreate() {
            base.OnCreate();

            try {
                // The as-cast gives null for a missing or differently typed config entry, and
                // reading the property then throws, so any lookup failure falls back to 0.7.
                PercentViewed = (App.Helpers.Settings.GlobalSettings.Instance.Store["config"] as App.Helpers.Settings.ApplicationConfiguration).PercentOfMediaAsBeingWatched;
            } catch {
                PercentViewed = 0.7;
            }
        }
        public override void OnDestroy() {
            try {
                base.OnDestroy();
                // OnStop runs after the base teardown; an ObjectDisposedException from either call
                // is swallowed.
                OnStop();
            } catch (ObjectDisposedException) { }
        }
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) {
            try {

                // A null intent, which the system can deliver when it restarts a sticky service,
                // shuts the service down instead of resuming playback.
                if (intent == null) {
                    this.ShutDownServicePrematurely();
                    return StartCommandResult.Sticky;
                }

                IntentAction = intent?.Action;

                PlayingInfo = IntentParser.ReadExtras(intent, PlayingInfo);


                // With no player yet and a media URL present, any action starts playback setup.
                // Otherwise the action is dispatched below, where a null Action throws into the
                // catch, which reports the error and shuts down.
                if (Player == null && intent != null && !string.IsNullOrWhiteSpace(PlayingInfo.PlayingMediaUrl)) {
                    OnStart(intent);
                } else {

                    if (intent.Action.Equals(MediaServiceConstants.StartServiceStr)) {
                        // A player already there is released, and its timer stopped, before the new
                        // one is set up.
                        Player?.Release();
                        this.StopThread();
                        OnStart(intent);
                    } else if (intent.Action.Equals(MediaServiceConstants.StopServiceStr)) {
                        OnStop();
                    } else if (intent.Action.Equals(MediaServiceConstants.PlayPauseStr)) {
                        var processor = new MediaPlaybackServiceProcessor();
                        // The processor works out the new playing state from the player's current
                        // one, and its return value becomes the shared IsPlaying.
                        IsPlaying = processor.OnPlayPause(Player.IsPlaying, Player, this, PlayingInfo);

                    } else if (intent.Action.Equals(MediaServiceConstants.ChangeStr)) {
                        // Swaps media without starting it. IntentAction is now the change action,
                        // so Player_Prepared prepares the new player but skips Player.Start, and
                        // the notification shows it paused.
                        try {
                            if (Player != null) {
                                Player.Stop();
                                Player.Release();
                                Player.Dispose();
                            }
                        } catch (ObjectDisposedException) { }

                        this.StopThread();

                        if (PlayingInfo != null) {
                            var url = Android.Net.Uri.Parse(PlayingInfo.PlayingMediaUrl);
                            this.SetupPlayer(url);

                            var notification = new MediaPlaybackServiceNotification();
                            notification.UpdateNotification(this, PlayingInfo, Player.IsPlaying, null);
                            IsPlaying = false;
                        }

                    } else if (intent.Action.Equals(MediaServiceConstants.Rewind)) {
                        int rewindTime = intent.GetIntExtra("rewindSeconds", 0);
                        if (Player != null && Player.IsPlaying && rewindTime != 0) {
                            // The offset is in seconds and may be negative. At 90000 ms with
                            // rewindSeconds -15, the seek goes to 75000 ms. A value of 0 or a
                            // paused player leaves the position alone.
                            Player.SeekTo(Player.CurrentPosition + (rewindTime * 1000));
                        }
                    } else if (intent.Action.Equals(MediaServiceConstants.RequestMediaDuration)) {
                        Intent retIntent = new Intent(MediaServiceConstants.MediaDurationEvent);
                        // Replies by broadcast with the duration in milliseconds, or 0 when there
                        // is no player.
                        retIntent.PutExtra(MediaServiceConstants.RequestMediaDuration, Player == null ? 0 : Player.Duration);
                        this.SendBroadcast(retIntent);
                    }
                }

            } catch (Exception ex) {
                this.HandleError(ex, intent);
                this.ShutDownServicePrematurely();
            }
            // Every path, including the error path, asks the system to keep the service sticky.
            return StartCommandResult.Sticky;



        }

        /// <summary>
        /// Disposal exceptions are dropped without a report. In the context dictionary, the Player
        /// and Intent entries hold True when that object is missing, not when it is present.
        /// </summary>
        protected void HandleError(Exception ex, Intent intent = null) {
            if (ex is ObjectDisposedException) {
                return;
            }

            var dic = new System.Collections.Generic.Dictionary<string, string> {
                { "Player", (Player == null).ToString() },
                { "Intent", (intent == null).ToString() },
                { "IsPlaying", IsPlaying.ToString() },
                { "Intent.Action", intent?.Action },
                { "PlayingMediaName", PlayingInfo?.PlayingMediaName },
                { "PlayingTypeId", PlayingInfo?.PlayingMediaTypeId.ToString() },
                { "PlayingMedia", PlayingInfo?.PlayingMediaId.ToString() },
            };

            ErrorHandler.HandleBaseError(ex, dic);
        }
        /// <summary>
        /// Listeners hear of the failure through MediaServiceFailedEvent, and the service then
        /// stops whether or not that broadcast went out.
        /// </summary>
        protected void ShutDownServicePrematurely() {
            try {
                Intent intent = new Intent(MediaServiceConstants.MediaServiceFailedEvent);
                this.SendBroadcast(intent);

            } catch { }

            this.OnStop();
        }

        /// <summary>
        /// Also reached from OnStop through Dispose(), so it can meet a player that was already
        /// released there. Every failure is swallowed, and IsUp ends false.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {

                this.StopThread();
                Nullify();

                if (Player != null) {
                    try {
                        Player.Release();
                        Player.Dispose();
                    } catch (ObjectDisposedException) { }
                }

                base.Dispose(disposing);

                IsUp = false;

            } catch { }

        }
        protected void RequestFeedback() {
            // Sends the feedback request for the current media with empty callbacks, so its
            // outcome is not acted on here.
            App.Helpers.Portals.MeditationFeedbackPortal.Get(() => { }, PlayingInfo.PlayingMediaMediaId, null, (code, res) => { });
        }

        private void Player_Completion(object sender, EventArgs e) {
            try {
                // Whole seconds by integer division: with Duration 300000 and CurrentPosition
                // 299400 the remainder is 600 ms, which gives 0, so the play counts as finished. A
                // stop at position 0 does not count.
                int secondsRest = (Player.Duration - Player.CurrentPosition) / 1000;

                if (secondsRest >= 0 && secondsRest < 2 && Player.CurrentPosition > 0) {

                    // On a finished play, the feedback request goes out, the position rewinds to
                    // the start, the finish is broadcast with the media id, the notification shows
                    // paused and the plugins reset.
                    this.RequestFeedback();

                    Player.SeekTo(0);

                    var intent = new Intent(MediaServiceConstants.PlayFinishedEvent);
                    intent.PutExtra("mediaid", PlayingInfo.PlayingMediaMediaId);
                    this.SendBroadcast(intent);

                    var notification = new MediaPlaybackServiceNotification();
                    notification.UpdateNotification(this, PlayingInfo, false, null);

                    PluginBuilder.Reset();

                }

                // Listeners always get a paused state, whether the play finished or not.
                Intent localIntent = new Intent(MediaServiceConstants.PlayPauseEvent);

                localIntent.PutExtra("isPlaying", false);


                this.SendBroadcast(localIntent);
                IsPlaying = false;
            } catch (Exception ex) {
                this.HandleError(ex);
                this.ShutDownServicePrematurely();

                try {
                    Intent intentError = new Intent(MediaServiceConstants.PlayPauseEvent);
                    intentError.PutExtra("isPlaying", false);
                    this.SendBroadcast(intentError);
                    IsPlaying = false;
                } catch (ObjectDisposedException) { }

            } finally {
                // Completion, successful or not, always ends the service.
                this.OnStop();
            }
        }

        public static void Nullify() {
            IsPlaying = false;
            PlayingInfo = null;
            IsUp = false;
        }

        /// <summary>
        /// Each cleanup step in the finally block has its own catch, so one failing step does not
        /// stop the later ones.
        /// </summary>
        protected void OnStop() {
            try {
                Nullify();

                this.StopThread();

                if (Player != null) {
                    Player.Stop();
                    Player.Release();
                }

            } catch {
            } finally {

                try {
                    if (InternetLock != null && InternetLock.IsHeld) {
                        InternetLock.Release();
                    }
                } catch { }

                try {
                    this.StopForeground(StopForegroundFlags.Remove | StopForegroundFlags.Detach);
                } catch { }

                try {
                    StopSelf();
                    Dispose();
                } catch { }

            }
        }

        /// <summary>
        /// The thread only creates the timer and then ends. The timer ticks on pool threads every
        /// 500 ms with no initial delay, running the plugins and shutting the service down on their
        /// first exception.
        /// </summary>
        protected void StartThread() {
            Thread = new System.Threading.Thread(delegate (object arg) {
                this.Timer = new System.Threading.Timer(delegate (object obj) {
                    try {
                        PluginBuilder.Execute();
                    } catch (Exception) {
                        ShutDownServicePrematurely();
                    }
                }, null, 0, 500);
            });

            Thread.Start();
        }

        protected void StopThread() {
            try {
                // The timer is disposed first, so no further plugin ticks are scheduled once
                // teardown begins.
                if (Timer != null) {
                    Timer.Dispose();
                    Timer = null;
                }
                
                if (Thread != null) {
                    // Cleared first: Abort throws where the runtime does not support it, and a
                    // Thread left set keeps Player_Prepared from starting the next timer.
                    var thread = Thread;
                    Thread = null;
                    thread.Abort();
                }

                GC.Collect();
            } catch { }
        }

        protected void OnStart(Intent intent) {
            // Needs PlayingInfo to carry a media URL. The notification is registered before the
            // player is set up, and IsUp is set only after both steps succeed.
            var url = Android.Net.Uri.Parse(PlayingInfo.PlayingMediaUrl);

            var notification = new MediaPlaybackServiceNotification();
            notification.RegisterNotification(this, PlayingInfo, true);

            this.SetupPlayer(url);

            // The Wi-Fi lock is taken unless the intent carries a nonzero offline extra; for
            // example, offline=1 plays without it.
            if (intent.GetIntExtra("offline", 0) == 0) {
                AcquaireWifiLock();
            }

            IsUp = true;
        }

        protected void AcquaireWifiLock() {
            // A lock still held since an earlier start is kept, as OnStop releases only that one.
            if (InternetLock != null && InternetLock.IsHeld) {
                return;
            }
            WifiManager wifiManager = (WifiManager)this.GetSystemService(Context.WifiService);
            // FullHighPerf keeps the Wi-Fi radio at full performance while the lock is held;
            // OnStop releases it.
            InternetLock = wifiManager.CreateWifiLock(Android.Net.WifiMode.FullHighPerf, "Dalvetra Media Playback Service");
            InternetLock.Acquire();
        }

        /// <summary>
        /// Each call builds a new MediaPlayer and overwrites Player without releasing the old one,
        /// so the start and change branches release it before calling.
        /// </summary>
        protected void SetupPlayer(Android.Net.Uri url) {
            Player = new MediaPlayer();
            Player.Looping = false;
            Player.SetVolume(100, 100);
            Player.Prepared -= Player_Prepared;
            Player.Prepared += Player_Prepared;

            var processor = new MediaPlaybackServiceProcessor();
            processor.ConsumeDataSource(Player, this, url);

            Player.Completion -= Player_Completion;
            Player.Completion += Player_Completion;
            Player.Error -= Player_Error;
            // Player_Prepared, Player_Completion and Player_Error are the routes from the player
            // back into the service.
            Player.Error += Player_Error;
        }

        /// <summary>
        /// Any player error ends the service; the error codes are not inspected.
        /// </summary>
        void Player_Error(object sender, MediaPlayer.ErrorEventArgs e) {
            ShutDownServicePrematurely();

        }

        void Player_Prepared(object sender, EventArgs e) {
            try {
                SetupPlugins();
                
                // Playback starts only when the triggering intent was a start command, matched
                // case-insensitively; other actions leave the prepared player paused.
                if (this.IntentAction.Equals(MediaServiceConstants.StartServiceStr, StringComparison.InvariantCultureIgnoreCase)) {
                    Player.Start();
                    IsPlaying = true;
                }

                Intent localIntent = new Intent(MediaServiceConstants.PlayerReadyEvent);
                this.SendBroadcast(localIntent);

                // One timer per service: the start and change branches call StopThread before
                // setting up, so each new player gets a fresh timer.
                if (Thread == null && Timer == null) {
                    this.StartThread();
                }
            } catch (ObjectDisposedException) {
                this.ShutDownServicePrematurely();
            } catch (Exception ex) {
                this.HandleError(ex);
                this.ShutDownServicePrematurely();
            }
        }

        /// <summary>
        /// Rebuilt for each prepared player. The watched threshold is Duration times PercentViewed;
        /// for example, 600000 ms at 0.7 gives 420000 ms.
        /// </summary>
        protected void SetupPlugins() {
            PluginBuilder.Clear();
            PluginBuilder.AddWatchedMediaPlugin(Player, (long) (Player.Duration * PercentViewed), PlayingInfo.PlayingMediaMediaId, this.ApplicationContext);
            PluginBuilder.AddIntentBroadcastServiceExecutable(Player, this);
            PluginBuilder.AddDownloadFileServiceExecutable(Player, Helpers.LocalUser.Get(this), PlayingInfo.PlayingMediaUrl);
        }
    }
}
