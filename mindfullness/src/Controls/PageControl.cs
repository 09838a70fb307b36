/*
 * Setup builds the indicator. It removes any previous bubble row, creates a new horizontally
 * centred LinearLayout with a freshly generated id, and adds count bubbles, each with its own
 * GradientDrawable in the inactive colour. SetActiveBubble looks the row up through ContainerId
 * and recolours every child in it, so Setup must run first to give it a row. Subclasses hook in
 * through the size, margin, colour, SetupSingleItem and AddViewToContainer overrides.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views.Base;

namespace mindfullness.src.Controls
{
    /// <summary>
    /// Page indicator: a row of round bubbles, one per page, the active one in the active colour.
    /// Subclasses change the bubble size, colours and content.
    /// </summary>
    public class PageControl : RelativeLayout
    {
        public delegate void PageChanged(int position);

        public PageControl(Context context) : base(context) { }
        public PageControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PageControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public PageControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected PageControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Id of the LinearLayout that holds the bubbles.
        /// </summary>
        public int ContainerId { get; private set; }

        /// <summary>
        /// Builds count bubbles (numbered 1..count for SetupSingleItem) and marks the first active.
        /// </summary>
        public virtual void Setup(int count, LogicActivity la)
        {
            // A ContainerId of 0 means Setup has not run yet. Otherwise the old row is detached
            // from whatever parent holds it, so a repeated Setup replaces the bubbles instead of
            // adding a second row.
            var old = ContainerId == 0 ? null : FindViewById<LinearLayout>(ContainerId);
            (old?.Parent as ViewGroup)?.RemoveView(old);
            // A generated id cannot clash with ids from the layout resources. SetActiveBubble
            // finds the row by this id.
            ContainerId = View.GenerateViewId();
            var container = new LinearLayout(la) { Id = ContainerId, Orientation = Orientation.Horizontal };
            container.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            (container.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterHorizontal);
            var size = SingleItemSize(la);
            // i runs from 1 to count, so SetupSingleItem gets 1-based positions. A count of zero
            // or less builds an empty row and makes no bubble active.
            for (var i = 1; i <= count; i++)
            {
                var bubble = new RelativeLayout(la);
                // Each bubble has the margin on both sides, so neighbouring bubbles sit two
                // margins apart. With the defaults, 8 dp bubbles with 4 dp on each side are 16 dp
                // apart from centre to centre.
                var lp = new LinearLayout.LayoutParams(size.Width, size.Height) { LeftMargin = ItemMargin(la), RightMargin = ItemMargin(la) };
                bubble.LayoutParameters = lp;
                // Each bubble gets its own drawable, so recolouring one bubble leaves the others
                // unchanged.
                var shape = new GradientDrawable();
                shape.SetColor((int)InActiveBackground());
                bubble.Background = shape;
                SetupSingleItem(bubble, i);
                container.AddView(bubble);
            }
            AddViewToContainer(container);
            if (count > 0)
                SetActiveBubble(0);
        }

        protected virtual void AddViewToContainer(View view) => AddView(view);

        public virtual Size SingleItemSize(LogicActivity la) => new Size(la.GetPxFromDP(8), la.GetPxFromDP(8));

        public virtual int ItemMargin(LogicActivity la) => la.GetPxFromDP(4);

        /// <summary>
        /// The colours are resolved against a new theme created from these resources, not against
        /// the activity's theme.
        /// </summary>
        public virtual Color ActiveBackground() => Resources.GetColor(Resource.Color.colorPrimary, Resources.NewTheme());

        public virtual Color InActiveBackground() => Resources.GetColor(Resource.Color.controlGray, Resources.NewTheme());

        /// <summary>
        /// Fills one bubble; position is 1-based. Plain bubbles stay empty.
        /// </summary>
        protected virtual void SetupSingleItem(RelativeLayout v, int position) { }

        /// <summary>
        /// index is 0-based.
        /// </summary>
        public virtual void SetActiveBubble(int index)
        {
            var l = FindViewById<LinearLayout>(ContainerId);
            for (var i = 0; l != null && i < l.ChildCount; i++)
                (l.GetChildAt(i).Background.Mutate() as GradientDrawable).SetColor((int)(i == index ? ActiveBackground() : InActiveBackground()));
        }
    }
}
