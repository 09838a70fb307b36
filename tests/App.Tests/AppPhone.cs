using System.Runtime.CompilerServices;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Worker.HttpHandler;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;
using Newtonsoft.Json;
using Auth = Mindfullness.Server.Auth;
using LocalBackend = Mindfullness.Server.LocalBackend;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests;

/// <summary>
/// One headless phone running the app for all tests: the Android stand-in booted with the app's
/// Application class, its private data and Documents in a fresh folder, its back end on ports of
/// its own (so that other test processes do not share it).
/// </summary>
static class AppPhone
{
    [ModuleInitializer]
    internal static void Boot()
    {
        var home = Path.Combine(Path.GetTempPath(), "app-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("MINDFULLNESS_SERVER_PORT", Environment.GetEnvironmentVariable("MINDFULLNESS_SERVER_PORT") ?? "5191");
        Environment.SetEnvironmentVariable("MINDFULLNESS_BLOB_PORT", Environment.GetEnvironmentVariable("MINDFULLNESS_BLOB_PORT") ?? "10191");
        Device.ConnectNetwork();
        LocalBackend.EnsureStarted();
        Device.Boot(typeof(mindfullness.src.MainApplication), dataDir: Path.Combine(home, "device"));
    }

    public static string Text(int id) => Device.Application.Resources.GetString(id);

    public static string Pref(string key) => Device.RunOnMain(() => PreferencesHelper.GetValue(Device.Application, key));

    /// <summary>What a log out leaves: no saved session, no subscription.</summary>
    public static void SignOut() => Device.RunOnMain(() =>
    {
        foreach (var key in new[] { PreferencesHelper.LoginToken, PreferencesHelper.ExternalProviderId, PreferencesHelper.UserObject, PreferencesHelper.SubscriptionInfo, PreferencesHelper.DeviceAuthenticationToken })
            PreferencesHelper.RemoveValue(Device.Application, key);
    });

    /// <summary>A tap on the app's icon with nothing else open: the activity marked MainLauncher as the new task's root.</summary>
    public static Activity Start()
    {
        var launcher = typeof(mindfullness.Resource).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Device.RunOnMain(() => Device.Application.StartActivity(new Intent(Device.Application, launcher).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask)));
        Device.WaitIdle();
        return Device.TopActivity;
    }

    /// <summary>Whether the screen's loading overlay (DalvetraBaseActivity's) is up.</summary>
    public static bool Loading(Activity screen) => Device.RunOnMain(() =>
        screen.FindViewById(mindfullness.Resource.Id.ForeGround) is { } overlay && Visible(overlay));

    /// <summary>Whether the view and every view around it are shown (on the main thread).</summary>
    public static bool Visible(View view)
    {
        for (; view != null; view = view.Parent as View)
            if (view.Visibility != ViewStates.Visible) return false;
        return true;
    }

    public static void Tap(Activity screen, int id) => Device.RunOnMain(() => screen.FindViewById(id).PerformClick());

    /// <summary>The answer of a portal call, which must come within 20 s.</summary>
    public static T Within<T>(Action<TaskCompletionSource<T>> call)
    {
        var done = new TaskCompletionSource<T>();
        call(done);
        Assert.True(done.Task.Wait(20000), "no answer from the server");
        return done.Task.Result;
    }

    public static Action<System.Net.HttpStatusCode, string> Fails<T>(TaskCompletionSource<T> done) => (code, _) => done.TrySetException(new Exception(code.ToString()));

    /// <summary>A user of its own as the sign-in leaves the phone (publicSex: what an earlier chat told):
    /// no chat answers, saved mood or subscription kept, the tutorial seen and nothing playing.</summary>
    public static LoggedInUser SignIn(string account, string name, int? publicSex)
    {
        var reply = Within<string>(done => App.Helpers.Portals.v2.AuthenticationPortal.Authenticate(Auth.SignInToken(account, account + "@device.test", name), "Google", done.SetResult, null));
        var jwt = JsonConvert.DeserializeObject<JWTToken>(reply);
        var user = new LoggedInUser(AuthenticationTokenHelper.GetUserFromToken(jwt, account)) { PublicSex = publicSex };
        Device.RunOnMain(() =>
        {
            AuthenticationHelper.SaveToken(reply, Device.Application);
            AuthenticationHelper.InitHttpConductor(jwt);
            AuthenticationTokenHelper.SaveUser(Device.Application, user);
            foreach (var key in new[] { "UserSex", "UserInputName", "ScheduleAsked", "LstLogInDate", "recomendations", PreferencesHelper.SubscriptionInfo })
                PreferencesHelper.RemoveValue(Device.Application, key);
            PreferencesHelper.SaveValue(Device.Application, "MeditationDetailsTutorialShown", "1");
            if (MediaPlaybackServicePicker.IsUp) PlayerFacade.StopPlayBack(Device.Application);
        });
        Until(() => !MediaPlaybackServicePicker.IsUp, 10, "the player to stop");
        return user;
    }

    public static void Until(Func<bool> condition, int seconds, string what) => Assert.True(Device.WaitFor(condition, seconds * 1000), "timed out waiting for " + what);

    /// <summary>Runs the action while every API call is answered with an error (by the blob storage, as the API's host).</summary>
    public static void WithFailingApi(Action action)
    {
        var host = HttpConductor.Instance.Host;
        HttpConductor.Instance.Host = $"http://127.0.0.1:{Environment.GetEnvironmentVariable("MINDFULLNESS_BLOB_PORT")}/";
        try
        {
            action();
        }
        finally
        {
            HttpConductor.Instance.Host = host;
        }
    }
}
