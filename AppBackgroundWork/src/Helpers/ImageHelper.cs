/*
 * Static bitmap utilities that resize, crop to a square, to a 16:9 landscape or to a requested
 * size, round corners, average colour, and encode to PNG bytes or a timestamped file. Every
 * scaling step goes through the private ResizeImage, which draws a mutable copy of the source onto
 * a new ARGB_8888 bitmap through a scale matrix. Most public methods take ownership of the bitmap
 * they receive: they dispose it, and sometimes recycle it, once a new bitmap exists, so callers
 * must not touch the argument afterwards. MatchImageToImageView chains GetResizedImage and
 * CropImageSquare, and CropImageToSize uses it for square targets.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views;
using App.Helpers;
using App.Helpers.Worker;
using Java.IO;
using Java.Lang;
using Java.Net;
using Java.Security;

namespace App.Background.Work.Helpers
{
    public static class ImageHelper
    {        
        /// <summary>
        /// Resizing bitmap to dimensions where the maxsize is the smaller dimension
        /// </summary>
		public static Bitmap GetResizedImage(Bitmap img, int maxsize = 1024)
        {
            if (img == null)
            {
                return null;
            }

            // Zero is treated as the default 1024; other values are used as given.
            if (maxsize == 0)
            {
                maxsize = 1024;
            }

            Bitmap ret = null;

            // Resizing keeping the aspect ratio
            if (img.Width > img.Height) // Width is longer - height gets maxsize
            {
                double coef = (double)img.Width / (double)img.Height;
                ret = ResizeImage(img, (int)(maxsize * coef), maxsize);
            }

            if (img.Height > img.Width) // Height is longer - width gets maxsize
            {
                double coef = (double)img.Height / (double)img.Width;
                ret = ResizeImage(img, maxsize, (int)(maxsize * coef));
            }

            if (img.Height == img.Width) // if it's square
            {
                // The ratio is 1 here, so the result is maxsize x maxsize.
                double coef = (double)img.Height / (double)img.Width;
                ret = ResizeImage(img, maxsize, (int)(maxsize * coef));
            }

            if (ret == null)
            {
                return img;
            }

            // The source is recycled and disposed once a new bitmap exists, so the caller's
            // reference becomes unusable.
            if (ret != img)
            {                
                img.Recycle();
                img.Dispose();
                img = null;
            }

            return ret;
        }
		                                                                
        /// <summary>
        /// Keeps the source width and sets height to width/16*9 in integer arithmetic, e.g.
        /// 1080x1920 gives 1080/16=67, 67*9=603, and a centred 1080x603 slice starting at row 658.
        /// </summary>
        public static Bitmap MakeImageLandscape(Bitmap img)
        {
            int hHeight = 0;
            int hWidth = 0;

            if (img.Height > img.Width) // File has greater height than width
            {
                hWidth = img.Width;
                hHeight = img.Width / 16 * 9;
                int blackSpace = (img.Height - hHeight) / 2;
                Bitmap bitmap = Bitmap.CreateBitmap(img, 0, blackSpace, hWidth, hHeight);
                img.Dispose();
                return bitmap;                                                    
            }
            // Wide and tall enough for 16:9: cut a vertically centred strip.
            if (img.Width > img.Height && img.Height >= img.Width / 16 * 9) // File is wider than tall, but height is fit to place in video
            {
                hWidth = img.Width;
                hHeight = img.Width / 16 * 9;
                int blackSpace = (img.Height - hHeight) / 2;
                Bitmap bitmap = Bitmap.CreateBitmap(img, 0, blackSpace, hWidth, hHeight);
                img.Dispose();
                return bitmap;
            }
            else if (img.Width > img.Height && img.Height < img.Width / 16 * 9) // File is wider than tall, but height not enough for video
            {
                hWidth = img.Width;
                hHeight = img.Width / 16 * 9;
                double coef = (double)hHeight / (double)img.Height;
                Bitmap scaled = ImageHelper.ResizeImage(img, (int)(hWidth * coef), hHeight);
                Bitmap bitmap = Bitmap.CreateBitmap(scaled, (scaled.Width - hWidth) / 2, 0, hWidth, hHeight);
                scaled.Dispose();
                img.Dispose();
                return bitmap;
            }
            else if (img.Height == img.Width)
            {
                // A square of 900 gives 900/16=56, 56*9=504, and a slice starting at row 198.
                hWidth = img.Width;
                hHeight = img.Width / 16 * 9;
                int blackSpace = (img.Height - hHeight) / 2;
                Bitmap bitmap = Bitmap.CreateBitmap(img, 0, blackSpace, hWidth, hHeight);
                img.Dispose();
                return bitmap;
            }

            return null;
        }
		/// <summary>
        /// Rounded bitmap
        /// </summary>
        public static Bitmap RoundedCornerBitmap(Bitmap bitmap, int pixels)
        {
            using (bitmap)
            {
                // Setting output width and height
                Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(output);

                Paint paint = new Paint();
                Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
                RectF rectF = new RectF(rect);
                float roundedPixels = pixels;

                // Drawing the rounded rectagle
                paint.AntiAlias = true;
                // Clears the new bitmap to fully transparent before the mask is drawn.
                canvas.DrawARGB(0, 0, 0, 0);
                paint.Color = Color.ParseColor("#ffffffff");
                canvas.DrawRoundRect(rectF, roundedPixels, roundedPixels, paint);

                paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
                canvas.DrawBitmap(bitmap, rect, rect, paint);

                return output;
            }
        }
		/// <summary>
        /// Crop bitmap to square
        /// </summary>
		public static Bitmap CropImageSquare(Bitmap original)
        {
            // Keeps the centred square whose side equals the shorter edge, e.g. 1200x800 gives
            // left offset 200 and an 800x800 result. A square input comes back as the same object
            // and is not disposed.
            if (original.Width > original.Height) // Width is the longer edge
            {
                var left = (original.Width - original.Height) / 2;
                var square = Bitmap.CreateBitmap(original, left, 0, original.Height,
                                                    original.Height);
                original.Recycle();
                original.Dispose();
                original = null;
                return square;
            }

            if (original.Height > original.Width) // Height is the longer edge
            {
                var up = (original.Height - original.Width) / 2;
                var square = Bitmap.CreateBitmap(original, 0, up, original.Width,
                                                    original.Width);
                original.Recycle();
                original.Dispose();
                original = null;
                return square;
            }

            if (original.Height == original.Width)
            {
                return original;
            }

            return null;
        }
        /// <summary>
        /// Crop bitmap to width and height
        /// </summary>
        public static Bitmap CropImageToSize(string filePath, int width, int height)
        {
			Bitmap bitmapOriginal = null;
			// The overload below disposes the decoded bitmap itself; this finally also releases it
			// if that call throws.
			try
			{	bitmapOriginal = BitmapFactory.DecodeFile(filePath);
          	  	return CropImageToSize(bitmapOriginal, width, height);
			}
			finally
			{
				bitmapOriginal?.Dispose();
				bitmapOriginal = null;
			}
        }
		/// <summary>
        /// Crop bitmap to width and height
        /// </summary>
		public static Bitmap CropImageToSize(Bitmap original, int width, int height)
        {
            // Branches on the shape of the requested size, not of the source; the source is
            // disposed in finally whichever branch runs.
            try
            {
                // Landscape target: scale to the target width keeping the aspect ratio, then cut a
                // centred band if too tall, e.g. 1000x800 to 400x200 resizes to 400x320 and cuts
                // from row 60. If the scaled height is below the target, that shorter bitmap is
                // returned.
                if (width > height) // Width of the picture is bigger than it's height
                {
                    double sizeCoef = (double)original.Height / (double)original.Width;
                    Bitmap bmpRes = ResizeImage(original, width, (int)(width * sizeCoef)); // Resizing to new "width"
                    if (bmpRes.Height > height) // This means we need to cut it
                    {
                        int blackSpace = (bmpRes.Height - height) / 2;
                        Bitmap bitmap = Bitmap.CreateBitmap(bmpRes, 0, blackSpace, width, height);
                        bmpRes.Dispose();
                        return bitmap;
                    }
                    return bmpRes;
                }
                if (width < height) // Height of the picture is bigger than it's width
                {
                    double coef = (double)original.Width / (double)original.Height;
                    double widthHeightCoef = (double)width / (double)height;

                    // The target is relatively wider than the source, so rows are cut, e.g. source
                    // 400x1000 (0.4) and target 300x600 (0.5): keep 400/0.5=800 rows from row 100,
                    // then resize to 300x600.
                    if (widthHeightCoef > coef) // this means we need to take height into consideration
                    {
                        double widthHeight = original.Width / widthHeightCoef; // original height resized - smaller than original height
                        double topMove = (original.Height - widthHeight) / 2;
                        Bitmap bitmap = Bitmap.CreateBitmap(original, 0, (int) topMove, original.Width, (int)widthHeight);
                        return ResizeImage(bitmap, width, height);
                    }
                    // The target is relatively narrower (or of the same ratio), so the source is
                    // cut horizontally instead.
                    if (widthHeightCoef <= coef) // this means we need to take width into consideration
                    {
                        // E.g. source 1000x1000 and target 300x600 (0.5): keep 1000*0.5=500
                        // columns from column 250, then resize to 300x600.
                        double widthHeight = original.Height * widthHeightCoef; // original width resized - smaller than original width
                        double leftMove = (original.Width - widthHeight)/2;
                        Bitmap bitmap = Bitmap.CreateBitmap(original, (int)leftMove, 0, (int)widthHeight, original.Height);
                        return ResizeImage(bitmap, width, height);
                    }
                }
                // Square target: resize and crop through MatchImageToImageView.
                if (width == height) // if requested crop is a square
                {
                    return MatchImageToImageView(original, width);
                }
                return null;
            }
            finally
            {
                original.Dispose();
                original = null;
            }
        }
        public static Bitmap MatchImageToImageView(string filePath, int width, BaseActivity ba)
        {
            // Decodes the file and passes the bitmap to the overload below, which then owns it.
            return MatchImageToImageView(BitmapFactory.DecodeFile(filePath), width);
        }
        public static Bitmap MatchImageToImageView(Bitmap bmp, int width)
        {
            // The shorter side is scaled to width, then the centred square is cut, giving a width
            // x width result.
            return CropImageSquare(GetResizedImage(bmp, width));
        }
                
        /// <summary>
        /// Averages RGB over a copy shrunk to a tenth in each dimension with integer division, e.g.
        /// 1000x500 samples 100x50 = 5000 pixels. Alpha is ignored and bmp itself is left intact.
        /// </summary>
        public static Color GetAverageColor(Bitmap bmp)
        {
            // Resize the image to smaller one
            Bitmap small = ImageHelper.ResizeImage(bmp, bmp.Width / 10, bmp.Height / 10);

            long red = 0;
            long green = 0;
            long blue = 0;

            long resCount = 0;

            // Calculate the rgb and count
            for (int i = 0; i < small.Height; i++)
            {
                for (int j = 0; j < small.Width; j++)
                {
                    int pixel = small.GetPixel(j, i);
                    resCount++;

                    red += Color.GetRedComponent(pixel);
                    green += Color.GetGreenComponent(pixel);
                    blue += Color.GetBlueComponent(pixel);
                }
            }

            // Dispose small image
            small.Recycle();
            small.Dispose();
            small = null;

            // Return new color
            return Color.Rgb((int)(red / resCount), (int)(green / resCount), (int)(blue / resCount));
        }
        /// <summary>
        /// Encodes as PNG into memory and copies the stream into an array of exactly its length.
        /// </summary>
        public static byte[] GetBytesFromBitmap(this Bitmap file, bool disposeBitmap = true)
        {
			byte[] fileByte = null;
			using (var stream = new System.IO.MemoryStream()) {                				
                file.Compress(Bitmap.CompressFormat.Png, 100, stream);
                fileByte = new byte[stream.Length];
                // Compress leaves the stream position at the end, so without this rewind Read
                // would copy nothing.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(fileByte, 0, (int)stream.Length);
                
				// Disposal comes only after the encoded bytes have been copied out.
				if (disposeBitmap) {
					file.Dispose();
				}
			}

            return fileByte;
        }
        /// <summary>
        /// filePathFormat must contain a {0} placeholder, which receives the local time as month
        /// name, day, hour, minutes and seconds joined by underscores, so two saves within the same
        /// second get the same name.
        /// </summary>
        public static string SaveBitmap(string filePathFormat, Bitmap file, bool disposeBitmap = true) {
        	byte[] fileByte = GetBytesFromBitmap(file, disposeBitmap);
			string result = FileOperationHelper.SaveFile(string.Format(filePathFormat,
					System.DateTime.Now.ToString("MMMM_dd_H_mm_ss")), fileByte);
						
			fileByte = null;
			
			return result;                                                       
        }

        /// <summary>
        /// Scales x and y independently to exactly widht x height, so the aspect ratio is kept only
        /// when callers pass proportional sizes. The matrix pivots at the origin and FilterBitmap
        /// smooths the scaling. The input is not disposed here; only the temporary copy is released
        /// in finally.
        /// </summary>
        private static Bitmap ResizeImage(Bitmap file, int widht, int height)
        {
            Bitmap copy = null;
            try
            {
                copy = file.Copy(Bitmap.Config.Argb8888, true);

                Bitmap scaledBitmap = Bitmap.CreateBitmap(widht, height, Bitmap.Config.Argb8888);
                float ratioX = widht / (float)file.Width;
                float ratioY = height / (float)file.Height;
                float middleX = 0;
                float middleY = 0;

                Matrix scaleMatrix = new Matrix();
                scaleMatrix.SetScale(ratioX, ratioY, middleX, middleY);

                Canvas canvas = new Canvas(scaledBitmap);
                canvas.Matrix = scaleMatrix;
                canvas.DrawBitmap(copy, 0, 0, new Paint(PaintFlags.FilterBitmap));
                return scaledBitmap;
            }
            finally
            {
                copy?.Dispose();
            }
        }        
    }
}
