/*
 * Menu item data holding a comment's text and its author.
 */
namespace App.Background.Work.Views.Controls.MenuViewObjects
{
    public class CommentMenuItem : MenueItem
    {
        public string Text { get; set; }
        public string Author { get; set; }
    }
}
