/*
 * Builds a header telling the user that offline mode is not available. It follows the same flow as
 * the offline-mode header: Setup inflates its own layout into this view, bolds the text, sizes the
 * icon and forwards button taps to ClickAction. There is no method to change the button icon, so
 * the button keeps the icon its layout gives it.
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
    public class OfflineModeNotAvailableHeader : TextHeader
    {
        public OfflineModeNotAvailableHeader(Context context) : base(context)
        {
        }

        public OfflineModeNotAvailableHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public OfflineModeNotAvailableHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        public OfflineModeNotAvailableHeader(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected OfflineModeNotAvailableHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Invoked once per tap on the header button; a null value makes taps a no-op.
        /// </summary>
        public Action ClickAction { get; set; }

        protected override void Setup()
        {
            // Inflation attaches the layout under this header and returns the header itself. The
            // cast requires the hosting Context to be a BaseActivity, or the LayoutInflater access
            // throws.
            var v = (Context as BaseActivity).LayoutInflater.Inflate(
                Resource.Layout.header_offline_mode_not_available, this);
            var button = v.FindViewById<ImageButton>(Resource.Id.header_button);
            var image = v.FindViewById<ImageView>(Resource.Id.image);
            var text = v.FindViewById<DayNightTextView>(Resource.Id.text);
            text.SetTypeface(text.Typeface, TypefaceStyle.Bold);

            // Both sides are set to smaller_margin plus 20 dp in pixels, with the fraction dropped
            // by the int cast; 12.0 px plus 40.0 px gives 52 px square.
            image.LayoutParameters.Width = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                  (Context as BaseActivity).GetPxFromDP(20));
            image.LayoutParameters.Height = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                   (Context as BaseActivity).GetPxFromDP(20));
            image.SetImageResource(Resource.Drawable.save);
            // Unsubscribing first prevents a second Setup call from making one tap fire the
            // callback twice.
            button.Click -= HeaderButton_Click;
            button.Click += HeaderButton_Click;
        }

        /// <summary>
        /// Reads ClickAction at tap time, so the latest assigned callback runs.
        /// </summary>
        private void HeaderButton_Click(object sender, EventArgs e) =>
            ClickAction?.Invoke();
    }
}
