/*
 * Shows a confirmation after a subscription purchase or upgrade. OnCreate inflates the layout and
 * sets the background. Setup is then called with the plan's skuid and an optional follow-up
 * action. It picks the title, message and button text for that level and makes the button close
 * the dialog before running the action. There are no billing calls here.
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
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers;

namespace mindfullness.src.Dialogs
{
    /// <summary>
    /// Confirmation shown after a successful purchase or upgrade.
    /// </summary>
    public class SubscriptionSuccessDialog : Android.App.Dialog
    {
        public SubscriptionSuccessDialog(Context context) : base(context)
        {
        }

        public SubscriptionSuccessDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected SubscriptionSuccessDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected SubscriptionSuccessDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected SubscriptionSuccessDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // No title bar; this must be requested before SetContentView.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.subscription_success_dialog);
            // The layout's background is replaced with TextBackgroundHelper's dialog background
            // for this context.
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// skuid 1 selects the first level strings; every other value, including 0, falls to the
        /// second level.
        /// </summary>
        public void Setup(int skuid, Action action)
        {
            var title = FindViewById<TextView>(Resource.Id.title);
            // The level name is inserted into the shared success title; skuid 1 gives
            // sublevel_sub1, any other value gives sublevel_sub2.
            title.Text = string.Format(Context.Resources.GetString(Resource.String.subscription_success_title),
                skuid == 1 ? Context.Resources.GetString(Resource.String.sublevel_sub1) : Context.Resources.GetString(Resource.String.sublevel_sub2));
            var message = FindViewById<TextView>(Resource.Id.subsctiption_start_meditations_message);
            // The message picks the plus-upgrade text for skuid 1 and the premium-upgrade text
            // otherwise; no level name is inserted into it.
            message.Text = skuid == 1 ? string.Format(Context.Resources.GetString(Resource.String.subscription_upgrade_to_plus_success_message)) : string.Format(Context.Resources.GetString(Resource.String.subscription_upgrade_to_premium_success_message));
            var button = FindViewById<Button>(Resource.Id.button);
            // The same level name is inserted into the button label, so the title and button
            // always name the same level.
            button.Text = string.Format(Context.Resources.GetString(Resource.String.subscription_success_button),
                skuid == 1 ? Context.Resources.GetString(Resource.String.sublevel_sub1) : Context.Resources.GetString(Resource.String.sublevel_sub2));
            // The only button here, so it gets the primary colours.
            button.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);

            // Added with +=, so calling Setup twice runs the action twice per tap.
            button.Click += (sen, arg) =>
            {
                // Dismiss first, then run the follow-up action, so the action sees the dialog
                // already closing.
                this.Dismiss();
                // The action is optional; a null action makes the tap only close the dialog.
                action?.Invoke();
            };
        }
    }
}
