namespace App.Helpers.Objects
{
    /// <summary>
    /// Totals of a user's viewings: count, seconds and the streak of days in a row.
    /// </summary>
    public class WatchStats
    {
        public int TotalMeditation { get; set; }
        public int TotalSeconds { get; set; }
        public int RowNum { get; set; }
    }
}
