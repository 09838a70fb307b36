/*
 * Colors a material button from two resource colors, titleTextColor and graphiteTextColor, and
 * swaps them according to night mode and a checked state. Init gives the unchecked look: in day
 * mode the icon, stroke and text use titleTextColor on a graphiteTextColor background, and in
 * night mode the two are exchanged. PerformCheck applies the opposite pairing when checked. When
 * unchecked it calls Init again, so the button returns to the current mode's default look.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Runtime;
using Android.OS;
using App.Background.Work.Helpers;

namespace App.Background.Work.Views.Controls
{
    public class MaterialButtonReverseDayNight : AdvButton
    {
        public MaterialButtonReverseDayNight(Context context) : base(context)
        {
        }

        public MaterialButtonReverseDayNight(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MaterialButtonReverseDayNight(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MaterialButtonReverseDayNight(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Calls base.Init first so these color settings come after whatever the base setup
        /// applies.
        /// </summary>
        protected override void Init()
        {
            base.Init();            
            if (!NightModeHelper.ShouldShowNightMode(base.Context))
            {
                SetIconTintResource(Resource.Color.titleTextColor);
                SetStrokeColorResource(Resource.Color.titleTextColor);
                // Each GetColor call resolves the color against a new theme from
                // Resources.NewTheme rather than the context's current theme.
                SetTextColor(Resources.GetColor(Resource.Color.titleTextColor, Resources.NewTheme()));
                SetBackgroundColor(Resources.GetColor(Resource.Color.graphiteTextColor, Resources.NewTheme()));
            }
            else 
            {
                SetIconTintResource(Resource.Color.graphiteTextColor);
                SetStrokeColorResource(Resource.Color.graphiteTextColor);
                SetTextColor(Resources.GetColor(Resource.Color.graphiteTextColor, Resources.NewTheme()));
                SetBackgroundColor(Resources.GetColor(Resource.Color.titleTextColor, Resources.NewTheme()));
            }
        }

        /// <summary>
        /// Checking inverts Init's pairing for the current mode. In night mode, where Init puts
        /// graphiteTextColor on titleTextColor, checking gives titleTextColor on graphiteTextColor;
        /// in day mode it does the reverse.
        /// </summary>
        public void PerformCheck(bool isChecked)
        {
            if (isChecked)
            {
                if (NightModeHelper.ShouldShowNightMode(base.Context))
                {
                    SetIconTintResource(Resource.Color.titleTextColor);
                    SetStrokeColorResource(Resource.Color.titleTextColor);
                    SetTextColor(Resources.GetColor(Resource.Color.titleTextColor, Resources.NewTheme()));
                    SetBackgroundColor(Resources.GetColor(Resource.Color.graphiteTextColor, Resources.NewTheme()));
                }
                else
                {
                    SetIconTintResource(Resource.Color.graphiteTextColor);
                    SetStrokeColorResource(Resource.Color.graphiteTextColor);
                    SetTextColor(Resources.GetColor(Resource.Color.graphiteTextColor, Resources.NewTheme()));
                    SetBackgroundColor(Resources.GetColor(Resource.Color.titleTextColor, Resources.NewTheme()));
                }
            }
            else
            {
                // Unchecking reuses Init, which also re-runs base.Init before restoring the mode's
                // default colors.
                Init();
            }
        }
    }
}
