// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Mono.Android) over SkiaSharp: real decoding, pixels, scaling, cropping and encoding.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        SKBitmap _pixels;
        readonly int _width, _height;

        internal Bitmap(SKBitmap pixels) { _pixels = pixels; _width = pixels.Width; _height = pixels.Height; }
        internal SKBitmap Pixels => Disposed ? throw new ObjectDisposedException(nameof(Bitmap)) : _pixels ?? throw new Java.Lang.RuntimeException("Can't call on a recycled bitmap");

        public int Width => Disposed ? throw new ObjectDisposedException(nameof(Bitmap)) : _width;
        public int Height => Disposed ? throw new ObjectDisposedException(nameof(Bitmap)) : _height;
        public Config GetConfig() => Config.Argb8888;
        public int GetPixel(int x, int y) => (int)(uint)Pixels.GetPixel(x, y);
        public void SetPixel(int x, int y, Color color) => Pixels.SetPixel(x, y, new SKColor((uint)color.ToArgb()));
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Pixels.Copy());
        public void Recycle()
        {
            if (Disposed) throw new ObjectDisposedException(nameof(Bitmap));
            _pixels?.Dispose();
            _pixels = null;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var image = SKImage.FromBitmap(Pixels);
            using var data = image.Encode(format.Format, quality);
            data.SaveTo(stream);
            return true;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            width <= 0 || height <= 0 ? throw new ArgumentException("width and height must be > 0") : new Bitmap(New(width, height));

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            var cropped = New(width, height);
            using (var canvas = new SKCanvas(cropped)) { using var image = SKImage.FromBitmap(source.Pixels); canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), SKSamplingOptions.Default, null); }
            return new Bitmap(cropped);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, SKColorType.Bgra8888, SKAlphaType.Premul), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default));

        internal static SKBitmap New(int width, int height) => new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            internal SKEncodedImageFormat Format { get; }
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Decode(SKBitmap.Decode(pathName)) : null;
        public static System.Threading.Tasks.Task<Bitmap> DecodeFileAsync(string pathName) => System.Threading.Tasks.Task.Run(() => DecodeFile(pathName));
        public static Bitmap DecodeStream(Stream stream) => Decode(SKBitmap.Decode(stream));
        /// <summary>Drawables of this build are placeholders: a file that does not decode gives a blank 1x1 bitmap.</summary>
        public static Bitmap DecodeResource(Resources res, int id) => Decode(SKBitmap.Decode(AndroidStandIn.ResourceFiles.FilePath(id))) ?? new Bitmap(Bitmap.New(1, 1));

        static Bitmap Decode(SKBitmap decoded)
        {
            if (decoded == null) return null;
            var pixels = Bitmap.New(decoded.Width, decoded.Height);
            using (var canvas = new SKCanvas(pixels)) using (var image = SKImage.FromBitmap(decoded)) canvas.DrawImage(image, 0, 0, SKSamplingOptions.Default, null);
            decoded.Dispose();
            return new Bitmap(pixels);
        }
    }
}
