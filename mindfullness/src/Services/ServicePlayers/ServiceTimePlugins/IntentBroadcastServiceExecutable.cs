using Android.App;
using Android.Content;
using Android.OS;
using Android.Media;
using App.Helpers.Portals;
using App.Helpers.Objects;
using App.Helpers.Entities;
using mindfullness.src.Helpers;

namespace mindfullness.src.Services.ServicePlayers.ServiceTimePlugins
{
    /// <summary>
    /// Implements a plugin that dispatches an intent containing the remaining time
    /// </summary>
    public class IntentBroadcastServiceExecutable : ITimeServiceExecutable
    {
        private Context CurrentContext { get; set; }

        private MediaPlayer Player { get; set; }

        public IntentBroadcastServiceExecutable(MediaPlayer player, Context context)
        {
            CurrentContext = context;
            Player = player;
        }

        /// <summary>
        /// Whether an intent will be broadcast
        /// </summary>
        public bool ShouldExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Execute the broadcasting of the intent with the remaining time
        /// </summary>
        public void Execute()
        {
            var timeBroadcast = new Android.Content.Intent("com.full.mind.mindfullness.TimingBrodadcast");
            // Whole seconds, rounded down by integer division. Example: 600000 - 125500 ms gives
            // 474 s.
            var timeInSecs = (Player.Duration - Player.CurrentPosition) / 1000;
            timeBroadcast.PutExtra("time", timeInSecs);
            CurrentContext.SendBroadcast(timeBroadcast);
        }

        /// <summary>
        /// Reset execution state
        /// </summary>
        public void Reset()
        {
        }
    }
}
