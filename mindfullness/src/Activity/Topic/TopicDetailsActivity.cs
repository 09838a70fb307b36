/*
 * Loads one topic by the id extra and shows its name and description. It then searches for the
 * topic's key words joined by spaces and keeps only meditations and practices. ShowTopic starts
 * that search only after it has filled the header. ShowMedia chooses one of three adapters:
 * premium, ad (only when there is at least one card) or plain. Both network callbacks return to
 * the UI thread through RunOnUiThreadSafe before they touch views.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Header;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Permissions;
using SearchPortal = App.Helpers.Portals.v2.SearchPortal;

namespace mindfullness.src.Activity.Topic
{
    /// <summary>
    /// A topic (extra "id"): its name and description, and the meditations and practices that
    /// share its key words as cards; users who see ads get the ad row first.
    /// </summary>
    [Android.App.Activity(Label = "TopicDetailsActivity")]
    public class TopicDetailsActivity : DalvetraMenuActivity
    {
        protected EndlessList List => FindViewById<EndlessList>(Resource.Id.topicMedia);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.topic_details);
            Initialize();
            List.Init(this, true);
            // A missing or non-numeric extra leaves id at 0, and that id is still sent to the
            // portal.
            long.TryParse(Intent.GetStringExtra("id"), out var id);
            TopicPortal.Details(topic => RunOnUiThreadSafe(() => ShowTopic(topic)), this, id);
        }

        protected void ShowTopic(App.Helpers.Objects.Topic topic)
        {
            // A null topic stops here, so the description stays empty and no search is made.
            if (topic == null)
            {
                SnackBarMessages.ShowMessage(this, Resources.GetString(Resource.String.cantfindmedia));
                return;
            }
            FindViewById<TextHeader>(Resource.Id.include1010).Title = topic.Name;
            FindViewById<TextView>(Resource.Id.topicDescription).Text = topic.Description;
            // Null key words search an empty phrase. For example, ["sleep", "rest"] becomes "sleep
            // rest".
            SearchPortal.Search(string.Join(" ", topic.KeyWords ?? new string[0]), this,
                results => RunOnUiThreadSafe(() => ShowMedia(results ?? new List<SearchAllResult>())),
                (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this)));
        }

        protected void ShowMedia(List<SearchAllResult> results)
        {
            // Other entity types in the results, such as topics or courses, are dropped before any
            // card is built.
            var media = results.Where(r => r.EntityType == (int)App.Helpers.Constants.ObjectType.Meditation || r.EntityType == (int)App.Helpers.Constants.ObjectType.Practice).ToList();
            FindViewById<TextView>(Resource.Id.topicEmpty).Visibility = media.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            // Cards open the media screen that ActivityPicker chooses, and this screen's type is
            // handed along with them.
            var items = MenueItem.FromSearchResults(media, this, ActivityPicker.MeditationDetails, GetType());
            DetailsCardAdapter adapter;
            if (ActivityPicker.ElidgebleForPremium(this))
                adapter = new PremiumDetailsCardAdapter(items, this);
            else if (ActivityPicker.ElidgebleForAd(this) && items.Count > 0)
                adapter = new AdDetailsCardAdapter(items, this) { AdView = BannerAd() };
            else
                adapter = new DetailsCardAdapter(items, this);
            // The count comes from the chosen adapter rather than from items, so it matches
            // whatever that adapter reports.
            List.RefreshData(adapter, adapter.ItemCount);
        }

        protected View BannerAd()
        {
            // A new banner is made on each call, with its unit id read from resources. Its load
            // request is sent before the view reaches the adapter.
            var ad = new Android.Gms.Ads.AdView(this) { AdUnitId = Resources.GetString(Resource.String.topic_banner_ad_unit), AdSize = Android.Gms.Ads.AdSize.Banner };
            ad.LoadAd(new Android.Gms.Ads.AdRequest.Builder().Build());
            return ad;
        }
    }
}
