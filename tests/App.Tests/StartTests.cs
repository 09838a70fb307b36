/*
 * Covers the app's start and sign-in: the sign-in screen and its loaded plans, Google and Facebook
 * sign-in, a cancelled Facebook login, a session restored from storage, and a purchase owned by
 * another account. It also covers a device check that cannot read its queued registration and a
 * start with no server. Most tests begin from SignInScreen, which signs out and starts the app,
 * and then either tap a sign-in button or drive the app's classes on the main thread. Test
 * purchases and the HTTP host are put back in finally blocks, and the queued registration entry is
 * removed from the global store afterwards.
 */
using Android.BillingClient.Api;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Settings;
using App.Helpers.Worker.HttpHandler;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Landing;
using mindfullness.src.DataLoad.Authentication.DeviceAuthenticationDataLoad;
using mindfullness.src.Helpers;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using Xamarin.Facebook.Login.Widget;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The start (issue 5) and signing in (issue 6).</summary>
public class StartTests
{
    /// <summary>
    /// Any of the three screens that can follow a sign-in.
    /// </summary>
    static bool PastSignIn => Device.TopActivity is ApplicationSetupActivity or ChatActivity or LandingMenuActivity;

    /// <summary>Signed out, the app opens on a settled sign-in screen.</summary>
    static AuthenticateActivity SignInScreen()
    {
        // Signing out first makes the start land on AuthenticateActivity, and the wait lets its
        // loading end.
        AppPhone.SignOut();
        var screen = Assert.IsType<AuthenticateActivity>(AppPhone.Start());
        AppPhone.Until(() => !AppPhone.Loading(screen), 20, "the sign-in screen");
        return screen;
    }

    [Fact]
    public void LauncherOpensTheSignInScreenWithItsTextsAndThePlans()
    {
        var screen = SignInScreen();

        Device.RunOnMain(() =>
        {
            Assert.Equal(Android.Views.ViewStates.Visible, screen.FindViewById<Button>(R.Id.login_gg).Visibility);
            Assert.Equal(AppPhone.Text(R.String.lbl_login_facebook), screen.FindViewById<LoginButton>(R.Id.login_fb).Text);
            Assert.Equal("1.0.0", screen.FindViewById<TextView>(R.Id.app_version_name).Text);
            Assert.False(string.IsNullOrEmpty(screen.FindViewById<TextView>(R.Id.login_sub_title).Text));
        });
        // The start loads the store's plans into the global store under ProductsList; the two
        // expected product ids are compared sorted.
        var plans = Assert.IsAssignableFrom<IList<ProductDetails>>(GlobalSettings.Instance.Store[GlobalSettings.ProductsList]);
        Assert.Equal(new[] { "svitlobase", "svitlopremium" }, plans.Select(p => p.ProductId).OrderBy(p => p));
    }

    [Fact]
    public void GoogleSignInRegistersTheDeviceAndGoesOnPastTheSetup()
    {
        var screen = SignInScreen();

        AppPhone.Tap(screen, R.Id.login_gg);

        // The Google button signs in and must move past the sign-in screen within 30.
        AppPhone.Until(() => PastSignIn, 30, "the screen after sign-in");
        var user = Device.RunOnMain(() => LocalUser.Get(Device.Application));
        Assert.Equal(AppPhone.Pref(PreferencesHelper.ExternalProviderId), user.Exid);
        // Reads the device registration back from the server; the error callback fails the wait
        // with the code as its message.
        var device = AppPhone.Within<DeviceRegistrationInfo>(done => RegisteredDevicePortal.Get(done.SetResult, null, (code, _) => done.SetException(new Exception(code.ToString()))));
        // The registration holds the stored provider token and the signed-in user's id, and a
        // device authentication token has been stored.
        Assert.Equal(AppPhone.Pref(PreferencesHelper.ProviderDeviceToken), device.ProviderToken);
        Assert.Equal(user.Id, device.UserId);
        Assert.NotEmpty(AppPhone.Pref(PreferencesHelper.DeviceAuthenticationToken));
        // The onboarding chat comes last, after the pictures' download, so it gets 60.
        AppPhone.Until(() => Device.TopActivity is ChatActivity, 60, "the onboarding chat after the pictures' download");
    }

    [Fact]
    public void FacebookSignInOfANewPhoneReachesTheChatAndTheNextStartRestoresIt()
    {
        var screen = SignInScreen();

        AppPhone.Tap(screen, R.Id.login_fb);

        AppPhone.Until(() => Device.TopActivity is ChatActivity, 60, "the onboarding chat");
        var user = Device.RunOnMain(() => LocalUser.Get(Device.Application));
        Assert.Equal(AppPhone.Pref(PreferencesHelper.ExternalProviderId), user.Exid);
        // A second start, without signing out, must restore the same user.
        AppPhone.Start();
        AppPhone.Until(() => PastSignIn, 30, "the restored sign-in");
        Assert.Equal(user.Id, Device.RunOnMain(() => LocalUser.Get(Device.Application)).Id);
    }

    [Fact]
    public void CancelledFacebookLoginLeavesTheSignInScreen()
    {
        var screen = SignInScreen();
        // Shows the loading screen first, so the test can see the cancelled result hide it.
        Device.RunOnMain(screen.ShowLoading);

        // Facebook's login activity answers its request (0xFACE) as a user who backs out of it.
        Device.RunOnMain(() => typeof(Android.App.Activity).GetMethod("OnActivityResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(screen, new object[] { 0xFACE, Android.App.Result.Canceled, null }));

        // OnActivityResult is not public, so it is called through reflection with no data intent.
        // The result must hide the loading screen, keep the sign-in screen on top and store no
        // login token.
        AppPhone.Until(() => !AppPhone.Loading(screen), 5, "the loading screen to go");
        Assert.Same(screen, Device.TopActivity);
        Assert.Empty(AppPhone.Pref(PreferencesHelper.LoginToken));
    }

    [Fact]
    public void SavedSessionIsRestoredWithoutATap()
    {
        AppPhone.SignOut();
        // Signs in through the authentication portal without any tap, and the reply is stored as
        // the app's token.
        var reply = AppPhone.Within<string>(done => App.Helpers.Portals.v2.AuthenticationPortal.Authenticate(Auth.SignInToken("restored-1", "restored@device.test", "Restored"), "Google", done.SetResult, null));
        var jwt = JsonConvert.DeserializeObject<JWTToken>(reply);
        Device.RunOnMain(() =>
        {
            AuthenticationHelper.SaveToken(reply, Device.Application);
            // as the chat keeps what the user told it
            AuthenticationTokenHelper.SaveUser(Device.Application, new LoggedInUser(AuthenticationTokenHelper.GetUserFromToken(jwt, "restored-1")) { PublicSex = 1 });
        });

        // The start finds the stored token and user and must pass sign-in without a tap; the
        // restored user keeps its email and PublicSex 1.
        AppPhone.Start();

        AppPhone.Until(() => PastSignIn, 30, "the screen after the restored sign-in");
        var user = Assert.IsType<LoggedInUser>(Device.RunOnMain(() => LocalUser.Get(Device.Application)));
        Assert.Equal(("restored@device.test", 1), (user.Email, user.PublicSex));
        AppPhone.Until(() => Device.TopActivity is ChatActivity, 60, "the onboarding chat");
    }

    [Fact]
    public async Task PurchaseOfAnotherAccountOffersItsTransfer()
    {
        var screen = SignInScreen();
        // Adds a test purchase to Billing; the finally clears it even if an assertion fails.
        var purchase = Billing.AddTestPurchase("svitlobase");
        try
        {
            var other = JsonConvert.DeserializeObject<JWTToken>(AppPhone.Within<string>(done => App.Helpers.Portals.v2.AuthenticationPortal.Authenticate(Auth.SignInToken("other-1", "other@device.test", "Other"), "Google", done.SetResult, null)));
            // Saves that purchase as another account's subscription by using that account's token
            // for the call, then clears the token before the app signs in.
            HttpConductor.Instance.SetAuthenticationToken(other.value.access_token);
            Assert.NotNull(await App.Helpers.Portals.v2.SubscriptionPortal.SaveAsync(new SubscriptionInfo { PurchaseToken = purchase.PurchaseToken, OrderId = purchase.OrderId, SkuType = 1 }));
            HttpConductor.Instance.SetAuthenticationToken(null);

            // Signing in with Google meets the purchase owned by the other account: a dialog
            // offers its transfer, the sign-in screen stays on top and no subscription is stored.
            AppPhone.Tap(screen, R.Id.login_gg);

            AppPhone.Until(() => Device.Dialogs.Any(d => d.IsShowing), 30, "the transfer question");
            Assert.Same(screen, Device.TopActivity);
            var texts = Device.RunOnMain(() => Texts(Device.ViewOf(Device.Dialogs.Last())));
            Assert.Contains(AppPhone.Text(R.String.lbl_transfer_purchase_from_another_account), texts);
            Assert.Contains(AppPhone.Text(R.String.lbl_title_transfer), texts);
            Assert.Empty(AppPhone.Pref(PreferencesHelper.SubscriptionInfo));
        }
        finally
        {
            Billing.ClearTestPurchases();
        }
    }

    [Fact]
    public void DeviceCheckWhoseQueuedRegistrationCannotBeReadStillEnds()
    {
        var screen = SignInScreen();
        // Queues a device registration entry in the global store before the check runs; it is
        // removed afterwards so later tests do not see it.
        GlobalSettings.Instance.AddStore("RegisterDeviceProcessToken", "queued-registration");
        var ended = new TaskCompletionSource<bool>();

        // With the API failing, the check runs on the main thread and must still raise
        // LoadFinished within 30.
        AppPhone.WithFailingApi(() =>
        {
            Device.RunOnMain(() =>
            {
                var load = new SaveDeviceDataLoad(screen, screen, 1);
                load.LoadFinished += _ => ended.TrySetResult(true);
                load.LoadData();
            });
            AppPhone.Until(() => ended.Task.IsCompleted, 30, "the end of the device check");
        });
        GlobalSettings.Instance.Store.Remove("RegisterDeviceProcessToken");
        AppPhone.Until(() => !AppPhone.Loading(screen), 5, "the loading screen to go");
    }

    [Fact]
    public void WithoutTheServerTheSignInScreenSaysSoInsteadOfWaiting()
    {
        AppPhone.SignOut();
        var host = HttpConductor.Instance.Host;
        // Points the HTTP host at the loopback address given here; the finally puts the old host
        // back.
        HttpConductor.Instance.Host = "http://127.0.0.1:9/";
        try
        {
            var screen = AppPhone.Start();

            // The start must show a snackbar whose first text is the no_server_connection string,
            // and the loading screen must go.
            AppPhone.Until(() => Device.Snackbars.Any(), 30, "the no-connection message");
            Assert.Equal(AppPhone.Text(R.String.no_server_connection), Device.RunOnMain(() => Texts(Device.Snackbars.Last().View)[0]));
            AppPhone.Until(() => !AppPhone.Loading(screen), 5, "the loading screen to go");
        }
        finally
        {
            HttpConductor.Instance.Host = host;
        }
    }

    /// <summary>
    /// Collects the text of every TextView under a view in depth-first order. Buttons count because
    /// they are TextViews; other views that are not groups add nothing.
    /// </summary>
    static List<string> Texts(Android.Views.View view) =>
        view is TextView t ? new List<string> { t.Text } : view is Android.Views.ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Texts(g.GetChildAt(i))).ToList() : new List<string>();
}
