/*
 * Styles a text view like its base class, with the same medium font and bold swapped for the
 * extra-bold file, but paints the text in the graphite colour instead of the title colour by
 * overriding the initialisation hook.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using App.Background.Work.Helpers;

namespace App.Background.Work.Views.Controls
{
	public class AdjustableTextView : LightTextView
	{
        public AdjustableTextView(Context context)
            : base(context)
        {
            Init();
        }

        public AdjustableTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public AdjustableTextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public AdjustableTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }
        protected AdjustableTextView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }
        /// <summary>
        /// Runs from the LightTextView constructor through virtual dispatch and again from each
        /// constructor here, so it must stay safe to repeat.
        /// </summary>
        protected override void Init()
        {
            Typeface tf = Typeface.CreateFromAsset(base.Context.Assets, "exo2m.otf");
            this.SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
            this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.graphiteTextColor, this.Resources.NewTheme()));
        }
    }
}
