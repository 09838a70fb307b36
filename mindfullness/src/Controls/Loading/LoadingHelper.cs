/*
 * Builds the full-screen loading overlay and a blocking message card, and adds content to them
 * after creation. Both builders make a LoadingControl their child 0, which AddMessageToView,
 * RandomizeMessage and BringToFront reach by position, acting only when the given view is a
 * RelativeLayout. The card also holds a hidden refresh button with a fixed id. AddActionToView
 * shows that button with a title and an action, and AddOfflineModeToView places a further button
 * below it by that id. Sizes come from the screen width and the BaseActivity dp conversion, so the
 * activity must be a BaseActivity.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using mindfullness.src.Helpers;

namespace mindfullness.src.Controls.Loading
{
    public class LoadingHelper
    {
        /// <summary>
        /// Shared id that lets the offline button be laid out below the refresh button made by
        /// GetBlockingScreenMessage.
        /// </summary>
        private static int RefreshButtonId = 94875658;

        public static Android.Views.View GetLoadingScreen(AppCompatActivity activity)
        {
            var baseLayout = new RelativeLayout(activity);
            // Translucent black backdrop filling the parent behind the loading card.
            baseLayout.SetBackgroundColor(Android.Graphics.Color.ParseColor("#78000000"));

            var backgroundLayout = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);
            baseLayout.LayoutParameters = backgroundLayout;

            var loading = new LoadingControl(activity);
            loading.Build();
            var display = activity.GetDisplayMetrics();
            // Square loading card, half the screen width on each side, centred.
            var loadingLayout = new RelativeLayout.LayoutParams(display.WidthPixels / 2, display.WidthPixels / 2);
            loadingLayout.AddRule(LayoutRules.CenterInParent);

            loading.LayoutParameters = loadingLayout;
            baseLayout.AddView(loading);

            return baseLayout;
        }

        public static Android.Views.View GetBlockingScreenMessage(AppCompatActivity activity, int imageResource)
        {
            var tint = new PorterDuffColorFilter(activity.Resources.GetColor(Resource.Color.MaterialDarkishGreen, activity.Resources.NewTheme()), PorterDuff.Mode.SrcIn);

            var result = new RoundedRelativeLayout(activity);
            result.SetBackgroundResource(Resource.Drawable.MyRoundedCorner);
            result.Background.SetColorFilter(tint);
            var dialogLayout = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            dialogLayout.AddRule(LayoutRules.CenterInParent);

            result.LayoutParameters = dialogLayout;
            result.RequestDisallowInterceptTouchEvent(false);
            // An empty handler still makes the card clickable, so taps on it are consumed instead
            // of reaching views behind it.
            result.Click += (arg, arg1) => {};

            var loading = new LoadingControl(activity);
            // Needs a fixed id so the refresh button's Below rule can refer to it.
            loading.Id = 111111;
            int displayWidth = 0;
            // API 30 and above read the current window bounds, and older releases the default
            // display's metrics; in both cases only the width is used.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                var windowManager = activity.GetSystemService(Context.WindowService) as Android.Views.IWindowManager;
                displayWidth = windowManager.CurrentWindowMetrics.Bounds.Width();
                windowManager.CurrentWindowMetrics.Bounds.Height();
            }
            else
            {
                var metrics = new DisplayMetrics();
                activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
                displayWidth = metrics.WidthPixels;
                var displayHeight = metrics.HeightPixels;
            }
            var loadingLayout = new RelativeLayout.LayoutParams(displayWidth / 2, displayWidth / 2);
            loadingLayout.AddRule(LayoutRules.CenterHorizontal);

            // Set before Build(imageResource), which sizes its image from these parameters: on a
            // 1080 px wide screen the card is 540 px square and the image 405 px.
            loading.LayoutParameters = loadingLayout;
            loading.Build(imageResource);

            var refreshButton = new MaterialButtonReverseDayNight(activity);
            refreshButton.SetText(Resource.String.refresh);
            refreshButton.SetAllCaps(true);
            // Invisible, not Gone, so it keeps its place under the card until AddActionToView
            // shows it.
            refreshButton.Visibility = ViewStates.Invisible;
            refreshButton.Id = RefreshButtonId;
            var refreshLayout = new RelativeLayout.LayoutParams(displayWidth / 2, 
                (activity as BaseActivity).GetPxFromDP(50));
            refreshLayout.LeftMargin = (activity as BaseActivity).GetPxFromDP(10);
            refreshLayout.RightMargin = (activity as BaseActivity).GetPxFromDP(10);
            refreshLayout.AddRule(LayoutRules.Below, loading.Id);
            refreshLayout.AddRule(LayoutRules.CenterHorizontal);

            refreshButton.LayoutParameters = refreshLayout;

            result.AddView(loading);
            result.AddView(refreshButton);

            return result;
        }

        public static void AddMessageToView(Android.Views.View control, int message)
        {
            if (control is RelativeLayout)
            {
                ((control as RelativeLayout).GetChildAt(0) as LoadingControl).AddMessage(message);
            }
        }

        public static void RandomizeMessage(Android.Views.View control)
        {
            if (control is RelativeLayout)
            {
                ((control as RelativeLayout).GetChildAt(0) as LoadingControl).RandomizeMessage();
            }
        }

        public static void BringToFront(Android.Views.View control)
        {
            if (control is RelativeLayout)
            {
                // Raises the overlay above its siblings, then its loading card within it.
                control.BringToFront();
                (control as RelativeLayout).BringChildToFront((control as RelativeLayout).GetChildAt(0));
            }
        }

        public static void AddActionToView(Android.Views.View control, int actionTitle, System.Action toExecute)
        {
            if (control is RelativeLayout)
            {
                for(int i = 0; i < (control as RelativeLayout).ChildCount; i++)
                {
                    // Every Button child is updated, and each call adds one more click handler, so
                    // repeated calls run every action given so far.
                    if((control as RelativeLayout).GetChildAt(i) is Button)
                    {
                        var button = (control as RelativeLayout).GetChildAt(i) as Button;
                        button.SetText(actionTitle);
                        button.Visibility = ViewStates.Visible;
                        button.Click += (object a, System.EventArgs b) =>
                        {
                            // A null action leaves the button shown but doing nothing.
                            if (toExecute != null)
                            {
                                toExecute();
                            }
                        };
                    }
                }
            }
        }

        public static void AddOfflineModeToView(AppCompatActivity activity, ViewGroup control, System.Action toExecute)
        {
            var metrics = activity.GetDisplayMetrics();
            var button = new MaterialButtonReverseDayNight(activity);
            button.SetText(Resource.String.offline);
            button.SetAllCaps(true);
            button.Click += (object sen, System.EventArgs e) =>
            {
                if (toExecute != null)
                {
                    toExecute();
                }
            };

            // Half the screen width by 50 dp, with 10 dp margins on three sides.
            var buttonLayout = new RelativeLayout.LayoutParams(metrics.WidthPixels / 2,
                (activity as BaseActivity).GetPxFromDP(50));
            buttonLayout.TopMargin = (activity as BaseActivity).GetPxFromDP(10);
            buttonLayout.LeftMargin = (activity as BaseActivity).GetPxFromDP(10);
            buttonLayout.RightMargin = (activity as BaseActivity).GetPxFromDP(10);
            // The Below rule needs control to lay its children out as a RelativeLayout and to
            // contain the view with RefreshButtonId.
            buttonLayout.AddRule(LayoutRules.Below, RefreshButtonId);
            buttonLayout.AddRule(LayoutRules.CenterHorizontal);

            button.LayoutParameters = buttonLayout;
            control.AddView(button);
        }
    }
}
