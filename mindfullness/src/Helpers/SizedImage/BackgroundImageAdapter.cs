/*
 * Chooses, downloads, caches and shows full-window background images for an activity.
 * SetBackGround reuses the background stored as JSON when it is under 24 hours old and matches the
 * night-mode setting. Otherwise GetBackgrounds loads the list of (theme, url) pairs, either from
 * the stored "bgobjects" value or, when that is empty, from UtilitiesPortal. AssignBG then picks a
 * random dark or light entry, downloads and shrinks it to window size, and records it as the new
 * current background before setting it on the root view from the UI thread. PrepareBG separately
 * renders a resource id to a window-sized PNG that is cached on disk by id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using mindfullness.src.Helpers.AnxilaryObjects;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Helper;
using App.Helpers.Portals;
using App.Helpers.Worker;
using Newtonsoft.Json;

namespace mindfullness.src.Helpers.SizedImage
{
    public class BackgroundImageAdapter
    {
        public static Drawable PrepareBG(int resoutce, LogicActivity activity)
        {
            // For resource id 42 the cache path is "/images/bg/42.png", which is then mapped to a
            // local file path.
            var urlPath = FilePathTemplate + resoutce + ".png";

            //Check if file exists and if it does just use that
            var imgpath = FilePathsCollection.FileLocalPath(urlPath);
            // A cached file is used as-is, without checking its size against the current window.
            if (File.Exists(imgpath))
            {
                return new BitmapDrawable(activity.Resources, imgpath);
            }
            BitmapShrinker shrinker = new BitmapShrinker();
            var mainbitmap = shrinker.GenerateSizedImage(activity, new Size()
            {
                Width = UiStyles.Instance.GetWindowWidth,
                Height = UiStyles.Instance.GetWindowHeight,
            }, resoutce);
            // Writing the bitmap out means later calls for the same resource take the File.Exists
            // branch.
            FileOperationHelper.SaveFile(urlPath, mainbitmap.GetBytesFromBitmap());
            return new BitmapDrawable(activity.Resources, mainbitmap);
        }

        public const string FilePathTemplate = "/images/bg/";

        public static void SetBackGround(LogicActivity activity)
        {
            var existing = activity.GetValue("currentbackground");
            if (string.IsNullOrWhiteSpace(existing))
            {
                GetBackgrounds(activity);
                return;
            }
            var obj = JsonConvert.DeserializeObject<ActiveBackground>(existing);
            // AssignBG stores midnight of the day it picked the image, so a background picked at
            // 23:00 is replaced by the first call after the following midnight.
            if ((DateTime.Now - obj.AssignedTime).TotalHours > 24)
            {
                GetBackgrounds(activity);
                return;
            }

            // A stored background whose night flag no longer matches the current mode is replaced
            // rather than shown.
            if (obj.IsNightTheme == activity.ShouldShowNightMode())
            {
                activity.RootView.Background = new BitmapDrawable(activity.Resources, obj.Image);
                return;
            }
            GetBackgrounds(activity);
        }

        public static void GetBackgrounds(LogicActivity activity)
        {
            var bgs = activity.GetValue("bgobjects");
            if (string.IsNullOrWhiteSpace(bgs))
            {
                // The fetched list is stored so later calls skip the portal request, then assigned
                // directly.
                UtilitiesPortal.GetBackground(t =>
                {
                    var strb = JsonConvert.SerializeObject(t);
                    activity.SaveValue("bgobjects", strb);
                    AssignBG(activity, t);
                }, activity, null);
                return;
            }
            // Item1 selects the theme in AssignBG, 1 for night and 0 for day; Item2 is the image
            // url.
            var bgObjs = JsonConvert.DeserializeObject<List<Tuple<int, string>>>(bgs);
            AssignBG(activity, bgObjs);
        }

        public static void AssignBG(LogicActivity activity, List<Tuple<int, string>> bgs)
        {
            var isNight = activity.ShouldShowNightMode();
            Random random = new Random();
            // AssignedTime is truncated to midnight today, which shortens the 24-hour window
            // checked in SetBackGround.
            var ab = new ActiveBackground()
            {
                IsNightTheme = isNight,
                AssignedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0),
            };
            if (isNight)
            {
                var darks = bgs.Where(a => a.Item1 == 1).ToList();
                // Random.Next excludes the upper bound, so with three dark entries the index is 0,
                // 1 or 2.
                var bgIndex = random.Next(0, darks.Count);
                ImageDownloader.DownloadImage(darks[bgIndex].Item2, activity, "bg/dark", async str =>
                {
                    // The downloaded file is shrunk to window size under the same form-factor
                    // folder before it is stored and shown.
                    var localFile = await ShrinkImage(darks[bgIndex].Item2, "bg/dark");
                    ab.Image = localFile;
                    activity.SaveValue("currentbackground", JsonConvert.SerializeObject(ab));
                    // The root view is updated from inside the download callback, so the change is
                    // posted through RunOnUiThreadSafe.
                    activity.RunOnUiThreadSafe(() =>
                    {
                        activity.RootView.Background = new BitmapDrawable(activity.Resources, localFile);
                    });
                }, false);
                return;
            }
            // This follows the same flow as the night branch, using entries flagged 0 and the
            // bg/light folder.
            var lights = bgs.Where(a => a.Item1 == 0).ToList();
            var bgInde = random.Next(0, lights.Count);
            ImageDownloader.DownloadImage(lights[bgInde].Item2, activity, "bg/light", async str =>
            {
                var localFile = await ShrinkImage(lights[bgInde].Item2, "bg/light");
                ab.Image = localFile;
                activity.SaveValue("currentbackground", JsonConvert.SerializeObject(ab));
                activity.RunOnUiThreadSafe(() =>
                {
                    activity.RootView.Background = new BitmapDrawable(activity.Resources, localFile);
                });
            }, false);
        }

        /// <summary>
        /// Shrink Large Image To Fit Into The UI
        /// </summary>
        public static async System.Threading.Tasks.Task<string> ShrinkImage(string url, string formFactor)
        {
            try
            {
                ImageSizedRetreiver isr = new ImageSizedRetreiver();
                //Check if The image already exists
                var path1 = isr.GetFileBySizePath(formFactor, url);
                // A path that already contains the form-factor name is treated as an existing
                // sized copy and returned without shrinking.
                if (!string.IsNullOrWhiteSpace(path1) && path1.Contains(formFactor, StringComparison.OrdinalIgnoreCase))
                {
                    return path1;
                }

                var centralWidth = UiStyles.Instance.GetWindowWidth;
                var heightMax = UiStyles.Instance.GetWindowHeight;
                BitmapShrinker shrinker = new BitmapShrinker();
                await shrinker.Shrink(path1, new Size(centralWidth, heightMax), formFactor);
                // The path is looked up again after shrinking, so the caller gets the sized file's
                // location.
                return isr.GetFileBySizePath(formFactor, url);
            }
            catch (Exception e)
            {
                // Failures are reported with the url and form factor as context, and an empty
                // string is returned instead of throwing.
                var prefInfo = new Dictionary<string,string>();
                prefInfo.Add("Image Path", url);
                prefInfo.Add("formFactor", formFactor);
                // File.Exists is probed in its own try so an exception there cannot stop the error
                // report.
                try
                {
                    var exists = File.Exists(url);
                    prefInfo.Add("Does Image Exist", exists.ToString());
                }
                catch
                {
                    // ignored
                }

                e.HandleBaseError(prefInfo);
                return "";
            }
        }
    }
}
