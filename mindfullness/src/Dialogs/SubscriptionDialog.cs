/*
 * A dialog that offers two subscription tiers, Plus and Premium, through Play Billing product
 * details. The async Setup loads both products from the purchase helper's cache and labels each
 * button with its price. It also wires the two subscribe buttons and the close button. A subscribe
 * tap loads the matching product again, awaits PurchaseAction with it and then dismisses. Setup
 * must run after OnCreate, because it looks up views in the layout set there, and Activity must be
 * set before either Setup or a tap uses it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.Billing;

namespace mindfullness.src.Dialogs
{
    public class SubscriptionDialog : Android.App.Dialog
    {
        public SubscriptionDialog(Context context) : base(context)
        {
        }

        public SubscriptionDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected SubscriptionDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected SubscriptionDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected SubscriptionDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        public LogicActivity Activity { get; set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.subscription_dialog);
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// The views are found before the awaits, so the label and handler updates below run after
        /// both products have loaded.
        /// </summary>
        public async Task Setup()
        {
            var bottomClose = FindViewById<Button>(Resource.Id.button);
            var btnDalvetraPlusSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPlus);
            var btnDalvetraPremiumSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPremium);

            var dalvetraPlus = await GooglePurchaseHelper.GetPlusProductListFromCache(Activity);
            var dalvetraPremium = await GooglePurchaseHelper.GetPremiumProductListFromCache(Activity);
            // Takes the first pricing phase of the first offer for each product.
            var plusPrice = dalvetraPlus.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0].FormattedPrice;
            var primiumPrice = dalvetraPremium.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0].FormattedPrice;

            // The label is fixed Ukrainian text meaning "subscribe for <price>/month", with the
            // store's formatted price inserted.
            btnDalvetraPlusSubscribe.Text = $"Підписатися за {plusPrice}/місяць";
            btnDalvetraPlusSubscribe.BackgroundTintList = UiStyles.Instance.GetSecondaryButtonColors(Context);

            btnDalvetraPremiumSubscribe.Text = $"Підписатися за {primiumPrice}/місяць";
            btnDalvetraPremiumSubscribe.BackgroundTintList = UiStyles.Instance.GetSecondaryButtonColors(Context);

            // Remove-then-add keeps one handler per button if Setup is called more than once.
            btnDalvetraPlusSubscribe.Click -= BtnDalvetraPlusSubscribe_Click;
            btnDalvetraPlusSubscribe.Click += BtnDalvetraPlusSubscribe_Click;

            btnDalvetraPremiumSubscribe.Click -= BtnDalvetraPremiumSubscribe_Click;
            btnDalvetraPremiumSubscribe.Click += BtnDalvetraPremiumSubscribe_Click;

            bottomClose.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);
            bottomClose.Click -= TopClose_Click;
            bottomClose.Click += TopClose_Click;
        }

        /// <summary>
        /// The dialog does no billing itself; it hands the chosen product to this delegate and
        /// waits for it before closing.
        /// </summary>
        public Func<ProductDetails, Task> PurchaseAction { get; set; }

        /// <summary>
        /// An async void event handler: the product is read again from the cache at tap time
        /// instead of reusing the one loaded in Setup.
        /// </summary>
        private async void BtnDalvetraPremiumSubscribe_Click(object sender, EventArgs e)
        {
            var sku = await GooglePurchaseHelper.GetPremiumProductListFromCache(Activity);
            await Purchase(sku);
        }

        private async void BtnDalvetraPlusSubscribe_Click(object sender, EventArgs e)
        {
            var sku = await GooglePurchaseHelper.GetPlusProductListFromCache(Activity);
            await Purchase(sku);
        }

        private async Task Purchase(ProductDetails sku)
        {
            // When PurchaseAction is unset, a completed task stands in so the dialog still closes.
            // Otherwise it stays open until the purchase task finishes.
            await (PurchaseAction?.Invoke(sku) ?? Task.CompletedTask);
            Dismiss();
        }

        private void TopClose_Click(object sender, EventArgs e)
        {
            this.Dismiss();
        }
    }
}
