using System.Runtime.CompilerServices;
using AndroidStandIn;
using App.Background.Work;
using App.Background.Work.Views.Base;
using App.Helpers.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppBackgroundWork.Tests;

/// <summary>
/// One headless phone for all tests: the Android stand-in booted with the app's resources, its
/// private data (and Documents) in a fresh folder; its back end on ports of its own, so that other
/// test processes running at the same time do not share (and stop) it.
/// </summary>
static class Phone
{
    [ModuleInitializer]
    internal static void Boot()
    {
        var home = Path.Combine(Path.GetTempPath(), "appbackgroundwork-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("MINDFULLNESS_SERVER_PORT", "5181");
        Environment.SetEnvironmentVariable("MINDFULLNESS_BLOB_PORT", "10181");
        Device.Boot(dataDir: Path.Combine(home, "device"));
    }

    public static T Start<T>() where T : Android.App.Activity
    {
        var activity = Device.Launch(typeof(T));
        Assert.IsType<T>(activity);
        return (T)activity;
    }
}

/// <summary>A screen as the app writes them: AppBackgroundWork's dialog layout as content, the configuration loaded on create.</summary>
public class ConfigScreen : LogicActivity
{
    public Task<ApplicationConfiguration> Config { get; private set; }

    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.FullScreenTransparentDialog);
        Initialize();
        Config = GetConfig();
    }
}

public class DetailsScreen : LogicActivity { }

public class SignInScreen : LogicActivity { }
