/*
 * Card adapter that overlays a duration label, with a white-tinted clock icon, at the bottom-left
 * of each card after the base card is drawn. The label is created once per cell with the fixed
 * DurationId. On later binds of a recycled cell it is found by that id and only its text is
 * updated. SetUpTextWithImage builds the label, and callers add their own alignment rule and then
 * add it to the cell.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Helpers.Objects;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Entities;
using Google.Android.Material.Card;
using mindfullness;
using mindfullness.src.Controls;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using Newtonsoft.Json;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class DetailsCardAdapter : CardAdapter
    {
        /// <summary>
        /// Fixed view ids let injected labels be found again with FindViewById when a recycled cell
        /// is bound once more.
        /// </summary>
        private const int DurationId = 10031337;
        private const int RatingId = 10031338;


        public DetailsCardAdapter()
        {
        }

        public DetailsCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {

        }

        public DetailsCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        protected override void RenderCell(int position)
        {
            // Items at bound positions must be FullMediaMenuItem, because DrawRatingAndTime reads
            // Duration without a null check.
            var item = Items[position] as FullMediaMenuItem;
            base.RenderCell(position);


            DrawRatingAndTime(item);
        }

        protected virtual void DrawRatingAndTime(FullMediaMenuItem itemToPopulate)
        {
            var txvDuration = Cell.FindViewById<LightTextView>(DurationId);
            // A null result means this cell has not been given a label yet, so one is created and
            // added; otherwise the existing label is reused.
            if (txvDuration == null)
            {
                txvDuration = SetUpTextWithImage(DurationId, Resource.Drawable.ic_baseline_access_time_24);

                var parms = txvDuration.LayoutParameters as RelativeLayout.LayoutParams;
                parms.AddRule(LayoutRules.AlignParentLeft);
                txvDuration.LayoutParameters = parms;
                txvDuration.Text = itemToPopulate.Duration;

                Cell.AddView(txvDuration);
                // Raises the label above views the base rendering added earlier in the same cell.
                txvDuration.BringToFront();
                return;
            }

            txvDuration.Text = itemToPopulate.Duration;
            txvDuration.BringToFront();
        }

        private void Overlay_Click(object sender, EventArgs e)
        {
            // Opens the dialog from SubscriptionActivityPicker.GetDialog with the value 2 and the
            // current activity.
            SubscriptionActivityPicker.GetDialog(2, Activity);
        }

        protected LightTextView SetUpTextWithImage(int id, int imgageId)
        {
            var tv = new LightTextView(Activity)
            {
                Id = id
            };
            // The text size resource is read in pixels, so it is applied with the Px unit to avoid
            // scaling it a second time.
            tv.SetTextSize(ComplexUnitType.Px, Activity.Resources.GetDimension(Resource.Dimension.detail_titleSize));
            var drawable = IconCache.GetTintIcon(Activity, imgageId, Color.White);
            tv.SetCompoundDrawablesRelativeWithIntrinsicBounds(drawable, null, null, null);
            var rParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rParams.AddRule(LayoutRules.AlignParentBottom);
            // Anchored to the bottom with 5 dp margins; the caller adds the horizontal rule.
            rParams.BottomMargin = Activity.GetPxFromDP(5);
            rParams.LeftMargin = Activity.GetPxFromDP(5);

            tv.LayoutParameters = rParams;
            return tv;
        }
    }
}
