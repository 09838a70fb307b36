// Stand-in for Android.Views.View and ViewGroup (Mono.Android): state holders with a child list, raisable click events and id lookup through the tree.
using System;
using System.Collections.Generic;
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
        IOnClickListener _onClick;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
            if (attrs == null) return;
            if (ResourceFiles.Reference(attrs.Android("id")) is var id && id != 0) Id = id;
            Visibility = attrs.Android("visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
            Enabled = attrs.Android("enabled") != "false";
            if (attrs.Android("tag") is string tag) Tag = ResourceFiles.Resolve(tag);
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

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetOnClickListener(IOnClickListener l) => _onClick = l;
        public virtual bool PerformClick()
        {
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
        public void BringToFront() => (Parent as ViewGroup)?.BringChildToFront(this);
        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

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
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View view) { if (_children.Remove(view)) view.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var c in _children) c.Parent = null; _children.Clear(); }
        public void BringChildToFront(View child) { if (_children.Remove(child)) _children.Add(child); }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in _children) if (c.FindViewTraversal(id) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(Context c, IAttributeSet attrs) : this(Size(attrs, "layout_width"), Size(attrs, "layout_height")) { }
            public int Width { get; set; }
            public int Height { get; set; }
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
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    public class KeyEvent : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
}
