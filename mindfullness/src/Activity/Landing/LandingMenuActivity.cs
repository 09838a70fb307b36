using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Controls.DemographicsDataCollector;
using mindfullness.src.Fragments.Landing;
using mindfullness.src.Helpers;

namespace mindfullness.src.Activity.Landing
{
    /// <summary>
    /// The main menu: the five tabs (home, topics, courses, recommendations, profile) switched by
    /// the bottom row of buttons, the mini player in the slim header, and the demographics question
    /// while the server asks for one.
    /// </summary>
    [Android.App.Activity(Label = "LandingMenuActivity")]
    public class LandingMenuActivity : DalvetraMenuActivity
    {
        private static readonly int[] Tabs = { Resource.Id.navHome, Resource.Id.navTopics, Resource.Id.navCourses, Resource.Id.navRecommendations, Resource.Id.navProfile };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.landing_menu);
            Initialize();
            foreach (var tab in Tabs)
                FindViewById<Button>(tab).Click += (sender, e) => ShowTab(((View)sender).Id);
            ShowTab(Resource.Id.navHome);
            AskDemographics();
            FollowSavedLink();
        }

        /// <summary>
        /// A link that opened the app (kept by DeepLinkNavigationHelper.SaveDeepUrl until signed in)
        /// is followed once.
        /// </summary>
        protected void FollowSavedLink()
        {
            var link = PreferencesHelper.GetValue(this, PreferencesHelper.DeepLinkId);
            if (string.IsNullOrWhiteSpace(link))
                return;
            PreferencesHelper.RemoveValue(this, PreferencesHelper.DeepLinkId);
            DeepLinkNavigationHelper.NavigateToLink(link, this);
        }

        /// <summary>
        /// Puts a new fragment of the tab into the container and marks its button.
        /// </summary>
        protected void ShowTab(int tab)
        {
            AndroidX.Fragment.App.Fragment fragment = tab switch
            {
                Resource.Id.navTopics => new ShelfFragment(),
                Resource.Id.navCourses => new TrainingsFragment(),
                Resource.Id.navRecommendations => new RecomendationsFragment(),
                Resource.Id.navProfile => new ProfileFragment(),
                _ => new MainLandingFragment()
            };
            foreach (var t in Tabs)
                FindViewById<Button>(t).Selected = t == tab;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.landingFragmentContainer, fragment).Commit();
        }

        protected void AskDemographics()
        {
            DemographicsDataPortal.GetDemoRequest(request => RunOnUiThreadSafe(() =>
            {
                // "-1" is the server's answer that nothing is asked.
                if (request == null || request.TypeOfRequest == "-1" || request.RequestData == null || request.RequestData.Count == 0)
                    return;
                var control = FindViewById<DemographicsDataCollectionControl>(Resource.Id.landingDemographics);
                control.Build(request, answer => DemographicsDataPortal.PutDemoRequest(answer,
                    result => RunOnUiThreadSafe(() => control.Visibility = ViewStates.Gone), this,
                    (code, message) => RunOnUiThreadSafe(() => HandleBaseError(new System.Exception("PutDemoRequest " + code), Resources.GetString(Resource.String.m_data_fetch_failure)))));
                control.Visibility = ViewStates.Visible;
            }), this, (code, message) => { });
        }
    }
}
