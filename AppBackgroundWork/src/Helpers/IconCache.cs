/*
 * Keeps process-wide caches of resized and tinted icons, so a drawable resource is decoded and
 * scaled only once for each size or color. The four public size getters map the screen density
 * bucket to a scale factor and call GetIcon. GetIcon holds a static lock while it looks up the
 * Container list by resource id and scale; on a miss it builds the bitmap with IconHelper.GetIcon
 * and appends it. The tint getters start from the text-sized or action-sized bitmap, tint it
 * through the activity and keep the drawables in two separate lists keyed by resource id and
 * color. Entries are never removed, so every cached object lives as long as the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using App.Background.Work.Views;

namespace App.Background.Work.Helpers
{
    public class IconCache
    {
        /// <summary>
        /// Only GetIcon takes this lock, so the lookup and the insertion into Container happen as
        /// one step for each caller.
        /// </summary>
        static object readLock = new object();

        /// <summary>
        /// Item1 is the resource id and Item2 the scale, which together form the key; the list is
        /// created on first lookup. Item3 is handed out on every hit, so all callers share one
        /// Bitmap instance and none of them may dispose or recycle it without affecting the others.
        /// </summary>
        private static List<Tuple<int, double, Bitmap>> Container { get; set; }
        
        /// <summary>
        /// Tinted text-sized drawables keyed by resource id and color; the list is created on the
        /// first GetTintIcon call.
        /// </summary>
        private static List<Tuple<int, Color, BitmapDrawable>> TintContainer { get; set; }

        /// <summary>
        /// Same shape as TintContainer, but only GetTintActionIcon fills it.
        /// </summary>
        private static List<Tuple<int, Color, BitmapDrawable>> TintActionContainer { get; set; }

        public static Bitmap GetTextIcon(BaseActivity ba, int resource)
        {
            // Density buckets not tested here, such as Medium or Low, keep the default 1.0. The
            // scale multiplies the dp size from IconHelper.GetIconSize, so on an Xxhigh screen 72
            // dp × 0.25 gives an 18 dp icon before it is converted to pixels.
            double scale = 1.0;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxxhigh)
                scale = 0.18;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxhigh)
                scale = 0.25;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xhigh)
                scale = 0.5;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.High)
                scale = 0.5;
            
            return GetIcon(ba, resource, scale );
        }
        
        public static Bitmap GetActionIcon(BaseActivity ba, int resource)
        {
            // Action icons use larger factors than text icons: on Xhigh 48 dp × 0.7 = 33.6 dp, and
            // at Medium the default 1.5 gives 24 dp × 1.5 = 36 dp.
            double scale = 1.5;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxxhigh)
                scale = 0.3;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxhigh)
                scale = 0.5;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xhigh)
                scale = 0.7;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.High)
                scale = 0.7;
            
            return GetIcon(ba, resource, scale );
        }
        
        public static Bitmap GetLargeIcon(BaseActivity ba, int resource)
        {
            // Large icons: on Xxxhigh 96 dp × 0.6 = 57.6 dp, and at Medium the default 3 gives 72
            // dp.
            double scale = 3;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxxhigh)
                scale = 0.6;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxhigh)
                scale = 1;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xhigh)
                scale = 1.4;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.High)
                scale = 1.4;
            
            return GetIcon(ba, resource, scale );
        }
        
        public static Bitmap GetButtonIcon(BaseActivity ba, int resource)
        {
            // Unlike the other getters, High and Xhigh differ here (0.5 and 0.45). On Xxhigh 72 dp
            // × 0.25 = 18 dp.
            double scale = 1;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxxhigh)
                scale = 0.25;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xxhigh)
                scale = 0.25;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Xhigh)
                scale = 0.45;
            if (ba.Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.High)
                scale = 0.5;
            
            return GetIcon(ba, resource, scale );
        }

        private static Bitmap GetIcon(BaseActivity ba, int resource, double scale)
        {
            // The lock serializes the check-then-add in GetIconPrivate, so two threads asking for
            // the same key do not both decode and insert it.
            lock (readLock)
            {
                try
                {
                    return GetIconPrivate(ba, resource, scale);
                }
                catch (Exception e)
                {
                    // After the error is reported, the lookup is retried once inside the same
                    // lock; if the retry throws too, that exception leaves this method.
                    ErrorHandler.HandleBaseError(e);
                    return GetIconPrivate(ba, resource, scale);
                }
            }
        }


      private static  Bitmap GetIconPrivate(BaseActivity ba, int resource, double scale)
        {
            if (Container == null)
                Container = new List<Tuple<int, double, Bitmap>>();

            // Scale is matched by exact double equality, which works because each getter passes
            // the same literal for a given density.
            var readed = Container.FirstOrDefault(t => t.Item1 == resource && t.Item2 == scale);

            if (readed == null)
            {
                // A miss decodes and resizes the resource. IconHelper disposes the decoded
                // original whenever it has to scale, so only the resized bitmap is stored.
                var bmp = IconHelper.GetIcon(ba, resource, scale);
                Container.Add(new Tuple<int, double, Bitmap>(resource, scale, bmp));
                return bmp;
            }

            return readed.Item3;

        }
        /// <summary>
        /// Not guarded by readLock, so concurrent calls can race on TintContainer.
        /// </summary>
        public static BitmapDrawable GetTintIcon(BaseActivity ba, int resource, Color color)
        {
            if (TintContainer == null)
                TintContainer = new List<Tuple<int, Color, BitmapDrawable>>();

            var readed = TintContainer.FirstOrDefault(t => t.Item1 == resource && t.Item2 == color);

            if (readed == null)
            {
                var iconBmp = GetTextIcon(ba, resource);
                // GetTextIcon returns the shared cached bitmap; the result of TintImage is wrapped
                // with the activity's resources and cached by color.
                BitmapDrawable icon = new BitmapDrawable(ba.Resources, ba.TintImage(iconBmp, color));
                TintContainer.Add(new Tuple<int, Color, BitmapDrawable>(resource, color, icon ));
                return icon;
            }
            else
            {
                // A hit only writes a console line and then falls through to return the stored
                // drawable.
                Console.WriteLine("-----Resource "+resource+" read from cache");
            }

            return readed.Item3;

        }

        /// <summary>
        /// Kept apart from GetTintIcon's cache, as its icons have another size.
        /// </summary>
        public static BitmapDrawable GetTintActionIcon(BaseActivity ba, int resource, Color color)
        {
            if (TintActionContainer == null)
                TintActionContainer = new List<Tuple<int, Color, BitmapDrawable>>();

            var readed = TintActionContainer.FirstOrDefault(t => t.Item1 == resource && t.Item2 == color);

            if (readed == null)
            {
                // Built from the action-sized bitmap, so the same resource and color can give a
                // different drawable here than in GetTintIcon.
                var iconBmp = GetActionIcon(ba, resource);
                BitmapDrawable icon = new BitmapDrawable(ba.Resources, ba.TintImage(iconBmp, color));
                TintActionContainer.Add(new Tuple<int, Color, BitmapDrawable>(resource, color, icon ));
                return icon;
            }
            else
            {
                Console.WriteLine("-----Resource "+resource+" read from cache");
            }

            return readed.Item3;

        }
    }
}
