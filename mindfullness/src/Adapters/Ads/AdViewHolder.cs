using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace mindfullness.src.Adapters.Ads
{
    /// <summary>
    /// Row that holds an advertisement view.
    /// </summary>
    public class AdViewHolder : RecyclerView.ViewHolder
    {
        public AdViewHolder(RelativeLayout itemView) : base(itemView)
        {
            Container = itemView;
        }

        public RelativeLayout Container { get; set; }
    }
}
