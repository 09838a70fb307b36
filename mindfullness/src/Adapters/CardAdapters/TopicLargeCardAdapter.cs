/*
 * Large card adapter for topics that keeps the inherited layout but hides the rank badge, uses a
 * 30 dp side allowance instead of 50 dp, and reports the "original" size indicator.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using Android.Runtime;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class TopicLargeCardAdapter : LargeCardAdapter
    {
        public TopicLargeCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {

        }

        public TopicLargeCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        protected override void RenderCell(int position)
        {
            base.RenderCell(position);
            // The badge is found whenever the base RenderCell has run, because it creates the
            // badge on the first bind and keeps it on later binds. Hiding it with Gone also frees
            // its layout space.
            Cell.FindViewById<Android.Views.View>(MedalId).Visibility = Android.Views.ViewStates.Gone;
        }

        protected override string SizeIndicator => "original";

        public override Size Size()
        {
            // A 30 dp allowance makes these cards 20 dp wider than the base large cards; the
            // height is still width / 16 * 9 in integer arithmetic.
            var width = UiStyles.Instance.GetWindowWidth - Activity.GetPxFromDP(30);
            var height = width / 16 * 9;

            return new Size { Width = width, Height = height };
        }
    }
}
