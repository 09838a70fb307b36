/*
 * Starts activities by type from a context, optionally with string extras. When clearTop is true
 * the NewTask and ClearTask flags are set, so the target becomes the root of a fresh task;
 * GoToNewTask sets only NewTask, and GoToWithResult uses StartActivityForResult so the result
 * comes back with the given request code. GoToClearHistory behaves the same as the matching GoTo
 * overload; history is cleared only when clearTop is true.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using App.Background.Work.Views;

namespace App.Background.Work.Helpers
{
    public class Navigation
    {
        /// <summary>
        /// Request code constant for result-returning starts; it must differ from other request
        /// codes the receiving activity checks, or results get mixed up.
        /// </summary>
        public const int FullscreenMediaResult = 10001;
        public static void GoTo(Context ctx, Type activity, bool clearTop = false)
        {
			Intent intent = new Intent(ctx, activity);

            if (clearTop)
            {
                // ClearTask takes effect only together with NewTask; then Back cannot return to
                // earlier screens.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }

            ctx.StartActivity(intent);
        }
        public static void GoToClearHistory(Context ctx, Type activity, bool clearTop = false)
        {
            Intent intent = new Intent(ctx, activity);

            if (clearTop)
            {
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }

            ctx.StartActivity(intent);
        }
        public static void GoToClearHistory(Context ctx, Type activity, Dictionary<string, string> args, bool clearTop = false)
        {
            Intent intent = new Intent(ctx, activity);

            if (clearTop)
            {
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }

            // Each value is put as a string extra under its key, so receivers read it with
            // GetStringExtra; a null args dictionary throws before the activity starts.
            foreach (var item in args)
            {
                intent.PutExtra(item.Key, item.Value);
            }

            ctx.StartActivity(intent);
        }
        public static void GoTo(Context ctx, Type activity, Dictionary<string, string> args, bool clearTop = false)
        {
            Intent intent = new Intent(ctx, activity);

            if (clearTop)
            {
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }

            foreach (var item in args)
            {
                intent.PutExtra(item.Key, item.Value);
            }

            ctx.StartActivity(intent);
        }

        /// <summary>
        /// Calls with exactly three arguments bind here rather than to the overload above, because
        /// C# prefers the candidate that needs no default arguments.
        /// </summary>
        public static void GoTo(Context ctx, Type activity, Dictionary<string, string> args)
        {
            Intent intent = new Intent(ctx, activity);

            foreach (var item in args)
            {
                intent.PutExtra(item.Key, item.Value);
            }

            ctx.StartActivity(intent);
        }
        public static void GoToNewTask(Context ctx, Type activity, Dictionary<string, string> args)
        {
            Intent intent = new Intent(ctx, activity);
            // NewTask is what allows starting an activity from a non-activity Context such as a
            // service or the application context.
            intent.SetFlags(ActivityFlags.NewTask);

            foreach (var item in args)
            {
                intent.PutExtra(item.Key, item.Value);
            }

            ctx.StartActivity(intent);
        }

        /// <summary>
        /// ctx must be an activity so the result returns to its OnActivityResult together with
        /// code.
        /// </summary>
        public static void GoToWithResult(BaseActivity ctx, Type activity, Dictionary<string, string> args, int code)
        {
            Intent intent = new Intent(ctx, activity);

            foreach (var item in args)
            {
                intent.PutExtra(item.Key, item.Value);
            }

            ctx.StartActivityForResult(intent, code);
        }
    }
}
