/*
 * Text view whose colour follows the night-mode setting: the title colour at night and graphite by
 * day, with ReverseColors applying the opposite choice. It keeps the custom medium font and
 * preserves a bold style already on the view.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using App.Background.Work.Helpers;
namespace App.Background.Work.Views.Controls.TextFields
{
	public class DayNightTextView : AdjustableTextView
	{
        public DayNightTextView(Context context)
            : base(context)
        {
            Init();
        }

        public DayNightTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public DayNightTextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DayNightTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }
        protected DayNightTextView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// Runs from each constructor in the chain through virtual dispatch, so it runs several
        /// times for one new view.
        /// </summary>
        protected override void Init()
        {
            Typeface tf_regular = Typeface.CreateFromAsset(base.Context.Assets, "exo2m.otf");

            // A view that is already bold stays bold, which the inherited setter turns into the
            // extra-bold font; anything else, including no typeface yet, gets the medium font.
            if (this.Typeface != null && this.Typeface.Style == TypefaceStyle.Bold)
            {
                this.SetTypeface(tf_regular, Android.Graphics.TypefaceStyle.Bold);
            }
            else
            {
                this.SetTypeface(tf_regular, Android.Graphics.TypefaceStyle.Normal);
            }

            if (NightModeHelper.ShouldShowNightMode(this.Context))
                this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.titleTextColor, this.Resources.NewTheme()));
            else
                this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.graphiteTextColor, this.Resources.NewTheme()));
        }
        /// <summary>
        /// Reads the mode, not the current colour, so repeated calls set the same reversed colour
        /// instead of toggling back.
        /// </summary>
        public void ReverseColors()
        {
            if (NightModeHelper.ShouldShowNightMode(this.Context))
                this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.graphiteTextColor, this.Resources.NewTheme()));
            else
                this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.titleTextColor, this.Resources.NewTheme()));
        }
    }
}
