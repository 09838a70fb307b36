// Stand-in for Android.Content's small types (Mono.Android): preferences interfaces, content resolver (files only; no providers on this device), broadcast receivers and filters, the clipboard, dialog interfaces, Android.Content.PM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// This always returns null, so every lookup comes back empty. On Android the matching
        /// content provider returns a cursor.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        /// <summary>
        /// Only file URIs open here; any other scheme throws. Android also opens content and
        /// android.resource URIs.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => uri.Scheme == "file" ? File.OpenRead(uri.Path) : throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        /// <summary>The MIME type of a content URI; null for file URIs, as on a phone.</summary>
        public string GetType(Android.Net.Uri url) => null;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath(contentUri, id.ToString());
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type) { ClassName = type.FullName; }
        public string ClassName { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { _actions.Add(action); }
        public void AddAction(string action) => _actions.Add(action);
        public bool HasAction(string action) => _actions.Contains(action);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public class ClipData : Java.Lang.Object
    {
        ClipData(string label, string text) { Label = label; Text = text; }
        internal string Label { get; }
        internal string Text { get; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    /// <summary>The device's one clipboard; AndroidStandIn.Device.Clipboard reads it.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        public ClipData PrimaryClip { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string message) : base(message) { } }

    public interface IDialogInterface { void Cancel(); void Dismiss(); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1 }

    /// <summary>Knows the one installed app: its package and version come from the manifest in AndroidRes/.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        public PackageInfo GetPackageInfo(string packageName, Android.Content.PM.PackageInfoFlags flags) => GetPackageInfo(packageName, (PackageInfoFlags)null);
        /// <summary>
        /// Any package other than this app's throws NameNotFoundException, and the flags are
        /// ignored. Android looks the package up among the installed apps.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == AndroidStandIn.ResourceFiles.PackageName ? new PackageInfo(packageName, AndroidStandIn.ResourceFiles.VersionName) : throw new NameNotFoundException(packageName);

        public sealed class PackageInfoFlags : Java.Lang.Object { public static PackageInfoFlags Of(long value) => new PackageInfoFlags(); }
        public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName) { PackageName = packageName; VersionName = versionName; }
        public string PackageName { get; }
        public string VersionName { get; }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
