/*
 * Runs the subscription flows end to end on the headless device. Every test signs in an account of
 * its own through the v2 authentication portal, and some first record a test purchase with
 * Billing.AddTestPurchase. A test then opens a plans dialog from the offline list or through
 * SubscriptionActivityPicker, taps a button, and checks three things: what ActivityPicker reports
 * as unlocked, what ContextPropertiesHelper stores and what the server answers. The helpers wait
 * up to 20 seconds on portal calls and run view and preference work through Device.RunOnMain.
 * Dispose waits for any setup screen to go, then resets purchases, the billing switch, the cached
 * product list, dialogs and the stored subscription.
 */
using Android.App;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Settings;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Offilne;
using mindfullness.src.Activity.Subscription;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using R = mindfullness.Resource;
using V2 = App.Helpers.Portals.v2;

namespace App.Tests;

/// <summary>Subscriptions (issue 14): the plans, a purchase, upgrade, downgrade and the restore at sign-in.
/// Google Play answers unpaid; only Billing.AddTestPurchase here makes a purchase.</summary>
public class SubscriptionTests : IDisposable
{
    /// <summary>
    /// The application context that every preference and eligibility helper below is given.
    /// </summary>
    static Android.Content.Context Phone => Device.Application;

    /// <summary>
    /// Starts the call and blocks up to 20000 ms on its task. A timeout fails the test with "no
    /// answer from the server" instead of hanging, and a faulted task throws out of the wait.
    /// </summary>
    static T Within<T>(Func<Task<T>> call)
    {
        var task = call();
        Assert.True(task.Wait(20000), "no answer from the server");
        return task.Result;
    }

    /// <summary>A signed-in user of its own, free on this phone.</summary>
    static void SignIn(string account)
    {
        var done = new TaskCompletionSource<string>();
        V2.AuthenticationPortal.Authenticate(Auth.SignInToken(account, account + "@device.test", "Subs"), "Google", done.SetResult, null);
        var reply = Within(() => done.Task);
        // The reply is the raw token JSON. It is saved as text and also parsed once, for the HTTP
        // conductor and for the user record.
        var jwt = JsonConvert.DeserializeObject<JWTToken>(reply);
        // All four steps touch app state, so they run together as one step on the main thread.
        Device.RunOnMain(() =>
        {
            AuthenticationHelper.SaveToken(reply, Phone);
            AuthenticationHelper.InitHttpConductor(jwt);
            AuthenticationTokenHelper.SaveUser(Phone, AuthenticationTokenHelper.GetUserFromToken(jwt, account));
            ContextPropertiesHelper.ClearSubscription(Phone);
        });
    }

    /// <summary>A user who bought the product earlier (with the test call), as the sign-in leaves them.</summary>
    static SubscriptionInfo Subscribed(string account, string product)
    {
        SignIn(account);
        // Records the purchase with Billing, then saves it to the server. SkuType is 2 only for
        // "svitlopremium" and 1 for any other product, and PurchasedDate takes the purchase time.
        var bought = Billing.AddTestPurchase(product);
        var info = Within(() => V2.SubscriptionPortal.SaveAsync(new SubscriptionInfo { PurchaseToken = bought.PurchaseToken, OrderId = bought.OrderId, SubscriptionDetails = product, SkuType = product == "svitlopremium" ? 2 : 1, PurchasedDate = bought.PurchaseTime }));
        // The server's answer, including its Id, is stored as JSON under the SubscriptionInfo
        // preference. The returned copy keeps that Id so the upgrade test can later try to delete
        // the old record by it.
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Phone, PreferencesHelper.SubscriptionInfo, JsonConvert.SerializeObject(info)));
        return info;
    }

    /// <summary>
    /// Launches a new OfflineListActivity each call and returns it as the host for dialogs.
    /// </summary>
    static Activity Host() => Device.Launch(typeof(OfflineListActivity));

    /// <summary>A free user's tap on the offline list's "not available" header.</summary>
    static void OfferFromTheOfflineList()
    {
        var host = Host();
        // header_button is looked up inside the offlineNotAvailableHeader view rather than on the
        // whole screen.
        Device.RunOnMain(() => host.FindViewById(R.Id.offlineNotAvailableHeader).FindViewById(R.Id.header_button).PerformClick());
    }

    static T Shown<T>() where T : Dialog
    {
        // Polls up to 15 for a showing dialog of type T and names the type in the failure. If
        // several are showing, Last picks the most recently added one.
        AppPhone.Until(() => Device.Dialogs.OfType<T>().Any(d => d.IsShowing), 15, typeof(T).Name);
        return Device.Dialogs.OfType<T>().Last(d => d.IsShowing);
    }

    static string Text(Dialog dialog, int id) => Device.RunOnMain(() => dialog.FindViewById<TextView>(id).Text);

    static void Tap(Dialog dialog, int id) => Device.RunOnMain(() => dialog.FindViewById(id).PerformClick());

    /// <summary>The sign-in that follows a purchase has ended (it stores the server's subscription on its way).</summary>
    static void SignedInAgain() => AppPhone.Until(() => Device.TopActivity is ApplicationSetupActivity or mindfullness.src.Activity.Chat.ChatActivity or mindfullness.src.Activity.Landing.LandingMenuActivity, 30, "the sign-in again");

    /// <summary>
    /// Read on the main thread: (false, false) means free, (true, false) means Plus only, and
    /// (true, true) means Premium, as the tests below expect.
    /// </summary>
    static (bool Plus, bool Premium) Unlocked => Device.RunOnMain(() => (ActivityPicker.ElidgebleForPlus(Phone), ActivityPicker.ElidgebleForPremium(Phone)));

    public void Dispose()
    {
        // A sign-in the test started goes on through the setup; it ends before the next test.
        AppPhone.Until(() => Device.TopActivity is not ApplicationSetupActivity, 60, "the setup to end");
        // These resets come only after the setup has ended, so a sign-in still running cannot
        // store a subscription after it has been cleared.
        Billing.ClearTestPurchases();
        Billing.Unavailable = false;
        // Without the stored product list, the next plans dialog has to ask billing for products
        // again.
        GlobalSettings.Instance.Store.Remove(GlobalSettings.ProductsList);
        // Dismisses every dialog the device tracks, then clears the stored subscription, both on
        // the main thread.
        Device.RunOnMain(() => { foreach (var d in Device.Dialogs) d.Dismiss(); ContextPropertiesHelper.ClearSubscription(Phone); });
    }

    [Fact]
    public void FreeUsersPlansShowBothPricesAndATapEndsUnpaid()
    {
        SignIn("subs-free");
        OfferFromTheOfflineList();

        var plans = Shown<SubscriptionDialog>();
        // Prices fill in after the dialog appears, so the test first waits for ₴199.00 on Premium.
        // Only then is the Plus label compared exactly.
        AppPhone.Until(() => Text(plans, R.Id.btnDalvetraPremium).Contains("₴199.00"), 10, "the prices");
        Assert.Equal("Підписатися за ₴99.00/місяць", Text(plans, R.Id.btnDalvetraPlus));
        // No test purchase exists, so this tap ends unpaid. The dialog closes, nothing unlocks,
        // the server holds nothing and no dialog is left showing.
        Tap(plans, R.Id.btnDalvetraPlus);
        AppPhone.Until(() => !plans.IsShowing, 10, "the cancelled purchase");
        Assert.Equal((false, false), Unlocked);
        // Get reports through its first callback; a null there means the server has no
        // subscription for this user.
        Assert.Null(Within(() => { var t = new TaskCompletionSource<SubscriptionInfo>(); V2.SubscriptionPortal.Get(t.SetResult, null, null); return t.Task; }));
        Assert.Empty(Device.Dialogs.Where(d => d.IsShowing));
    }

    [Fact]
    public void BoughtPlusIsSavedUnlocksPlusAndRestartsTheSession()
    {
        SignIn("subs-buyer");
        // The purchase is recorded before the tap, so tapping Plus finds a paid "svitlobase".
        var bought = Billing.AddTestPurchase("svitlobase");
        OfferFromTheOfflineList();
        var plans = Shown<SubscriptionDialog>();
        AppPhone.Until(() => Text(plans, R.Id.btnDalvetraPlus).Contains("₴"), 10, "the prices");

        Tap(plans, R.Id.btnDalvetraPlus);

        // Already while the success dialog shows, Plus is unlocked and the active subscription
        // carries the bought purchase token.
        var done = Shown<SubscriptionSuccessDialog>();
        Assert.Equal((true, false), Unlocked);
        Assert.Equal(bought.PurchaseToken, Device.RunOnMain(() => ContextPropertiesHelper.ActiveSubscription(Phone)).PurchaseToken);
        // Its button starts a new sign-in. After it, the offline list is gone from the back stack
        // and Plus is still unlocked.
        Tap(done, R.Id.button);
        SignedInAgain();
        Assert.DoesNotContain(Device.BackStack, a => a is OfflineListActivity);
        Assert.Equal((true, false), Unlocked);
    }

    [Fact]
    public void PurchaseOnThePhoneIsRestoredAtSignIn()
    {
        SignIn("subs-restore");
        var bought = Billing.AddTestPurchase("svitlopremium");

        // Only Billing knows the Premium purchase, since nothing was saved to the server.
        // Restarting the app makes the sign-in store it, so both tiers unlock and the OrderId
        // matches.
        AppPhone.Start();

        SignedInAgain();
        Assert.Equal((true, true), Unlocked);
        Assert.Equal(bought.OrderId, Device.RunOnMain(() => ContextPropertiesHelper.ActiveSubscription(Phone)).OrderId);
    }

    [Fact]
    public void PlusUserUpgradesToPremiumAndTheOldSubscriptionIsDeleted()
    {
        var plus = Subscribed("subs-upgrade", "svitlobase");
        Billing.AddTestPurchase("svitlopremium");
        var host = Host();
        // With a Plus subscription stored, GetDialog(2, host) shows UpgradeToPermium. With Premium
        // stored, as in the next test, it shows DegradeToPlus.
        Device.RunOnMain(() => SubscriptionActivityPicker.GetDialog(2, (App.Background.Work.Views.Base.LogicActivity)host));
        var upgrade = Shown<UpgradeToPermium>();
        AppPhone.Until(() => Text(upgrade, R.Id.btnDalvetraPremium).Contains("₴199.00"), 10, "the price");

        Tap(upgrade, R.Id.btnDalvetraPremium);

        Tap(Shown<SubscriptionSuccessDialog>(), R.Id.button);
        SignedInAgain();
        Assert.Equal((true, true), Unlocked);
        var gone = new TaskCompletionSource<System.Net.HttpStatusCode>();
        // Success is mapped to OK and failure passes its status code, so only a NotFound for the
        // old Plus Id passes. That shows the upgrade removed the old record.
        App.Helpers.Portals.SubscriptionPortal.Delete(_ => gone.SetResult(System.Net.HttpStatusCode.OK), null, plus.Id, (code, _) => gone.SetResult(code));
        Assert.Equal(System.Net.HttpStatusCode.NotFound, Within(() => gone.Task));
    }

    [Fact]
    public void PremiumUserMovesDownToPlus()
    {
        Subscribed("subs-downgrade", "svitlopremium");
        Billing.AddTestPurchase("svitlobase");
        var host = Host();
        Device.RunOnMain(() => SubscriptionActivityPicker.GetDialog(2, (App.Background.Work.Views.Base.LogicActivity)host));
        var degrade = Shown<DegradeToPlus>();
        AppPhone.Until(() => Text(degrade, R.Id.btnDalvetraPlus).Contains("₴99.00"), 10, "the price");

        Tap(degrade, R.Id.btnDalvetraPlus);

        // The downgrade ends in its own success dialog, with Plus unlocked and Premium no longer
        // unlocked.
        Shown<DowngradeSuccessDialog>();
        Assert.Equal((true, false), Unlocked);
    }

    [Fact]
    public void WithoutBillingThePlansSayItIsUnavailable()
    {
        SignIn("subs-nobilling");
        // Billing is switched off and the product list dropped, so the dialog must query billing
        // and get no answer.
        Billing.Unavailable = true;
        GlobalSettings.Instance.Store.Remove(GlobalSettings.ProductsList);
        // The expected notice is read from resources so it can be matched against any dialog's
        // text.
        var unavailable = AppPhone.Text(R.String.c_billing_unavailable_title);

        OfferFromTheOfflineList();

        // The notice's dialog type is not named, so every showing dialog's TextViews are searched
        // for the title. The plans dialog must not appear at all.
        AppPhone.Until(() => Device.Dialogs.Any(d => d.IsShowing && Device.RunOnMain(() => Texts(d)).Contains(unavailable)), 10, "the unavailable notice");
        Assert.DoesNotContain(Device.Dialogs, d => d is SubscriptionDialog && d.IsShowing);

        // Opened directly, SubscriptionActivity shows exactly one notice owned by itself and
        // disables both subscribe buttons.
        var screen = Assert.IsType<SubscriptionActivity>(Device.Launch(typeof(SubscriptionActivity)));
        AppPhone.Until(() => Device.Dialogs.Count(d => d.IsShowing && d.Context == screen) == 1, 10, "the screen's notice");
        Assert.Equal((false, false), Device.RunOnMain(() => (screen.FindViewById(R.Id.btnDalvetraPlusSubscribe).Enabled, screen.FindViewById(R.Id.btnDalvetraPremiumSubscribe).Enabled)));
    }

    /// <summary>
    /// Collects the text of every TextView under the dialog's root view.
    /// </summary>
    static List<string> Texts(Dialog d) => All(Device.ViewOf(d)).OfType<TextView>().Select(t => t.Text).ToList();

    /// <summary>
    /// Walks depth first, yielding each view before its children.
    /// </summary>
    static IEnumerable<Android.Views.View> All(Android.Views.View view) =>
        new[] { view }.Concat(view is Android.Views.ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : Enumerable.Empty<Android.Views.View>());
}
