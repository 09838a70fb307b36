/*
 * Adds a trash button to each card and routes taps on it to the item's ClickAction instead of the
 * normal card tap. RenderCell builds the card through the base class, adds a 30 dp button at the
 * top-right tagged with the item's Id and Text, and unhooks Cell_Click from the card's click area.
 * Ib_Click uses that tag to find the matching item in the current list when the tap happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Background.Work.Views.Controls;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Helpers.Objects;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using mindfullness.src.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using Android.Content;
using Java.Lang.Reflect;
using Java.Util.Concurrent.Atomic;
using Android.Views;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class DeletableCardAdapter : CardAdapter
    {
        public DeletableCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {
        }

        public DeletableCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        public override Size Size()
        {
            var margin = Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);
            var width = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);
            // Square cells, two per row: width and height are both (window width - 5 * margin) /
            // 2, truncated to int.
            var height = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);

            return new Size { Width = width, Height = height };
        }

        protected override void RenderCell(int position)
        {
            base.RenderCell(position);

            // Every item bound here must be a FullMediaMenuItem, because its Id and Text are read
            // without a null check.
            var item = Items[position] as FullMediaMenuItem;
            var ib = new ImageButton(Activity);
            ib.SetBackgroundColor(Color.Transparent);
            ib.SetImageResource(Resource.Drawable.trash_icon);
            ib.SetScaleType(ImageView.ScaleType.FitCenter);
            ib.SetPadding(0, 0, 0, 0);
            ib.LayoutParameters = new RelativeLayout.LayoutParams(Activity.GetPxFromDP(30), Activity.GetPxFromDP(30));
            (ib.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentTop);
            (ib.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.AlignParentRight);


            var mediaIdentifier = new MediaIdentifier();
            mediaIdentifier.Id = item.Id;
            mediaIdentifier.Title = item.Text;
            // Stores the item's identity rather than its position, so the tap handler finds the
            // item in whatever list is current at tap time.
            ib.Tag = mediaIdentifier;
            ib.Click += Ib_Click;

            Cell.AddView(ib);

            var clickArea = Cell.FindViewById<View>(Resource.Id.lin_card_clickarea);
            // Detaches the ordinary card tap, so only the trash button responds on these cards.
            clickArea.Click -= Cell_Click;
        }

        private void Ib_Click(object sender, EventArgs e)
        {
            var imageButton = sender as ImageButton;
            var id = (imageButton.Tag as MediaIdentifier).Id;
            var title = (imageButton.Tag as MediaIdentifier).Title;
            // Matches on Id and on title ignoring case, and skips null entries such as a
            // placeholder row; the first match wins when more than one item fits.
            var item = (FullMediaMenuItem)Items.Where(i => i != null && i.Id == id && title.Equals((i as FullMediaMenuItem).Text, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            // An item without a ClickAction, or no longer in the list, does nothing when its trash
            // button is tapped.
            if (item?.ClickAction != null)
                item.ClickAction.Invoke(item);
        }
    }
}
