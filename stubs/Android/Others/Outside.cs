// Stand-in for the outside services 001 calls: Facebook LoginManager (Xamarin.Facebook), Firebase Crashlytics (Xamarin.Firebase.Crashlytics) and AppCenter Analytics (Microsoft.AppCenter.Analytics); they write log lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Facebook.Login
{
    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        public void LogOut() => Console.WriteLine("[Facebook] log out");
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void SetCustomKey(string key, string value) => Console.WriteLine($"[Crashlytics] key {key}={value}");
        public void Log(string message) => Console.WriteLine("[Crashlytics] " + message);
        public void RecordException(Java.Lang.Throwable throwable) => Console.WriteLine("[Crashlytics] non-fatal " + (throwable.InnerException ?? throwable).GetType().Name + ": " + throwable.Message);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine("[AppCenter] " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object { }
}
