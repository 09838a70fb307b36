/*
 * A RecyclerView that lays its items out in one horizontal row. The constructors only forward to
 * RecyclerView, so no layout manager or adapter is set until Init runs.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// One row of cards that scrolls sideways; Init attaches the adapter.
    /// </summary>
    public class HorizontalScrollMenu : RecyclerView
    {
        public HorizontalScrollMenu(Context context) : base(context) { }
        public HorizontalScrollMenu(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollMenu(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected HorizontalScrollMenu(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void Init(Adapter adapter)
        {
            // The false argument (no reverse layout) keeps the first item at the start edge. A
            // RecyclerView shows no items without a layout manager, so Init must run before the
            // row can appear.
            SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false));
            SetAdapter(adapter);
        }
    }
}
