using Microcharts;
using mindfullness.src.Activity.Base;
using SkiaSharp;

namespace mindfullness.src.Helpers.Charts
{
    /// <summary>
    /// Radar chart of survey scales whose labels take the app's text colour for day or night.
    /// </summary>
    public class CustomRadarChart : RadarChart
    {
        public CustomRadarChart(bool nightMode, DalvetraBaseActivity activity)
        {
            var color = activity.Resources.GetColor(nightMode ? Resource.Color.dalvetra_textColorNightNormalDefault : Resource.Color.dalvetra_textColorDayNormalDefault, activity.Resources.NewTheme());
            LabelColor = new SKColor(color.R, color.G, color.B, color.A);
        }
    }
}
