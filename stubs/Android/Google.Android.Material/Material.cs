// Stand-in for Google.Android.Material (Xamarin.Google.Android.Material): MaterialButton, TextInputLayout/TextInputEditText, SwitchMaterial and Snackbar, whose action is a button a device can tap.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Google.Android.Material.Button
{
    public class MaterialButton : AndroidX.AppCompat.Widget.AppCompatButton
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected MaterialButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ColorStateList IconTint { get; set; }
        public ColorStateList StrokeColor { get; set; }
        public global::Android.Graphics.Drawables.Drawable Icon { get; set; }
        public int CornerRadius { get; set; }
        public int StrokeWidth { get; set; }
        public void SetIconTintResource(int iconTintResourceId) => IconTint = Tint(iconTintResourceId);
        public void SetStrokeColorResource(int strokeColorResourceId) => StrokeColor = Tint(strokeColorResourceId);
        /// <summary>
        /// Builds a one-state list from the resource's single colour, so a selector resource loses
        /// its per-state colours. Material's button loads the whole ColorStateList from the
        /// resource.
        /// </summary>
        ColorStateList Tint(int colorId) => new ColorStateList(new[] { new int[0] }, new[] { Resources.GetColor(colorId, null).ToArgb() });
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        string _error, _helperText;
        bool _errorEnabled, _helperTextEnabled;

        public TextInputLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public TextInputLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Orientation = Orientation.Vertical; }
        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Hint { get; set; }
        public EditText EditText { get { for (var i = 0; i < ChildCount; i++) if (GetChildAt(i) is EditText edit) return edit; return null; } }
        public bool ErrorEnabled { get => _errorEnabled; set { _errorEnabled = value; if (!value) _error = null; } }
        public string Error
        {
            get => _errorEnabled ? _error : null;
            set { if (!_errorEnabled && string.IsNullOrEmpty(value)) return; _errorEnabled = true; _error = string.IsNullOrEmpty(value) ? null : value; }
        }
        public bool HelperTextEnabled { get => _helperTextEnabled; set { _helperTextEnabled = value; if (!value) _helperText = null; } }
        public string HelperText
        {
            get => _helperTextEnabled ? _helperText : null;
            set { if (string.IsNullOrEmpty(value)) { HelperTextEnabled = false; return; } _helperTextEnabled = true; _helperText = value; }
        }
    }

    public class TextInputEditText : AndroidX.AppCompat.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    public class SwitchMaterial : AndroidX.AppCompat.Widget.SwitchCompat
    {
        public SwitchMaterial(Context context) : base(context) { }
        public SwitchMaterial(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchMaterial(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SwitchMaterial(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
        public View View { get; protected set; }
        public int Duration { get; protected set; }

        public void Show()
        {
            Device.Shown(this);
            if (Duration != LengthIndefinite) new Handler(Looper.MainLooper).PostDelayed(Dismiss, Duration == LengthShort ? 1500 : Duration == LengthLong ? 2750 : Duration);
        }
        public void Dismiss() => Device.Hidden(this);
    }

    public class Snackbar : BaseTransientBottomBar
    {
        Snackbar(View anchor, string text, int duration)
        {
            var layout = new LinearLayout(anchor.Context);
            layout.AddView(new TextView(anchor.Context) { Text = text });
            View = layout;
            Duration = duration;
        }

        /// <summary>
        /// Any non-null view is accepted here, and the error is a plain RuntimeException.
        /// Material's Snackbar.make searches the view's parents for a suitable one and throws
        /// IllegalArgumentException with this message when none is found, so a catch for that type
        /// misses here.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) =>
            view == null ? throw new Java.Lang.RuntimeException("No suitable parent found from the given view. Please provide a valid view.") : new Snackbar(view, text, duration);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            // Each call adds another button, even with a null handler or empty text. Material
            // keeps one action and hides it in those cases.
            var action = new global::Android.Widget.Button(View.Context) { Text = text };
            action.Click += (s, e) => { clickHandler?.Invoke(action); Dismiss(); };
            ((ViewGroup)View).AddView(action);
            return this;
        }
    }
}
