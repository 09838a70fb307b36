/*
 * Places one shared ad view at the top of a full-width large card list and leaves every other row
 * to the large topic card rendering. A null item inserted at index 0 gets view type 0, which
 * OnCreateViewHolder turns into an AdViewHolder around an empty RelativeLayout. All other
 * positions get type 1. Binding that holder moves AdView into its container, so AdView must be set
 * before position 0 binds.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Entities;
using mindfullness;
using mindfullness.src.Adapters.Ads;
using System;
using System.Collections.Generic;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class AdLargeCardAdapter : TopicLargeCardAdapter
    {
        public View AdView { get; set; }

        public AdLargeCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {
            // Reserves position 0 for the ad, which shifts the real items down by one.
            Items.Insert(0, null);
        }

        public AdLargeCardAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AdViewHolder)
            {
                // Points the shared Cell field at this holder's container, because RenderAdCell
                // reads Cell rather than the holder.
                Cell = (holder as AdViewHolder).Container;
                Cell.Tag = position;
                RenderAdCell(position);
            }
            else
                base.OnBindViewHolder(holder, position);
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType > 0)
                return base.OnCreateViewHolder(parent, viewType);
            return new AdViewHolder(new RelativeLayout(Activity));
        }

        public override int GetItemViewType(int position)
        {
            if (position == 0)
                return 0;
            // Every non-ad row gets type 1, which sends it to the base holder creation.
            return 1;
        }

        public override Size Size()
        {
            var width = UiStyles.Instance.GetWindowWidth - Activity.GetPxFromDP(30);
            // Uses integer division before the multiply for a 16:9 height: a width of 1000 gives
            // 1000 / 16 = 62, and 62 * 9 = 558 rather than 562.
            var height = width / 16 * 9;

            return new Size { Width = width, Height = height };

        }

        protected virtual void RenderAdCell(int position)
        {
            try
            {
                if (Cell.ChildCount > 0)
                    Cell.RemoveAllViews();

                // The ad may still belong to the container of a previous bind; it has to be
                // detached before it can be added here.
                if (AdView.Parent != null && AdView.Parent is ViewGroup)
                    (AdView.Parent as ViewGroup).RemoveAllViews();

                // One large card per row, so the ad is as wide as a card.
                Cell.AddView(AdView, new ViewGroup.LayoutParams(Size().Width, Size().Height));

            }
            catch (Exception e)
            {
                var message = new DataMessageException("RenderCell", e);
                message.AddData("type", GetType().ToString());
                Activity.HandleBaseError(message);
            }
        }
    }
}
