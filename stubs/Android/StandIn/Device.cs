// The host side of the Android stand-in (no Android counterpart): boots the app on a main looper, launches activities and lets a device program or a test read the screen and wait for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Snackbar;

namespace AndroidStandIn
{
    public static class Device
    {
        static readonly List<Java.Lang.Object> Windows = new List<Java.Lang.Object>();

        public static Application Application { get; private set; }
        public static string DataDir { get; private set; }
        /// <summary>Connectivity the app sees (ConnectivityManager); the device's offline/online switch.</summary>
        public static bool Online { get; set; } = true;
        /// <summary>What the device's user answers to a runtime permission request.</summary>
        public static bool AllowPermissions { get; set; } = true;
        /// <summary>Intents for other apps (pickers, choosers, links): nothing on this device handles them.</summary>
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();
        public static Exception LastCrash { get; private set; }

        /// <summary>Starts the main looper and the application. Resources come from resourceDir (default: AndroidRes/ beside the program), private data go to dataDir (default: $MINDFULLNESS_DATA_DIR or ~/.mindfullness-device).</summary>
        public static void Boot(Type application = null, string resourceDir = null, string dataDir = null)
        {
            if (Looper.MainLooper != null) return;
            ResourceFiles.Load(resourceDir ?? Path.Combine(AppContext.BaseDirectory, "AndroidRes"));
            DataDir = dataDir ?? System.Environment.GetEnvironmentVariable("MINDFULLNESS_DATA_DIR")
                ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".mindfullness-device");
            Looper.PrepareMainLooper();
            RunOnMain(() =>
            {
                application ??= typeof(Application);
                Application = (Application)(application.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(application, true)
                    : Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
                Application.OnCreate();
            });
        }

        /// <summary>What a launcher icon or a link does: an intent to that activity with string extras; returns the top activity once the main queue is idle.</summary>
        public static Activity Launch(Type activity, IDictionary<string, string> extras = null)
        {
            var intent = new Intent(Application, activity).SetFlags(ActivityFlags.NewTask);
            foreach (var e in extras ?? new Dictionary<string, string>()) intent.PutExtra(e.Key, e.Value);
            Application.StartActivity(intent);
            WaitIdle();
            return TopActivity;
        }

        public static Activity TopActivity => RunOnMain(() => ActivityManager.Stack.LastOrDefault());
        public static IReadOnlyList<Activity> BackStack => RunOnMain(() => ActivityManager.Stack.ToList());
        /// <summary>Dialogs, snackbars and toasts now shown, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs => Shown<Dialog>();
        public static IReadOnlyList<Snackbar> Snackbars => Shown<Snackbar>();
        public static IReadOnlyList<Toast> Toasts => Shown<Toast>();
        static IReadOnlyList<T> Shown<T>() { lock (Windows) return Windows.OfType<T>().ToList(); }

        public static void RunOnMain(Action action) => RunOnMain<object>(() => { action(); return null; });
        public static T RunOnMain<T>(Func<T> func)
        {
            if (Looper.MyLooper() == Looper.MainLooper) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Looper.MainLooper.Post(() => { try { result = func(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("The main thread did not run the action within 30 s");
            error?.Throw();
            return result;
        }

        /// <summary>Waits until nothing is queued on the main thread; false when it stays busy past the timeout.</summary>
        public static bool WaitIdle(int timeoutMs = 10000) => WaitFor(() => true, timeoutMs) && SpinWait.SpinUntil(() => Looper.MainLooper.Idle, timeoutMs);

        /// <summary>Checks the condition on the main thread until it holds; false when it does not within the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!RunOnMain(condition)) { if (DateTime.UtcNow > end) return false; Thread.Sleep(20); }
            return true;
        }

        internal static Java.IO.File Folder(params string[] parts)
        {
            var path = Path.Combine(new[] { DataDir }.Concat(parts.Where(p => p != null)).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static void ReportCrash(Exception e)
        {
            LastCrash = e;
            Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
        }

        internal static void Shown(Java.Lang.Object window) { lock (Windows) Windows.Add(window); }
        internal static void Hidden(Java.Lang.Object window) { lock (Windows) Windows.Remove(window); }
        internal static void DropWindowsOf(Activity activity)
        {
            lock (Windows) Windows.RemoveAll(w => (w as Dialog)?.Context == activity || (w as Snackbar)?.View.Context == activity);
        }
    }
}
