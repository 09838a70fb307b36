// Stand-in for Android.OS (Mono.Android): Bundle, Build.VERSION and the public storage folders, under the device's data folder.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { M = 23, O = 26, Q = 29, R = 30, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => AndroidStandIn.Device.Folder("storage", type);
    }
}
