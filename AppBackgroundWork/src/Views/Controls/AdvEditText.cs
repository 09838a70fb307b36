/*
 * Text input layout that builds its own AppCompatEditText child and forwards text, length limit,
 * line counts, IME options and a start-side icon to it. Keyboard editor actions go to
 * OnActionHandled. Validate trims the text and shows the layout's required-field error when
 * nothing remains.
 */
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using App.Background.Work.Helpers;
using Android.Text;
using Android.Graphics;
using Google.Android.Material.TextField;

namespace App.Background.Work.Views.Controls
{
    public class AdvEditText : TextInputLayout, TextView.IOnEditorActionListener
    {

        public AppCompatEditText TextEdit { get; set; }

        public Action<TextView, ImeAction, KeyEvent> OnActionHandled { get; set; }

        public AdvEditText(Context context) : base(context)
        {
            Init();
        }

        public AdvEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public AdvEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        /// <summary>
        /// A view rebuilt from a Java handle already holds its inner edit field.
        /// </summary>
        protected AdvEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            TextEdit = EditText as AppCompatEditText;
        }

        protected void Init()
        {
            // Each ordinary constructor adds a new child edit field sized to fill the layout and
            // registers this view for its editor actions.
            TextEdit = new AppCompatEditText(Context);
            TextEdit.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            AddView(TextEdit);
            TextEdit.SetOnEditorActionListener(this);
        }

        public void SetMaxLength(int length)
        {
            // Replaces any existing input filters, so only this limit applies; e.g. 10 stops input
            // at ten characters.
            TextEdit.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(length) });
        }

        public void SetTextColor(Color color)
        {
            TextEdit.SetTextColor(color);
        }

        public int MaxLines { get { return TextEdit.MaxLines; } set { TextEdit.SetMaxLines(value); } }
        public int MinLines { get { return TextEdit.MinLines; } set { TextEdit.SetMinLines(value); } }

        public void SetLeftDrawable(int resource)
        {
            // The icon is placed on the start side, which is the left in left-to-right layouts.
            var bmp = IconHelper.GetIcon(Context as BaseActivity, resource);
            TextEdit.SetCompoundDrawablesRelativeWithIntrinsicBounds(new BitmapDrawable(Context.Resources, bmp), null, null, null);
        }

        public void SetLeftDrawable(Drawable drw)
        {
            TextEdit.SetCompoundDrawablesRelativeWithIntrinsicBounds(drw, null, null, null);
        }

        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            // Returning true marks every editor action as consumed, so the keyboard's default
            // action is not carried out; OnActionHandled may be null.
            OnActionHandled?.Invoke(v, actionId, e);
            return true;
        }

        public string Text
        {
            get { return TextEdit.Text; }
            set { TextEdit.Text = value; }
        }

        public ImeAction ImeOptions
        {
            get { return TextEdit.ImeOptions; }
            set { TextEdit.ImeOptions = value; }
        }

        public void SetImeActionId(string label, ImeAction act)
        {
            TextEdit.SetImeActionLabel(label, act);
        }

        public void SetSingleLine()
        {
            TextEdit.SetSingleLine(true);
        }

        public void SetMultiLine()
        {
            // Setting InputType replaces any earlier flags with multi-line text, and the field
            // grows to at most five lines.
            TextEdit.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
            TextEdit.SetMaxLines(5);
        }

        public bool Validate()
        {
            // Trimming writes back into the field, so "  abc " becomes "abc" even when validation
            // passes.
            TextEdit.Text = TextEdit.Text.Trim();
            if (string.IsNullOrWhiteSpace(TextEdit.Text))
            {
                // Whitespace-only input fails with the required-field message; on success, both
                // the error and the helper text are cleared.
                ErrorEnabled = true;
                Error = Resources.GetString(Resource.String.texdtfield_validation_required);
                return false;
            }
            ErrorEnabled = false;
            HelperTextEnabled = false;
            HelperText = "";
            Error = "";
            return true;
        }
    }
}
