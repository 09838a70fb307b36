/*
 * Only the inflated layout differs from TextHeader; the back button hookup and Title work as in
 * the base and do nothing when the layout lacks those views.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace mindfullness.src.Activity.Header
{
    /// <summary>
    /// Header that holds only the mini player, for screens that have no title bar.
    /// </summary>
    public class SlimHeadeerForMediaPlayerOnly : TextHeader
    {
        public SlimHeadeerForMediaPlayerOnly(Context context) : base(context) { }
        public SlimHeadeerForMediaPlayerOnly(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SlimHeadeerForMediaPlayerOnly(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public SlimHeadeerForMediaPlayerOnly(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected SlimHeadeerForMediaPlayerOnly(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The base constructors call Setup, which reads this override, so the slim layout is
        /// inflated even though the override lives in the subclass.
        /// </summary>
        protected override int LayoutResource => Resource.Layout.header_slim;
    }
}
