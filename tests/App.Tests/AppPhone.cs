using System.Runtime.CompilerServices;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidStandIn;
using App.Background.Work.Helpers;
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
    {
        for (var view = screen.FindViewById(mindfullness.Resource.Id.ForeGround); view != null; view = view.Parent as View)
            if (view.Visibility != ViewStates.Visible) return false;
        return screen.FindViewById(mindfullness.Resource.Id.ForeGround) != null;
    });

    public static void Tap(Activity screen, int id) => Device.RunOnMain(() => screen.FindViewById(id).PerformClick());

    public static void Until(Func<bool> condition, int seconds, string what) => Assert.True(Device.WaitFor(condition, seconds * 1000), "timed out waiting for " + what);
}
