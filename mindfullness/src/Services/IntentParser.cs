/*
 * Turns an intent's extras into a MediaServiceObject describing what to play. ReadExtras either
 * builds a new object or merges into an existing one. In a merge, a zero or blank extra counts as
 * absent, so it leaves the current value in place. MediaServiceObject is a plain mutable holder
 * for the playing media's ids, name, URL, offline flag and rewind time. MediaServiceConstants
 * holds the action and broadcast strings that callers and the service must share, plus a service
 * id.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;

namespace mindfullness.src.Services {
    public class IntentParser {

        public IntentParser() {

        }

        /// <summary>
        /// With no existing media a new object is built from the extras; otherwise only non-zero or
        /// non-blank extras overwrite fields.
        /// </summary>
        public static MediaServiceObject ReadExtras(Intent intent, MediaServiceObject media) {
            if (media == null) {

                // Missing extras fall back to 0, null or false here, so a fresh object from an
                // empty intent has no URL.
                media = new MediaServiceObject() {
                    PlayingMediaTypeId = intent.GetIntExtra("typeid", 0),
                    PlayingMediaId = intent.GetLongExtra("id", 0),
                    PlayingMediaName = intent.GetStringExtra("name"),
                    PlayingMediaMediaId = intent.GetLongExtra("mediaid", 0),
                    PlayingMediaUrl = intent.GetStringExtra("url"),
                    PlayingMeduaIsOffline = intent.GetIntExtra("offline", 0) > 0,
                    RewindTime = intent.GetIntExtra("rewindSeconds", 0),
                };

                var trainingId = intent.GetStringExtra("trainingid");
                // A missing or blank trainingid leaves PlayingMediaTrainingId at its default 0.
                if (!string.IsNullOrWhiteSpace(trainingId)) {
                    // A trainingid that isn't numeric throws.
                    media.PlayingMediaTrainingId = long.Parse(trainingId);
                }

            } else {
                // Ids use 0 as the missing marker, so an intent can never reset a field to 0; e.g.
                // an existing typeid 3 with no typeid extra stays 3.
                var typeIdValue = intent.GetIntExtra("typeid", 0);
                if (typeIdValue > 0) {
                    media.PlayingMediaTypeId = typeIdValue;
                }

                var idValue = intent.GetLongExtra("id", 0);
                if (idValue > 0) {
                    media.PlayingMediaId = idValue;
                }

                // Blank strings are treated like missing ones, so a name of only spaces keeps the
                // earlier name.
                var nameValue = intent.GetStringExtra("name");
                if (!string.IsNullOrWhiteSpace(nameValue)) {
                    media.PlayingMediaName = nameValue;
                }

                var mediaIdValue = intent.GetLongExtra("mediaid", 0);
                if (mediaIdValue > 0) {
                    media.PlayingMediaMediaId = mediaIdValue;
                }

                var urlValue = intent.GetStringExtra("url");
                if (!string.IsNullOrWhiteSpace(urlValue)) {
                    media.PlayingMediaUrl = urlValue;
                }

                var offlineValue = intent.GetIntExtra("offline", 0);
                // The offline flag can only change from false to true, never back to false.
                if (offlineValue != 0 && !media.PlayingMeduaIsOffline) {
                    media.PlayingMeduaIsOffline = offlineValue != 0;
                }


                // Unlike the ids, any non-zero rewind replaces the old value, so a negative extra
                // such as -15 is stored too.
                var rewindValue = intent.GetIntExtra("rewindSeconds", 0);
                if (rewindValue != 0) {
                    media.RewindTime = rewindValue;
                }

                // A blank trainingid keeps the previous training id rather than clearing it.
                var trainingIdValue = intent.GetStringExtra("trainingid");
                if (!string.IsNullOrWhiteSpace(trainingIdValue)) {
                    media.PlayingMediaTrainingId = long.Parse(trainingIdValue);
                }
            }

            // When media was passed in, the same instance is changed in place and returned.
            return media;
        }

    }

    /// <summary>
    /// Carries the fields ReadExtras fills; PlayingMeduaIsOffline is true when the offline extra
    /// was above 0 on creation.
    /// </summary>
    public class MediaServiceObject {
        public MediaServiceObject() {

        }

        public int PlayingMediaTypeId { get; set; }
        public long PlayingMediaId { get; set; }
        public string PlayingMediaName { get; set; }
        public long PlayingMediaMediaId { get; set; }
        public long PlayingMediaTrainingId { get; set; }
        public string PlayingMediaUrl { get; set; }
        public bool PlayingMeduaIsOffline { get; set; }
        public int RewindTime { get; set; }
    }

    public class MediaServiceConstants {
        /// <summary>
        /// Actions are matched with exact string equality, so senders and receivers must use these
        /// same constants.
        /// </summary>
        public const string StartServiceStr = "com.full.mind.mindfullness.StartService";
        public const string StopServiceStr = "com.full.mind.mindfullness.StopService";
        public const string PlayPauseStr = "com.full.mind.mindfullness.PlayPause";
        public const string ChangeStr = "com.full.mind.mindfullness.Change";
        public const string Rewind = "com.full.mind.mindfullness.Rewind";
        public const string RequestMediaDuration = "com.full.mind.mindfullness.RequestMediaDuration";
        /// <summary>
        /// The event strings name broadcasts the service sends out, separate from the command
        /// actions above.
        /// </summary>
        public const string BroadCastEvent = "com.full.mind.mindfullness.TimingBrodadcast";
        public const string PlayerReadyEvent = "com.full.mind.mindfullness.PlayerReadyBrodadcast";
        public const string PlayPauseEvent = "com.full.mind.mindfullness.PlayPauseBroadcast";
        public const string PlayFinishedEvent = "com.full.mind.mindfullness.PlayFinishedBroadcast";
        public const string MediaServiceFailedEvent = "com.full.mind.mindfullness.MediaServiceFailed";
        public const string MediaDurationEvent = "com.full.mind.mindfullness.MediaDurationEvent";
        public const int ServiceId = 10101;

        public const string ActivityClosedBroadcast = "com.full.mind.mindfullness.ActivityClosedBroadcast";
    }
}
