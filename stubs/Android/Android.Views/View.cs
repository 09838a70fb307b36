// Stand-in for Android.Views.View and ViewGroup (Mono.Android): state holders with a child list, raisable click events, id and tag lookup through the tree, animations that end after their duration.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        static int _nextId;
        static readonly Android.OS.Binder Token = new Android.OS.Binder();
        IOnClickListener _onClick;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
            if (attrs == null) return;
            // Only id, visibility, enabled, tag and background are read, and defStyleAttr and
            // defStyleRes are ignored; Android also applies padding, minimum sizes and styles,
            // which stay unset here.
            if (ResourceFiles.Reference(attrs.Android("id")) is var id && id != 0) Id = id;
            Visibility = attrs.Android("visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
            Enabled = attrs.Android("enabled") != "false";
            if (attrs.Android("tag") is string tag) Tag = ResourceFiles.Resolve(tag);
            // android:background: a drawable of the app, a colour of the app or a colour literal.
            if (attrs.Android("background") is string bg)
                Background = bg.StartsWith("@drawable/") ? Resources.GetDrawable(ResourceFiles.Reference(bg), null)
                    : bg.StartsWith("@color/") ? new ColorDrawable(Resources.GetColor(ResourceFiles.Reference(bg), null))
                    : bg.StartsWith("#") ? new ColorDrawable(ResourceFiles.ParseColor(bg)) : Background;
        }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources;
        public virtual int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public TextAlignment TextAlignment { get; set; }
        public Drawable Background { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public ColorStateList BackgroundTintList { get; set; }
        public bool Clickable { get; set; }
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public float Elevation { get; set; }
        public Android.Animation.StateListAnimator StateListAnimator { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public Android.Views.Animations.Animation Animation { get; private set; }
        public int MinimumWidth { get; private set; }
        public int MinimumHeight { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public Android.OS.IBinder WindowToken => Token;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetOnClickListener(IOnClickListener l) => _onClick = l;
        public virtual bool PerformClick()
        {
            // Both the listener and Click run here, but in Xamarin.Android the Click event is
            // wired through SetOnClickListener, so there each replaces the other.
            _onClick?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return _onClick != null || Click != null;
        }
        public bool PerformLongClick()
        {
            var e = new LongClickEventArgs(true);
            LongClick?.Invoke(this, e);
            return LongClick != null && e.Handled;
        }

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid, null);
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public static int GenerateViewId() => Interlocked.Increment(ref _nextId);

        /// <summary>No layout pass here: the measured size is the view's minimum, or what its text needs.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => (MeasuredWidth, MeasuredHeight) = MeasureContent();
        internal virtual (int, int) MeasureContent() => (MinimumWidth, MinimumHeight);

        /// <summary>The animation runs for its duration (times its repeats; endless when RepeatCount is -1), then AnimationEnd comes on the main thread.</summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) { Animation = animation; animation.Run(this); }
        /// <summary>
        /// AnimationEnd is not raised for the cleared animation, while Android's ClearAnimation
        /// ends a running animation and notifies its listener.
        /// </summary>
        public void ClearAnimation() => Animation = null;
        public void BringToFront() => (Parent as ViewGroup)?.BringChildToFront(this);
        /// <summary>
        /// The action goes to the main looper even for a view outside any window, whereas Android
        /// holds such actions until the view is attached.
        /// </summary>
        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindTagTraversal(tag);
        internal virtual View FindTagTraversal(Java.Lang.Object tag) => tag.Equals(Tag) ? this : null;

        public interface IOnClickListener { void OnClick(View v); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, ViewGroup.LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }
        public virtual void AddView(View child, int index)
        {
            // This is a plain RuntimeException, where Android throws IllegalStateException, so
            // code that catches only that type misses it.
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View view) { if (_children.Remove(view)) view.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var c in _children) c.Parent = null; _children.Clear(); }
        public void BringChildToFront(View child) { if (_children.Remove(child)) _children.Add(child); }
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        /// <summary>
        /// The base group gives MarginLayoutParams both here and from attributes, where Android's
        /// ViewGroup gives plain LayoutParams, so a cast to MarginLayoutParams that would fail on a
        /// device works here.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in _children) if (c.FindViewTraversal(id) is View v) return v;
            return null;
        }

        internal override View FindTagTraversal(Java.Lang.Object tag)
        {
            if (tag.Equals(Tag)) return this;
            foreach (var c in _children) if (c.FindTagTraversal(tag) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(Context c, IAttributeSet attrs) : this(Size(attrs, "layout_width"), Size(attrs, "layout_height")) { }
            public int Width { get; set; }
            public int Height { get; set; }
            /// <summary>
            /// A missing size counts as wrap_content, whereas Android's LayoutParams throws when
            /// layout_width or layout_height is absent.
            /// </summary>
            internal static int Size(IAttributeSet attrs, string name) => attrs.Android(name) switch
            {
                null or "wrap_content" => WrapContent, "match_parent" or "fill_parent" => MatchParent, var v => (int)ResourceFiles.Size(v)
            };
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                int all = attrs.Android("layout_margin") == null ? 0 : Size(attrs, "layout_margin");
                // A side set explicitly wins over layout_margin here, whereas on Android a set
                // layout_margin applies to all four sides and the side attributes are ignored.
                int M(string side) => attrs.Android("layout_margin" + side) == null ? all : Size(attrs, "layout_margin" + side);
                LeftMargin = M("Left"); TopMargin = M("Top"); RightMargin = M("Right"); BottomMargin = M("Bottom");
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024 }
    [Flags] public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80, Start = 8388611, End = 8388613 }
    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 0x1000000, OutsideOverlay = 0x2000000, OutsideInset = 0x3000000 }
    public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    public class KeyEvent : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>No soft keyboard on this device: hiding it always succeeds.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Views.Animations
{
    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        int _runs;
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public int RepeatCount { get; set; }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Run(View view)
        {
            var run = ++_runs;
            if (RepeatCount < 0) return;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() =>
            {
                // A closed screen is no longer drawn, so its animations never end.
                if (run != _runs || view.Animation != this || view.Context is Android.App.Activity { IsDestroyed: true }) return;
                if (!FillAfter) view.ClearAnimation();
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
            }, Duration * (RepeatCount + 1));
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class RotateAnimation : Animation
    {
        /// <summary>
        /// Every argument is ignored, so the animation only waits out its Duration like the base
        /// class.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }

    public static class AnimationUtils
    {
        /// <summary>An animation resource (res/anim) as one animation lasting its longest android:duration.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var root = System.Xml.Linq.XDocument.Load(ResourceFiles.FilePath(id)).Root;
            long duration = 0;
            foreach (var e in root.DescendantsAndSelf())
                if (long.TryParse((string)e.Attribute(ResourceFiles.AndroidNs + "duration"), out var d)) duration = Math.Max(duration, d);
            return new Animation { Duration = duration };
        }
    }
}
