/*
 * Menu item data: position, text, image URL, search tag and a callback taking a string, derived
 * from Java.Lang.Object.
 */
using System;
using Java.Lang;

namespace App.Background.Work.Helpers.Objects
{
    public class QuiltedViewMenuItem : Java.Lang.Object
    {
        public int Position { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public string SearchTag { get; set; }
        public Action<string> Click { get; set; }
    }
}
