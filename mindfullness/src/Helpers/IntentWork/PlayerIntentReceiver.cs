/*
 * Four broadcast receivers, one per playback-service event, are built once and each re-raises its
 * event through one public event of this class. Subscribe registers all four on the activity under
 * the MediaServiceConstants actions and Unsubscribe removes them, so events arrive only between
 * those calls. Dispose just unsubscribes.
 */
using System;
using Android.Content;
using App.Background.Work.Views.Base;
using mindfullness.src.BroadcaseReceivers;
using mindfullness.src.Services;

namespace mindfullness.src.Helpers.IntentWork
{
    /// <summary>
    /// The playback service's broadcasts for a screen: registers the receivers of
    /// TimePlayBackReceiver.cs on the activity while subscribed and passes their events on.
    /// </summary>
    public class PlayerIntentReceiver : IDisposable
    {
        public event TimeChanged PlayerTimeChanged;
        public event BroadcaseReceivers.PlayerReady PlayerReady;
        public event PlayPause PlayerPlayedOrPaused;
        public event PlayFinished PlayerPlaybackFinished;

        protected LogicActivity Activity { get; set; }
        protected TimePlayBackReceiver TimeReceiver { get; set; }
        protected PlayerReadyReceiver ReadyReceiver { get; set; }
        protected PlayPauseReceiver PPReceiver { get; set; }
        protected PlayFinishedReceiver FinishedReceiver { get; set; }
        /// <summary>
        /// Guards Subscribe and Unsubscribe so repeated calls neither register a receiver twice nor
        /// unregister one that is not registered, which Android rejects with an exception.
        /// </summary>
        protected bool Subscribed { get; set; }

        public PlayerIntentReceiver(LogicActivity act)
        {
            Activity = act;
            TimeReceiver = new TimePlayBackReceiver();
            ReadyReceiver = new PlayerReadyReceiver();
            PPReceiver = new PlayPauseReceiver();
            FinishedReceiver = new PlayFinishedReceiver();
            // The lambdas read the public event when a broadcast arrives, so handlers added after
            // construction still get it; with no handler the event is dropped.
            TimeReceiver.OnTimeChanged += t => PlayerTimeChanged?.Invoke(t);
            ReadyReceiver.OnPlayerReady += t => PlayerReady?.Invoke(t);
            PPReceiver.OnPlayPause += p => PlayerPlayedOrPaused?.Invoke(p);
            FinishedReceiver.OnPlayFinished += m => PlayerPlaybackFinished?.Invoke(m);
        }

        public void Subscribe()
        {
            if (Subscribed)
                return;
            Activity.RegisterReceiver(TimeReceiver, new IntentFilter(MediaServiceConstants.BroadCastEvent));
            Activity.RegisterReceiver(ReadyReceiver, new IntentFilter(MediaServiceConstants.PlayerReadyEvent));
            Activity.RegisterReceiver(PPReceiver, new IntentFilter(MediaServiceConstants.PlayPauseEvent));
            Activity.RegisterReceiver(FinishedReceiver, new IntentFilter(MediaServiceConstants.PlayFinishedEvent));
            // Set only after all four registrations, so Unsubscribe removes exactly the receivers
            // registered here.
            Subscribed = true;
        }

        public void Unsubscribe()
        {
            if (!Subscribed)
                return;
            Activity.UnregisterReceiver(TimeReceiver);
            Activity.UnregisterReceiver(ReadyReceiver);
            Activity.UnregisterReceiver(PPReceiver);
            Activity.UnregisterReceiver(FinishedReceiver);
            Subscribed = false;
        }

        public void Dispose()
        {
            // Only unregisters; the receivers and their forwarding handlers stay, so a later
            // Subscribe registers them again.
            Unsubscribe();
        }
    }
}
