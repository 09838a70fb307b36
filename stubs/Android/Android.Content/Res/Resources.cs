// Stand-in for Android.Content.Res (Mono.Android): Resources reads the app's R.txt and resource XML through AndroidStandIn.Res; assets, configuration, colour state lists.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidStandIn;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }

        /// <summary>
        /// Fixed in this stub: every screen reads as 1080×1920 at density 2, where Android reports
        /// the real display.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 2f, ScaledDensity = 2f, DensityDpi = DisplayMetricsDensity.Xhigh, WidthPixels = 1080, HeightPixels = 1920, Xdpi = 320, Ydpi = 320 };
        public Configuration Configuration { get; } = new Configuration { UiMode = UiMode.TypeNormal | UiMode.NightNo };
        public Theme NewTheme() => new Theme();

        public string GetString(int id) => ResourceFiles.Text(ResourceFiles.Value(id, "string"));
        public Color GetColor(int id, Theme theme) => ResourceFiles.ParseColor(ResourceFiles.Value(id, "color"));
        public float GetDimension(int id) => ResourceFiles.Dimension(ResourceFiles.Value(id, "dimen"), DisplayMetrics);
        public Drawable GetDrawable(int id, Theme theme) => new BitmapDrawable(this, BitmapFactory.DecodeResource(this, id));
        public int GetIdentifier(string name, string defType, string defPackage) => defPackage == "android" ? ResourceFiles.Reference($"@android:{defType}/{name}") : ResourceFiles.Identifier(name, defType);
        public string GetResourceEntryName(int resid) => ResourceFiles.Entry(resid).Name;

        public sealed class Theme : Java.Lang.Object { }

        public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string message) : base(message) { } }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(ResourceFiles.Dir, "assets", fileName));
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; }
    }

    [Flags]
    public enum UiMode { NightUndefined = 0, TypeNormal = 1, NightNo = 16, NightYes = 32, NightMask = 48 }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        internal int[][] States { get; }
        internal int[] Colors { get; }
    }
}
