/*
 * Shows a confirmation whose title names the plan level the user moved to. OnCreate inflates the
 * layout and sets the background. Setup must follow Show: it fills in the title from skuid and
 * makes the one button close the dialog. There are no billing calls here; the dialog only shows
 * text.
 */
using System;
using System.Net.Http;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers;

namespace mindfullness.src.Dialogs
{
    /// <summary>
    /// Confirmation shown after moving to a lower plan.
    /// </summary>
    public class DowngradeSuccessDialog : Android.App.Dialog
    {
        public DowngradeSuccessDialog(Context context) : base(context)
        {
        }

        public DowngradeSuccessDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected DowngradeSuccessDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected DowngradeSuccessDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected DowngradeSuccessDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Hides the title bar; this call has to come before SetContentView.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.dowgrade_succes_dialog);
            // Replaces the layout's background with the one TextBackgroundHelper picks for this
            // context.
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// skuid 1 picks the first level name, every other value the second.
        /// </summary>
        public void Setup(int skuid)
        {
            var title = FindViewById<TextView>(Resource.Id.title);
            // The level name fills the title format, e.g. skuid 1 inserts sublevel_sub1 and skuid
            // 2 or 0 inserts sublevel_sub2; this reuses the title string of the purchase-success
            // dialog.
            title.Text = string.Format(Context.Resources.GetString(Resource.String.subscription_success_title),
                skuid == 1 ? Context.Resources.GetString(Resource.String.sublevel_sub1) : Context.Resources.GetString(Resource.String.sublevel_sub2));
            // The view with id btnDalvetraPlus acts only as the close button in this layout.
            var button = FindViewById<Button>(Resource.Id.btnDalvetraPlus);
            button.BackgroundTintList = UiStyles.Instance.GetSecondaryButtonColors(Context);
            // Uses += so each Setup call adds another dismiss handler; extra ones are harmless
            // since Dismiss repeats safely.
            button.Click += (sen, arg) =>
            {
                // Only closes; unlike the purchase-success dialog, there is no follow-up callback.
                this.Dismiss();
            };
        }
    }
}
