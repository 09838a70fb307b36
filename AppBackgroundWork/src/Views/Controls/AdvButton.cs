/*
 * Material button that sets its typeface to the bundled font asset exo2b.otf in bold, from every
 * constructor, including the one that wraps an existing Java handle.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Util;
using Xamarin.Facebook.Login.Widget;
using AndroidX.CardView.Widget;
using App.Background.Work.Helpers;
using Google.Android.Material.Button;

namespace App.Background.Work.Views.Controls
{
    public class AdvButton : MaterialButton
    {
        public AdvButton(Context context) : base(context)
        {
            Init();
        }

        public AdvButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public AdvButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        protected AdvButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// A subclass overriding this replaces the font setup; the asset is read again for every
        /// button constructed.
        /// </summary>
        protected virtual void Init()
        {
            var typeface = Typeface.CreateFromAsset(Context.Assets, "exo2b.otf");
            SetTypeface(typeface, TypefaceStyle.Bold);
        }

    }
}
