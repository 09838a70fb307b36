// Stand-in for Android.Graphics.Drawables (Mono.Android): Drawable with its bitmap, colour and gradient (shape) forms; colour filters are kept, not drawn.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        internal ColorFilter ColorFilter { get; private set; }
        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
        public virtual Drawable Mutate() => this;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Resources res, string filepath) { Bitmap = BitmapFactory.DecodeFile(filepath); }
        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable() { }
        internal int Color { get; private set; }
        public void SetColor(int argb) => Color = argb;
    }
}
