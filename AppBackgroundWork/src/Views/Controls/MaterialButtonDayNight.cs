using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using App.Background.Work.Helpers;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// Material button coloured for the current mode: graphite on the title colour by day, the
    /// title colour on graphite at night. MaterialButtonReverseDayNight is its reverse.
    /// </summary>
    public class MaterialButtonDayNight : AdvButton
    {
        public MaterialButtonDayNight(Context context) : base(context) { }
        public MaterialButtonDayNight(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MaterialButtonDayNight(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected MaterialButtonDayNight(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void Init()
        {
            base.Init();
            var front = NightModeHelper.ShouldShowNightMode(Context) ? Resource.Color.titleTextColor : Resource.Color.graphiteTextColor;
            var back = NightModeHelper.ShouldShowNightMode(Context) ? Resource.Color.graphiteTextColor : Resource.Color.titleTextColor;
            SetIconTintResource(front);
            SetStrokeColorResource(front);
            SetTextColor(Resources.GetColor(front, Resources.NewTheme()));
            SetBackgroundColor(Resources.GetColor(back, Resources.NewTheme()));
        }
    }
}
