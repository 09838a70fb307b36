/*
 * Reports a media item as watched once playback passes a trigger position. ShouldExecute holds
 * until the report has fired and needs a started player with a known duration and a local user id
 * above zero. Execute refreshes the HTTP auth when a token is found, then sends the watch record.
 * Reset re-arms it for another report.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Media;
using App.Helpers.Portals;
using App.Helpers.Objects;
using App.Helpers.Entities;
using mindfullness.src.Helpers;
using System;
using App.Background.Work.Helpers;

namespace mindfullness.src.Services.ServicePlayers.ServiceTimePlugins
{
    public class AddWatchedMediaServiceExecutable : ITimeServiceExecutable
    {
        private long _triggerTime;

        private MediaPlayer Player { get; set; }

        private bool HasExecuted { get; set; }

        private long MediaId { get; set; }

        private Context Context { get; set; }

        /// <summary>
        /// triggerTime is in player milliseconds and is compared against CurrentPosition.
        /// </summary>
        public AddWatchedMediaServiceExecutable(MediaPlayer player, long triggerTime, long mediaID, Context ctx)
        {
            this.Player = player;
            _triggerTime = triggerTime;
            MediaId = mediaID;
            Context = ctx;
        }

        /// <summary>
        /// details wether the enworking method should fire
        /// </summary>
        public bool ShouldExecute
        {
            get
            {
                // For example, with a trigger of 420,000, a position of 419,999 gives false and
                // 420,001 gives true, if the other conditions hold.
                return (!HasExecuted && Player.CurrentPosition > 0 && Player.Duration > 0 && LocalUser.Get(Context).Id > 0 && Player.CurrentPosition > _triggerTime);
            }
        }

        /// <summary>
        /// Performs the task on aggregation
        /// </summary>
        public void Execute()
        {
            try
            {
                var obj = new WatchedMedia()
                {
                    MediaId = MediaId,
                    UserId = LocalUser.Get(Context).Id
                };

                // A null token skips the re-init, and the call goes ahead with whatever auth is
                // already set.
                var token = AuthenticationHelper.CheckToken(Context);
                if (token != null)
                {
                    AuthenticationHelper.InitHttpConductor(token);
                }
                MeditationPortal.AddWatch(null, null, obj);
            }
            catch (System.Exception e) 
            {
                // Context for the error report: whether the player exists, the media id and device
                // details.
                var dict = new System.Collections.Generic.Dictionary<string, string>();
                dict.Add("Player == null", (Player == null).ToString());
                dict.Add("MediaId", MediaId.ToString());
                dict.Add("Android", Build.VERSION.SdkInt.ToString());
                dict.Add("Model", Build.Model);
                dict.Add("Manufacturer", Build.Manufacturer);
                ErrorHandler.HandleBaseError(new App.Helpers.Entities.DataMessageException("AddWatchedMediaServiceExecutable", e)
                {
                    SignificantData = dict
                });
            }
            // This is set even after a failure, so each armed instance makes one attempt until
            // Reset.
            HasExecuted = true;
        }

        /// <summary>
        /// Allows aggregating routines to reset the should call state
        /// </summary>
        public void Reset()
        {
            HasExecuted = false;
        }
    }
}
