/*
 * Builds a header with a bold title, a square save icon and a button whose taps call the Save
 * callback. Setup inflates the save-text layout into the header and wires the button. The callback
 * is looked up on every tap rather than captured during Setup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls.TextFields;

namespace mindfullness.src.Activity.Header
{
    public class SaveTextHeader : TextHeader
    {
        public SaveTextHeader(Context context) : base(context)
        {
        }

        public SaveTextHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SaveTextHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SaveTextHeader(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected SaveTextHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Action run when the header button is tapped; left unset, a tap has no effect.
        /// </summary>
        public Action Save { get; set; }

        protected override void Setup()
        {
            // With this as root, the inflated children become part of the header and v refers to
            // the header. A Context that is not a BaseActivity makes the cast null and throws
            // here.
            var v = (Context as BaseActivity).LayoutInflater.Inflate(Resource.Layout.header_save_text,
                this);
            var button = v.FindViewById<ImageButton>(Resource.Id.header_button);
            var image = v.FindViewById<ImageView>(Resource.Id.image);
            var text = v.FindViewById<DayNightTextView>(Resource.Id.text);
            text.SetTypeface(text.Typeface, TypefaceStyle.Bold);

            // Square icon side: the smaller_margin dimension plus 20 dp, both in pixels, truncated
            // to int; 10.5 px plus 30 px yields 40.
            image.LayoutParameters.Width = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                  (Context as BaseActivity).GetPxFromDP(20));
            image.LayoutParameters.Height = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                   (Context as BaseActivity).GetPxFromDP(20));
            image.SetImageResource(Resource.Drawable.save);
            // Detach then attach, so repeated Setup calls never stack duplicate handlers.
            button.Click -= Save_Click;
            button.Click += Save_Click;
        }

        /// <summary>
        /// The null-conditional call skips the invocation when no Save action is assigned.
        /// </summary>
        private void Save_Click(object sender, EventArgs e) =>
            Save?.Invoke();
    }
}
