/*
 * Six non-exported receivers turn the app's own playback broadcasts into C# events, so a screen
 * that registers one and subscribes gets the payload without reading intents itself. Each receiver
 * matches one action and reads at most one extra. It raises its event only when someone has
 * subscribed, and with no subscriber the broadcast is ignored. Missing extras fall back to 0 or
 * false.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using System;

namespace mindfullness.src.BroadcaseReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.TimingBrodadcast" })]
    public class TimePlayBackReceiver : BroadcastReceiver
    {
        public event TimeChanged OnTimeChanged;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            int time = intent.GetIntExtra("time", 0);

            // A negative time is rewritten only on releases before Android N, as its absolute
            // value times 100, so -15 becomes 1500. On N and later a negative value passes through
            // unchanged, and a missing extra yields 0.
            if(Build.VERSION.SdkInt < BuildVersionCodes.N && time < 0)
            {
                time = Math.Abs(time) * 100;
            }

            if (OnTimeChanged != null)
            {
                OnTimeChanged.Invoke(time);
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.PlayerReadyBrodadcast" })]
    public class PlayerReadyReceiver : BroadcastReceiver
    {
        public event PlayerReady OnPlayerReady;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            if (OnPlayerReady != null)
            {
                // Carries no payload; the empty string only fills the delegate's parameter.
                OnPlayerReady.Invoke(string.Empty);
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.PlayPauseBroadcast" })]
    public class PlayPauseReceiver : BroadcastReceiver
    {
        public event PlayPause OnPlayPause;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            if (OnPlayPause != null)
            {
                // A missing isPlaying extra is reported as false.
                OnPlayPause.Invoke(intent.GetBooleanExtra("isPlaying", false));
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.PlayFinishedBroadcast" })]
    public class PlayFinishedReceiver : BroadcastReceiver
    {
        public event PlayFinished OnPlayFinished;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            if (OnPlayFinished != null)
            {
                // A missing mediaid extra is reported as 0.
                OnPlayFinished.Invoke(intent.GetLongExtra("mediaid", 0));
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.MediaServiceFailed" })]
    public class MediaServiceFailedReceivers : BroadcastReceiver
    {
        public event MediaServiceFailed OnMediaServiceFailed;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            if (OnMediaServiceFailed != null)
            {
                OnMediaServiceFailed.Invoke();
            }
        }
    }

    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.MediaDurationEvent" })]
    public class MediaLengthReceiver : BroadcastReceiver
    {
        public event TimeChanged OnTimeChanged;

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            // The duration is read from an extra keyed by this action-like name rather than
            // "time", so senders must use that key; the value reaches OnTimeChanged unchanged.
            int time = intent.GetIntExtra("com.full.mind.mindfullness.RequestMediaDuration", 0);

            if (OnTimeChanged != null)
            {
                OnTimeChanged.Invoke(time);
            }
        }
    }
}
