/*
 * Adds no behaviour of its own: each of its five constructors only passes through to
 * RelativeLayout. It therefore inflates from XML and lays out its children exactly as its base
 * class does.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace mindfullness.src.Controls
{
    /// <summary>
    /// Card container with rounded corners; it lays out its children as a RelativeLayout does.
    /// </summary>
    public class RoundedRelativeLayout : RelativeLayout
    {
        public RoundedRelativeLayout(Context context) : base(context) { }
        public RoundedRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RoundedRelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RoundedRelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        /// <summary>
        /// The handle constructor lets the Android runtime wrap an existing Java instance of this
        /// view.
        /// </summary>
        protected RoundedRelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
