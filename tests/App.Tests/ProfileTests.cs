/*
 * Drives the profile tab of the landing menu through the Device, Menu and AppPhone helpers, one
 * test per feature. The features are the user's own promo code, redeeming codes and their error
 * messages, saving the name and photo, the bookmark and plan buttons, the listening calendar, the
 * survey chart, organization membership, log-out and deletion. Each test signs in an account named
 * for it and often seeds server data through a portal before opening the tab. Checks that wait on
 * the app poll through AppPhone.Until with a limit and a failure label, and portal calls block
 * through AppPhone.Within until their callback answers.
 */
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using AndroidX.AppCompat.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;
using Microcharts.Droid;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.Org;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.Charts;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The profile tab and organizations (issue 13), each on a user of its own.</summary>
public class ProfileTests
{
    /// <summary>
    /// Opens the profile tab through Menu.Open, passing the id of the view to expect there. That is
    /// the name field unless a test needs another, as the chart test does with its charts
    /// container.
    /// </summary>
    static LandingMenuActivity Profile(int shows = R.Id.profileName) => Menu.Open(R.Id.navProfile, shows);

    /// <summary>
    /// The dialog Menu.Shown finds; AlertMessage and Answer both go through it.
    /// </summary>
    static Android.App.Dialog Alert() => Menu.Shown<Android.App.Dialog>();

    /// <summary>
    /// Reads the standard message text view (Android.Resource.Id.Message) inside the alert's view.
    /// </summary>
    static string AlertMessage() => Menu.Text(Device.ViewOf(Alert()), Android.Resource.Id.Message);

    /// <summary>
    /// Taps one of the alert's standard buttons; the tests pass Button1, the positive button.
    /// </summary>
    static void Answer(int button) => Menu.Tap(Alert(), button);

    /// <summary>
    /// Types into the view found by id, which must be an EditText or the cast throws.
    /// </summary>
    static void Type(Android.App.Activity screen, int field, string text) => Device.TypeText((EditText)Menu.Find(screen, field), text);

    /// <summary>
    /// Polls until an activity of type T is on top, with 20 as the limit and T's name as the label.
    /// Each poll taps again only while screen itself is still on top, so a tap the screen did not
    /// act on is repeated and no tap lands on the screen that opened.
    /// </summary>
    static void TapUntil<T>(Android.App.Activity screen, int button) =>
        AppPhone.Until(() => { if (Device.TopActivity == screen) screen.FindViewById(button).PerformClick(); return Device.TopActivity is T; }, 20, typeof(T).Name);

    /// <summary>The sign-in screen alone, settled, without a session.</summary>
    static bool SignInScreen => Device.TopActivity is AuthenticateActivity a && Device.BackStack.Count == 1 && !AppPhone.Loading(a) && string.IsNullOrEmpty(AppPhone.Pref(PreferencesHelper.LoginToken));

    /// <summary>
    /// Signs in the member, which leaves that account as the session, then saves its connection to
    /// organization 71 and blocks until the success callback; AppPhone.Fails turns a failure into a
    /// failed wait. MemberLeavesTheOrganizationAndTheProfileHidesIt relies on this and opens the
    /// profile of the account that joined.
    /// </summary>
    static void Join(string member) => AppPhone.Within<bool>(done => OrganizationPortal.SaveOrganizationConnection(() => done.SetResult(true),
        new OrganizationConnection { OrganizationId = 71, UserId = Menu.SignIn(member).Id }, null, AppPhone.Fails(done)));

    [Fact]
    public void OwnCodeIsShownAndCopied()
    {
        var user = Menu.SignIn("profile-code");
        var profile = Profile();
        // The own code is "MF" followed by the user's id, so for id 57 the field must read MF57.
        // The poll's label reports the text actually shown.
        AppPhone.Until(() => Menu.Text(profile, R.Id.promoCodeText) == "MF" + user.Id, 10, "the code, not " + Menu.Text(profile, R.Id.promoCodeText));

        Menu.Tap(profile, R.Id.btnCopyCode);

        // Copying puts exactly the shown code on the clipboard and raises a snackbar saying the
        // code was copied; the snackbar is found by walking its views for a TextView with that
        // text.
        Assert.Equal("MF" + user.Id, Device.Clipboard);
        Assert.Contains(Device.Snackbars, s => Menu.All(s.View).OfType<TextView>().Any(t => t.Text == "Промокод скопійовано"));
    }

    [Fact]
    public void UnusableCodesGetTheirMessages()
    {
        var user = Menu.SignIn("profile-wrong-code");
        // Redeems this code for the user through the portal beforehand, so in the loop below the
        // app meets it as already used.
        AppPhone.Within<CodeRedeemResult>(done => CodesPortal.PutCode("ANDRII-FRIEND", done.SetResult, null, AppPhone.Fails(done)));
        var profile = Profile();
        AppPhone.Until(() => Menu.Text(profile, R.Id.promoCodeText) == "MF" + user.Id, 10, "the own code");

        // Three codes, three alert texts: an unknown code, the user's own code and the code
        // redeemed above.
        foreach (var (code, message) in new[] { ("NOSUCHCODE", "Промокод не знайдений"), ("MF" + user.Id, "Ви не можете використати власний промокод"), ("ANDRII-FRIEND", "Промокод уже використаний") })
        {
            Type(profile, R.Id.promoCodeInput, code);
            Menu.Tap(profile, R.Id.btnRedeemCode);
            Assert.Equal(message, AlertMessage());
            // Closes the alert with the positive button before the next code is typed.
            Answer(Android.Resource.Id.Button1);
        }
    }

    [Fact]
    public void RedeemedCodeSaysSoAndSignsInAgain()
    {
        Menu.SignIn("profile-redeem");
        var profile = Profile();
        Type(profile, R.Id.promoCodeInput, "OLENA2024");

        // For this fresh account the code is not yet used, so the alert is expected to report it
        // as activated, naming it.
        Menu.Tap(profile, R.Id.btnRedeemCode);

        Assert.Equal("Промокод OLENA2024 активовано", AlertMessage());
        Answer(Android.Resource.Id.Button1);
        // After the alert is confirmed, the profile leaves the back stack as sign-in starts over.
        // The new sign-in ends on the chat, which gets the longer limit of 60.
        AppPhone.Until(() => !Device.BackStack.Contains(profile), 10, "the sign-in to start again");
        AppPhone.Until(() => Device.TopActivity is mindfullness.src.Activity.Chat.ChatActivity, 60, "the chat after the new sign-in");
    }

    [Fact]
    public void NewNameIsSaved()
    {
        var user = Menu.SignIn("profile-name");
        var profile = Profile();
        Type(profile, R.Id.profileName, "Оксана");

        Menu.Tap(profile, R.Id.btnSaveProfile);

        // The name is checked twice: locally, by polling LocalUser on the main thread, and on the
        // server, by fetching the user through its Exid.
        AppPhone.Until(() => Device.RunOnMain(() => LocalUser.Get(Device.Application).Name) == "Оксана", 10, "the saved name");
        Assert.Equal("Оксана", AppPhone.Within<User>(done => UserPortal.GetUser(user.Exid, done.SetResult, null, AppPhone.Fails(done))).Name);
    }

    [Fact]
    public void PickedPhotoIsShrunkUploadedAndShown()
    {
        Menu.SignIn("profile-photo");
        var profile = Profile();
        // Returns the bitmap of the single ImageView inside the profile image view, or null while
        // its drawable is not a BitmapDrawable. Single throws if that view holds no ImageView or
        // more than one.
        Android.Graphics.Bitmap Shows(Android.App.Activity screen) => Device.RunOnMain(() =>
            (Menu.All(screen.FindViewById(R.Id.profileImage)).OfType<ImageView>().Single().Drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap);

        // Picking a photo shows it at once, before anything is saved.
        Menu.Tap(profile, R.Id.btnChangePhoto);
        Assert.NotNull(Shows(profile));
        Menu.Tap(profile, R.Id.btnSaveProfile);

        // After saving, the local user's AuthorPick becomes a URL in the users/ folder of the
        // server's CDN container; the poll waits for that upload.
        AppPhone.Until(() => Device.RunOnMain(() => LocalUser.Get(Device.Application).AuthorPick)?.StartsWith(Mindfullness.Server.Cdn.ContainerUrl + "users/") == true, 20, "the uploaded photo");
        // Downloads and decodes the uploaded file itself, so the checks apply to what the server
        // stores: 1024 by 1024 pixels, as a .png.
        var uploaded = Android.Graphics.BitmapFactory.DecodeStream(new MemoryStream(new HttpClient().GetByteArrayAsync(Device.RunOnMain(() => LocalUser.Get(Device.Application).AuthorPick)).Result));
        Assert.Equal((1024, 1024), (uploaded.Width, uploaded.Height));
        Assert.EndsWith(".png", Device.RunOnMain(() => LocalUser.Get(Device.Application).AuthorPick));
        // A freshly opened profile tab shows the uploaded photo, recognized by its 1024-pixel
        // width.
        var again = Profile();
        AppPhone.Until(() => Shows(again)?.Width == 1024, 10, "the photo on the profile");
    }

    [Fact]
    public void ButtonsOpenTheBookmarksAndOfferAFreeUserThePlans()
    {
        var user = Menu.SignIn("profile-buttons");
        // Seeds one bookmark, media 102, so the bookmarks screen has exactly one title to show.
        AppPhone.Within<string>(done => App.Helpers.Portals.v2.BookMarksPortal.AddBookMark(done.SetResult, null, new Bookmarks { MediaId = 102, UserId = user.Id }, AppPhone.Fails(done)));
        var profile = Profile();

        Menu.Tap(profile, R.Id.btnBookmarks);
        Assert.Equal(new[] { "Спокій перед сном" }, Menu.Titles(Menu.Top<BookmarkActivity>(), R.Id.bookmarksList));
        // Closes the bookmarks screen so the profile is on top again for the next taps.
        Device.RunOnMain(Device.TopActivity.Finish);
        // For this free account both the offline and the subscription buttons open a
        // SubscriptionDialog, which is dismissed each time; afterwards the profile is still the
        // top screen.
        foreach (var button in new[] { R.Id.btnOffline, R.Id.btnSubscription })
        {
            Menu.Tap(profile, button);
            Device.RunOnMain(Menu.Shown<SubscriptionDialog>().Dismiss);
        }
        Assert.Same(profile, Device.TopActivity);
    }

    [Fact]
    public void CalendarMarksTheListenedDayWhoseListOpensTheCourse()
    {
        var user = Menu.SignIn("profile-calendar");
        // Records two listened media, 106 and 201, which the test expects on today's calendar
        // cell.
        foreach (var media in new long[] { 106, 201 })
            AppPhone.Within<string>(done => MeditationPortal.AddWatch(done.SetResult, null, new WatchedMedia { MediaId = media, UserId = user.Id }));
        var profile = Profile();
        var day = DateTime.Now.Day.ToString();
        // Today's cell is the TextView whose text is the day of the month. It counts as marked
        // when its parent holds a view of exactly type ImageView, since the GetType() comparison
        // excludes subclasses.
        AppPhone.Until(() => Device.RunOnMain(() => Menu.All(profile.FindViewById(R.Id.profileCalendar)).OfType<TextView>().Any(t => t.Text == day && Menu.All((View)t.Parent).Any(v => v.GetType() == typeof(ImageView)))), 10, "the marked day");

        // Tapping the view around the day number opens that day's list.
        Menu.Tap(Device.RunOnMain(() => (View)Menu.All(profile.FindViewById(R.Id.profileCalendar)).OfType<TextView>().First(t => t.Text == day).Parent));

        var list = Menu.Shown<MeditationListDialog>();
        // Collects the card titles from their txv_card_duration views; they are sorted before
        // comparing, so the list's order does not matter.
        var items = Device.RunOnMain(() => Menu.All(list.FindViewById(R.Id.ncycler)).Where(v => v.Id == R.Id.txv_card_duration).Select(v => ((TextView)v).Text).ToList());
        Assert.Equal(new[] { "Вдячність", "Основи медитації: Увага до дихання" }, items.OrderBy(t => t));
        // Taps the click area inside the card whose text starts with the course name, and expects
        // that course's detail screen.
        Menu.Tap(Device.RunOnMain(() => (View)Menu.All(list.FindViewById(R.Id.ncycler)).OfType<TextView>().First(t => t.Text.StartsWith("Основи")).Parent).FindViewById(R.Id.lin_card_clickarea));
        AppPhone.Until(() => Device.TopActivity is TrainingDetailsActivity t && Menu.Text(t, R.Id.trainingName) == "Основи медитації", 20, "the course");
    }

    [Fact]
    public void SurveyPassesShowAsARadarChart()
    {
        Menu.SignIn("profile-charts");
        // Two passes of survey 61, each answering questions 1, 3 and 5.
        foreach (var answers in new[] { new Dictionary<int, int> { [1] = 2, [3] = 1, [5] = 3 }, new Dictionary<int, int> { [1] = 1, [3] = 1, [5] = 2 } })
            AppPhone.Within<App.Helpers.Objects.Survey.SurveyResult>(done => SurveyPortal.Process(done.SetResult, null, answers, 61, AppPhone.Fails(done)));

        var profile = Profile(R.Id.profileChartsContainer);

        AppPhone.Until(() => Device.RunOnMain(() => Menu.All(profile.FindViewById(R.Id.profileChartsContainer)).OfType<ChartView>().Any()), 10, "the chart");
        var chart = Assert.IsType<CustomRadarChart>(Device.RunOnMain(() => Menu.All(profile.FindViewById(R.Id.profileChartsContainer)).OfType<ChartView>().Single().Chart));
        // The expected 6 entries are the three labels once for each of the two passes, and the
        // expected maximum of 3 equals the largest answer given.
        Assert.Equal((6, 3f), (chart.Entries.Count(), chart.MaxValue));
        // The distinct labels, sorted, are the three expected areas: sleep, stress and anxiety.
        Assert.Equal(new[] { "Сон", "Стрес", "Тривога" }, chart.Entries.Select(e => e.Label).Distinct().OrderBy(l => l));
    }

    [Fact]
    public void OwnerGrantsAndTakesBackSubscriptionsWhileSeatsLast()
    {
        // Two members join organization 71 before the owner signs in, so the group screen lists
        // them.
        Join("org-member-a");
        Join("org-member-b");
        Menu.SignIn("108411053128786464832"); // the owner, olena@example.com as the Google stand-in signs her in
        var profile = Profile();
        // Counts the members under the key true in the server's answer that inherit benefits; it
        // reads the server, not the screen.
        int Granted() => AppPhone.Within<Dictionary<bool, List<OrganizationMember>>>(done => OrganizationPortal.GetOrganizationMembers(done.SetResult, null, 71))[true].Count(m => m.InheritBenefits);

        TapUntil<GroupMembersActivity>(profile, R.Id.btnMyGroup);

        var group = Menu.Top<GroupMembersActivity>();
        int Members() => ((ViewGroup)Menu.Find(group, R.Id.users_holder)).ChildCount;
        // Waits until the counter reads 1 of 2 available subscriptions and at least three rows are
        // shown.
        AppPhone.Until(() => Menu.Text(group, R.Id.availableSubscriptions) == "Доступні підписки 1/2" && Members() >= 3, 10, "the members");
        // Gets the switch of a row counted from the list's end: 2 is the next-to-last row and 1
        // the last, so with 3 rows that is child 1 or child 2.
        SwitchCompat Switch(int fromEnd) => Device.RunOnMain(() => Menu.Child(group, R.Id.users_holder, Members() - fromEnd).FindViewById<SwitchCompat>(R.Id.switch_country));
        // Granting the next-to-last member takes the second seat: the counter becomes 2/2 and the
        // server counts two.
        Device.Check(Switch(2), true);
        AppPhone.Until(() => Menu.Text(group, R.Id.availableSubscriptions) == "Доступні підписки 2/2", 10, "the grant");
        Assert.Equal(2, Granted());
        // Rows bound again (as a list scrolls back to them) keep the lock and, later, its release.
        void Rebind() => Device.RunOnMain(() => ((AndroidX.RecyclerView.Widget.RecyclerView)Menu.Find(group, R.Id.users_holder)).GetAdapter().NotifyDataSetChanged());
        Rebind();
        // With no seats left, the last row's switch stays disabled after the rows are bound again.
        Assert.False(Device.RunOnMain(() => Switch(1).Enabled));
        // Taking the grant back frees a seat, and after rebinding the last row's switch is enabled
        // again.
        Device.Check(Switch(2), false);
        AppPhone.Until(() => Menu.Text(group, R.Id.availableSubscriptions) == "Доступні підписки 1/2", 10, "the take back");
        Assert.Equal(1, Granted());
        Rebind();
        Assert.True(Device.RunOnMain(() => Switch(1).Enabled));
        // The owner's path leaves no MyGroupActivity on the back stack.
        Assert.DoesNotContain(Device.BackStack, a => a is MyGroupActivity);
    }

    [Fact]
    public void MemberLeavesTheOrganizationAndTheProfileHidesIt()
    {
        Join("org-leaver");
        var profile = Profile();
        // A plain member's group button opens the join screen, whose leave button becomes visible
        // once the membership is shown.
        TapUntil<JoinOrganizationActivity>(profile, R.Id.btnMyGroup);
        var join = Menu.Top<JoinOrganizationActivity>();
        AppPhone.Until(() => Menu.Find(join, R.Id.btnLeaveOrganization).Visibility == ViewStates.Visible, 10, "the leave button");
        Assert.Equal("Команда Світло", Menu.Text(join, R.Id.organizationName));

        Menu.Tap(join, R.Id.btnLeaveOrganization);
        // Leaving swaps the leave button for the join button.
        AppPhone.Until(() => Menu.Find(join, R.Id.btnJoinOrganization).Visibility == ViewStates.Visible, 10, "the join button");
        Device.RunOnMain(join.OnBackPressed);

        // Back on the profile, the organization section is hidden, and the server then returns
        // null for this account's connection.
        AppPhone.Until(() => Menu.Find(profile, R.Id.profileOrganizationContainer).Visibility == ViewStates.Gone, 10, "the organization to go");
        Assert.Null(AppPhone.Within<Organization>(done => OrganizationPortal.GetOrganizationByConnection(done.SetResult, null, AppPhone.Fails(done))));
    }

    [Fact]
    public void LogOutReturnsToTheSignInScreen()
    {
        Menu.SignIn("profile-logout");
        var profile = Profile();

        Menu.Tap(profile, R.Id.btnLogout);
        // The log-out alert shows the profile_logout_message text. Confirming it must end on a
        // settled sign-in screen with no stored login token.
        Assert.Equal(AppPhone.Text(R.String.profile_logout_message), AlertMessage());
        Answer(Android.Resource.Id.Button1);

        AppPhone.Until(() => SignInScreen, 20, "the sign-in screen");
    }

    [Fact]
    public void DeletedProfileIsGoneAndTheAppReturnsToSignIn()
    {
        var user = Menu.SignIn("profile-delete");
        var profile = Profile();

        Menu.Tap(profile, R.Id.btnDeleteProfile);
        Assert.Equal(AppPhone.Text(R.String.profile_delete_message), AlertMessage());
        Answer(Android.Resource.Id.Button1);

        AppPhone.Until(() => SignInScreen, 20, "the sign-in screen");
        // Signing the same account in again yields a different user id, so the deleted user is not
        // reused.
        Assert.NotEqual(user.Id, Menu.SignIn("profile-delete").Id);
    }
}
