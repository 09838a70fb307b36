// Stand-in for Android.OS (Mono.Android): Bundle, Build, binders, StatFs and the public storage folders, under the device's data folder.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
    }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, Q = 29, R = 30, Tiramisu = 33 }

    public static class Build
    {
        public static string Model => "AndroidStandIn";
        public static string Manufacturer => "StandIn";
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File ExternalStorageDirectory => AndroidStandIn.Device.Folder("storage");
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => AndroidStandIn.Device.Folder("storage", type);
    }

    public interface IBinder { }
    public class Binder : Java.Lang.Object, IBinder { }

    /// <summary>Free space of the file system that holds the path (the device's data folder lives on this machine's disk).</summary>
    public class StatFs : Java.Lang.Object
    {
        readonly string _path;
        public StatFs(string path) { _path = System.IO.Path.GetFullPath(path); }
        public long AvailableBytes => new System.IO.DriveInfo(_path).AvailableFreeSpace;
    }

    public abstract class AsyncTask : Java.Lang.Object { }
}
