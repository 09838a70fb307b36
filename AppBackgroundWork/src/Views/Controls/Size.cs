/*
 * Mutable width and height pair, both starting at zero.
 */
namespace App.Background.Work.Views.Controls
{
	public class Size
	{
        public int Width { get; set; } = 0;
        public int Height { get; set; } = 0;
    }
}
