// Stand-in for AndroidX AppCompat, Core, CardView and SwipeRefreshLayout (Xamarin.AndroidX.*): the activity chain up to AppCompatActivity, AppCompat's AlertDialog and widgets, AppCompatResources, ActivityCompat, ContextCompat, CardView, SwipeRefreshLayout.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.App
{
    public class ComponentActivity : Android.App.Activity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public static class ActivityCompat
    {
        /// <summary>
        /// The tint lists are only stored here; the real SwitchCompat applies them to its thumb
        /// drawable, which this stub does not have.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    /// <summary>Title, message, the list items and the buttons are views in the dialog's window; a tap on one calls its listener and dismisses the dialog.</summary>
    public class AlertDialog : AppCompatDialog
    {
        readonly LinearLayout _panel;

        protected AlertDialog(Context context) : base(context)
        {
            _panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            SetContentView(_panel);
        }

        public override void SetTitle(string title) { base.SetTitle(title); _panel.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = title }, 0); }
        internal void Add(string text, int id, int which, Action<int> onClick)
        {
            var view = id == Android.Resource.Id.Message ? new TextView(Context) : new Button(Context);
            (view.Id, view.Text) = (id, text);
            if (onClick != null) view.Click += (s, e) => { onClick(which); Dismiss(); };
            _panel.AddView(view);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title, _message, _positive, _negative;
            string[] _items;
            IDialogInterfaceOnClickListener _onItem;
            EventHandler<DialogClickEventArgs> _onPositive, _onNegative;

            public Builder(Context context) { _context = context; }
            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(_context.GetString(titleId));
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener) { _items = items; _onItem = listener; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _positive = text; _onPositive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _negative = text; _onNegative = handler; return this; }
            public AlertDialog Create()
            {
                var d = new AlertDialog(_context);
                if (_title != null) d.SetTitle(_title);
                if (_message != null) d.Add(_message, Android.Resource.Id.Message, 0, null);
                for (var i = 0; _items != null && i < _items.Length; i++) d.Add(_items[i], Android.Views.View.NoId, i, w => _onItem?.OnClick(d, w));
                if (_positive != null) d.Add(_positive, Android.Resource.Id.Button1, -1, w => _onPositive?.Invoke(d, new DialogClickEventArgs(w)));
                if (_negative != null) d.Add(_negative, Android.Resource.Id.Button2, -2, w => _onNegative?.Invoke(d, new DialogClickEventArgs(w)));
                return d;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatSpinner : Spinner
    {
        public AppCompatSpinner(Context context) : base(context) { }
        public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ColorStateList ThumbTintList { get; set; }
        /// <summary>
        /// Only stored; the real SwitchCompat tints its track drawable with this list.
        /// </summary>
        public ColorStateList TrackTintList { get; set; }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        /// <summary>
        /// A null theme is passed, so theme attributes in the drawable are not resolved against the
        /// context's theme, as the real AppCompatResources resolves them.
        /// </summary>
        public static Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId, null);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Only stored; the real CardView rounds the corners of its card background by this radius.
        /// </summary>
        public float Radius { get; set; }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>A pull (AndroidStandIn.Device.PullToRefresh) sets Refreshing and calls the listener and the Refresh event; the app clears Refreshing when done.</summary>
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        IOnRefreshListener _listener;
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        public void SetOnRefreshListener(IOnRefreshListener listener) => _listener = listener;
        internal void Pull()
        {
            if (!Enabled || Refreshing) return;
            Refreshing = true;
            _listener?.OnRefresh();
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        public interface IOnRefreshListener { void OnRefresh(); }
    }
}
