// Stand-in for Android.Views.Window, IWindowManager, Display and WindowMetrics (Mono.Android): the decor with its content frame, and the screen's size.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new FrameLayout(context);
            // The content frame is the decor's direct child in this stub, while Android nests it
            // inside further layout layers of the decor.
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            ((FrameLayout)DecorView).AddView(Content);
        }
        public View DecorView { get; }
        internal FrameLayout Content { get; }
        internal bool ContentSet { get; set; }
        internal WindowManagerFlags Flags { get; private set; }
        internal (int Width, int Height) Layout { get; private set; } = (WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetLayout(int width, int height) => Layout = (width, height);
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        static DisplayMetrics Screen => AndroidStandIn.ResourceFiles.Resources.DisplayMetrics;
        public Display DefaultDisplay => new Display();
        public WindowMetrics CurrentWindowMetrics => new WindowMetrics(new Rect(0, 0, Screen.WidthPixels, Screen.HeightPixels));
    }

    public class Display : Java.Lang.Object
    {
        internal Display() { }
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var s = AndroidStandIn.ResourceFiles.Resources.DisplayMetrics;
            (outMetrics.Density, outMetrics.ScaledDensity, outMetrics.DensityDpi, outMetrics.WidthPixels, outMetrics.HeightPixels, outMetrics.Xdpi, outMetrics.Ydpi) =
                (s.Density, s.ScaledDensity, s.DensityDpi, s.WidthPixels, s.HeightPixels, s.Xdpi, s.Ydpi);
        }
    }

    public sealed class WindowMetrics : Java.Lang.Object
    {
        internal WindowMetrics(Rect bounds) { Bounds = bounds; }
        public Rect Bounds { get; }
    }
}
