using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Helper;
using App.Helpers.Worker;
using App.Helpers.Worker.DownloadQueue;
using Size = System.Drawing.Size;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// Where pictures live on the device: a downloaded picture once per file name in the image
    /// store (Documents/images/, where the setup screen puts them too), its sized copies under
    /// a folder per form factor (Documents/images/{formFactor}/).
    /// </summary>
    public class ImageSizedRetreiver
    {
        public static string OriginalPath(string url) =>
            FilePathsCollection.PathToLocalImageStorage(StringHelper.GetFileNameFromPath(url.Split('?')[0]));

        public static string SizedPath(string formFactor, string url) =>
            FilePathsCollection.PathToLocalImageStorage(formFactor + "/" + StringHelper.GetFileNameFromPath(url.Split('?')[0]));

        /// <summary>
        /// The sized copy of the picture when there is one, else the downloaded picture, else "".
        /// </summary>
        public string GetFileBySizePath(string formFactor, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return "";
            var sized = SizedPath(formFactor, url);
            if (File.Exists(sized))
                return sized;
            var original = OriginalPath(url);
            return File.Exists(original) ? original : "";
        }
    }

    /// <summary>
    /// Scales pictures down to the size the screen shows them at.
    /// </summary>
    public class BitmapShrinker
    {
        /// <summary>
        /// A drawable resource scaled to the size.
        /// </summary>
        public Bitmap GenerateSizedImage(LogicActivity activity, Size size, int res)
        {
            var source = BitmapFactory.DecodeResource(activity.Resources, res);
            return Bitmap.CreateScaledBitmap(source, size.Width, size.Height, true);
        }

        /// <summary>
        /// Saves a copy of the picture file as wide as the screen and no higher than it.
        /// </summary>
        public Task<string> Shrink(string path, Size size, string formFactor) =>
            Task.Run(() => Save(path, formFactor, b => Math.Min((double)size.Width / b.Width, (double)size.Height / b.Height)));

        /// <summary>
        /// Saves a copy of the picture file scaled to the width; returns the copy's path.
        /// </summary>
        public Task<string> Shrink(string path, int width, string formFactor) =>
            Task.Run(() => Save(path, formFactor, b => (double)width / b.Width));

        static string Save(string path, string formFactor, Func<Bitmap, double> scale)
        {
            var target = ImageSizedRetreiver.SizedPath(formFactor, path);
            using (var source = BitmapFactory.DecodeFile(path))
            {
                if (source == null)
                    return path;
                var factor = Math.Min(1, scale(source));
                var sized = Bitmap.CreateScaledBitmap(source, Math.Max(1, (int)(source.Width * factor)), Math.Max(1, (int)(source.Height * factor)), true);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                File.WriteAllBytes(target, sized.GetBytesFromBitmap());
            }
            return target;
        }
    }

    public static class ImageDownloader
    {
        /// <summary>
        /// Hands the picture's local file to downloaded: at once when it is on the device, else
        /// once the download queue has fetched it. folder names the caller's group of pictures
        /// (their sized copies go there); refresh fetches it again even when it is on the device.
        /// </summary>
        public static void DownloadImage(string url, LogicActivity activity, string folder, Func<string, Task> downloaded, bool refresh)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            var local = ImageSizedRetreiver.OriginalPath(url);
            if (!refresh && File.Exists(local))
            {
                downloaded?.Invoke(local);
                return;
            }
            DownloadQueue.Instance.AddToQueue(new FileDownloadTarget
            {
                TargetUrl = url,
                OutputFile = local,
                Activity = activity,
                PostDownloadAction = downloaded
            });
        }
    }
}
