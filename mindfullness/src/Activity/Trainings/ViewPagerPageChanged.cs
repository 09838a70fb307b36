using System;
using AndroidX.ViewPager2.Widget;

namespace mindfullness.src.Activity.Trainings
{
    /// <summary>
    /// Tells the lesson screen which page (zero-based) the pager moved to, so its page control
    /// follows.
    /// </summary>
    public class ViewPagerPageChanged : ViewPager2.OnPageChangeCallback
    {
        public event Action<int> PageChangedEvent;

        public override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);
            PageChangedEvent?.Invoke(position);
        }
    }
}
