/*
 * Tests of the meditation screen, each on its own account: the item's details and the author's
 * other items, caching and rewind, reopening from the notification, a four-star mark, and sharing.
 * Open waits until the play button exists and loading has ended, and the Signed helpers do
 * sign-in, view reads and taps. Server values are read through portal callbacks via
 * AppPhone.Within.
 */
using Android.Widget;
using AndroidStandIn;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Services;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The meditation screen (issue 8): what it shows, rewind and the cached copy, the notification's tap, sharing.</summary>
public class MeditationScreenTests
{
    /// <summary>
    /// Constrained to SoundActivity and its subclasses, so the plain and Plus screens open the same
    /// way.
    /// </summary>
    static T Open<T>(string id, string typeId) where T : SoundActivity
    {
        var screen = Assert.IsType<T>(Device.Launch(typeof(T), new Dictionary<string, string> { ["id"] = id, ["typeid"] = typeId }));
        AppPhone.Until(() => Device.RunOnMain(() => screen.FindViewById(R.Id.brnPlayPause)) != null && !AppPhone.Loading(screen), 20, "the media");
        return screen;
    }

    /// <summary>
    /// Texts of all TextViews under a view, in pre-order.
    /// </summary>
    static List<string> Texts(Android.Views.View view) => Device.RunOnMain(() => Signed.All(view).OfType<TextView>().Select(t => t.Text).ToList());

    [Fact]
    public void ScreenShowsTheItemAndTheAuthorsOtherItemsWhichOpenTheirOwn()
    {
        Signed.In("sound-shows");
        var screen = Open<SoundActivity>("21", "1");

        AppPhone.Until(() => Signed.Shown(screen, R.Id.authorItemsTitle), 10, "the author's items");
        Assert.Equal(("Ранкове пробудження", "Олена Коваль", "Коротка медитація для бадьорого початку дня"),
            (Signed.Text(screen, R.Id.meditationName), Signed.Text(screen, R.Id.authorName), Signed.Text(screen, R.Id.mediaDescription)));
        var others = Device.RunOnMain(() => screen.FindViewById<Android.Views.ViewGroup>(R.Id.authorItems));
        var titles = Texts(others);
        Assert.Contains("Глибоке дихання", titles);
        // The author's list leaves out the item already open.
        Assert.DoesNotContain("Ранкове пробудження", titles);
        // The card is the direct child whose subtree holds the title; tapping it opens that item,
        // seen in the top activity's id and typeid extras.
        var card = Device.RunOnMain(() => Enumerable.Range(0, others.ChildCount).Select(others.GetChildAt).First(c => Texts(c).Contains("Глибоке дихання")));
        Signed.Tap(card);
        Device.WaitIdle();
        Assert.Equal(("23", "2"), (Device.TopActivity.Intent.GetStringExtra("id"), Device.TopActivity.Intent.GetStringExtra("typeid")));
    }

    [Fact]
    public void PastThirtyPercentTheRecordingIsCachedEncryptedAndRewindGoesBack()
    {
        Signed.In("sound-cache");
        var user = Device.RunOnMain(() => LocalUser.Get(Device.Application));
        // The cache path is computed before opening, from item 22's CDN URL and the user id, so it
        // can be polled after playback.
        var file = App.Helpers.Helper.FilePathsCollection.MeditationCacheFolder(AppPhone.Within<Meditation>(done => MeditationPortal.Details(done.SetResult, null, 22)).CdnMediaUrl, user.Id);
        var screen = Open<SoundActivity>("22", "1");

        AppPhone.Tap(screen, R.Id.brnPlayPause);
        AppPhone.Until(() => Signed.Text(screen, R.Id.TimePlayed) == "0:04", 10, "four seconds played");
        // At four seconds, rewind-left brings the clock back to 0:00 or 0:01.
        AppPhone.Tap(screen, R.Id.ivRewindLeft);

        AppPhone.Until(() => Signed.Text(screen, R.Id.TimePlayed) is "0:00" or "0:01", 3, "the rewind");
        // The copy is written during playback and must not start with RIFF.
        AppPhone.Until(() => File.Exists(file), 10, "the cached copy");
        Assert.NotEqual("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
    }

    [Fact]
    public void NotificationTapReopensThePlayingMedia()
    {
        Signed.In("sound-reopen");
        // The landing menu is launched first, so back from the player returns to it while playback
        // continues.
        var menu = Device.Launch(typeof(LandingMenuActivity));
        var screen = Open<SoundActivity>("26", "1");
        AppPhone.Tap(screen, R.Id.brnPlayPause);
        AppPhone.Until(() => MediaPlaybackServicePicker.IsPlaying, 10, "playback");
        Device.RunOnMain(screen.OnBackPressed);
        Device.WaitIdle();
        Assert.Same(menu, Device.TopActivity);

        // Opening the notification without an action index reopens a SoundActivity for the same id
        // and type, whose clock shows the time already played.
        Device.OpenNotification(MediaServiceConstants.ServiceId);

        var reopened = Assert.IsAssignableFrom<SoundActivity>(Device.TopActivity);
        Assert.Equal(("26", "1"), (reopened.Intent.GetStringExtra("id"), reopened.Intent.GetStringExtra("typeid")));
        AppPhone.Until(() => Device.RunOnMain(() => reopened.FindViewById(R.Id.TimePlayed)) != null && Signed.Text(reopened, R.Id.TimePlayed) is "0:02" or "0:03" or "0:04", 10, "the elapsed time");
    }

    [Fact]
    public void FourStarsAreSentWithoutAReason()
    {
        Signed.In("sound-four");
        var screen = Open<SoundActivity>("22", "1");
        // ShowRating is private and called by reflection, so the dialog opens without playing the
        // item to its end.
        Device.RunOnMain(() => typeof(SoundActivity).GetMethod("ShowRating", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(screen, null));
        var rating = Device.Dialogs.OfType<RatingDialog>().Last(d => d.IsShowing);

        // Four stars: submit is visible with no reason, is disabled after the first tap, and the
        // mark reaches the server and the rating label.
        Device.RunOnMain(() => rating.FindViewById(R.Id.four).PerformClick());

        var submit = Device.RunOnMain(() => rating.FindViewById(R.Id.submit_mark));
        Assert.True(Device.RunOnMain(() => AppPhone.Visible(submit)));
        Device.RunOnMain(() => submit.PerformClick());
        Assert.False(Device.RunOnMain(() => submit.Enabled), "a second tap would send the mark again");
        AppPhone.Until(() => !rating.IsShowing, 5, "the rating to close");
        AppPhone.Until(() => AppPhone.Within<bool>(done => UserPortal.HasReactionbeenSet(102, done.SetResult)), 10, "the sent mark");
        AppPhone.Until(() => Signed.Text(screen, R.Id.mediaRating) == string.Format(AppPhone.Text(R.String.media_rating), 4), 10, "the new rating");
    }

    [Fact]
    public void ShareCopiesTheLinkOrSendsItWhichIsCountedAndOpensTheMeditation()
    {
        Signed.In("sound-share");
        // Share counter read from the server for media 106, while the screen opens item 26, parsed
        // from the returned string.
        long Shares() => long.Parse(AppPhone.Within<string>(done => MediaPortal.GetSharesCount(done.SetResult, 106, null)));
        var shares = Shares();
        var screen = Open<SoundPlusActivity>("26", "1");
        // Taps Share, waits for any showing dialog and clicks its button at the given index in
        // tree order.
        void Share(int item)
        {
            AppPhone.Tap(screen, R.Id.Share);
            AppPhone.Until(() => Device.Dialogs.Any(d => d.IsShowing), 10, "the share choices");
            var buttons = Device.RunOnMain(() => Signed.All(Device.ViewOf(Device.Dialogs.Last(d => d.IsShowing))).OfType<Button>().ToList());
            Device.RunOnMain(() => buttons[item].PerformClick());
            Device.WaitIdle();
        }

        // Button 0 copies the link to the clipboard; button 1 hands it to an outside intent whose
        // text adds a hashtag.
        Share(0);
        Share(1);

        Assert.Equal("https://dalvetra.app/media/MS4yNg==", Device.Clipboard);
        Assert.Equal("https://dalvetra.app/media/MS4yNg== #dalvetra", Device.OutsideIntents.Last().GetStringExtra(Android.Content.Intent.ExtraText));
        // The counter rises by exactly one across both choices.
        AppPhone.Until(() => Shares() == shares + 1, 10, "the counted share");
        // The copied link is opened as a view intent on AuthenticateActivity, which must lead to a
        // new SoundActivity for item 26 within 60 seconds.
        Device.RunOnMain(() => Device.Application.StartActivity(new Android.Content.Intent(Device.Application, typeof(AuthenticateActivity))
            .SetAction(Android.Content.Intent.ActionView).SetData(Android.Net.Uri.Parse(Device.Clipboard)).SetFlags(Android.Content.ActivityFlags.NewTask)));
        AppPhone.Until(() => Device.TopActivity is SoundActivity s && s != screen, 60, "the shared meditation");
        Assert.Equal("26", Device.TopActivity.Intent.GetStringExtra("id"));
    }
}
