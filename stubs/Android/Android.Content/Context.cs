// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android): resources, assets, preferences, files, services and broadcasts of the one app on the device.
using System;
using Android.Content.PM;
using Android.Content.Res;
using AndroidStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity", LayoutInflaterService = "layout_inflater", WindowService = "window";
        public const string ActivityService = "activity", ClipboardService = "clipboard", NotificationService = "notification", WifiService = "wifi", InputMethodService = "input_method";

        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Resources Resources => ResourceFiles.Resources;
        public virtual AssetManager Assets => ResourceFiles.Assets;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual Context ApplicationContext => Device.Application;
        public virtual string PackageName => ResourceFiles.PackageName;
        public virtual Java.IO.File FilesDir => Device.Folder("files");
        public virtual Java.IO.File CacheDir => Device.Folder("cache");
        public virtual Java.IO.File GetExternalFilesDir(string type) => Device.Folder("external", "files", type);
        public virtual int ThemeResId { get; private set; }
        public virtual void SetTheme(int resid) => ThemeResId = resid;
        public string GetString(int resId) => Resources.GetString(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Prefs.Get(name);
        public virtual void StartActivity(Intent intent) => ActivityManager.Start(this, intent, -1);
        public virtual ComponentName StartService(Intent service) => Services.Start(service);
        /// <summary>
        /// This behaves exactly like StartService here, with no deadline. On Android 8 and later,
        /// the started service must call StartForeground within a few seconds or the app is
        /// stopped.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => Services.Start(service);
        public virtual bool StopService(Intent name) => Services.Stop(name.Target);
        public virtual void SendBroadcast(Intent intent) => Services.Send(intent);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Services.Register(this, receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Services.Unregister(receiver);
        public virtual Permission CheckSelfPermission(string permission) => Permissions.Check(permission);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Android.Net.ConnectivityManager(),
            WindowService => new Android.Views.WindowManager(),
            LayoutInflaterService => Android.Views.LayoutInflater.From(this),
            ActivityService => new Android.App.ActivityManager(),
            ClipboardService => ClipboardManager.Instance,
            NotificationService => Android.App.NotificationManager.Instance,
            WifiService => new Android.Net.Wifi.WifiManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null
        };
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public enum FileCreationMode { Private = 0 }
}
