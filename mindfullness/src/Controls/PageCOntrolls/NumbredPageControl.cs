/*
 * Draws a horizontally scrolling row of round, numbered page bubbles, highlights the current one
 * and reports taps as page numbers. Setup puts a HorizontalScrollView inside the control before
 * handing over to the base setup, and AddViewToContainer places the views it receives into that
 * scroll view. Each bubble is tagged with its number, which the click handler passes on through
 * PageChangedEvent. SetActiveBubble later recolors every bubble's background and number.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using mindfullness.src.Adapters;
using App.Background.Work.Views;
using Android.Graphics.Drawables;
using Google.Android.Material.FloatingActionButton;
using Android.Graphics;
using Android.OS;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Base;
using Java.Lang;

namespace mindfullness.src.Controls.PageCOntrolls
{
    public class NumbredPageControl : PageControl
    {
        public NumbredPageControl(Context context) : base(context)
		{
		}

		public NumbredPageControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public NumbredPageControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public NumbredPageControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
        }

		protected NumbredPageControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

        /// <summary>
        /// Raised with the tapped bubble's tag value; with no subscribers a tap does nothing.
        /// </summary>
        public event PageChanged PageChangedEvent;

        HorizontalScrollView ScrollView { get; set; }
        /// <summary>
        /// ScrollView is assigned before base.Setup runs, so AddViewToContainer already has a
        /// target if the base setup calls it; calling AddViewToContainer before Setup would hit a
        /// null ScrollView.
        /// </summary>
        public override void Setup(int count, LogicActivity la)
        {
            ScrollView = new HorizontalScrollView(la);
            // WrapContent, so the row is centred horizontally until it is wider than the
            // control and starts scrolling.
            ScrollView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            (ScrollView.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterHorizontal);
            ScrollView.ScrollBarStyle = ScrollbarStyles.InsideInset;
            AddView(ScrollView);
            base.Setup(count, la);
		}

		protected override void AddViewToContainer(View view)
		{
			ScrollView.AddView(view);
		}
        /// <summary>
        /// Each bubble is a 40 dp square, converted to pixels by the activity.
        /// </summary>
        public override Android.Util.Size SingleItemSize(LogicActivity la)
        {
            return new Android.Util.Size(la.GetPxFromDP(40), la.GetPxFromDP(40));
        }
		public override int ItemMargin(LogicActivity la)
		{
			return la.GetPxFromDP(10);
		}
        public override global::Android.Graphics.Color ActiveBackground()
        {
            // Each call builds a fresh theme to resolve the color.
            return Resources.GetColor(Resource.Color.colorPrimary, base.Context.Resources.NewTheme());
        }

        public override global::Android.Graphics.Color InActiveBackground()
        {
            return Resources.GetColor(Resource.Color.controlGray, base.Context.Resources.NewTheme());
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when the same view is
        /// set up more than once, so one tap raises the event only once.
        /// </summary>
        protected override void SetupSingleItem(RelativeLayout v, int position)
        {
            LightTextView txt = new LightTextView(base.Context);
            txt.SetTextColor(global::Android.Graphics.Color.Black);
            txt.Text = position.ToString();
            txt.SetTypeface(txt.Typeface, TypefaceStyle.Bold);
            txt.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            (txt.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterInParent);
            v.AddView(txt);
            v.Tag = position;
            v.Click -= V_Click;
            v.Click += V_Click;
        }

        /// <summary>
        /// The tag set in SetupSingleItem is unboxed back to an int, so any view wired here must
        /// carry an integer tag.
        /// </summary>
        private void V_Click(object sender, EventArgs e)
        {
            int position = (int)((View)sender).Tag;
            PageChangedEvent?.Invoke(position);
        }

        /// <summary>
        /// Walks the container's children by index, giving the child at index matching the argument
        /// the active background and every other child the inactive one.
        /// </summary>
        public override void SetActiveBubble(int index)
        {
            LinearLayout l = FindViewById<LinearLayout>(ContainerId);
            for (int i = 0; i < l.ChildCount; i++)
            {
                if (i != index)
                {
                    (l.GetChildAt(i).Background.Mutate() as GradientDrawable).SetColor((int)InActiveBackground());
                    // The number is found by the tag i + 1, so the child at index i is assumed to
                    // show number i + 1. If no view has that tag, the number's color stays as it
                    // is. Any exception is ignored, so the loop goes on to the remaining bubbles.
                    try
                    {
                        var bubble = l.FindViewWithTag(new Java.Lang.Integer(i+1));
                        if(bubble is RelativeLayout)
                        {
                            ((bubble as RelativeLayout).GetChildAt(0) as LightTextView).SetTextColor(Resources.GetColor(Resource.Color.colorPrimary, Resources.NewTheme()));
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    (l.GetChildAt(i).Background.Mutate() as GradientDrawable).SetColor((int)ActiveBackground());
                    // The active bubble's number gets the gray color, which reverses the colors
                    // used for the inactive bubbles above.
                    try
                    {
                        var bubble = l.FindViewWithTag(new Java.Lang.Integer(i + 1));
                        if (bubble is RelativeLayout)
                        {
                            ((bubble as RelativeLayout).GetChildAt(0) as LightTextView).SetTextColor(Resources.GetColor(Resource.Color.controlGray, Resources.NewTheme()));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
