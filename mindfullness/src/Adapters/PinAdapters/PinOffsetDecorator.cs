using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace mindfullness.src.Adapters.PinAdapters
{
    /// <summary>
    /// Half the offset on every side of a tile, so neighbours are one offset apart.
    /// </summary>
    public class PinOffsetDecorator : RecyclerView.ItemDecoration
    {
        private readonly int _offset;

        public PinOffsetDecorator(int offset)
        {
            _offset = offset;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            outRect.Set(_offset / 2, _offset / 2, _offset / 2, _offset / 2);
        }
    }
}
