/*
 * Property-only menu item data that adds media details, flags and a numeric media id to the text
 * and colour of its base.
 */
namespace App.Background.Work.Views.Controls.MenuViewObjects
{
    public class FullMediaMenuItem : TextualMenuItem
    {
        public string Duration { get; set; }
        public string Author { get; set; }
        public string Rating { get; set; }
        public int TypeId { get; set; }
        public bool Active { get; set; }
        public int Premium { get; set; }
        public long MediaId { get; set; }
    }
}
