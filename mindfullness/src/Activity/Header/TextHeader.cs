using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace mindfullness.src.Activity.Header
{
    /// <summary>
    /// Screen header: a back button, the screen's title and the mini player (playerControl), which
    /// DalvetraMenuActivity shows while the media service runs. Subclasses inflate their own layout in
    /// Setup.
    /// </summary>
    public class TextHeader : RelativeLayout
    {
        public TextHeader(Context context) : base(context) { Setup(); }
        public TextHeader(Context context, IAttributeSet attrs) : base(context, attrs) { Setup(); }
        public TextHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Setup(); }
        public TextHeader(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Setup(); }
        protected TextHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected virtual int LayoutResource => Resource.Layout.header_text;

        /// <summary>
        /// The screen's title; headers without a title view ignore it.
        /// </summary>
        public string Title
        {
            get => FindViewById<TextView>(Resource.Id.header_title)?.Text;
            set { if (FindViewById<TextView>(Resource.Id.header_title) is TextView t) t.Text = value; }
        }

        protected virtual void Setup()
        {
            // Context must be the activity the header sits in.
            ((Android.App.Activity)Context).LayoutInflater.Inflate(LayoutResource, this);
            if (FindViewById<ImageButton>(Resource.Id.header_back) is ImageButton back)
                back.Click += (sender, e) => ((Android.App.Activity)Context).OnBackPressed();
        }
    }
}
