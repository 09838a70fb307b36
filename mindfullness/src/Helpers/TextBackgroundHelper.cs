using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using App.Background.Work.Helpers;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// Backgrounds and text colours that follow day and night mode: by day dark text on light
    /// panels, at night light text on dark panels.
    /// </summary>
    public static class TextBackgroundHelper
    {
        /// <summary>
        /// The panel behind a dialog's content.
        /// </summary>
        public static Drawable GetDialogBackground(Context context)
        {
            return Panel(context, false, 0xFF);
        }

        /// <summary>
        /// The panel behind text over a background picture; semitransparent lets the picture show
        /// through (70% opaque), reverse takes the other mode's colour.
        /// </summary>
        public static Drawable GetTextBackground(Context context, bool semitransparent, bool reverse = false)
        {
            return Panel(context, reverse, semitransparent ? 0xB3 : 0xFF);
        }

        /// <summary>
        /// Text colour on the panels: dark by day, light at night.
        /// </summary>
        public static Color GetRegularDarkOnFrontDuringDayColors(Context context)
        {
            return context.Resources.GetColor(NightModeHelper.ShouldShowNightMode(context) ? Resource.Color.dalvetra_textColorNightNormalDefault : Resource.Color.dalvetra_textColorDayNormalDefault, null);
        }

        /// <summary>
        /// Text colour on reversed panels: light by day, dark at night.
        /// </summary>
        public static Color GetReverseDarkOnFrontDuringDayColors(Context context)
        {
            return context.Resources.GetColor(NightModeHelper.ShouldShowNightMode(context) ? Resource.Color.dalvetra_textColorDayNormalDefault : Resource.Color.dalvetra_textColorNightNormalDefault, null);
        }

        public static string GetRegularDarkOnFrontDuringDayColorsAsString(Context context) => Hex(GetRegularDarkOnFrontDuringDayColors(context));

        public static string GetReverseDarkOnFrontDuringDayColorsAsString(Context context) => Hex(GetReverseDarkOnFrontDuringDayColors(context));

        /// <summary>
        /// Tints an icon in the text colour, so it stays visible in either mode.
        /// </summary>
        public static void SetTintForIcon(this ImageView icon, Context context)
        {
            icon?.SetColorFilter(new PorterDuffColorFilter(GetRegularDarkOnFrontDuringDayColors(context), PorterDuff.Mode.SrcIn));
        }

        static Drawable Panel(Context context, bool reverse, int alpha)
        {
            var night = NightModeHelper.ShouldShowNightMode(context) != reverse;
            var color = context.Resources.GetColor(night ? Resource.Color.def_front_4 : Resource.Color.white_01, null);
            var panel = new GradientDrawable();
            panel.SetColor(new Color(color.R, color.G, color.B, alpha));
            return panel;
        }

        static string Hex(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }
}
