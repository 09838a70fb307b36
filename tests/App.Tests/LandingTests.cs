/*
 * Tests the main menu's home and topics tabs, search, and the demographics question against the
 * local server. Menu holds the helpers these tests use: it signs in a fresh account after
 * finishing every open screen, registers a purchase and saves it as the app's subscription, opens
 * the menu on a tab, finds and taps views by id or card title, and waits for a screen or dialog.
 * Lookups run on the main thread through Device.RunOnMain. Waits poll through AppPhone.Until, so a
 * slow answer fails with a named timeout. xUnit disposes each LandingTests instance after its
 * test, which clears test purchases and signs out.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.UserDemographics;
using App.Helpers.Portals;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Activity.Search;
using mindfullness.src.Activity.Topic;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Controls.DemographicsDataCollector;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Shared by the tests of issues 7, 11 and 13: a signed-in user of its own, the main menu,
/// views by id or text, and a purchase of the test's own.</summary>
static class Menu
{
    /// <summary>A signed-in user of its own (AppPhone.SignIn), with no screen of an earlier test left
    /// to resume (a sign-in screen would restore its own session).</summary>
    public static User SignIn(string account)
    {
        // WaitIdle lets the finishes complete before the new session is written.
        Device.RunOnMain(() => { foreach (var screen in Device.BackStack) screen.Finish(); });
        Device.WaitIdle();
        // Each account gets the name "Тест" and publicSex 0. The LoggedInUser returned is handed
        // back as a User.
        return AppPhone.SignIn(account, "Тест", 0);
    }

    /// <summary>A purchase made by the test's own call, registered with the server and kept as the app keeps it.</summary>
    public static void Buy(string product)
    {
        var bought = Billing.AddTestPurchase(product);
        // SkuType is 2 only for svitlopremium and 1 for any other product. Result blocks with no
        // timeout until the server answers.
        var info = App.Helpers.Portals.v2.SubscriptionPortal.SaveAsync(new SubscriptionInfo { PurchaseToken = bought.PurchaseToken, OrderId = bought.OrderId, SubscriptionDetails = product, SkuType = product == "svitlopremium" ? 2 : 1, PurchasedDate = bought.PurchaseTime }).Result;
        // The server's answer, not the local purchase, is what gets saved under the subscription
        // key.
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, PreferencesHelper.SubscriptionInfo, JsonConvert.SerializeObject(info)));
    }

    /// <summary>The main menu on a tab, once the view with the id shows.</summary>
    public static LandingMenuActivity Open(int tab, int shows)
    {
        // Find returns null until the tab's view exists. Then null?.Visibility is not Visible, so
        // the wait continues.
        var menu = Assert.IsType<LandingMenuActivity>(Device.Launch(typeof(LandingMenuActivity)));
        Tap(menu, tab);
        AppPhone.Until(() => Find(menu, shows)?.Visibility == ViewStates.Visible, 20, "the tab's content");
        return menu;
    }


    /// <summary>
    /// WaitIdle lets any screen opened or changed by the click settle before the next step.
    /// </summary>
    public static void Tap(View view)
    {
        Device.RunOnMain(() => view.PerformClick());
        Device.WaitIdle();
    }

    /// <summary>The view with the id in the activity, dialog or view.</summary>
    public static View Find(Java.Lang.Object window, int id) => Device.RunOnMain(() => (window as View ?? Device.ViewOf(window)).FindViewById(id));

    public static void Tap(Java.Lang.Object window, int id) => Tap(Find(window, id));

    /// <summary>
    /// Yields the view and then its descendants depth-first, in child order. The enumeration is
    /// lazy, so callers finish it inside RunOnMain (ToArray, Count, First).
    /// </summary>
    public static IEnumerable<View> All(View view) =>
        new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : Enumerable.Empty<View>());

    /// <summary>
    /// The cast throws if the list's view is not a ViewGroup.
    /// </summary>
    public static View Child(Activity screen, int list, int n) => Device.RunOnMain(() => ((ViewGroup)Find(screen, list)).GetChildAt(n));

    /// <summary>The card titles of a list, once it has at least count of them.</summary>
    public static string[] Titles(Activity screen, int list, int count = 1)
    {
        // Titles are the texts of views with the card-title id, in tree order. Read runs twice:
        // once in the wait, and again for the returned array.
        string[] Read() => Device.RunOnMain(() => All(screen.FindViewById(list)).Where(v => v.Id == R.Id.txv_card_duration).Select(v => ((TextView)v).Text).ToArray());
        AppPhone.Until(() => Read().Length >= count, 20, "the cards");
        return Read();
    }

    /// <summary>A tap on the card of the list with that title (on its part with the id).</summary>
    public static void TapCard(Activity screen, int list, string title, int part = R.Id.lin_card_clickarea) =>
        Tap(Device.RunOnMain(() => (View)All(screen.FindViewById(list)).OfType<TextView>().First(t => t.Id == R.Id.txv_card_duration && t.Text == title).Parent), part);

    /// <summary>
    /// Returns null when the view is missing or is not a TextView.
    /// </summary>
    public static string Text(Java.Lang.Object window, int id) => (Find(window, id) as TextView)?.Text;

    /// <summary>The dialog of that type shown over the top screen.</summary>
    public static T Shown<T>(int seconds = 10) where T : Dialog
    {
        // Only showing dialogs whose Context is the current top activity count. LastOrDefault
        // takes the most recently created one.
        T Find() => Device.Dialogs.OfType<T>().LastOrDefault(d => d.IsShowing && d.Context == Device.TopActivity);
        AppPhone.Until(() => Find() != null, seconds, typeof(T).Name);
        return Find();
    }

    /// <summary>
    /// The cast after the wait uses a fresh read of TopActivity, which could differ if another
    /// screen opened in between.
    /// </summary>
    public static T Top<T>(int seconds = 10) where T : Activity
    {
        AppPhone.Until(() => Device.TopActivity is T, seconds, typeof(T).Name);
        return (T)Device.TopActivity;
    }
}

/// <summary>The main menu (issue 7): home, topics, search.</summary>
public class LandingTests : IDisposable
{
    /// <summary>A test's purchase is not left to the next test.</summary>
    public void Dispose()
    {
        Billing.ClearTestPurchases();
        AppPhone.SignOut();
    }

    [Fact]
    public void HomeShowsTheServersContentAndATileSearchesItsPhrase()
    {
        Menu.SignIn("landing-home");
        var home = Menu.Open(R.Id.navHome, R.Id.trainingCheckContainer);

        // The tile texts must match exactly, in this order.
        AppPhone.Until(() => Device.RunOnMain(() => Menu.All(home.FindViewById(R.Id.pinners)).Where(v => v.Id == R.Id.pin_text).Select(v => ((TextView)v).Text).SequenceEqual(new[] { "сон", "стрес", "енергія", "фокус" })), 10, "the tiles");
        // Titles waits for at least six trending cards, and the assertion then requires exactly
        // six.
        Assert.Equal(6, Menu.Titles(home, R.Id.trendingMenu, 6).Length);
        Assert.Equal(new[] { "Стійкість до стресу", "Глибокий сон", "Основи медитації" }, Menu.Titles(home, R.Id.cources, 3));
        AppPhone.Until(() => Menu.Text(home, R.Id.coursesTotal) == "Завершено 0 медитацій", 10, "the stats");
        // The tuple compares both labels in one assertion.
        Assert.Equal(("Час практики: 0 хвилин", "Днів поспіль: 0"), (Menu.Text(home, R.Id.duration), Menu.Text(home, R.Id.streak)));
        Assert.Equal(1, Device.RunOnMain(() => Menu.All(home.FindViewById(R.Id.feature)).Count(v => v.Id == R.Id.promo_image)));

        // Tapping the first tile must open search with that tile's phrase in the header field.
        Menu.Tap(Menu.Child(home, R.Id.pinners, 0));

        var search = Menu.Top<SearchActivity>();
        Assert.Equal("сон", Menu.Text(search, R.Id.header_search_input));
        Assert.Contains("Спокій перед сном", Menu.Titles(search, R.Id.searchResults));
    }

    [Fact]
    public void HomeCardsOpenTheMeditationAndTheCourseAndThePromoTellsItsMessage()
    {
        Menu.SignIn("landing-cards");
        var home = Menu.Open(R.Id.navHome, R.Id.trainingCheckContainer);
        // Waiting for the course cards ensures home has loaded before the taps.
        Menu.Titles(home, R.Id.cources, 3);

        Menu.TapCard(home, R.Id.trendingMenu, "Вдячність");
        AppPhone.Until(() => Device.TopActivity is SoundActivity s && Menu.Text(s, R.Id.meditationName) == "Вдячність", 20, "the meditation");
        // The method group reads TopActivity on the test thread. Finish then runs on the main
        // thread, returning to home before the next card.
        Device.RunOnMain(Device.TopActivity.Finish);
        Menu.TapCard(home, R.Id.cources, "Основи медитації");
        AppPhone.Until(() => Device.TopActivity is TrainingDetailsActivity t && Menu.Text(t, R.Id.trainingName) == "Основи медитації", 20, "the course");
        Device.RunOnMain(Device.TopActivity.Finish);
        Menu.Tap(home, R.Id.promo_image);

        AppPhone.Until(() => Device.Snackbars.Any(s => Menu.All(s.View).OfType<TextView>().Any(t => t.Text == "Дякуємо! Ми нагадаємо про курс «Глибокий сон»")), 10, "the promo's message");
    }

    [Fact]
    public void PullToRefreshReloadsTheStats()
    {
        var user = Menu.SignIn("landing-pull");
        var home = Menu.Open(R.Id.navHome, R.Id.userStatsContainer);
        AppPhone.Until(() => Menu.Text(home, R.Id.coursesTotal) == "Завершено 0 медитацій", 10, "the stats");
        // One watch is recorded directly on the server, so the shown stats stay at zero until the
        // refresh.
        AppPhone.Within<string>(done => MeditationPortal.AddWatch(done.SetResult, null, new WatchedMedia { MediaId = 101, UserId = user.Id }));
        var tiles = (RecyclerView)Menu.Find(home, R.Id.pinners);
        // The adapter is kept so the later wait can require a new adapter instance after the
        // refresh.
        var shown = Device.RunOnMain(tiles.GetAdapter);

        Device.PullToRefresh((SwipeRefreshLayout)Menu.Find(home, R.Id.pullToRefresh));

        AppPhone.Until(() => Menu.Text(home, R.Id.coursesTotal) == "Завершено 1 медитацію", 20, "the new stats");
        AppPhone.Until(() => !((SwipeRefreshLayout)Menu.Find(home, R.Id.pullToRefresh)).Refreshing, 10, "the refresh to end");
        AppPhone.Until(() => Device.RunOnMain(tiles.GetAdapter) != shown, 10, "the tiles again");
        // The reload must leave exactly one item decoration on the tiles list, not add another.
        Assert.Equal(1, Device.RunOnMain(() => tiles.ItemDecorationCount));
    }

    [Fact]
    public void SavedMoodShowsItsSuggestionsForFourHours()
    {
        Menu.SignIn("landing-mood");
        // Save stores a mood whose SavedAt is hoursAgo hours before now.
        void Save(double hoursAgo) => Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "recomendations",
            JsonConvert.SerializeObject(new MoodResponse { Mood = "Тривога", Emotions = "хвилювання", SavedAt = DateTime.Now.AddHours(-hoursAgo) })));

        // One hour old is inside four hours, so the mood container must show cards.
        Save(1);
        var home = Menu.Open(R.Id.navHome, R.Id.emoji_status_container);
        Assert.NotEmpty(Menu.Titles(home, R.Id.emoji_status_menu));

        // Five hours old is past the limit: the container must not show, and the stored mood must
        // be empty or gone.
        Save(5);
        home = Menu.Open(R.Id.navHome, R.Id.trainingCheckContainer);
        Assert.NotEqual(ViewStates.Visible, Menu.Find(home, R.Id.emoji_status_container).Visibility);
        Assert.True(string.IsNullOrEmpty(AppPhone.Pref("recomendations")));
    }

    [Fact]
    public void DailyBackgroundIsPickedForTheThemeAndKeptForTheDay()
    {
        Menu.SignIn("landing-background");
        // Removing both keys forces a fresh background pick.
        Device.RunOnMain(() => { PreferencesHelper.RemoveValue(Device.Application, "currentbackground"); PreferencesHelper.RemoveValue(Device.Application, "bgobjects"); });
        var home = Menu.Open(R.Id.navHome, R.Id.trainingCheckContainer);

        // The wait needs both the saved choice and a bitmap as the root background.
        AppPhone.Until(() => !string.IsNullOrEmpty(AppPhone.Pref("currentbackground")) && home.RootView.Background is Android.Graphics.Drawables.BitmapDrawable, 20, "the background");
        var picked = JsonConvert.DeserializeObject<mindfullness.src.Helpers.AnxilaryObjects.ActiveBackground>(AppPhone.Pref("currentbackground"));
        Assert.True(File.Exists(picked.Image));
        // The image path must contain the folder name that matches IsNightTheme.
        Assert.Contains(picked.IsNightTheme ? "bg-night" : "bg-day", picked.Image);
        // A second screen must also get a bitmap background while the saved image stays the same.
        // The cast gives access to RootView.
        var next = (App.Background.Work.Views.Base.LogicActivity)Device.Launch(typeof(SearchActivity));
        Assert.IsType<Android.Graphics.Drawables.BitmapDrawable>(Device.RunOnMain(() => next.RootView.Background));
        Assert.Equal(picked.Image, JsonConvert.DeserializeObject<mindfullness.src.Helpers.AnxilaryObjects.ActiveBackground>(AppPhone.Pref("currentbackground")).Image);
    }

    [Fact]
    public void DemographicsAnswerIsSavedAndNotAskedAgain()
    {
        Menu.SignIn("landing-demographics");
        var home = Menu.Open(R.Id.navHome, R.Id.landingDemographics);
        var ages = (Spinner)Menu.Find(home, R.Id.test3);
        // The age spinner must offer ten entries.
        Assert.Equal(10, Device.RunOnMain(() => ages.Adapter.Count));

        Device.SelectItem(ages, 2);
        Menu.Tap(home, R.Id.test4);

        AppPhone.Until(() => Menu.Find(home, R.Id.landingDemographics).Visibility == ViewStates.Gone, 10, "the question to go");
        // After the answer, the server's next demographics request must carry the type "-1".
        Assert.Equal("-1", AppPhone.Within<UserDemRequest>(done => DemographicsDataPortal.GetDemoRequest(done.SetResult, null, AppPhone.Fails(done))).TypeOfRequest);
    }

    [Fact]
    public void AgeGroupIsSavedAsItsBirthYears()
    {
        var user = Menu.SignIn("landing-ages");
        // A real request from the server is used to build the control outside the menu.
        var request = AppPhone.Within<UserDemRequest>(done => DemographicsDataPortal.GetDemoRequest(done.SetResult, null, AppPhone.Fails(done)));
        // The launched screen only hosts the control built below.
        var screen = Device.Launch(typeof(BookmarkActivity));
        UserDemographics answer = null;
        var control = Device.RunOnMain(() => new DemographicsDataCollectionControl(screen));
        Device.RunOnMain(() => control.Build(request, a => answer = a));

        Device.SelectItem((Spinner)Menu.Find(control, R.Id.test3), 2);
        Menu.Tap(control, R.Id.test4);

        // Item 2 is expected to be ages 25 to 29. In year Y that gives AgeGroupStart Y−29 and
        // AgeGroupEnd Y−25.
        Assert.Equal((user.Id, DateTime.Now.Year - 29, DateTime.Now.Year - 25), (answer.UserId, answer.AgeGroupStart, answer.AgeGroupEnd));
    }

    [Fact]
    public void TopicShowsItsMediaAfterTheAdRowAndAPremiumOneOffersThePlans()
    {
        Menu.SignIn("landing-topics");
        var shelf = Menu.Open(R.Id.navTopics, R.Id.shelfList);
        Assert.Equal(new[] { "Сон", "Стрес", "Енергія", "Фокус" }, Menu.Titles(shelf, R.Id.shelfList, 4));

        Menu.TapCard(shelf, R.Id.shelfList, "Стрес");

        var topic = Menu.Top<TopicDetailsActivity>();
        Assert.Equal(new[] { "Глибоке дихання", "Спокій перед сном", "Сканування тіла" }, Menu.Titles(topic, R.Id.topicMedia, 3));
        // The first row of the topic's list must begin with an AdView, ahead of the media cards.
        Assert.IsType<Android.Gms.Ads.AdView>(Device.RunOnMain(() => ((ViewGroup)Menu.Child(topic, R.Id.topicMedia, 0)).GetChildAt(0)));
        Menu.TapCard(topic, R.Id.topicMedia, "Сканування тіла");
        Menu.Shown<SubscriptionDialog>();
        // The plans appear over the topic, and no other screen opens.
        Assert.Same(topic, Device.TopActivity);
    }

    [Fact]
    public void PremiumUserOpensAPremiumItemAndSeesNoAds()
    {
        Menu.SignIn("landing-premium");
        // The purchase is saved before the topic is launched, so the screen reads a premium
        // subscription.
        Menu.Buy("svitlopremium");
        var topic = Assert.IsType<TopicDetailsActivity>(Device.Launch(typeof(TopicDetailsActivity), new Dictionary<string, string> { ["id"] = "42" }));

        Assert.Equal("Глибоке дихання", Menu.Titles(topic, R.Id.topicMedia, 3)[0]);
        // For a premium user, the first row is already a media card with a title, with no ad ahead
        // of it.
        Assert.NotNull(Device.RunOnMain(() => Menu.Child(topic, R.Id.topicMedia, 0).FindViewById(R.Id.txv_card_duration)));
        Menu.TapCard(topic, R.Id.topicMedia, "Сканування тіла");

        AppPhone.Until(() => Device.TopActivity is SoundPlusActivity s && Menu.Text(s, R.Id.meditationName) == "Сканування тіла", 20, "the meditation");
    }

    [Fact]
    public void SearchTypedInTheHeaderListsItsMatches()
    {
        Menu.SignIn("landing-search");
        var search = Assert.IsType<SearchActivity>(Device.Launch(typeof(SearchActivity)));

        Device.TypeText((EditText)Menu.Find(search, R.Id.header_search_input), "дихання");
        Menu.Tap(search, R.Id.header_search_button);

        // Take(2) checks only the first two results; more may follow.
        Assert.Equal(new[] { "Глибоке дихання", "Основи медитації" }, Menu.Titles(search, R.Id.searchResults, 2).Take(2));

        // A second search on the same screen keeps one offset between the suggestions.
        Menu.Titles(search, R.Id.searchSuggestions);
        Device.TypeText((EditText)Menu.Find(search, R.Id.header_search_input), "сон");
        Menu.Tap(search, R.Id.header_search_button);
        // The wait polls until the first suggestion changes to the second search's match.
        AppPhone.Until(() => Menu.Titles(search, R.Id.searchSuggestions)[0] == "Спокій перед сном", 10, "the second search's suggestions");
        // Exactly one item decoration must remain on the suggestions list after the second search.
        Assert.Equal(1, Device.RunOnMain(() => ((RecyclerView)Menu.Find(search, R.Id.searchSuggestions)).ItemDecorationCount));
    }
}
