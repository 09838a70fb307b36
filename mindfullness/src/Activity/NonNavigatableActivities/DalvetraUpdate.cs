/*
 * Screen telling the user that an update is needed. It loads the update layout, sizes the circle
 * and the button in proportion to the window width, and sends a tap on the button to this app's
 * store listing. It opens the store app first and falls back to the web listing when no app
 * handles the market link.
 */
using System;
using App.Background.Work.Views;
using Android.App;
using Android.OS;
using App.Background.Work.Helpers;
using Android.Views;
using Android.Widget;
using mindfullness.src.Controls;
using Android.Runtime;
using Android.Content;


namespace mindfullness.src.Activity.NonNavigatableActivities
{
    [Android.App.Activity(Label = "DalvetraUpdate")]
    public class DalvetraUpdate : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.needupdatelayout);
            Initialize(false);
            // GetDimension already returns a value scaled to pixels, so the Px unit applies it
            // without scaling it a second time.
            GetViewByIdAndType<TextView>(Resource.Id.textView3, RootView).SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.defaultTexSize));
            var update = GetViewByIdAndType<Button>(Resource.Id.btnUpdate, RootView);
            var mainCircle = GetViewByIdAndType<RoundedRelativeLayout>(Resource.Id.mainCircle, RootView);

            var layoutParameters = mainCircle.LayoutParameters as RelativeLayout.LayoutParams;
            // The circle is made square at 70% of the window width; for example, a 1080 px window
            // gives 756 × 756 px.
            layoutParameters.Width = layoutParameters.Height = (int)(UiStyles.Instance.GetWindowWidth * 0.7);
            mainCircle.LayoutParameters = layoutParameters;

            var updateLayoutParameters = update.LayoutParameters as RelativeLayout.LayoutParams;
            // The button width is 40% of the window width; a 1080 px window gives 432 px.
            updateLayoutParameters.Width = (int)(UiStyles.Instance.GetWindowWidth * 0.4);
            update.LayoutParameters = updateLayoutParameters;

            // Removing before adding keeps a single click handler.
            update.Click -= BtnUpdate_Click;
            update.Click += BtnUpdate_Click;
        }

        private void BtnUpdate_Click(object sender, EventArgs e)
        {
            RateUs();
        }

        protected void RateUs()
        {
            Context context = Android.App.Application.Context;
            // The market scheme opens the store app. The package name comes from the application
            // context, so the listing shown is this app's.
            var marketUrl = $"market://details?id={context.PackageName}";

            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(marketUrl));
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                intent.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }
            catch (global::Android.Content.PM.PackageManager.NameNotFoundException)
            {
                // Play Store is not installed
            }
            catch (ActivityNotFoundException)
            {
                // Used when no app handles the market scheme; the web listing opens in a browser
                // instead.
                var marketUrlLite = $"https://play.google.com/store/apps/details?id={context.PackageName}";
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(marketUrlLite));
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
                context.StartActivity(intent);
            }
            catch(Exception exc)
            {
                ErrorHandler.HandleBaseError(exc);
            }
        }

        protected ViewGroup RootView => FindViewById<ViewGroup>(Resource.Id.RootLayout);
    }
}
