using System;

namespace mindfullness.src.Controls.Calendar
{
    /// <summary>
    /// A tap on a marked day of the CalendarView.
    /// </summary>
    public delegate void CalendarDayClicked(DateTime date);
}
