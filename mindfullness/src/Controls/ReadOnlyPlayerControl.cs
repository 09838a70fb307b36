/*
 * Shows a view-only media player bar. On the first Init it inflates its layout into itself, tints
 * the icons, wires the buttons and registers five broadcast receivers for playback time,
 * play/pause, finish, media duration and player readiness. The duration broadcast stores the total
 * length in seconds, and later time broadcasts turn that into a 0..100 progress value. Play/pause
 * and ready broadcasts keep the button icon in line with MediaPlaybackServicePicker.IsPlaying.
 * Here the transport buttons only open a subscription dialog; subclasses can override them, the
 * layout and the close button. Init must run before any receiver fires or a view is touched, and
 * Dispose unregisters the receivers that Init registered.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.OS;
using Android.Runtime;

using App.Background.Work.Views.Base;
using Color = Android.Graphics.Color;
using System;
using mindfullness.src.BroadcaseReceivers;
using mindfullness.src.Services;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;

namespace mindfullness.src.Controls
{
    public class ReadOnlyPlayerControl : RelativeLayout
    {
        /// <summary>
        /// Raised only by the close button; the control leaves removing itself to whoever
        /// subscribes.
        /// </summary>
        public delegate void PlayerControlClose();
        public event PlayerControlClose PlayerClosedEvent;
        protected PlayPauseReceiver PPReceiver { get; set; }
        protected PlayFinishedReceiver FinishedReceiver { get; set; }
        protected TimePlayBackReceiver Receiver { get; set; }
        protected MediaLengthReceiver MediaLength { get; set; }
        protected PlayerReadyReceiver PlayerReadinessReceiver { get; set; }
        /// <summary>
        /// Total media length in whole seconds, set from the duration broadcast; it stays 0 until
        /// that broadcast arrives.
        /// </summary>
        protected int MeditationTotalTime { get; set; }
        protected Drawable Play { get; set; }
        protected Drawable Pause { get; set; }
        /// <summary>
        /// Each access searches the view tree again, so these views are null until Init has
        /// inflated the layout.
        /// </summary>
        protected ImageView PlayPauseButton => this.FindViewById<ImageView>(Resource.Id.brnPlayPause);
        protected ImageView RewindLeft => this.FindViewById<ImageView>(Resource.Id.ivRewindLeft);
        protected ImageView RewindRight => this.FindViewById<ImageView>(Resource.Id.ivRewindRight);
        protected ProgressBar Progress => this.FindViewById<ProgressBar>(Resource.Id.pbTrack);
        protected TextView MeditationName => this.FindViewById<TextView>(Resource.Id.meditationName);
        protected virtual ImageButton CloseButton => this.FindViewById<ImageButton>(Resource.Id.imgCancel);
        /// <summary>
        /// Subclasses can supply a different layout, but it must still contain the ids looked up
        /// above, except the optional meditation name, container and close button.
        /// </summary>
        protected virtual int LayoutResource => Resource.Layout.readonly_player;

        public ReadOnlyPlayerControl(Context context) : base(context)
        {
            
        }

        public ReadOnlyPlayerControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            
        }

        public ReadOnlyPlayerControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
           
        }

        public ReadOnlyPlayerControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
           
        }

        protected ReadOnlyPlayerControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
           
        }
        
        /// <summary>
        /// It can be called more than once. Only the first call inflates and registers; every call
        /// asks the service for the duration again and refreshes the name and the play/pause icon.
        /// </summary>
        public void Init()
        {
            // A first child exists only after an earlier Init, so this guard keeps receivers from
            // being registered twice.
            if (GetChildAt(0) == null)
            {
                // The cast assumes the control is hosted in a LogicActivity; any other context
                // makes this line throw.
                var view = (base.Context as LogicActivity).LayoutInflater.Inflate(LayoutResource, null);
                AddView(view);

                var relativeLayout = FindViewById<RelativeLayout>(Resource.Id.containerHolder);
                if (relativeLayout != null)
                {
                    relativeLayout.Background = TextBackgroundHelper.GetTextBackground(this.Context, true, false);
                }

                SetupReceivers();
                // Icons must be loaded before the IsPlaying check below, because that check sets
                // one of them on the button.
                LoadIcons();
                SetupControls();
            }

            // The reply comes back through the MediaDurationEvent receiver and fills
            // MeditationTotalTime.
            SendDurationRequestToService();

            if (MeditationName != null)
            {
                MeditationName.Text = MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaName;
            }

            if (MediaPlaybackServicePicker.IsPlaying)
            {
                PlayPauseButton.SetImageDrawable(Pause);
            }
            else
            {
                PlayPauseButton.SetImageDrawable(Play);
            }
        }

        protected void LoadIcons()
        {
            // Both icons share one SrcIn filter, so each keeps its shape but takes the helper's
            // single colour.
            ColorFilter tint = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            Play = Resources.GetDrawable(Resource.Drawable.play, Resources.NewTheme());
            Play.SetColorFilter(tint);
            Pause = Resources.GetDrawable(Resource.Drawable.pause, Resources.NewTheme());
            Pause.SetColorFilter(tint);
        }

        protected void SendDurationRequestToService()
        {
            // The request is sent only when the playback service is already running, so that this
            // call does not start it.
            if (MediaPlaybackServicePicker.IsUp)
            {
                MediaPlaybackServicePicker.StartService(Context, "com.full.mind.mindfullness.RequestMediaDuration", null);
            }
        }

        protected void StartIntent(Intent intent)
        {
            // From API 26 (O) on, the foreground variant is used to start the service; older
            // versions use plain StartService.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Context.StartForegroundService(intent);
            }
            else
            {
                Context.StartService(intent);
            }
        }

        protected virtual void SetupControls()
        {
            var color = TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context);
            var tint = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn);

            // Removing each handler before adding it keeps a repeated call from attaching the same
            // handler twice.
            RewindLeft.Click -= RewindLeft_Click;
            RewindLeft.Click += RewindLeft_Click;

            RewindLeft.Drawable.SetColorFilter(tint);

            RewindRight.Click -= RewindRight_Click;
            RewindRight.Click += RewindRight_Click;

            RewindRight.Drawable.SetColorFilter(tint);

            PlayPauseButton.Click -= PlayPauseButton_Click;
            PlayPauseButton.Click += PlayPauseButton_Click;

            // The close button is optional, since a subclass layout may leave it out.
            if (CloseButton != null)
            {
                CloseButton.Click -= CloseButton_Click;
                CloseButton.Click += CloseButton_Click;

                CloseButton.Drawable.SetColorFilter(tint);
            }

            var colorP = TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context);
            Progress.ProgressDrawable.SetColorFilter(new PorterDuffColorFilter(colorP, PorterDuff.Mode.SrcIn));
            // A maximum of 100 matches the percentage computed in HandlePlaybackTimeChange.
            Progress.Max = 100;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            if (PlayerClosedEvent != null)
            {
                PlayerClosedEvent.Invoke();
            }
        }

        /// <summary>
        /// Play/pause and both rewind buttons only open the subscription dialog here; subclasses
        /// override these handlers to control playback.
        /// </summary>
        protected virtual void PlayPauseButton_Click(object sender, EventArgs e)
        {
            SubscriptionActivityPicker.GetDialog(1, Context as LogicActivity);
        }

        protected virtual void RewindRight_Click(object sender, EventArgs e)
        {
            SubscriptionActivityPicker.GetDialog(1, Context as LogicActivity);
        }

        protected virtual void RewindLeft_Click(object sender, EventArgs e)
        {
            SubscriptionActivityPicker.GetDialog(1, Context as LogicActivity);
        }

        private void SetupReceivers()
        {
            Receiver = new TimePlayBackReceiver();
            PPReceiver = new PlayPauseReceiver();
            FinishedReceiver = new PlayFinishedReceiver();
            MediaLength = new MediaLengthReceiver();
            PlayerReadinessReceiver = new PlayerReadyReceiver();

            // Each receiver listens for one action string that the playback service broadcasts;
            // Dispose unregisters the same five objects.
            Context.RegisterReceiver(FinishedReceiver, new IntentFilter("com.full.mind.mindfullness.PlayFinishedBroadcast"));
            Context.RegisterReceiver(PPReceiver, new IntentFilter("com.full.mind.mindfullness.PlayPauseBroadcast"));
            Context.RegisterReceiver(Receiver, new IntentFilter("com.full.mind.mindfullness.TimingBrodadcast"));
            Context.RegisterReceiver(MediaLength, new IntentFilter("com.full.mind.mindfullness.MediaDurationEvent"));
            Context.RegisterReceiver(PlayerReadinessReceiver, new IntentFilter("com.full.mind.mindfullness.PlayerReadyBrodadcast"));

            // The same remove-then-add pattern keeps handlers from being attached twice.
            PlayerReadinessReceiver.OnPlayerReady -=PlayerReadinessReceiver_OnPlayerReady;
            PlayerReadinessReceiver.OnPlayerReady +=PlayerReadinessReceiver_OnPlayerReady;

            Receiver.OnTimeChanged -=Receiver_OnTimeChanged;
            Receiver.OnTimeChanged +=Receiver_OnTimeChanged;

            PPReceiver.OnPlayPause -= PPReceiver_OnPlayPause;
            PPReceiver.OnPlayPause += PPReceiver_OnPlayPause;

            FinishedReceiver.OnPlayFinished -= FinishedReceiver_OnPlayFinished;
            FinishedReceiver.OnPlayFinished += FinishedReceiver_OnPlayFinished;

            MediaLength.OnTimeChanged -=MediaLength_OnTimeChanged;
            MediaLength.OnTimeChanged +=MediaLength_OnTimeChanged;
        }

        /// <summary>
        /// On finish the button goes back to the play icon and the bar resets to 0.
        /// </summary>
        private void FinishedReceiver_OnPlayFinished(long mediaId)
        {
            PlayPauseButton.SetImageDrawable(Play);
            // The animated SetProgress overload is used only above API level N; older versions set
            // the property directly.
            if (Build.VERSION.SdkInt > BuildVersionCodes.N)
            {
                Progress.SetProgress(0, true);
            }
            else
            {
                Progress.Progress = 0;
            }
        }

        /// <summary>
        /// The broadcast may arrive off the UI thread, so the update is posted to it.
        /// </summary>
        private void Receiver_OnTimeChanged(int time)
        {
            (Context as LogicActivity).RunOnUiThreadSafe(() =>
            {
                // Without a known duration the percentage would divide by zero, so updates are
                // skipped until the duration arrives.
                if (MeditationTotalTime > 0 && time > 0)
                {
                    HandlePlaybackTimeChange(time);
                }
            });
        }

        private void MediaLength_OnTimeChanged(int time)
        {
            // Milliseconds become whole seconds by integer division, so 90500 gives 90.
            MeditationTotalTime = time / 1000;
        }

        private void PPReceiver_OnPlayPause(bool toPlay)
        {
            // The broadcast can arrive before Init has inflated the layout; the button is null
            // then.
            if (PlayPauseButton == null)
            {
                return;
            }

            // toPlay true means playback is running, so the button shows the pause icon.
            if (toPlay)
            {
                PlayPauseButton.SetImageDrawable(Pause);
            }
            else
            {
                PlayPauseButton.SetImageDrawable(Play);
            }
        }

        private void PlayerReadinessReceiver_OnPlayerReady(string time)
        {
            HandlePayerReady();
        }

        /// <summary>
        /// Progress is the share of the total that has passed, with time read as seconds left. For
        /// a total of 600 and a time of 150, (600 - 150) * 100 / 600 gives 75.
        /// </summary>
        protected virtual void HandlePlaybackTimeChange(int time)
        {
            if (Build.VERSION.SdkInt > BuildVersionCodes.N)
            {
                Progress.SetProgress((MeditationTotalTime - time) * 100 / MeditationTotalTime, true);
            }
            else
            {
                Progress.Progress = (MeditationTotalTime - time) * 100 / MeditationTotalTime;
            }
        }

        /// <summary>
        /// Once the player is ready, the duration is requested again, the name is refreshed and the
        /// icon follows the current IsPlaying state.
        /// </summary>
        protected virtual void HandlePayerReady()
        {
            SendDurationRequestToService();
            if (MeditationName != null)
            {
                MeditationName.Text = MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaName;
            }

            PPReceiver_OnPlayPause(MediaPlaybackServicePicker.IsPlaying);
        }

        protected override void Dispose(bool disposing)
        {
            try {
                // Unregistering each receiver pairs with SetupReceivers; if Init never ran the
                // receivers were never registered, so there is nothing to unregister.
                if (Receiver != null)
                {
                    Context.UnregisterReceiver(Receiver);
                    Context.UnregisterReceiver(PPReceiver);
                    Context.UnregisterReceiver(FinishedReceiver);
                    Context.UnregisterReceiver(MediaLength);
                    Context.UnregisterReceiver(PlayerReadinessReceiver);
                }
            }
            catch (ObjectDisposedException)
            {
                // The context or a receiver may already be disposed when this control is; then
                // there is nothing left to unregister.
            }
            base.Dispose(disposing);
        }
    }
}
