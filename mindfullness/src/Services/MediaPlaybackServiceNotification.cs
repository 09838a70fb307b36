/*
 * Builds and updates the foreground notification for a media playback service.
 * RegisterNotification creates a silent channel on Android 8 and later, fills a builder through
 * UpdateNotification and starts the service in the foreground; later updates rebuild the
 * notification and post it under the same id. Each notification carries a tap intent that reopens
 * a details screen chosen by media type, plus two actions, play/pause and stop. Their intents go
 * back to the calling service's own class with distinct action strings.
 */
using System;
using System.Linq;
using Xamarin.Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Support.V4.Media.Session;
using App.Helpers.Portals;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Enums;
using App.Helpers.Helper;
using App.Background.Work.Helpers;
using mindfullness.src.Permissions;
using mindfullness.src.Helpers;

namespace mindfullness.src.Services
{
    /// <summary>
    /// Handles Notification Bar Duties
    /// </summary>
    public class MediaPlaybackServiceNotification
    {
        /// <summary>
        /// Gets the notification manager
        /// for the service
        /// </summary>
        /// <param name="service">calling service</param>
        /// <returns></returns>
        public NotificationManager GetNotificationManager(Service service)
        {
            return service.GetSystemService(Context.NotificationService) as NotificationManager;
        }
        
        /// <summary>
        /// Initial builder register on service
        /// start
        /// </summary>
        public void RegisterNotification(Service service, MediaServiceObject obj, bool isPlaying)
        {
            Notification.Builder builder = GetBuilder(service);
            // Android 8 and later need the channel to exist before a notification built for it can
            // show; the builder from GetBuilder already names the same channel id.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var name = service.Resources.GetString(Resource.String.notification_channel_name);
                String description = name;
                NotificationImportance importance = NotificationImportance.Default;
                // One resource string serves as both channel id and visible name, matching the id
                // used in GetBuilder.
                NotificationChannel notification_channel = new NotificationChannel(service.Resources.GetString(Resource.String.notification_channel_name), name, importance);
                notification_channel.Description = description;
                // A null sound makes the channel silent, so repeated updates during playback make
                // no alert tone.
                notification_channel.SetSound(null, null);
                GetNotificationManager(service).CreateNotificationChannel(notification_channel);
            }
            UpdateNotification(service, obj, isPlaying, builder);
            // Later updates through Notify(MediaServiceConstants.ServiceId, ...) rely on this same id.
            service.StartForeground(MediaServiceConstants.ServiceId, builder.Build());
        }
        
        /// <summary>
        /// Updates notification's visible value
        /// somewhat
        /// </summary>
        /// <param name="service">calling service</param>
        /// <param name="obj">relevant playback object</param>
        /// <returns></returns>
        public Notification.Builder UpdateNotification(Service service, MediaServiceObject obj, bool isPlaying, Notification.Builder builder = null)
        {
            // A fresh builder is made when none is passed. AddAction appends, so a builder that
            // already holds actions would gain another pair; the shown callers pass either a new
            // builder or none.
            builder = builder ?? GetBuilder(service);
            var name = service.Resources.GetString(Resource.String.notification_channel_name);
            // The title comes from the channel name resource and the text from the playing media's
            // name; ongoing stops the user from swiping the notification away.
            builder.SetContentTitle(service.Resources.GetString(Resource.String.notification_channel_name))
                .SetContentText(obj.PlayingMediaName)
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetContentIntent(BuildIntentToShowMainActivity(obj, service))
                .AddAction(BuildPlayPauseAction(isPlaying, service))
                .AddAction(BuildStopAction(service))
                .SetOngoing(true);
            return builder;
        }
        
        /// <summary>
        /// On Android 8 and later the builder must be tied to the channel that RegisterNotification
        /// creates; older versions have no channels.
        /// </summary>
        protected Notification.Builder GetBuilder(Service service)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                return new Notification.Builder(service, service.Resources.GetString(Resource.String.notification_channel_name));
            }
            return new Notification.Builder(service);
        }

        /// <summary>
        /// Builds notification intent to
        /// Allow user to resume on the app
        /// from the notification.
        /// </summary>
        /// <param name="service">calling service</param>
        /// <returns></returns>
        public PendingIntent BuildIntentToShowMainActivity(MediaServiceObject obj, Service service)
        {
            Type tp = null;
            // Lessons open the screen that ActivityPicker chooses for them.
            if (obj.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson)
            {
                tp = ActivityPicker.LessonDetailsPicker(service);
            }

            // Any type id at or below Practice then picks a sound screen, overriding the lesson
            // choice if a type passes both tests; the Plus variant is used only when
            // ActivityPicker allows it.
            if (obj.PlayingMediaTypeId <= (int)MediaTypeEnum.Practice)
            {
                try
                {
                    if (ActivityPicker.ElidgebleForPlus(service)){
                        tp = typeof(Activity.MeditationDetails.SoundPlusActivity);
                    }
                    else
                    {
                        tp = typeof(Activity.MeditationDetails.SoundActivity);
                    }
                }
                catch (System.Exception e)
                {
                    // If the eligibility check throws, the error is logged and the basic sound
                    // screen is used, so the intent still gets a target.
                    App.Background.Work.Helpers.ErrorHandler.HandleBaseError(e);
                    tp = typeof(Activity.MeditationDetails.SoundActivity);
                }
            }

            Intent notificationIntent = new Intent(service, tp);
            if (obj.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson)
            {
                // Lessons also carry their training id and lesson id for the details screen.
                notificationIntent.PutExtra("trainingid", obj.PlayingMediaTrainingId.ToString());
                notificationIntent.PutExtra("lessonId", obj.PlayingMediaId.ToString());
            }
            // A deep-link action plus the type id and media id let the opened activity reload the
            // playing item.
            notificationIntent.SetAction("com.full.mind.mindfullness.DeepLink");
            notificationIntent.PutExtra("typeid", obj.PlayingMediaTypeId.ToString());
            notificationIntent.PutExtra("id", obj.PlayingMediaId.ToString());

            // Request code 0 with UpdateCurrent reuses one pending intent and replaces its extras
            // on each update, so a tap targets the latest media; Immutable stops receivers from
            // altering it.
            return PendingIntent.GetActivity(service,0,notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }
        
        /// <summary>
        /// Builds the Notificatoin Action
        /// for Play/Pause
        /// </summary>
        /// <param name="isPlaying">Decides visible label</param>
        /// <param name="service">calling service</param>
        /// <returns></returns>
        public Notification.Action BuildPlayPauseAction(bool isPlaying, Service service)
        {
            // This targets the calling service's own class, so a tap delivers this action to the
            // service rather than to an activity.
            Intent playpauseIntent = new Intent(service, service.GetType());
            playpauseIntent.SetAction("com.full.mind.mindfullness.PlayPause");
            PendingIntent pendingIntent =
                PendingIntent.GetService(service, 0, playpauseIntent, PendingIntentFlags.Immutable);
            // The label follows the state passed in: Pause while playing, Play while paused.
            return new Notification.Action.Builder(
                isPlaying ? Resource.Drawable.pause_circle_7 : Resource.Drawable.pause_circle_7,
                isPlaying ? "Pause" : "Play",
                pendingIntent
                ).Build();
        }

        /// <summary>
        /// Allows triggering stop from 
        /// Notification
        /// </summary>
        /// <param name="service">calling service</param>
        /// <returns></returns>
        public Notification.Action BuildStopAction(Service service)
        {
            // Like play/pause, this goes back to the calling service's class, here with the stop
            // action.
            Intent stopIntent = new Intent(service, service.GetType());
            stopIntent.SetAction("com.full.mind.mindfullness.StopService");
            PendingIntent pendingIntent =
                PendingIntent.GetService(service, 0, stopIntent, PendingIntentFlags.Immutable);
            return new Notification.Action.Builder(
                Resource.Drawable.pause_circle_7,
                "Stop",
                pendingIntent
                ).Build();
        }
    }
}
