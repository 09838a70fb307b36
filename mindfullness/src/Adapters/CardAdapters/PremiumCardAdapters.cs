/*
 * These adapter variants each differ from their base in overridden members only. The Premium
 * classes return true for PremiumUnlocked, so CardAdapter's lock check lets their premium items
 * through: there is no lock label, and a tap runs the item's action. The black-title and
 * just-title square adapters change only how a cell is drawn.
 */
using System.Collections.Generic;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls.MenuViewObjects;

namespace mindfullness.src.Adapters.CardAdapters
{
    // The variants for users whose subscription opens premium items: the same cards, with premium
    // items shown as open.

    public class PremiumDetailsCardAdapter : DetailsCardAdapter
    {
        public PremiumDetailsCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        /// <summary>
        /// Makes IsLocked false for every item, so tapping a premium card opens it instead of the
        /// plan dialog.
        /// </summary>
        protected override bool PremiumUnlocked => true;
    }

    public class PremiumSizableCardAdapter : SizableCardAdapter
    {
        public PremiumSizableCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        protected override bool PremiumUnlocked => true;
    }

    public class PremiumLargeCardAdapter : LargeCardAdapter
    {
        public PremiumLargeCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        protected override bool PremiumUnlocked => true;
    }

    /// <summary>
    /// Square cards whose title is written in black, without the duration label.
    /// </summary>
    public class BlackTitleSquareCardAdapters : LargeDetailsCardAdapter
    {
        public BlackTitleSquareCardAdapters(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }

        /// <summary>
        /// Runs after base drawing so that its color change is the last one applied to the title.
        /// </summary>
        protected override void RenderCell(int position)
        {
            base.RenderCell(position);
            // The black color overrides whatever color the base rendering set on the title view.
            Cell.FindViewById<Android.Widget.TextView>(Resource.Id.txv_card_duration).SetTextColor(Android.Graphics.Color.Black);
        }

        /// <summary>
        /// Empty, so this variant draws neither the rating nor the duration.
        /// </summary>
        protected override void DrawRatingAndTime(FullMediaMenuItem itemToPopulate) { }
    }

    public class PremiumBlackTitleSquareCardAdapters : BlackTitleSquareCardAdapters
    {
        public PremiumBlackTitleSquareCardAdapters(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        /// <summary>
        /// Same cards with black titles, but premium items show as open.
        /// </summary>
        protected override bool PremiumUnlocked => true;
    }

    /// <summary>
    /// Square cards that show only the title.
    /// </summary>
    public class JustTitleSquareCardAdapters : LargeDetailsCardAdapter
    {
        public JustTitleSquareCardAdapters(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        /// <summary>
        /// Empty, so only the title and picture are drawn, in the base text color.
        /// </summary>
        protected override void DrawRatingAndTime(FullMediaMenuItem itemToPopulate) { }
    }

    public class PremiumJustTitleSquareCardAdapters : JustTitleSquareCardAdapters
    {
        public PremiumJustTitleSquareCardAdapters(List<MenueItem> items, LogicActivity activity) : base(items, activity) { }
        /// <summary>
        /// Same title-only cards, with premium items shown as open.
        /// </summary>
        protected override bool PremiumUnlocked => true;
    }
}
