/*
 * Details card adapter that lays out square cards two per row, with width and height both (window
 * width - 5 * side margin) / 2, truncated to int.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class LargeDetailsCardAdapter : DetailsCardAdapter
    {
        public LargeDetailsCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {

        }

        public LargeDetailsCardAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        public override Size Size()
        {
            var margin = Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);
            var width = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);
            // The height uses the width formula, so each card is square; for example a 1080 px
            // window and a 16 px margin give 500 x 500.
            var height = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);

            return new Size { Width = width, Height = height };

        }
    }
}
