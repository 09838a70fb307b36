/*
 * Each of the three button handlers checks ReadOnly at click time. When it is set, the handler
 * defers to the base ReadOnlyPlayerControl handler. Otherwise it starts the playback service
 * through MediaPlaybackServicePicker with a command string. Play/pause sends no extras, while the
 * rewind buttons send a signed number of seconds.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using mindfullness.src.Services;

namespace mindfullness.src.Controls
{
    /// <summary>
    /// Mini player in the screens' headers. With ReadOnly set it is the ReadOnlyPlayerControl
    /// (its buttons offer the subscription); otherwise its buttons drive the playback service.
    /// </summary>
    public class PlayerControl : ReadOnlyPlayerControl
    {
        /// <summary>
        /// Seconds one tap on a rewind button moves the playback.
        /// </summary>
        protected const int RewindSeconds = 15;

        public PlayerControl(Context context) : base(context) { }
        public PlayerControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PlayerControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public PlayerControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected PlayerControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// This can change at any time, because every click reads it again.
        /// </summary>
        public bool ReadOnly { get; set; }

        protected override void PlayPauseButton_Click(object sender, EventArgs e)
        {
            if (ReadOnly)
                base.PlayPauseButton_Click(sender, e);
            else
                MediaPlaybackServicePicker.StartService(Context, MediaServiceConstants.PlayPauseStr, null);
        }

        protected override void RewindLeft_Click(object sender, EventArgs e)
        {
            if (ReadOnly)
                base.RewindLeft_Click(sender, e);
            else
                Rewind(-RewindSeconds);
        }

        protected override void RewindRight_Click(object sender, EventArgs e)
        {
            if (ReadOnly)
                base.RewindRight_Click(sender, e);
            else
                Rewind(RewindSeconds);
        }

        protected void Rewind(int seconds)
        {
            var extras = new Bundle();
            // The shift travels in the extras under the key rewindSeconds, and its sign gives the
            // direction.
            extras.PutInt("rewindSeconds", seconds);
            MediaPlaybackServicePicker.StartService(Context, MediaServiceConstants.Rewind, extras);
        }
    }
}
