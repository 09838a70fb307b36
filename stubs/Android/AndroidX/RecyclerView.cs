// Stand-in for AndroidX.RecyclerView (Xamarin.AndroidX.RecyclerView): every position is created and bound at once (no recycling), the holders' views become the list's children (a ViewPager2's list: only its current page's); scrolling is driven by ScrollToPosition and the device's scroll to the end.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        Adapter _adapter;
        LayoutManager _layout;
        readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> _listeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Adapter GetAdapter() => _adapter;
        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Lists.Remove(this);
            _adapter = adapter;
            adapter?.Lists.Add(this);
            Bind();
        }
        public void SetLayoutManager(LayoutManager layout) { _layout = layout; if (layout != null) layout.List = this; }
        public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);
        public int ItemDecorationCount => _decorations.Count;
        public void AddOnScrollListener(OnScrollListener listener) => _listeners.Add(listener);
        public void ClearOnScrollListeners() => _listeners.Clear();

        public virtual void OnScrolled(int dx, int dy) { }
        /// <summary>Makes the position the first visible one; like a layout pass that changes the visible range, it reports OnScrolled(0, 0).</summary>
        public void ScrollToPosition(int position)
        {
            if (_layout is LinearLayoutManager lm) lm.First = Math.Max(0, Math.Min(position, (_adapter?.ItemCount ?? 0) - 1));
            Scrolled(0, 0);
        }

        /// <summary>A user's drag to the last item: dragging, scrolled down, idle.</summary>
        internal void ScrollToEnd()
        {
            foreach (var l in _listeners.ToArray()) l.OnScrollStateChanged(this, ScrollStateDragging);
            if (_layout is LinearLayoutManager lm) lm.First = Math.Max(0, (_adapter?.ItemCount ?? 0) - 1);
            Scrolled(0, 1);
            foreach (var l in _listeners.ToArray()) l.OnScrollStateChanged(this, ScrollStateIdle);
        }

        void Scrolled(int dx, int dy)
        {
            OnScrolled(dx, dy);
            foreach (var l in _listeners.ToArray()) l.OnScrolled(this, dx, dy);
        }

        internal void Bind()
        {
            RemoveAllViews();
            _items.Clear();
            if (_adapter == null) return;
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                _adapter.OnBindViewHolder(holder, position);
                _items.Add(holder.ItemView);
                if (Page == null || Page == position) AddView(holder.ItemView);
                // The offsets are asked for and then discarded, unlike the real RecyclerView,
                // which adds them around each child when it lays out.
                foreach (var decor in _decorations) decor.GetItemOffsets(new Rect(0, 0, 0, 0), holder.ItemView, this, new State());
            }
        }

        /// <summary>A ViewPager2's list: every page is bound, only the page at this position is on screen (a child).</summary>
        internal int? Page;
        readonly List<View> _items = new List<View>();
        internal void ShowPage(int position)
        {
            Page = position;
            RemoveAllViews();
            if (position < _items.Count) AddView(_items[position]);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Lists = new List<RecyclerView>();
            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() { foreach (var list in Lists.ToArray()) list.Bind(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public View ItemView { get; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
        }

        public class State : Java.Lang.Object { }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView List { get; set; }
            public int ItemCount => List?.GetAdapter()?.ItemCount ?? 0;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        /// <summary>
        /// reverseLayout is ignored and orientation is only stored, so nothing is laid out. The
        /// real manager places items along the orientation and, when reverseLayout is true, starts
        /// from the end.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; }
        internal int First { get; set; }
        public int FindFirstVisibleItemPosition() => ItemCount == 0 ? -1 : First;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// spanCount is only stored; the real GridLayoutManager arranges the items into that many
        /// spans.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context, Vertical, false) { SpanCount = spanCount; }
        public int SpanCount { get; }
    }
}
