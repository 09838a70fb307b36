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
        Device.RunOnMain(() => Device.Online = true);
        Billing.ClearTestPurchases();
        AppPhone.SignOut();
    }

    static void Connected(bool online)
    {
        Device.RunOnMain(() => Device.Online = online);
        Device.WaitIdle();
    }

    static View Card(DalvetraBaseActivity screen) => Device.RunOnMain(() => screen.FindViewById(DalvetraBaseActivity.NoInternetId));

    static void Press(DalvetraBaseActivity screen, int label) => Menu.Tap(Device.RunOnMain(() => Menu.All(Card(screen)).OfType<Button>().First(b => b.Text == AppPhone.Text(label))));

    [Fact]
    public void NoInternetCardStaysUntilOnlineAndOffersThePlusUserTheCopies()
    {
        Menu.SignIn("offline-card");
        Menu.Buy("svitlobase");
        var screen = (DalvetraBaseActivity)Device.Launch(typeof(BookmarkActivity));

        Connected(false);
        var texts = Device.RunOnMain(() => Menu.All(Card(screen)).OfType<TextView>().Select(t => t.Text).ToList());
        Assert.Equal(new[] { AppPhone.Text(R.String.PleaseEstablishInternetMessage), AppPhone.Text(R.String.retryLabel), AppPhone.Text(R.String.offline) }, texts);
        Press(screen, R.String.retryLabel);
        Assert.NotNull(Card(screen));
        Connected(true);
        Assert.Null(Card(screen));

        Connected(false);
        Press(screen, R.String.offline);
        Menu.Top<OfflineListActivity>();
    }

    [Fact]
    public void KeptCopyIsListedPlaysOfflineAsServedAndIsDeleted()
    {
        var user = Menu.SignIn("offline-copy");
        Menu.Buy("svitlobase");
        var meditation = AppPhone.Within<Meditation>(done => MeditationPortal.Details(done.SetResult, null, 21));
        var file = FilePathsCollection.MeditationCacheFolder(meditation.CdnMediaUrl, user.Id);
        var details = Assert.IsType<SoundPlusActivity>(Device.Launch(typeof(SoundPlusActivity), new Dictionary<string, string> { ["id"] = "21", ["typeid"] = "1" }));
        AppPhone.Until(() => Menu.Find(details, R.Id.Download) != null, 20, "the player");
        Menu.Tap(details, R.Id.Download);
        var download = Menu.Shown<AddMeditationOfflineDialog>();
        Menu.Tap(download, R.Id.btnDownload);
        AppPhone.Until(() => Menu.Text(Device.ViewOf(download), R.Id.promtText) == AppPhone.Text(R.String.offline_saved), 20, "the saved copy");
        Device.RunOnMain(download.Dismiss);
        var list = Assert.IsType<OfflineListActivity>(Device.Launch(typeof(OfflineListActivity)));
        Assert.Equal(new[] { "Ранкове пробудження" }, Menu.Titles(list, R.Id.offlineList));

        Connected(false);
        Menu.TapCard(list, R.Id.offlineList, "Ранкове пробудження", R.Id.card_image);
        AppPhone.Until(() => MediaPlaybackServicePicker.IsPlaying && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMeduaIsOffline == true, 10, "the copy to play");
        var key = Device.RunOnMain(() => LocalUser.Get(Device.Application));
        using (var copy = AesCryptoStreamHandler.CreateCryptoStreamAESRead(size => AesCryptoStreamHandler.GenerateKey(key, file, size), File.OpenRead(file)))
        using (var decrypted = new MemoryStream())
        {
            copy.CopyTo(decrypted);
            Assert.Equal(new HttpClient().GetByteArrayAsync(meditation.CdnMediaUrl).Result, decrypted.ToArray());
        }
        Device.RunOnMain(() => PlayerFacade.StopPlayBack(Device.Application));
        Connected(true);

        Menu.Tap(Device.RunOnMain(() => Menu.All(Menu.Child(list, R.Id.offlineList, 0)).OfType<ImageButton>().Last()));
        var confirm = Menu.Shown<ConfirmDeleteDialog>();
        Assert.Equal("Видалити «Ранкове пробудження»?", Menu.Text(Device.ViewOf(confirm), R.Id.obj_title));
        Menu.Tap(confirm, R.Id.delete_button);

        AppPhone.Until(() => Menu.Find(list, R.Id.offlineEmpty).Visibility == ViewStates.Visible, 10, "the empty list");
        Assert.Empty(AppPhone.Within<List<OfflineMedia>>(done => OfflineMediaPortal.GetList(done.SetResult, null, user.Id)));
        Assert.False(File.Exists(file));
    }
}
