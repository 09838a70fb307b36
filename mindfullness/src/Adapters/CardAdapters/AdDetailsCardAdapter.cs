/*
 * Shows a single ad view as the first row of a details card list and passes every other row to the
 * details card rendering it inherits. The list constructor inserts a null placeholder at index 0.
 * GetItemViewType returns 0 for that index, and OnCreateViewHolder answers type 0 with an
 * AdViewHolder wrapping an empty RelativeLayout. When that holder is bound, RenderAdCell moves the
 * one shared AdView into it. AdView must be assigned before the first row binds.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using Android.Views;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Background.Work.Views.Controls;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.RecyclerView.Widget;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Adapters.Ads;
using Android.Widget;
using App.Helpers.Entities;
using Android.Runtime;
using Android.Content;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class AdDetailsCardAdapter : DetailsCardAdapter
    {
        /// <summary>
        /// A single view instance that is moved into whichever holder binds position 0, since an
        /// Android view can have only one parent at a time.
        /// </summary>
        public View AdView { get; set; }

        public AdDetailsCardAdapter()
        {
        }
        public AdDetailsCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {
            // The null entry reserves position 0 for the ad so that real items start at index 1;
            // the parameterless constructor does not insert it.
            Items.Insert(0, null);
        }

        public AdDetailsCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AdViewHolder)
            {
                // RenderAdCell works on the shared Cell field rather than on the holder, so Cell
                // has to point at this holder's container before the call.
                Cell = (holder as AdViewHolder).Container;
                Cell.Tag = position;
                RenderAdCell(position);
            }
            else
                base.OnBindViewHolder(holder, position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Normal rows rely on the base view type being greater than 0; a base type of 0 or
            // less would get an ad holder.
            if (viewType > 0)
                return base.OnCreateViewHolder(parent, viewType);
            return new AdViewHolder(new RelativeLayout(Activity));

        }

        public override int GetItemViewType(int position)
        {
            if (position == 0)
                return 0;
            return base.GetItemViewType(position);
        }

        public override Size Size()
        {
            var margin = Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);
            // Two square cards per row, with margins counted five times across the width: a 1080
            // px window and a 16 px margin give (1080 - 80) / 2 = 500 for both sides.
            var width = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);
            var height = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);

            return new Size { Width = width, Height = height };
        }

        protected virtual void RenderAdCell(int position)
        {
            try
            {
                var cellMargin = (int)Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);

                // A recycled container may still hold an earlier ad, so it is emptied before the
                // ad is added.
                if (Cell.ChildCount > 0)
                    Cell.RemoveAllViews();

                // Detaching AdView from its previous container first avoids the exception Android
                // raises when a view that already has a parent is added again.
                if (AdView.Parent != null && AdView.Parent is ViewGroup)
                    (AdView.Parent as ViewGroup).RemoveAllViews();

                // The ad spans both card columns plus the gap between them: with the numbers
                // above, 500 * 2 + 16 = 1016 wide and 500 high.
                Cell.AddView(AdView, new ViewGroup.LayoutParams(Size().Width * 2 + cellMargin, Size().Height));

            }
            catch (ObjectDisposedException e)
            {
                var message = new DataMessageException("RenderCell", e);
                message.AddData("type", GetType().ToString());
                // Records which of the two views was null, to show whether the ad or the cell had
                // gone away when the disposal error occurred.
                message.AddData("AdView == null", (AdView == null).ToString());
                message.AddData("Cell", (Cell == null).ToString());
                Activity.HandleBaseError(message);
            }
            catch (Exception e)
            {
                // Any other failure, including a null AdView reaching AdView.Parent, is reported
                // together with the ad_not_shown text.
                var message = new DataMessageException("RenderCell", e);
                message.AddData("type", GetType().ToString());
                Activity.HandleBaseError(message, Activity.Resources.GetString(Resource.String.ad_not_shown));
            }
        }
    }
}
