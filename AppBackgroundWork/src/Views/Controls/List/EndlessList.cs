/*
 * Provides a vertical or two-column RecyclerView that requests more data as the user nears the end
 * of the loaded items. Init picks the layout manager and spacing decoration. RefreshData installs
 * an adapter with the expected total and resets the page to 0. OnScrolled raises RequireNextPage
 * with the next page, then holds off through IsPageLoading until the caller clears it. The
 * small-cell decoration needs the total and each cell's position in its view tag.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;


namespace App.Background.Work.Views.Controls.List
{
    public class EndlessList : RecyclerView
    {
        public EndlessList(Context context)
            : base(context)
        {
        }
        public EndlessList(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public EndlessList(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }


        protected EndlessList(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }


        /// <summary>
        /// Null until one of the Init overloads runs, and OnScrolled does nothing while it is null;
        /// the grid manager fits here because GridLayoutManager derives from LinearLayoutManager.
        /// </summary>
        public LinearLayoutManager Manager { get; set; }
        /// <summary>
        /// How many unseen items may remain below the visible ones before the next page is
        /// requested.
        /// </summary>
        int itemsThreshhold = 6;

        public event NeedNextPageDelegate RequireNextPage;
        public RecyclerView.ItemDecoration Decorator { get; set; }

        private int TotalItems { get; set; }

        /// <summary>
        /// The last page asked for; RefreshData sets the first page, 0.
        /// </summary>
        private long Page { get; set; }

        public virtual void Init(BaseActivity ba)
        {
            this.Manager = new LinearLayoutManager(ba, LinearLayoutManager.Vertical, false);
            SetLayoutManager(this.Manager);
            Decorator = new ItemOffsetDecoration((int)this.Resources.GetDimension(Resource.Dimension.default_margin_horizontal));
            AddItemDecoration(Decorator);         
        }
        public virtual void Init(BaseActivity ba, bool smallcell)
        {
            this.Manager = new GridLayoutManager(this.Context, 2);
            SetLayoutManager(this.Manager);
            Decorator = new ItemOffsetDecorationSmallCell((int)this.Resources.GetDimension(Resource.Dimension.default_margin_horizontal));
            AddItemDecoration(Decorator);
        }

        public void RefreshData(Adapter adapter, int totalItems)
        {
            // The small-cell decoration needs the total to find the last row and give it extra
            // bottom space.
            if(this.Decorator is ItemOffsetDecorationSmallCell)
            {
                (this.Decorator as ItemOffsetDecorationSmallCell).TotalItems = totalItems;
            }
            SetAdapter(adapter);
            this.TotalItems = totalItems;
            this.Page = 0;
        }
        /// <summary>
        /// Set true after each next-page request; no further request is raised until a caller sets
        /// it back to false.
        /// </summary>
        public bool IsPageLoading { get; set; }
        public override void OnScrolled(int dx, int dy)
        {
            base.OnScrolled(dx, dy);
            if (Manager != null)
            {
                var visibleItemCount = ChildCount;
                var totalItemCount = Manager.ItemCount;
                var firstVisibleItem = Manager.FindFirstVisibleItemPosition();

                // Once the adapter holds at least TotalItems items, scrolling raises no more
                // requests.
                if (TotalItems > totalItemCount)
                {
                    // Example: 20 items loaded, the first visible at position 10 and 5 on screen
                    // leave 20 - 15 = 5 items below, which is within 6, so a page is requested.
                    if (totalItemCount - (firstVisibleItem + visibleItemCount) <= itemsThreshhold)
                    {
                        if (!IsPageLoading)
                        {
                            if (RequireNextPage != null)
                            {
                                // The argument is the page after the last one asked for.
                                this.RequireNextPage.Invoke(++this.Page);
                                this.IsPageLoading = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Errors while clearing child views or disposing the adapter are caught and ignored, so
        /// disposal does not throw from these steps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            try
            {
                this.RemoveAllViews();
                this.GetAdapter()?.Dispose();
            }
            catch { }
        }
    }
    /// <summary>
    /// Offsets each item on the left, top and right but not below, so stacked items sit one offset
    /// apart.
    /// </summary>
    public class ItemOffsetDecoration : RecyclerView.ItemDecoration
    {
        private int mItemOffset;
        public ItemOffsetDecoration(int itemOffset)
        {
            mItemOffset = itemOffset;
        }

        public override void GetItemOffsets(Rect outRect, Android.Views.View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            outRect.Set(mItemOffset, mItemOffset, mItemOffset, 0);
        }
    }
    public class LeftOffsetDecoration : RecyclerView.ItemDecoration
    {
        private int mItemOffset;
        public LeftOffsetDecoration(int itemOffset)
        {
            mItemOffset = itemOffset;
        }

        public override void GetItemOffsets(Rect outRect, Android.Views.View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            outRect.Set(mItemOffset, 0, 0, 0);
        }
    }
    public class AllInOffsetDecoration : RecyclerView.ItemDecoration
    {
        private int mItemOffset;
        public AllInOffsetDecoration(int itemOffset)
        {
            mItemOffset = itemOffset;
        }

        public override void GetItemOffsets(Rect outRect, Android.Views.View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            // Halving the sides lets two neighbouring items add up to one full offset between
            // them.
            outRect.Set(mItemOffset / 2, mItemOffset, mItemOffset / 2, mItemOffset);
        }
    }
    /// <summary>
    /// Spacing for a two-column grid: outer edges get the full offset, the gaps between columns and
    /// between rows are split into halves, and the first and last rows get extra space.
    /// </summary>
    public class ItemOffsetDecorationSmallCell : RecyclerView.ItemDecoration
    {
        protected int mItemOffset;

        public int TotalItems { get; set; }

        public ItemOffsetDecorationSmallCell(int itemOffset)
        {
            mItemOffset = itemOffset;
        }

        protected virtual void GenerateOffsets(Rect outRect, Android.Views.View view)
        {
            int offsetTop = 0;
            int offsetBottom = mItemOffset / 2;
            // The view tag must hold the adapter position as text; a missing or non-numeric tag
            // throws here.
            int position = int.Parse(view.Tag.ToString());
            if (position == 0 || position == 1)
            { offsetTop = mItemOffset; }
            else
            { offsetTop = mItemOffset / 2; }
            // With an even total, both cells of the last row get double bottom space, e.g. 6 items
            // gives positions 4 and 5; with an odd total only the lone last cell does, e.g. 5
            // items gives position 4.
            if (this.TotalItems % 2 == 0)
            {
                if (position == TotalItems - 1)
                { offsetBottom = mItemOffset * 2; }
                if (position == TotalItems - 2)
                { offsetBottom = mItemOffset * 2; }
            }
            else
            {
                if (position == TotalItems - 1)
                { offsetBottom = mItemOffset * 2; }
            }
            // Even positions sit in the left column, so their full offset is on the outer left and
            // the half offset faces the other column.
            if (position % 2 == 0)
            {
                outRect.Set(mItemOffset, offsetTop, mItemOffset / 2, offsetBottom);
            }
            else
            {
                outRect.Set(mItemOffset / 2, offsetTop, mItemOffset, offsetBottom);
            }
        }
        public override void GetItemOffsets(Rect outRect, Android.Views.View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            GenerateOffsets(outRect, view);
        }
    }
    public abstract class EndlessBaseAdapter : RecyclerView.Adapter
    {
        public event InvokeLoadData OnLoadData;
        public bool IsDataLoading { get; set; }

        public EndlessBaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership jho) : base(javaReference, jho)
        {

        }
        public EndlessBaseAdapter() : base()
        {

        }

        /// <summary>
        /// Passes the page to every OnLoadData handler; with no handler attached nothing happens.
        /// </summary>
        public void TriggerLoadData(int page)
        {
            if (OnLoadData != null)
            {
                this.OnLoadData(page);
            }
        }
        public int DefaultCellPadding { get; set; }

        public delegate void InvokeLoadData(int page);
    }
    
}
