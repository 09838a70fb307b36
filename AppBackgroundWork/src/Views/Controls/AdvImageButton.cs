/*
 * An ImageButton subclass that adds no behaviour of its own; each constructor passes its arguments
 * unchanged to the matching ImageButton constructor.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// Image button base of the app's picture buttons.
    /// </summary>
    public class AdvImageButton : ImageButton
    {
        public AdvImageButton(Context context) : base(context) { }
        /// <summary>
        /// Layout inflation calls this overload for a button declared in XML, handing it the XML
        /// attributes.
        /// </summary>
        public AdvImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AdvImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public AdvImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        /// <summary>
        /// The Android runtime calls this overload to wrap an existing Java object.
        /// </summary>
        protected AdvImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
