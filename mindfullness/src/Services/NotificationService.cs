/*
 * Handles Firebase Cloud Messaging callbacks. A new token is saved to preferences, and each
 * incoming message becomes a local notification or, for feedback messages, an immediate screen
 * launch. OnMessageReceived picks the text, title and notification id from the payload and passes
 * a PendingIntent factory to BuildChannell, which creates the channel and posts the notification.
 * Each factory cancels its own notification id in a finally block just before BuildChannell posts
 * under that id. The factories rely on NotManager, which only BuildChannell assigns.
 */
namespace mindfullness.src.Services {
    using System;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Media;
    using Android.OS;
    using App.Background.Work.Helpers;
    using App.Helpers.Entities;
    using App.Helpers.Objects;
    using Firebase.Messaging;
    using mindfullness.src.Activity;
    using mindfullness.src.Activity.Mood;
    using mindfullness.src.Objects.Internal;
    using Newtonsoft.Json;

    [Service(Name = "com.full.mind.mindfullness.NotificationService", Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationService : FirebaseMessagingService {
        NotificationManager NotManager { get; set; }
        public NotificationService() : base() {

        }


        public override void OnNewToken(string p0) {
            base.OnNewToken(p0);

            // The token is saved twice: once wrapped in StoredRegistrationInfo and stored as its
            // ToString, and once as the raw string.
            var localData = new StoredRegistrationInfo();
            localData.DeviceToken = p0;

            PreferencesHelper.SaveValue(this, "FCNToken", localData.ToString());
            PreferencesHelper.SaveValue(this, "ProviderDeviceToken", p0);
        }

        public override void OnMessageReceived(RemoteMessage p0) {
            base.OnMessageReceived(p0);


            if (p0 != null) {

                // Three shapes are handled: a notification with an action code, a data-only
                // message with a message entry and no action, or a bare notification. Anything
                // else shows nothing.
                if (p0.GetNotification() != null
                    && p0.Data != null
                    && p0.Data.Count > 0
                    && p0.Data.ContainsKey("action")) {

                    // A non-numeric action, or a code outside 0 to 4, produces no notification.
                    // Codes 0 to 2 take their text from the message data entry, and code 4 from
                    // the notification body.
                    if (int.TryParse(p0.Data["action"], out var action)) {
                        switch (action) {
                            case 4: {
                                this.BuildChannell(p0.GetNotification().Body, p0.GetNotification().Title,
                                    () => BuildIntentToShowBringActivityToTheTopIfNeeded(4), 101023);
                                break;
                            }
                            case 3: {
                                // Feedback opens its screen at once instead of posting a
                                // notification.
                                ProcessFeedback(p0);
                                break;
                            }
                            case 2: {
                                if (p0.Data.ContainsKey("typeid") && p0.Data.ContainsKey("contentid")) {
                                    int typeid = 0;
                                    int contentid = 0;
                                    // Both ids must parse to get the deep link. If either is
                                    // missing or not an integer, control reaches the plain
                                    // main-screen notification below.
                                    if (int.TryParse(p0.Data["typeid"], out typeid) && int.TryParse(p0.Data["contentid"], out contentid)) {
                                        this.BuildChannell(p0.Data["message"], p0.GetNotification().Title,
                                            () => BuildNewContentIntent(typeid, contentid), 101022);
                                        break;
                                    }
                                }

                                this.BuildChannell(p0.Data["message"], p0.GetNotification().Title,
                                    BuildIntentToShowMainActivity, 101020);

                                break;
                            }
                            case 1: {
                                this.BuildChannell(p0.Data["message"], p0.GetNotification().Title,
                                    BuildDalvetraUpdateIntent, 101021);
                                break;
                            }
                            case 0: {
                                this.BuildChannell(p0.Data["message"], p0.GetNotification().Title,
                                    BuildIntentToShowMainActivity, 101020);
                                break;
                            }
                        }

                    }
                } else if (p0.Data != null
                    && p0.Data.Count > 0
                    && !p0.Data.ContainsKey("action")
                    && p0.Data.ContainsKey("message")) {

                    // The title may be absent here, since a data-only message can arrive without a
                    // notification part.
                    this.BuildChannell(p0.Data["message"], p0.GetNotification()?.Title,
                        BuildIntentToShowMainActivity, 101020);

                } else if (p0.GetNotification() != null) {
                    this.BuildChannell(p0.GetNotification().Body, p0.GetNotification().Title,
                        BuildIntentToShowMainActivity, 101020);
                }
            }
        }

        protected void ProcessFeedback(RemoteMessage rm) {
            // Reads the MediaObject JSON, MoodResponse and Text data entries; long.Parse throws on
            // a non-numeric MoodResponse, and nothing in this method catches it.
            var commuicationclass = new AndroidFeedbackPush() {
                Nots = {
                    Title = rm.GetNotification().Title,
                    Body = rm.GetNotification().Body
                },
                Dat = {
                    MediaObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseMediaDetailedModel>(rm.Data["MediaObject"]),
                    MoodResponse = long.Parse(rm.Data["MoodResponse"]),
                    Text = rm.Data["Text"]
                }
            };

            var parameters = new System.Collections.Generic.Dictionary<string, string> {
                { "com.full.mind.mindfullness.Feedback", JsonConvert.SerializeObject(commuicationclass) }
            };
            // The whole payload is serialized to JSON and passed under one key to
            // EmotionFeedbackController in a new task.
            Navigation.GoToNewTask(this, typeof(EmotionFeedbackController), parameters);
        }

        Android.App.PendingIntent BuildIntentToShowMainActivity() {
            try {

                var singleTask = new Intent(this, typeof(AuthenticateActivity));
                return
                      PendingIntent.GetActivity(this, 0, singleTask, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            } finally {
                // Removes a main-screen notification still on show. This runs after the
                // PendingIntent is made and before BuildChannell posts the new one under the same
                // id.
                this.NotManager.Cancel(101020);
            }
        }

        Android.App.PendingIntent BuildIntentToShowBringActivityToTheTopIfNeeded(int action) {
            var resultIntent = new Intent(this, typeof(AuthenticateActivity));
            resultIntent.SetAction(Intent.ActionMain);
            resultIntent.AddCategory(Intent.CategoryLauncher);
            // The action code and bringtofront=1 travel as extras, and the launcher action and
            // category set this intent apart from the plain main-screen one.
            resultIntent.AddFlags(ActivityFlags.NewTask);
            resultIntent.PutExtra("action", action);
            resultIntent.PutExtra("bringtofront", 1);

            return
                  PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
        }

        // Puts data under the key named by action. This intent and the one from
        // BuildIntentToShowMainActivity share request code 0 and target. PendingIntent matching
        // ignores extras, so UpdateCurrent lets the newest extras replace those of one still
        // pending.
        Android.App.PendingIntent MainActivityWithIntent(string data, string action) {
            try {
                var resultIntent = new Intent(this, typeof(AuthenticateActivity));
                resultIntent.PutExtra(action, data);

                return
                      PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            } finally {
                this.NotManager.Cancel(101020);
            }
        }

        Android.App.PendingIntent BuildDalvetraUpdateIntent() {
            try {

                var resultIntent = new Intent(this, typeof(mindfullness.src.Activity.NonNavigatableActivities.DalvetraUpdate));
                return PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            } finally {
                this.NotManager.Cancel(101021);
            }
        }

        Android.App.PendingIntent BuildNewContentIntent(int typeid, int contentid) {
            try {
                var linkstart = "https://dalvetra.app/media/";

                // For example, typeid 2 and contentid 15 give "2.15", whose ASCII bytes are
                // Base64-encoded and appended to the fixed media link prefix to form the deep-link
                // URI.
                var raw = string.Format("{0}.{1}", typeid, contentid);
                var data = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(raw));

                var resultIntent = new Intent(this, typeof(AuthenticateActivity));
                resultIntent.SetData(Android.Net.Uri.Parse($"{linkstart}{data}"));
                resultIntent.SetAction("com.full.mind.mindfullness.DeepLink");
                resultIntent.AddFlags(ActivityFlags.ReorderToFront);

                return PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            } finally {
                this.NotManager.Cancel(101022);
            }
        }

        protected void BuildChannell(string message, string title, Func<PendingIntent> intentAction, int messageIntid) {
            // NotManager is set here, before intentAction runs, which lets the factories' finally
            // blocks cancel through it.
            this.NotManager = GetSystemService(Context.NotificationService) as NotificationManager;

            Android.App.Notification.Builder notificationBuilder;

            // The same resource string serves as channel id, channel name and description.
            string channelID = this.Resources.GetString(Resource.String.mindfulness);

            // Channels exist only from Android 8.0; earlier versions use the builder without a
            // channel id.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {

                string channelDescription = channelID;
                var importance = Android.App.NotificationImportance.Default;

                NotificationChannel channel = new
                    NotificationChannel(this.Resources.GetString(Resource.String.mindfulness), channelID, importance) {
                        Description = channelDescription
                    };

                // Notifications on this channel play no sound.
                channel.SetSound(null, null);
                NotManager.CreateNotificationChannel(channel);

                notificationBuilder = new Android.App.Notification.Builder(this, channelID);
            } else {
                notificationBuilder = new Android.App.Notification.Builder(this);
            }


            notificationBuilder
                .SetContentTitle(this.Resources.GetString(Resource.String.mindfulness))
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.warning)
                .SetContentIntent(intentAction());

            // Posting under an id already on show replaces that notification, so repeated messages
            // of one kind keep a single entry.
            NotManager.Notify(messageIntid , notificationBuilder.Build());
        }

        protected bool CheckForAppBeingExecuted() {
            // Returns true when any running process has the app's package name, compared
            // case-insensitively.
            var activityManagerPro = (ActivityManager)GetSystemService(ActivityService);

            if (activityManagerPro.RunningAppProcesses.Where(
                rap => rap.ProcessName.Equals("com.full.mind.mindfullness",
                    StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() is var isExecuted &&
                    isExecuted != null) {
                return true;
            }

            return false;
        }
    }
}
