/*
 * Binds a sorted copy of the menu items to pin_item tiles, each showing the item's text and, when
 * it has an image URL, a downloaded square picture. Each bound tile stores its list index in Tag,
 * and one shared click handler reads that index back to find the item and run its Click.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers.Objects;
using App.Background.Work.Views.Controls;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Adapters.PinAdapters
{
    /// <summary>
    /// Tiles of the home screen in their Position order: a picture and a text; a tap hands the
    /// tile's SearchTag to its Click.
    /// </summary>
    public class PinTypeAdapter : RecyclerView.Adapter
    {
        public PinTypeAdapter(List<QuiltedViewMenuItem> items, DalvetraBaseActivity activity)
        {
            // OrderBy is stable, so items with equal Position keep the order they were given in.
            // ToList builds a separate list, so later changes to the caller's list do not reach
            // the adapter.
            Items = items.OrderBy(i => i.Position).ToList();
            Activity = activity;
        }

        protected List<QuiltedViewMenuItem> Items { get; }
        protected DalvetraBaseActivity Activity { get; }

        public override int ItemCount => Items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new MenueItemViewHolder(Activity.LayoutInflater.Inflate(Resource.Layout.pin_item, parent, false));

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            var cell = (holder as MenueItemViewHolder).Container;
            // The index goes into Tag because recycled views are rebound to other positions, so
            // the click handler must read the current index and not one fixed when the view was
            // created.
            cell.Tag = position;
            cell.FindViewById<TextView>(Resource.Id.pin_text).Text = item.Text;
            // A blank or whitespace URL leaves the image view untouched.
            if (!string.IsNullOrWhiteSpace(item.ImageUrl))
                cell.FindViewById<AdvImageView>(Resource.Id.pin_image).DownloadImage(item.ImageUrl, ImageMode.Square);
            // Removing before adding keeps exactly one Cell_Click on the view, however often a
            // recycled view is bound.
            cell.Click -= Cell_Click;
            cell.Click += Cell_Click;
        }

        private void Cell_Click(object sender, System.EventArgs e)
        {
            var item = Items[(int)((View)sender).Tag];
            // A tile whose item has no Click does nothing when tapped.
            item.Click?.Invoke(item.SearchTag);
        }
    }
}
