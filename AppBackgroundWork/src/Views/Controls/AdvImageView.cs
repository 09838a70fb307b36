using System;
using System.Net.Http;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// A picture holder that other views can be laid over; it shows a given bitmap or downloads one
    /// and then raises ImageDownloaded.
    /// </summary>
    public class AdvImageView : RelativeLayout
    {
        static readonly HttpClient Http = new HttpClient();

        public AdvImageView(Context context) : base(context) { Setup(context); }
        public AdvImageView(Context context, IAttributeSet attrs) : base(context, attrs) { Setup(context); }
        public AdvImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Setup(context); }
        public AdvImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Setup(context); }
        protected AdvImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected ImageView Image { get; set; }

        /// <summary>
        /// Raised on the UI thread once a downloaded picture is shown.
        /// </summary>
        public Action ImageDownloaded { get; set; }

        public virtual void Setup(Context ctx)
        {
            Image = new ImageView(ctx);
            AddView(Image, new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public virtual void SetImageBitmap(Bitmap bmp)
        {
            Image.SetImageBitmap(bmp);
        }

        /// <summary>
        /// Square and Brand pictures are cropped to a centred square, Horizontal ones to 16:9; the
        /// others are shown as they come. A failed download leaves the view as it is.
        /// </summary>
        public async void DownloadImage(string url, ImageMode mode)
        {
            // Without an address (a user with no picture) the view stays blank.
            if (string.IsNullOrWhiteSpace(url))
                return;
            try
            {
                var bmp = BitmapFactory.DecodeStream(new System.IO.MemoryStream(await Http.GetByteArrayAsync(url)));
                if (mode == ImageMode.Square || mode == ImageMode.Brand)
                    bmp = ImageHelper.CropImageSquare(bmp);
                else if (mode == ImageMode.Horizontal)
                    bmp = ImageHelper.MakeImageLandscape(bmp);
                Post(() =>
                {
                    Image.SetImageBitmap(bmp);
                    ImageDownloaded?.Invoke();
                });
            }
            catch (Exception e)
            {
                ErrorHandler.HandleBaseError(e, "AdvImageView " + url);
            }
        }
    }
}
