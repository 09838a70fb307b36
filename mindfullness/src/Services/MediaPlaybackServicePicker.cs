using Android.Content;
using Android.Views;
using mindfullness.src.Helpers;

namespace mindfullness.src.Services
{
    /// <summary>
    /// Creates intents for service playback,
    /// and provide life-cycle information about
    /// the Media Playback service
    /// </summary>
    public class MediaPlaybackServicePicker
    {
        /// <summary>
        /// Starts the service with an action,
        /// and extra bundled information
        /// </summary>
        /// <param name="cntx">calling context</param>
        /// <param name="action">intent action used for the traget Service module.</param>
        /// <param name="extras">Extra bundled information which could be of use for the Service module.</param>
        public static void StartService (Context cntx, string action, global::Android.OS.Bundle extras = null)
        {
            // Always targets MediaPlaybackService; what happens depends on the action string the
            // service handles.
            var intent = new Intent (cntx, typeof (MediaPlaybackService));
            intent.SetAction (action);
            if (extras != null) { intent.PutExtras (extras); }
            // Starting goes through IntentHelper, which handles platform-specific start rules.
            IntentHelper.StartIntent (intent, cntx);
        }

        /// <summary>
        /// Services information
        /// </summary>
        public static MediaServiceObject GetServiceInfo { get { return MediaPlaybackService.PlayingInfo; } }

        /// <summary>
        /// Logs whether on listening app has an instance running
        /// </summary>
        public static bool IsUp { get { return MediaPlaybackService.IsUp; } }

        /// <summary>
        /// Logs whether the listening app is playing
        /// </summary>
        public static bool IsPlaying { get { return MediaPlaybackService.IsPlaying; } }
    }
}
