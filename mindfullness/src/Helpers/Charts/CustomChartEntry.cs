using System;
using Microcharts;

namespace mindfullness.src.Helpers.Charts
{
    /// <summary>
    /// Chart entry that also carries when its survey pass was taken.
    /// </summary>
    public class CustomChartEntry : ChartEntry
    {
        public CustomChartEntry(float value) : base(value) { }

        public DateTime RecordCreated { get; set; }
    }
}
