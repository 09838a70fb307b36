using System.Collections.Generic;
using Android.Content;
using Android.OS;
using App.Background.Work.Views.Base;
using App.Helpers.Helper;
using App.Helpers.Objects;
using mindfullness.src.Helpers.AnxilaryObjects;
using mindfullness.src.Services;

namespace mindfullness.src.Helpers.PlayerSimplified
{
    /// <summary>
    /// What a play button shows after a tap: the spinner until the player is ready, the play icon
    /// (else pause), and whether the caller must tap again once the player is ready.
    /// </summary>
    public class PlayerPlayStatus
    {
        public bool ShouldStartPlaying { get; set; }
        public bool ShouldShowLoading { get; set; }
        public bool ShouldShowPlayButton { get; set; }
    }

    /// <summary>
    /// One play button for every screen: starts the playback service with a media, switches it to
    /// another media, or toggles play/pause of the media it already holds.
    /// </summary>
    public class PlayerFacade
    {
        public static void StopPlayBack(Context context)
        {
            MediaPlaybackServicePicker.StartService(context, MediaServiceConstants.StopServiceStr);
        }

        public static PlayerPlayStatus Play(BaseMediaDetailedModel model, LogicActivity activity, Dictionary<string, string> other)
        {
            var typeId = MediaOperations.GetTypeIdByObject(model);
            var info = MediaPlaybackServicePicker.GetServiceInfo;
            // The service already holds this media: the tap pauses it when playing, else resumes.
            if (MediaPlaybackServicePicker.IsUp && info != null && info.PlayingMediaTypeId == typeId
                && info.PlayingMediaId == model.Id && info.PlayingMediaMediaId == model.MediaId)
            {
                var wasPlaying = MediaPlaybackServicePicker.IsPlaying;
                MediaPlaybackServicePicker.StartService(activity, MediaServiceConstants.PlayPauseStr);
                return new PlayerPlayStatus { ShouldShowPlayButton = wasPlaying };
            }

            var extras = new Bundle();
            extras.PutInt("typeid", typeId);
            extras.PutLong("id", model.Id);
            extras.PutString("name", model.Name);
            extras.PutLong("mediaid", model.MediaId);
            extras.PutString("url", model.CdnMediaUrl);
            // A copy downloaded for offline use needs no Wi-Fi lock.
            var cached = FilePathsCollection.MeditationCacheFolder(model.CdnMediaUrl, LocalUser.Get(activity).Id);
            extras.PutInt("offline", System.IO.File.Exists(cached) ? 1 : 0);
            foreach (var pair in other ?? new Dictionary<string, string>())
            {
                extras.PutString(pair.Key, pair.Value);
            }

            // Another media is loaded: the service prepares the new one without starting it, so
            // the caller taps again on PlayerReady.
            if (MediaPlaybackServicePicker.IsUp)
            {
                MediaPlaybackServicePicker.StartService(activity, MediaServiceConstants.ChangeStr, extras);
                return new PlayerPlayStatus { ShouldStartPlaying = true, ShouldShowLoading = true, ShouldShowPlayButton = true };
            }

            MediaPlaybackServicePicker.StartService(activity, MediaServiceConstants.StartServiceStr, extras);
            return new PlayerPlayStatus { ShouldShowLoading = true };
        }
    }
}
