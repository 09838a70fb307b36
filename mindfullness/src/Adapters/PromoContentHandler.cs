/*
 * Loads the promos asynchronously through PromoPortal, then switches to the UI thread. On an
 * error, a null list or an empty list it hides the promo container. Otherwise it shows the
 * container, installs a PromoAdapter with one full-height page per promo, sizes the indicator to
 * the promo count and registers a PageCallback. The callback moves the indicator's active bubble
 * with the selected page and passes scroll-state changes on to subscribers. Each page's image
 * carries its index in Tag, so one click handler can find its promo.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Controls;

namespace mindfullness.src.Adapters
{
    /// <summary>
    /// Fills the home screen's promo pager from PromoPortal, one page per running promo, with the
    /// page indicator following the pager. A tap on a page opens the promo's external link or,
    /// without one, reports the promo action to the server and shows its message.
    /// </summary>
    public class PromoContentHandler
    {
        public delegate void ScrollStateChenged(int state);

        /// <summary>
        /// The callback reads this event each time the state changes, so subscribers added after
        /// the pager is set up are still called.
        /// </summary>
        public event ScrollStateChenged ScrollStateChengeEvent;

        public void GetPromoContentFromServer(DalvetraBaseActivity ba, ViewPager2 pager, RoundedRelativeLayout container, PageControl indicator, int width)
        {
            // Both the success and the failure callbacks go through RunOnUiThreadSafe before they
            // touch any views.
            PromoPortal.GetPromos(promos => ba.RunOnUiThreadSafe(() =>
            {
                if (promos == null || promos.Count == 0)
                {
                    container.Visibility = ViewStates.Gone;
                    return;
                }
                container.Visibility = ViewStates.Visible;
                pager.Adapter = new PromoAdapter(promos, ba, width);
                // Setup makes bubble 0 active, which matches the pager's first page. Later changes
                // come from OnPageSelected.
                indicator.Setup(promos.Count, ba);
                pager.RegisterOnPageChangeCallback(new PageCallback(this, indicator));
            }), ba, (code, message) => ba.RunOnUiThreadSafe(() => container.Visibility = ViewStates.Gone));
        }

        private class PageCallback : ViewPager2.OnPageChangeCallback
        {
            private readonly PromoContentHandler _handler;
            private readonly PageControl _indicator;

            public PageCallback(PromoContentHandler handler, PageControl indicator)
            {
                _handler = handler;
                _indicator = indicator;
            }

            /// <summary>
            /// position is the pager's 0-based page index, which is the same index SetActiveBubble
            /// expects.
            /// </summary>
            public override void OnPageSelected(int position) => _indicator.SetActiveBubble(position);

            public override void OnPageScrollStateChanged(int state) => _handler.ScrollStateChengeEvent?.Invoke(state);
        }

        private class PromoAdapter : RecyclerView.Adapter
        {
            private readonly List<Promo> _promos;
            private readonly DalvetraBaseActivity _activity;
            private readonly int _width;

            public PromoAdapter(List<Promo> promos, DalvetraBaseActivity activity, int width)
            {
                _promos = promos;
                _activity = activity;
                _width = width;
            }

            public override int ItemCount => _promos.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // The page fills the whole pager. The image inside it gets the width passed to the
                // handler and the page's full height.
                var page = new RelativeLayout(_activity) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
                page.AddView(new AdvImageView(_activity) { Id = Resource.Id.promo_image }, new RelativeLayout.LayoutParams(_width, ViewGroup.LayoutParams.MatchParent));
                return new MenueItemViewHolder(page);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var page = (holder as MenueItemViewHolder).Container;
                var image = page.FindViewById<AdvImageView>(Resource.Id.promo_image);
                image.DownloadImage(_promos[position].PromoImageUrl, ImageMode.Horizontal);
                // Tag holds the bound position for Promo_Click, because recycled pages are rebound
                // to other promos.
                image.Tag = position;
                // Removing before adding keeps one Promo_Click per image across rebinds.
                image.Click -= Promo_Click;
                image.Click += Promo_Click;
            }

            private void Promo_Click(object sender, EventArgs e)
            {
                var promo = _promos[(int)((View)sender).Tag];
                // An external URL takes priority: it opens through an ACTION_VIEW intent, and no
                // promo action is reported to the server.
                if (!string.IsNullOrWhiteSpace(promo.PromoExternalUrl))
                {
                    _activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(promo.PromoExternalUrl)));
                    return;
                }
                // Otherwise the promo's callback URL is reported. On success the post-action
                // message is shown only when it is not blank. On failure a generic server-error
                // snackbar is shown.
                PromoPortal.PromoAction(() => _activity.RunOnUiThreadSafe(() =>
                {
                    if (!string.IsNullOrWhiteSpace(promo.PostActionMessage))
                        SnackBarMessages.ShowMessage(_activity, promo.PostActionMessage);
                }), promo.PromoCallbackUrl, _activity, (code, message) => _activity.RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(_activity)));
            }
        }
    }
}
