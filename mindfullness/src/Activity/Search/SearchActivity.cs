/*
 * Runs each search as two separate requests. The portal's results become cards in the endless
 * list, and the mood matches fill the horizontal menu below it. A search starts from the header,
 * or from the extra when the screen opens. ShowResults builds the adapter once the portal answers,
 * choosing the premium variant for eligible users. Open is handed to each card as its action and
 * routes a tapped id by its type id. A server error shows a snackbar and leaves the list as it
 * was.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Header;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Permissions;
using SearchPortal = App.Helpers.Portals.v2.SearchPortal;

namespace mindfullness.src.Activity.Search
{
    /// <summary>
    /// Search (extra "searchPhrase" searches at once): the results of the phrase as cards, each
    /// opening its own screen (media, topic or course), and below them the media that match the
    /// phrase as a mood.
    /// </summary>
    [Android.App.Activity(Label = "SearchActivity")]
    public class SearchActivity : DalvetraMenuActivity
    {
        protected EndlessList Results => FindViewById<EndlessList>(Resource.Id.searchResults);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.search_layout);
            Initialize();
            // The list is set up here, before any search can call back into RefreshData.
            Results.Init(this, true);
            var header = FindViewById<SearchHeader>(Resource.Id.include1010);
            // Subscribed before the extra's search, so searches from the header and the one at
            // start both go through Search.
            header.SearchRequested += Search;
            var phrase = Intent.GetStringExtra("searchPhrase");
            // A missing, empty or blank extra leaves the screen empty until the user searches.
            // Otherwise the header shows the phrase as given and the search uses it trimmed, so "
            // calm " is searched as "calm".
            if (!string.IsNullOrWhiteSpace(phrase))
            {
                header.Phrase = phrase;
                Search(phrase.Trim());
            }
        }

        protected void Search(string phrase)
        {
            // A null answer is treated as an empty list, so ShowResults can count and sort it and
            // the empty label shows.
            SearchPortal.Search(phrase, this, results => RunOnUiThreadSafe(() => ShowResults(results ?? new List<SearchAllResult>())),
                (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this)));
            var suggestions = FindViewById<HorizontalScrollMenu>(Resource.Id.searchSuggestions);
            // The container is hidden for each new search and made visible again only by
            // SearchAndPopulate's completion callback.
            FindViewById<View>(Resource.Id.searchSuggestionsContainer).Visibility = ViewStates.Gone;
            suggestions.Visibility = ViewStates.Visible;
            SearchAndPopulate.Search(phrase, this, suggestions, () => FindViewById<View>(Resource.Id.searchSuggestionsContainer).Visibility = ViewStates.Visible);
        }

        protected void ShowResults(List<SearchAllResult> results)
        {
            var premium = ActivityPicker.ElidgebleForPremium(this);
            // Without premium the open items come first; the portal's order stays within each group.
            if (!premium)
                results = results.OrderBy(r => r.Premium).ToList();
            // The empty label follows the number of portal results, checked after the reordering
            // and before they become menu items.
            FindViewById<TextView>(Resource.Id.searchEmpty).Visibility = results.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            var items = MenueItem.FromSearchResultsForRecomendationScreen(results, this, Open);
            // Premium users get cards that show premium items as open. Everyone else gets cards
            // where tapping a premium item opens the plan dialog.
            var adapter = premium ? new PremiumDetailsCardAdapter(items, this) : new DetailsCardAdapter(items, this);
            Results.RefreshData(adapter, items.Count);
        }

        /// <summary>
        /// Topics open the topic screen, courses the course screen, the rest the media screen.
        /// </summary>
        protected void Open(long id, int typeId)
        {
            // The type id is checked against two enums: the media type for topics, and the object
            // type for courses. Anything else goes to the media screen with both the id and the
            // type id.
            if (typeId == (int)App.Helpers.Enums.MediaTypeEnum.Topic)
                Navigation.GoTo(this, typeof(Topic.TopicDetailsActivity), new Dictionary<string, string> { { "id", id.ToString() } });
            else if (typeId == (int)App.Helpers.Constants.ObjectType.Training)
                Navigation.GoTo(this, ActivityPicker.TrainingDetailsPicker(this), new Dictionary<string, string> { { "trainingid", id.ToString() } });
            else
                Navigation.GoTo(this, ActivityPicker.MeditationDetails(this), new Dictionary<string, string> { { "id", id.ToString() }, { "typeid", typeId.ToString() } });
        }
    }
}
