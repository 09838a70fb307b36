using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using mindfullness.src.Permissions;

namespace mindfullness.src.Activity.Ads
{
    /// <summary>
    /// The full-screen ad a user without a subscription sees between screens, at most once per
    /// AdInterval (pref NextAdShowTime).
    /// </summary>
    public class InterstitialAdsHelper : InterstitialAdLoadCallback
    {
        /// <summary>Google's published test unit for interstitials.</summary>
        public const string UnitId = "ca-app-pub-3940256099942544/1033173712";

        public static readonly TimeSpan AdInterval = TimeSpan.FromMinutes(10);

        protected LogicActivity Activity { get; set; }

        static bool _initialized;

        public InterstitialAdsHelper(LogicActivity activity)
        {
            Activity = activity;
        }

        public void InitializeGoogleAds(LogicActivity activity)
        {
            Activity = activity;
            if (PreferencesHelper.GetLong(activity, PreferencesHelper.NextAdShowTime) > DateTime.UtcNow.Ticks)
                return;
            if (!_initialized)
                MobileAds.Initialize(activity);
            _initialized = true;
            InterstitialAd.Load(activity, UnitId, new AdRequest.Builder().Build(), this);
        }

        public override void OnAdLoaded(InterstitialAd interstitialAd)
        {
            if (Activity.IsDestroyed)
                return;
            PreferencesHelper.SaveLongValue(Activity, PreferencesHelper.NextAdShowTime, DateTime.UtcNow.Add(AdInterval).Ticks);
            interstitialAd.Show(Activity);
        }

    }

    /// <summary>
    /// Banner ads for users without a subscription.
    /// </summary>
    public class AdsHelper
    {
        /// <summary>Google's published test unit for banners.</summary>
        public const string BannerUnitId = "ca-app-pub-3940256099942544/6300978111";

        /// <summary>
        /// Puts the banner (a new one when none is given) at the bottom of the anchor view's
        /// parent and loads an ad into it.
        /// </summary>
        public void AttachAddToTheView<T>(Android.App.Activity activity, View banner, int anchorId) where T : View
        {
            if (!ActivityPicker.ElidgebleForAd(activity) || !(activity.FindViewById<T>(anchorId)?.Parent is ViewGroup parent))
                return;
            var ad = banner as AdView ?? new AdView(activity) { AdSize = AdSize.Banner, AdUnitId = BannerUnitId };
            var layout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.AddRule(LayoutRules.AlignParentBottom);
            parent.AddView(ad, layout);
            ad.LoadAd(new AdRequest.Builder().Build());
        }
    }
}
