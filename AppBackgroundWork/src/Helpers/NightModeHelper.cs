/*
 * Decides whether to use a dark theme: follows the system night flag when it says yes or no, and
 * when it is undefined uses the clock, returning true after 21:00 or before 07:00 local time.
 */
using System;
using Android.Content;
namespace App.Background.Work.Helpers
{
    public static class NightModeHelper
    {
        public static bool ShouldShowNightMode(this Context activity) {
            var value = activity.Resources.Configuration.UiMode & Android.Content.Res.UiMode.NightMask;

            switch (value) {
                case Android.Content.Res.UiMode.NightNo:
                    return false;

                case Android.Content.Res.UiMode.NightUndefined:
                    // The non-short-circuit | evaluates both comparisons; the result equals that
                    // of ||.
                    return DateTime.Now > new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 21, 0, 0) | DateTime.Now < new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 7, 0, 0);

                case Android.Content.Res.UiMode.NightYes:
                        return true;                    
            }

            return false;
        }
    }
}
