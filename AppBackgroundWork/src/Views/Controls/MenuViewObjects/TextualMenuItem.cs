/*
 * Menu item data with display text and an average colour string.
 */
namespace App.Background.Work.Views.Controls.MenuViewObjects
{
    public class TextualMenuItem : MenueItem
    {
        public string Text { get; set; }
        public string AvgColor { get; set; }
    }
}
