// Stand-in for Microcharts and Microcharts.Droid (not served here), on the real SkiaSharp types: charts and their entries hold their data; ChartView holds its chart; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float? value) { Value = value; }
        public float? Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        float? _maxValue;
        public IEnumerable<ChartEntry> Entries { get; set; } = new ChartEntry[0];
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public SKColor LabelColor { get; set; } = SKColors.Gray;
        public float LabelTextSize { get; set; } = 16;
        public float Margin { get; set; } = 20;
        public SKTypeface Typeface { get; set; }
        /// <summary>Unless set, the largest entry value (at least 0).</summary>
        public float MaxValue { get => _maxValue ?? Entries.Select(e => e.Value ?? 0).DefaultIfEmpty(0).Max(); set => _maxValue = value; }
    }

    public abstract class PointChart : Chart { public float PointSize { get; set; } = 14; }
    public class LineChart : PointChart { public float LineSize { get; set; } = 3; }
    public class RadarChart : Chart { public float LineSize { get; set; } = 3; }
}

namespace Microcharts.Droid
{
    public class ChartView : Android.Views.View
    {
        public ChartView(Context context) : base(context) { }
        public ChartView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Chart Chart { get; set; }
    }
}
