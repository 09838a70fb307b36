/*
 * Shows a text label over an image, building it from the text, color, font and size properties
 * whenever a bitmap is set. After Setup, it also builds the label when the base class's
 * ImageDownloaded callback runs. The properties are read only while the label is built, so they
 * must be set before the image arrives to take effect.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace App.Background.Work.Views.Controls
{
	public class AdvImageTextView : AdvImageView
	{
        public AdvImageTextView(Context context) : base(context)
		{ }

        public AdvImageTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{ }

        public AdvImageTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{ }

        public AdvImageTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{ }

        protected AdvImageTextView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{ }

        /// <summary>
        /// Holds the label from the most recent GenerateLabel call and stays null until a label has
        /// been built.
        /// </summary>
        public AdjustableTextView Text { get; set; }
        public Typeface Font { get; set; }
        public int FontSize { get; set; }

        public string StringText { get; set; }
        public Color? TextColor { get; set; }
        public Color? BackGroundColor { get; set; }
        /// <summary>
        /// Setup must run for downloaded images to get a label, because this is where GenerateLabel
        /// is hooked onto ImageDownloaded, after the base setup.
        /// </summary>
        public override void Setup(Context ctx)
        {
            base.Setup(ctx);
            ImageDownloaded = GenerateLabel;
        }
        public override void SetImageBitmap(Bitmap bmp)
        {
            base.SetImageBitmap(bmp);
            GenerateLabel();
        }

        /// <summary>
        /// Each call creates a new label, adds it as a child and points Text at it. The label
        /// matches the parent's width, wraps its height to the text, and is centered with a bottom
        /// margin from the default_margin_vertical dimension.
        /// </summary>
        protected void GenerateLabel()
        {
            Text = new AdjustableTextView(Context);
            RelativeLayout.LayoutParams pars = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            pars.AddRule(LayoutRules.CenterInParent);
            pars.BottomMargin = (int)Resources.GetDimension(Resource.Dimension.default_margin_vertical);
            Text.LayoutParameters = pars;
            // Unset colors fall back to white text on a transparent background, so the image shows
            // through behind the text.
            if (TextColor != null)
                Text.SetTextColor(TextColor.Value);
            else
                Text.SetTextColor(Color.White);
            if (BackGroundColor != null)
                Text.SetBackgroundColor(BackGroundColor.Value);
            else
                Text.SetBackgroundColor(Color.Transparent);
            Text.TextAlignment = TextAlignment.Center;
            Text.Text = StringText;
            // A null Font or a FontSize of zero or less keeps the view's default typeface or size;
            // for example, FontSize 14 sets TextSize to 14, while 0 leaves it unchanged.
            if (Font != null)
                Text.SetTypeface(Font, TypefaceStyle.Normal);
            if (FontSize > 0)
                Text.TextSize = FontSize;
            AddView(Text);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
