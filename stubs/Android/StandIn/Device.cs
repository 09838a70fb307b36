// The host side of the Android stand-in (no Android counterpart): boots the app on a main looper, launches activities, lets a device program or a test read the screen and wait for it, and does what a phone's user and its outside world do (notifications, pushes, connectivity and the network, pulls, picks, typing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Snackbar;

namespace AndroidStandIn
{
    public static class Device
    {
        static readonly List<Java.Lang.Object> Windows = new List<Java.Lang.Object>();

        public static Application Application { get; private set; }
        public static string DataDir { get; private set; }
        static bool _online = true;

        /// <summary>Connectivity the app sees (ConnectivityManager); the device's offline/online switch: a change is broadcast as android.net.conn.CONNECTIVITY_CHANGE.</summary>
        public static bool Online
        {
            get => _online;
            set { if (_online == value) return; _online = value; if (Looper.MainLooper != null) Services.Send(new Intent("android.net.conn.CONNECTIVITY_CHANGE")); }
        }
        /// <summary>
        /// The phone's network for every HTTP client of the process (HttpClient, WebRequest, the Azure storage client): while
        /// offline their requests go to a proxy where nothing answers, as with no network. Called before the process's first
        /// request, since a client keeps the proxy it first saw.
        /// </summary>
        public static void ConnectNetwork() => HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new Network();

        sealed class Network : IWebProxy
        {
            static readonly Uri Nowhere = new Uri("http://127.0.0.1:9/");
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) => Nowhere;
            public bool IsBypassed(Uri host) => _online;
        }

        /// <summary>What the device's user answers to a runtime permission request.</summary>
        public static bool AllowPermissions { get; set; } = true;
        /// <summary>The user resets a runtime permission in the system settings: not granted, and asked again as the first time.</summary>
        public static void ResetPermission(string permission) => Permissions.Reset(permission);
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
            Firebase.Messaging.FirebaseMessagingService.Boot();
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

        /// <summary>What the user sees on top: the last dialog or snackbar shown over the top activity, else that activity.</summary>
        public static Java.Lang.Object TopWindow => RunOnMain(() =>
        {
            var top = ActivityManager.Stack.LastOrDefault();
            lock (Windows) return Windows.LastOrDefault(w => (w as Dialog)?.Context == top || (w as Snackbar)?.View.Context == top) ?? top;
        });

        /// <summary>The root view of an activity, dialog, snackbar or toast.</summary>
        public static View ViewOf(Java.Lang.Object window) => window switch
        {
            Activity a => a.Window.DecorView, Dialog d => d.Window.DecorView, Snackbar s => s.View, Toast t => t.View, _ => null
        };

        /// <summary>The notification shade, oldest first.</summary>
        public static IReadOnlyList<ShownNotification> Notifications =>
            NotificationManager.Instance.Shown.Select(n => new ShownNotification(n.Key, n.Value.Title, n.Value.Text, n.Value.Actions.Select(a => a.Title).ToList())).ToList();

        /// <summary>A tap on notification id: its content (action -1) or its action button at that index; returns once the main thread is idle.</summary>
        public static void OpenNotification(int id, int action = -1)
        {
            var n = NotificationManager.Instance.Shown.FirstOrDefault(s => s.Key == id).Value ?? throw new ArgumentException("No notification " + id);
            var intent = action < 0 ? n.ContentIntent : action < n.Actions.Length ? n.Actions[action].ActionIntent : throw new ArgumentException($"Notification {id} has no action {action}");
            intent?.Send();
            WaitIdle();
        }

        /// <summary>An FCM message to the app's FirebaseMessagingService: data key/values and, when title or body is given, a notification part.</summary>
        public static void Push(IDictionary<string, string> data, string title = null, string body = null)
        {
            Firebase.Messaging.FirebaseMessagingService.Deliver(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string>(data ?? new Dictionary<string, string>()),
                title == null && body == null ? null : new Firebase.Messaging.RemoteMessage.Notification(title, body)));
            WaitIdle();
        }

        /// <summary>The text on the device's clipboard.</summary>
        public static string Clipboard => ClipboardManager.Instance.PrimaryClip?.Text;

        /// <summary>A pull down on the list: the layout starts refreshing and tells its listener.</summary>
        public static void PullToRefresh(SwipeRefreshLayout layout) { RunOnMain(layout.Pull); WaitIdle(); }
        /// <summary>A pick in the spinner's drop-down.</summary>
        public static void SelectItem(AdapterView spinner, int position) { RunOnMain(() => spinner.Select(position)); WaitIdle(); }
        /// <summary>A tap on the switch or check box when it is not yet in that state.</summary>
        public static void Check(CompoundButton button, bool isChecked) { RunOnMain(() => { if (button.Checked != isChecked) button.PerformClick(); }); WaitIdle(); }
        /// <summary>Typing into the field replaces its text (raising its text events) and gives it the focus.</summary>
        public static void TypeText(TextView field, string text)
        {
            RunOnMain(() => { if (field.Context is Activity a) a.CurrentFocus = field; field.Text = text; });
            WaitIdle();
        }
        /// <summary>A drag of the list to its last item.</summary>
        public static void ScrollToEnd(RecyclerView list) { RunOnMain(list.ScrollToEnd); WaitIdle(); }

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

    public sealed record ShownNotification(int Id, string Title, string Text, IReadOnlyList<string> Actions);
}
