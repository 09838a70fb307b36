/*
 * Offline tests for an account that has bought the Plus product: the no-internet card, keeping,
 * listing, deleting and playing encrypted copies, and a download started without network.
 * Connectivity is switched through Device.Online; xUnit builds a new instance for each test and
 * calls Dispose afterwards, which restores the network, clears the test purchases and signs out.
 * The Menu helpers handle sign-in, purchases, taps and list reads.
 */
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Helper;
using App.Helpers.Helper.Crypto;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Activity.Offilne;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Offline copies (issue 11) for a Plus user: the purchase is the test's own.</summary>
public class OfflineTests : IDisposable
{
    public void Dispose()
    {
        // Online first, so a failing test does not leave the next one offline.
        Device.RunOnMain(() => Device.Online = true);
        Billing.ClearTestPurchases();
        AppPhone.SignOut();
    }

    /// <summary>
    /// Sets the network state on the main thread and waits for the app to react to it.
    /// </summary>
    static void Connected(bool online)
    {
        Device.RunOnMain(() => Device.Online = online);
        Device.WaitIdle();
    }

    /// <summary>
    /// Null while the card is not shown, which the tests use to tell whether it is up.
    /// </summary>
    static View Card(DalvetraBaseActivity screen) => Device.RunOnMain(() => screen.FindViewById(DalvetraBaseActivity.NoInternetId));

    /// <summary>
    /// Taps the card's button whose text equals the given string resource.
    /// </summary>
    static void Press(DalvetraBaseActivity screen, int label) => Menu.Tap(Device.RunOnMain(() => Menu.All(Card(screen)).OfType<Button>().First(b => b.Text == AppPhone.Text(label))));

    [Fact]
    public void NoInternetCardStaysUntilOnlineAndOffersThePlusUserTheCopies()
    {
        Menu.SignIn("offline-card");
        Menu.Buy("svitlobase");
        var screen = (DalvetraBaseActivity)Device.Launch(typeof(BookmarkActivity));

        Connected(false);
        var texts = Device.RunOnMain(() => Menu.All(Card(screen)).OfType<TextView>().Select(t => t.Text).ToList());
        // Offline, the card holds exactly the message, retry and offline labels in this order.
        Assert.Equal(new[] { AppPhone.Text(R.String.PleaseEstablishInternetMessage), AppPhone.Text(R.String.retryLabel), AppPhone.Text(R.String.offline) }, texts);
        // Retry while still offline keeps the card; going online removes it.
        Press(screen, R.String.retryLabel);
        Assert.NotNull(Card(screen));
        Connected(true);
        Assert.Null(Card(screen));

        Connected(false);
        // Offline again, the offline button opens the list of copies.
        Press(screen, R.String.offline);
        Menu.Top<OfflineListActivity>();
    }

    static SoundPlusActivity Details(string id)
    {
        var details = Assert.IsType<SoundPlusActivity>(Device.Launch(typeof(SoundPlusActivity), new Dictionary<string, string> { ["id"] = id, ["typeid"] = "1" }));
        // Waits up to 20 seconds for the Download view, which appears with the player.
        AppPhone.Until(() => Menu.Find(details, R.Id.Download) != null, 20, "the player");
        return details;
    }

    static AddMeditationOfflineDialog Download(SoundPlusActivity details)
    {
        Menu.Tap(details, R.Id.Download);
        var download = Menu.Shown<AddMeditationOfflineDialog>();
        Menu.Tap(download, R.Id.btnDownload);
        return download;
    }

    /// <summary>
    /// True once the prompt has changed to the offline_saved text.
    /// </summary>
    static bool Saved(AddMeditationOfflineDialog download) => Menu.Text(Device.ViewOf(download), R.Id.promtText) == AppPhone.Text(R.String.offline_saved);

    [Fact]
    public void KeptCopiesAreListedInTheirOrderOnePlaysOfflineAsServedTheOtherIsDeleted()
    {
        var user = Menu.SignIn("offline-copy");
        Menu.Buy("svitlobase");
        // Media 106 is marked kept straight on the server, and item 21's served bytes are fetched
        // for comparison later.
        AppPhone.Within<long>(done => OfflineMediaPortal.Save(done.SetResult, new OfflineMedia { MediaId = 106, UserId = user.Id }, null, AppPhone.Fails(done)));
        var meditation = AppPhone.Within<Meditation>(done => MeditationPortal.Details(done.SetResult, null, 21));
        var served = new HttpClient().GetByteArrayAsync(meditation.CdnMediaUrl).Result;
        var file = FilePathsCollection.MeditationCacheFolder(meditation.CdnMediaUrl, user.Id);
        var download = Download(Details("21"));
        AppPhone.Until(() => Saved(download), 20, "the saved copy");
        Device.RunOnMain(download.Dismiss);
        var list = Assert.IsType<OfflineListActivity>(Device.Launch(typeof(OfflineListActivity)));
        // The list shows both copies, the one saved through the portal first.
        Assert.Equal(new[] { "Вдячність", "Ранкове пробудження" }, Menu.Titles(list, R.Id.offlineList));

        // The delete button is the last ImageButton in the first row; the confirm dialog names
        // that item.
        Menu.Tap(Device.RunOnMain(() => Menu.All(Menu.Child(list, R.Id.offlineList, 0)).OfType<ImageButton>().Last()));
        var confirm = Menu.Shown<ConfirmDeleteDialog>();
        Assert.Equal("Видалити «Вдячність»?", Menu.Text(Device.ViewOf(confirm), R.Id.obj_title));
        Menu.Tap(confirm, R.Id.delete_button);
        AppPhone.Until(() => Menu.Titles(list, R.Id.offlineList).SequenceEqual(new[] { "Ранкове пробудження" }), 10, "the list without it");
        // On the server only media 101 remains for the user.
        Assert.Equal(101, Assert.Single(AppPhone.Within<List<OfflineMedia>>(done => OfflineMediaPortal.GetList(done.SetResult, null, user.Id))).MediaId);

        Connected(false);
        // Offline, tapping the remaining copy's image plays it from the local file.
        Menu.TapCard(list, R.Id.offlineList, "Ранкове пробудження", R.Id.card_image);
        AppPhone.Until(() => MediaPlaybackServicePicker.IsPlaying && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMeduaIsOffline == true, 10, "the copy to play");
        var key = Device.RunOnMain(() => LocalUser.Get(Device.Application));
        // The copy is decrypted with a key generated from the local user, the file path and the
        // size, and must equal the served bytes.
        using (var copy = AesCryptoStreamHandler.CreateCryptoStreamAESRead(size => AesCryptoStreamHandler.GenerateKey(key, file, size), File.OpenRead(file)))
        using (var decrypted = new MemoryStream())
        {
            copy.CopyTo(decrypted);
            Assert.Equal(served, decrypted.ToArray());
        }
        // Playback is stopped so it does not carry into the next test.
        Device.RunOnMain(() => PlayerFacade.StopPlayBack(Device.Application));
    }

    [Fact]
    public void DownloadStartedOfflineFailsUntilTheNetworkIsBack()
    {
        var user = Menu.SignIn("offline-wait");
        Menu.Buy("svitlobase");
        var meditation = AppPhone.Within<Meditation>(done => MeditationPortal.Details(done.SetResult, null, 22));
        var details = Details("22");
        // The network goes off after the screen has loaded, so the download starts offline.
        Connected(false);

        var download = Download(details);

        // After two seconds offline there is neither the saved prompt nor the file; once online,
        // the same dialog reports the copy within 20 seconds.
        Thread.Sleep(2000);
        Assert.False(Saved(download));
        Assert.False(File.Exists(FilePathsCollection.MeditationCacheFolder(meditation.CdnMediaUrl, user.Id)));
        Connected(true);
        AppPhone.Until(() => Saved(download), 20, "the copy once online");
    }
}
