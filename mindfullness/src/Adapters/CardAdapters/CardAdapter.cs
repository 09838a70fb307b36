using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;

namespace mindfullness.src.Adapters.CardAdapters
{
    /// <summary>
    /// Cards of menu items: picture, title (txv_card_duration) and a click area
    /// (lin_card_clickarea). A tap runs the item's ActionMethod, else its ClickAction; a premium
    /// item opens the plan dialog instead unless the adapter shows premium items as open.
    /// </summary>
    public abstract class CardAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type of a card; the ad adapters keep 0 for their ad row.
        /// </summary>
        protected const int CardViewType = 1;

        public CardAdapter() { }

        public CardAdapter(List<MenueItem> items, LogicActivity activity)
        {
            Items = items;
            Activity = activity;
        }

        public CardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho) { }

        public List<MenueItem> Items { get; set; } = new List<MenueItem>();
        public LogicActivity Activity { get; set; }

        /// <summary>
        /// The cell being bound.
        /// </summary>
        public ViewGroup Cell { get; set; }

        public override int ItemCount => Items.Count;

        /// <summary>
        /// Premium variants show premium items as open.
        /// </summary>
        protected virtual bool PremiumUnlocked => false;

        /// <summary>
        /// Names the size of the cached pictures of this adapter's cards.
        /// </summary>
        protected virtual string SizeIndicator => "small";

        /// <summary>
        /// Two square cards per row: (window - 5 side margins) / 2.
        /// </summary>
        public virtual Size Size()
        {
            var margin = Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);
            var side = (int)((UiStyles.Instance.GetWindowWidth - margin * 5) / 2);
            return new Size { Width = side, Height = side };
        }

        public override int GetItemViewType(int position) => CardViewType;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new MenueItemViewHolder(Activity.LayoutInflater.Inflate(Resource.Layout.card_cell, parent, false));

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Cell = (holder as MenueItemViewHolder).Container;
            // The two-column decoration reads the position from the tag.
            Cell.Tag = position;
            RenderCell(position);
        }

        protected virtual void RenderCell(int position)
        {
            var item = Items[position] as TextualMenuItem;
            var size = Size();
            Cell.LayoutParameters = new ViewGroup.LayoutParams(size.Width, size.Height);
            Cell.FindViewById<TextView>(Resource.Id.txv_card_duration).Text = item?.Text;

            var image = Cell.FindViewById<AdvImageButton>(Resource.Id.card_image);
            image.Tag = position;
            image.Click -= Cell_Click;
            image.Click += Cell_Click;
            var clickArea = Cell.FindViewById<View>(Resource.Id.lin_card_clickarea);
            clickArea.Tag = position;
            clickArea.Click -= Cell_Click;
            clickArea.Click += Cell_Click;

            var media = item as FullMediaMenuItem;
            Cell.FindViewById<View>(Resource.Id.txv_card_premium).Visibility = IsLocked(media) ? ViewStates.Visible : ViewStates.Gone;
            if (media != null && !string.IsNullOrWhiteSpace(media.Image))
                TriggerDownload(media, image);
        }

        protected bool IsLocked(FullMediaMenuItem item) => item != null && item.Premium > 0 && !PremiumUnlocked;

        protected virtual void TriggerDownload(FullMediaMenuItem itemToPopulate, AdvImageButton imageView)
        {
            DownloadImage(itemToPopulate.Image, async path =>
            {
                var bitmap = await BitmapFactory.DecodeFileAsync(path);
                Activity.ExecuteOnUIThread(() => imageView.SetImageBitmap(bitmap));
            });
        }

        /// <summary>
        /// Downloads the picture (or takes it from the cache) and hands its local path to the
        /// callback.
        /// </summary>
        protected void DownloadImage(string url, Func<string, Task> downloaded) =>
            ImageDownloader.DownloadImage(url, Activity, "cards", downloaded, false);

        protected void Cell_Click(object sender, EventArgs e)
        {
            var item = Items[(int)((View)sender).Tag];
            if (IsLocked(item as FullMediaMenuItem))
            {
                SubscriptionActivityPicker.GetDialog(2, Activity);
                return;
            }
            if (item.ActionMethod != null)
                item.ActionMethod(item.Id, (item as FullMediaMenuItem)?.TypeId ?? 0);
            else
                item.ClickAction?.Invoke(item);
        }
    }
}
