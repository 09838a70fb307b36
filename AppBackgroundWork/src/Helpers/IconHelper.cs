/*
 * Decodes drawable resources and resizes bitmaps to a square size derived from the screen density,
 * and also offers width-based scale factors and a per-pixel recoloring routine. The resource
 * overloads decode with BitmapFactory and pass the bitmap to the Bitmap overloads. Those compute
 * the target as GetIconSize times the scale and convert that to pixels through the activity.
 */
using Android.Graphics;
using Android.Util;
using App.Background.Work.Views;

namespace App.Background.Work.Helpers
{
    public class IconHelper
    {
        public IconHelper()
        {
        }
        
        /// <summary>
        /// Decodes at the given resource and passes it on with scale 1.0, so the icon ends up at
        /// the plain density size from GetIconSize.
        /// </summary>
        public static Bitmap GetIcon(BaseActivity ba, int bmpResource)
        {
            var bmp = BitmapFactory.DecodeResource(ba.Resources, bmpResource);

            return GetIcon(ba, bmp);

        }
        
        public static Bitmap GetIcon(BaseActivity ba, int bmpResource, double scale)
        {
            var bmp = BitmapFactory.DecodeResource(ba.Resources, bmpResource);

            return GetIcon(ba, bmp, scale);

        }
        /// <summary>
        /// Reads the window width through UiStyles.Instance, so UiStyles.Initialize must have run
        /// first. Widths under 800 pixels get a quarter, wider ones a half.
        /// </summary>
        public static double GetIconScaleFactor()
        {
            if (UiStyles.Instance.GetWindowWidth < 800)
                return 1.0 / 4.0;
            else
                return 1.0 / 2.0;

        }

        /// <summary>
        /// Same 800-pixel threshold as GetIconScaleFactor, with 0.33 below it and 1.0 otherwise.
        /// </summary>
        public static double GetButtonIconScaleFactor()
        {
            if (UiStyles.Instance.GetWindowWidth < 800)
                return 0.33;
            else
                return 1.0;
            
        }
        /// <summary>
        /// Same threshold: 0.7 for narrow windows, 1.5 for wider ones.
        /// </summary>
        public static double GetActionIconScaleFactor()
        {
            if (UiStyles.Instance.GetWindowWidth < 800)
                return 0.7;
            else
                return 1.5;

        }
        
        /// <summary>
        /// Returns a size in dp for each density bucket; buckets not listed, such as Tv, keep the
        /// default of 24.
        /// </summary>
        public static int GetIconSize(BaseActivity ba)
        {
            var dm = ba.Resources.DisplayMetrics.DensityDpi;

            var iconSize = 24;

            switch (dm)
            {
                case DisplayMetricsDensity.Low:
                    iconSize = 16;
                    break;
                case DisplayMetricsDensity.Medium:
                    iconSize = 24;
                    break;
                case DisplayMetricsDensity.High:
                    iconSize = 36;
                    break;
                case DisplayMetricsDensity.Xhigh:
                    iconSize = 48;
                    break;
                case DisplayMetricsDensity.Xxhigh:
                    iconSize = 72;
                    break;
                case DisplayMetricsDensity.Xxxhigh:
                    iconSize = 96;
                    break;
            }
            return iconSize;
        }

       
        public static Bitmap GetIcon(BaseActivity ba, Bitmap bmp, bool shouldDispose = true)
        {
            return GetIcon(ba, bmp, 1.0, shouldDispose);
        }
        public static Bitmap GetIcon(BaseActivity ba, Bitmap bmp, double scale, bool shouldDispose = true)
        {

            Bitmap result;
    
            // With scale 0.5 on an Xhigh screen the target is 48 × 0.5 = 24 dp, which GetPxFromDP
            // turns into pixels.
            var iconSize = (double)GetIconSize(ba);
           
            iconSize = iconSize * scale;
            
            if (bmp.Width == ba.GetPxFromDP( iconSize) && bmp.Height == ba.GetPxFromDP( iconSize))
            {
                // The input bitmap is returned as it is, with no copy, and shouldDispose is
                // ignored on this path.
                result = bmp;
            }else{
                 // The result is square, so a non-square source is stretched; passing false turns
                 // off filtering during the resize.
                 result = Bitmap.CreateScaledBitmap(bmp, ba.GetPxFromDP( iconSize), ba.GetPxFromDP( iconSize), false);
                 // With the default true, the source is disposed once the scaled copy exists, so
                 // the caller must not use bmp afterwards.
                 if(shouldDispose)
                     bmp.Dispose();
            }

            return result;
        }

        public static Bitmap GetColoredBitmap(BaseActivity ba, Bitmap bmp, global::Android.Graphics.Color newColor)
        {


            // The output has the same width, height and pixel config as the source.
            var result = Bitmap.CreateBitmap(bmp.Width, bmp.Height, bmp.GetConfig());

            var w = bmp.Width;
            var h = bmp.Height;

            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < h; j++)
                {
                    // Only each pixel's alpha is kept; the RGB comes from newColor and newColor's
                    // own alpha is ignored. A source pixel with alpha 128 becomes newColor at
                    // alpha 128. GetPixel and SetPixel run once for each pixel, w × h times.
                    var alpha = global::Android.Graphics.Color.GetAlphaComponent(bmp.GetPixel(i, j));
                    var tmpColor = new global::Android.Graphics.Color(newColor.R, newColor.G, newColor.B, alpha);
                    result.SetPixel(i, j, tmpColor);

                }
            }

            return result;


        }

    }
}
