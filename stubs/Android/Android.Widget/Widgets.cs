// Stand-in for Android.Widget's images and layouts (Mono.Android): ImageView/ImageButton, FrameLayout, LinearLayout, RelativeLayout with their layout params, ScrollView/HorizontalScrollView, ProgressBar.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            if (ResourceFiles.Reference(attrs.Android("src")) is var src && src != 0) SetImageResource(src);
        }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        public ColorStateList ImageTintList { get; set; }
        internal ColorFilter ColorFilter { get; private set; }
        internal ScaleType Scale { get; private set; } = ScaleType.FitCenter;
        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
        public void SetColorFilter(Color color) => ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            /// <summary>
            /// Only FitCenter exists in this stub; it is also Android's default for an ImageView.
            /// </summary>
            public static ScaleType FitCenter { get; } = new ScaleType();
        }
        public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
        public virtual void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId, null);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>No layout here: a full scroll to the end moves the scroll offset past the content.</summary>
    public class ScrollView : FrameLayout
    {
        public int ScrollY { get; private set; }
        /// <summary>
        /// Unclamped and x is ignored in this stub; Android's ScrollView clamps both offsets to the
        /// child's scrollable range, so values below zero or past the content never stick.
        /// </summary>
        public void ScrollTo(int x, int y) => ScrollY = y;
        public bool FullScroll(FocusSearchDirection direction) { ScrollY = direction == FocusSearchDirection.Down ? int.MaxValue : 0; return true; }

        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ScrollX { get; private set; }
        /// <summary>
        /// Unclamped and y is ignored in this stub; Android clamps the offset to the child's
        /// scrollable width, and a full scroll ends at the content's edge rather than past it.
        /// </summary>
        public void ScrollTo(int x, int y) => ScrollX = x;
        public bool FullScroll(FocusSearchDirection direction) { ScrollX = direction == FocusSearchDirection.Right ? int.MaxValue : 0; return true; }
    }

    public class ProgressBar : View
    {
        int _progress;
        /// <summary>
        /// Lowering Max leaves a larger Progress as it is in this stub; Android's setMax also
        /// lowers the progress to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress { get => _progress; set => _progress = Math.Max(0, Math.Min(value, Max)); }
        public Drawable ProgressDrawable { get; set; } = new ColorDrawable(Color.Transparent);
        /// <summary>
        /// The animate flag is ignored in this stub; Android animates the change when it is true.
        /// </summary>
        public void SetProgress(int progress, bool animate) => Progress = progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Orientation = attrs.Android("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        internal GravityFlags HorizontalGravity { get; private set; }
        public void SetHorizontalGravity(GravityFlags horizontalGravity) => HorizontalGravity = horizontalGravity;
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
    }

    public enum LayoutRules { Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            public void AddRule(LayoutRules verb) => _rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
        }
    }
}
