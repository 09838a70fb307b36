using Android.Media;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// Picture handling modes for AdvImageView.DownloadImage. The stored order defines the numeric values,
    /// so reordering changes any persisted ints.
    /// </summary>
    public enum ImageMode
    {
        Unchanged,
        Square,
        Horizontal,
        Adjusted,
        Brand,
        Stretch
    }
}
