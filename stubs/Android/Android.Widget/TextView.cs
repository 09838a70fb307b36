// Stand-in for Android.Widget.TextView, EditText, Button, CompoundButton and Switch (Mono.Android): text, hint, typeface, colour, size, input options, editor actions and checked state.
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidStandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";
        IInputFilter[] _filters = new IInputFilter[0];
        IOnEditorActionListener _onEditorAction;
        Drawable[] _compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            _text = ResourceFiles.Resolve(attrs.Android("text")) ?? "";
            Hint = ResourceFiles.Resolve(attrs.Android("hint"));
        }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = _filters.OfType<InputFilterLengthFilter>().Aggregate(value ?? "", (t, f) => t.Length > f.Max ? t.Substring(0, f.Max) : t);
                if (old != _text) TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
            }
        }
        public string Hint { get; set; }
        /// <summary>In sp, as the setter takes it.</summary>
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public float LetterSpacing { get; set; }
        internal bool AllCaps { get; private set; }
        internal int MinWidth { get; private set; }
        internal int MinHeight { get; private set; }
        internal int CurrentHintTextColor { get; private set; }
        public Typeface Typeface { get; private set; }
        public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();
        public ImeAction ImeOptions { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public string ImeActionLabel { get; private set; }
        public int MaxLines { get; private set; } = -1;
        public int MinLines { get; private set; } = -1;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual void SetTypeface(Typeface tf, [GeneratedEnum] TypefaceStyle style) => Typeface = style == TypefaceStyle.Normal || tf == null ? tf : Typeface.Create(tf, style);
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>The colour of the list's default state (the entry with no state), else its first.</summary>
        public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.Colors[Math.Max(0, Array.FindIndex(colors.States, st => st.Length == 0))];
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color.ToArgb();
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Sp ? size : TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics) / Resources.DisplayMetrics.ScaledDensity;
        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public void SetMinWidth(int minPixels) => MinWidth = minPixels;
        public void SetMinHeight(int minPixels) => MinHeight = minPixels;
        /// <summary>About half an em per character on one line, plus padding.</summary>
        internal override (int, int) MeasureContent()
        {
            var px = TextSize * (Resources?.DisplayMetrics.ScaledDensity ?? 1);
            return (Math.Max(Math.Max(MinimumWidth, MinWidth), PaddingLeft + PaddingRight + (int)Math.Ceiling(Text.Length * px * 0.55f)),
                    Math.Max(Math.Max(MinimumHeight, MinHeight), PaddingTop + PaddingBottom + (int)Math.Ceiling(px * 1.2f)));
        }
        /// <summary>
        /// The action id is ignored in this stub; Android also records it as the field's IME action
        /// id.
        /// </summary>
        public void SetImeActionLabel(string label, ImeAction actionId) => ImeActionLabel = label;
        /// <summary>
        /// Only the line limit changes in this stub; Android also drops the multi-line flag from
        /// the input type and scrolls the single line horizontally.
        /// </summary>
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : -1;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetMinLines(int minLines) => MinLines = minLines;
        public void SetFilters(IInputFilter[] filters) { _filters = filters ?? new IInputFilter[0]; Text = _text; }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => _compoundDrawables = new[] { start, top, end, bottom };
        public void SetOnEditorActionListener(IOnEditorActionListener l) => _onEditorAction = l;

        /// <summary>What the keyboard's action key does: the listener first, then the EditorAction event.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            // No default action follows in this stub when nothing handles the code; Android then
            // moves focus for Next or Previous and closes the keyboard for Done.
            if (_onEditorAction != null && _onEditorAction.OnEditorAction(this, actionCode, null)) return;
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        public interface IOnEditorActionListener { bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e); }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    /// <summary>Starts with the platform's field background (a plain drawable here), as a phone's EditText does.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Background = new ColorDrawable(Color.Transparent); }
        public EditText(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Background = new ColorDrawable(Color.Transparent); }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { _checked = attrs.Android("checked") == "true"; }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool Checked
        {
            get => _checked;
            set { if (_checked == value) return; _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
