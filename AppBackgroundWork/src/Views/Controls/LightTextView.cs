/*
 * Base text view for the app's custom fonts. Every constructor runs an overridable initialisation
 * step that loads the medium font asset and sets the title text colour, and the typeface setter
 * redirects bold requests to a separate extra-bold font. Subclasses change the colour or font by
 * overriding that step.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace App.Background.Work.Views.Controls
{
	public class LightTextView : TextView
	{
        public LightTextView(Context context)
            : base(context)
        {
            Init();
        }

        public LightTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public LightTextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public LightTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }
        protected LightTextView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }
        protected virtual void Init()
        {
            Typeface tf = Typeface.CreateFromAsset(base.Context.Assets, "exo2m.otf");
            this.SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
            // The colour is resolved against a fresh theme from NewTheme, not the view's own
            // context theme.
            this.SetTextColor(base.Context.Resources.GetColor(Resource.Color.titleTextColor, this.Resources.NewTheme()));
            
        }
        public override void SetTypeface(Typeface tf, [Android.Runtime.GeneratedEnum] TypefaceStyle style)
        {
            // A bold request ignores the passed typeface and loads the extra-bold asset; every
            // other style keeps the caller's typeface.
            if (style == TypefaceStyle.Bold)
            {
                Typeface tf_bold = Typeface.CreateFromAsset(base.Context.Assets, "exo2eb.otf");
                base.SetTypeface(tf_bold, Android.Graphics.TypefaceStyle.Bold);
            }
            else
            {
                base.SetTypeface(tf, style);
            }
        }
    }
}
