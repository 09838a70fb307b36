using System;
using Android.Content;
using Android.OS;
using Android.Util;

namespace mindfullness.src.Helpers
{
    public static class IntentHelper
    {
        /// <summary>
        /// Starts a service; from Android 8 on as a foreground service, which must then show its
        /// notification.
        /// </summary>
        public static void StartIntent(Intent intent, Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                context.StartForegroundService(intent);
            else
                context.StartService(intent);
        }
    }

    public static class DateTimeUtilities
    {
        /// <summary>
        /// Seconds as the players show them, "m:ss": 75 gives "1:15".
        /// </summary>
        public static string GetTimeString(int seconds)
        {
            seconds = Math.Max(0, seconds);
            return $"{seconds / 60}:{seconds % 60:00}";
        }
    }

    /// <summary>
    /// Kinds of the server's search and offer results (EntityType).
    /// </summary>
    public enum EntityTypes
    {
        Meditation = 1,
        Course = 4
    }

    public static class ActivityExtensions
    {
        public static DisplayMetrics GetDisplayMetrics(this Android.App.Activity activity)
        {
            return activity.Resources.DisplayMetrics;
        }
    }
}
