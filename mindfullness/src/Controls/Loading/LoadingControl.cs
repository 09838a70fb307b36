/*
 * Builds a loading card from an inflated layout in one of two forms: a plain one, and one whose
 * image is resized to three quarters of this control's own size, with the progress indicator shown
 * or hidden. Its status label can then be set to a given string resource or to one of four loading
 * messages picked at random, both at the large font size. One of the Build methods must run before
 * the message methods, since they find the label among the added views.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using Java.Security;
using mindfullness.src.Helpers;
using System;
using System.Collections.Generic;

namespace mindfullness.src.Controls.Loading
{
    public class LoadingControl : RelativeLayout
    {
        public LoadingControl(Context context) : base(context)
        {
        }

        public LoadingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }


        public LoadingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public LoadingControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected LoadingControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Build()
        {
            this.SetBackgroundColor(Color.Transparent);

            // Context must be a LogicActivity for its LayoutInflater; otherwise the cast gives
            // null and this line throws.
            View inflate = (Context as LogicActivity).LayoutInflater.Inflate(mindfullness.Resource.Layout.loading_control, null);
            var valueLayout = inflate.FindViewById<RoundedRelativeLayout>(Resource.Id.ForeGround);

            this.AddView(inflate);
        }

        public void Build(int resource, bool showLoading = false)
        {
            View inflate = (Context as LogicActivity).LayoutInflater.Inflate(mindfullness.Resource.Layout.loading_control, null);
            var valueLayout = inflate.FindViewById<RoundedRelativeLayout>(Resource.Id.ForeGround);
            // Gone rather than Invisible, so a hidden indicator takes no room.
            inflate.FindViewById<ProgressBar>(Resource.Id.LoadingIndicator).Visibility = showLoading ? ViewStates.Visible : ViewStates.Gone;

            var img = inflate.FindViewById<ImageView>(Resource.Id.SmileAlternative);

            // Reads this control's LayoutParameters, so they must be set before the call; a 540 px
            // square gives a 405 px image.
            var layout = new RelativeLayout.LayoutParams(
                (int)(this.LayoutParameters.Width * 0.75),
                (int)(this.LayoutParameters.Height * 0.75));
            layout.AddRule(LayoutRules.AlignParentTop);
            layout.AddRule(LayoutRules.CenterHorizontal);

            img.LayoutParameters = layout;
            img.SetImageResource(resource);

            this.AddView(inflate);
        }

        public void AddMessage(int resource)
        {
            var label = FindViewById<TextView>(Resource.Id.StatusMessage);

            label.SetText(resource);
            // GetDimension returns pixels, so the size is set in pixels.
            label.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_large));
        }

        public void RandomizeMessage()
        {
            List<int> messages = new List<int>();

            messages.Add(Resource.String.LoadingMessage1);
            messages.Add(Resource.String.LoadingMessage2);
            messages.Add(Resource.String.LoadingMessage3);
            messages.Add(Resource.String.LoadingMessage4);

            Random rnd = new Random();

            var label = FindViewById<TextView>(Resource.Id.StatusMessage);
            // Next excludes its upper bound, so it returns 1 to 4 and the minus one gives an index
            // of 0 to 3, each message equally likely.
            label.SetText(messages[rnd.Next(1, messages.Count + 1) - 1]);
            label.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_large));
        }
    }
}
