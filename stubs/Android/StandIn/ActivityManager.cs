// Stand-in machinery behind Context.StartActivity and Activity.Finish: the back stack, run on the main thread with the activity lifecycle; intents for other apps go to AndroidStandIn.OutsideApps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidStandIn
{
    internal static class ActivityManager
    {
        internal static readonly List<Activity> Stack = new List<Activity>();

        /// <summary>requestCode >= 0 delivers the result to the caller's OnActivityResult; onResult, when given, receives it instead.</summary>
        public static void Start(Context from, Intent intent, int requestCode, Action<Result, Intent> onResult = null) => Looper.MainLooper.Post(() =>
        {
            var target = intent.Target;
            if (target == null) { OutsideApps.Start(from as Activity, intent, requestCode, onResult); return; }
            // A launcher's intent (main action, launcher category) to a running app only brings its task to the front.
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher) && Stack.Count > 0) return;
            if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var a in Stack.ToArray()) Destroy(a);
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.FindLastIndex(a => a.GetType() == target) is var i && i >= 0)
                foreach (var a in Stack.Skip(i).ToArray()) Destroy(a);
            var previous = Stack.LastOrDefault();
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(target, true);
            activity.Intent = intent;
            if (requestCode >= 0 || onResult != null) { activity.Caller = from as Activity; activity.RequestCode = requestCode; activity.ResultCallback = onResult; }
            Stack.Add(activity);
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            // The new activity's create, start and resume and the previous activity's stop all run
            // inside this one main-thread message, while Android spreads them over separate
            // messages and stops the previous activity only after the new one has become idle.
            previous?.PerformStop();
        });

        public static void Finish(Activity activity) => Looper.MainLooper.Post(() =>
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            activity.PerformPause();
            var wasTop = Stack.LastOrDefault() == activity;
            Stack.Remove(activity);
            if (activity.Caller is Activity caller && Stack.Contains(caller))
                if (activity.ResultCallback != null) activity.ResultCallback(activity.ResultCode, activity.ResultData);
                else caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && Stack.LastOrDefault() is Activity below && !below.Resumed)
            {
                if (!below.Started) { below.PerformRestart(); below.PerformStart(); }
                below.PerformResume();
            }
            Destroy(activity);
        });

        static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            Stack.Remove(activity);
            activity.PerformPause();
            activity.PerformStop();
            if (activity.IsDestroyed) return;
            activity.IsDestroyed = true;
            activity.PerformDestroy();
            Device.DropWindowsOf(activity);
        }
    }
}
