// Stand-in for Android.Widget.Toast (Mono.Android): a short message the device lists until its duration ends.
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        /// <summary>
        /// View is a TextView in this stub; Android returns null for text toasts targeting API 30
        /// or later.
        /// </summary>
        Toast(Context context, string text, ToastLength duration) { View = new TextView(context) { Text = text }; Duration = duration; }

        public View View { get; }
        public ToastLength Duration { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.GetString(resId), duration);

        public void Show()
        {
            Device.Shown(this);
            new Handler(Looper.MainLooper).PostDelayed(Cancel, Duration == ToastLength.Short ? 2000 : 3500);
        }
        public void Cancel() => Device.Hidden(this);
    }
}
