// Stand-in for Android.Graphics.Typeface (Mono.Android) over SkiaSharp: a font from the app's assets; a blank placeholder asset gives the default face.
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(SKTypeface face, TypefaceStyle style) { Face = face; Style = style; }
        internal SKTypeface Face { get; }
        public TypefaceStyle Style { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            byte[] bytes;
            try { using var s = mgr.Open(path); using var m = new MemoryStream(); s.CopyTo(m); bytes = m.ToArray(); }
            catch (IOException) { throw new Java.Lang.RuntimeException("Font asset not found " + path); }
            return new Typeface((bytes.Length == 0 ? null : SKTypeface.FromData(SKData.CreateCopy(bytes))) ?? SKTypeface.Default, TypefaceStyle.Normal);
        }
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Face ?? SKTypeface.Default, style);
    }
}
