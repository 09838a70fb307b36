/*
 * Card adapter whose card size comes entirely from the CustomSize property set by the owner, and
 * whose SizeIndicator is "large".
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using Android.Graphics;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class SizableCardAdapter : CardAdapter
    {
        /// <summary>
        /// Must be assigned before any card is measured, because Size reads it directly.
        /// </summary>
        public Size CustomSize { get; set; }
        public SizableCardAdapter()
        {
        }
        public SizableCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        public SizableCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {
        }

        protected override string SizeIndicator => "large";
        public override Size Size()
        {
            // Returns a fresh Size built from CustomSize's width and height.
            return new Size { Width = CustomSize.Width, Height = CustomSize.Height };
        }
    }
}
