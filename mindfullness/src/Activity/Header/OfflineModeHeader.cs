/*
 * Builds a header that shows the offline-mode layout. Setup inflates a fixed layout into the
 * header, bolds its text, makes its icon square and routes taps on its button to ClickAction.
 * ClickAction is read only when a tap arrives, so callers may set or replace it at any time.
 * SetActionItemImage swaps the button icon after setup.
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
    public class OfflineModeHeader : TextHeader
    {
        public OfflineModeHeader(Context context) : base(context)
        {
        }

        public OfflineModeHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public OfflineModeHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        public OfflineModeHeader(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected OfflineModeHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Callback run on each header button tap; while it is null, taps do nothing.
        /// </summary>
        public Action ClickAction { get; set; }

        protected override void Setup()
        {
            // Passing this as root attaches the inflated views to this header and returns this, so
            // the lookups below search the new children. Context must be a BaseActivity; otherwise
            // the cast yields null and this line throws.
            var v = (Context as BaseActivity).LayoutInflater.Inflate(
                Resource.Layout.header_offline_mode, this);
            var button = v.FindViewById<ImageButton>(Resource.Id.header_button);
            var image = v.FindViewById<ImageView>(Resource.Id.image);
            var text = v.FindViewById<DayNightTextView>(Resource.Id.text);
            text.SetTypeface(text.Typeface, TypefaceStyle.Bold);

            // Width and height get the same sum, so the icon stays square. The sum is the
            // smaller_margin dimension in pixels plus 20 dp converted to pixels, truncated to int;
            // for example 8.0 px plus 52.5 px gives 60.
            image.LayoutParameters.Width = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                  (Context as BaseActivity).GetPxFromDP(20));
            image.LayoutParameters.Height = (int) (Resources.GetDimension(Resource.Dimension.smaller_margin) +
                                                   (Context as BaseActivity).GetPxFromDP(20));
            image.SetImageResource(Resource.Drawable.save);
            // Removing the handler before adding it leaves exactly one subscription if Setup runs
            // again on the same button.
            button.Click -= HeaderButton_Click;
            button.Click += HeaderButton_Click;
        }

        /// <summary>
        /// Looks the button up by id, so it is found only once Setup has inflated the layout; the
        /// new icon replaces whatever the button showed.
        /// </summary>
        public void SetActionItemImage(int resource) =>
            FindViewById<ImageButton>(Resource.Id.header_button).SetImageResource(resource);

        private void HeaderButton_Click(object sender, EventArgs e) =>
            ClickAction?.Invoke();
    }
}
