/*
 * Wide topic cards with a black title, plus a premium variant that shows premium topics as open.
 */
using System.Collections.Generic;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls.MenuViewObjects;

namespace mindfullness.src.Adapters.CardAdapters.TopicAdapters
{
    /// <summary>
    /// Wide topic cards whose title is written in black.
    /// </summary>
    public class TopicLargeBlackFontCardAdapter : TopicLargeCardAdapter
    {
        public TopicLargeBlackFontCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }

        protected override void RenderCell(int position)
        {
            // The base draws first, so the black color set afterwards is the one that stays on the
            // title.
            base.RenderCell(position);
            Cell.FindViewById<Android.Widget.TextView>(Resource.Id.txv_card_duration).SetTextColor(Android.Graphics.Color.Black);
        }
    }

    public class PremiumTopicLargeBlackFontCardAdapter : TopicLargeBlackFontCardAdapter
    {
        public PremiumTopicLargeBlackFontCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        /// <summary>
        /// Turns off the lock, so tapping a premium topic runs its action instead of opening the
        /// plan dialog.
        /// </summary>
        protected override bool PremiumUnlocked => true;
    }
}
