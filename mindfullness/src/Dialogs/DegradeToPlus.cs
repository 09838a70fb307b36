/*
 * Shows a dialog offering only the plus subscription. OnCreate inflates the layout and sets the
 * background, then the caller awaits Setup, which reads the plus product from
 * GooglePurchaseHelper's cache, puts its price on the subscribe button and wires both buttons. A
 * subscribe tap fetches the product again and passes it to the caller's PurchaseAction, then the
 * dialog closes. The close button just dismisses. Activity is passed to every cache lookup here,
 * so it should be set before Setup runs.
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
using AndroidX.AppCompat.App;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.Billing;

namespace mindfullness.src.Dialogs
{
    /// <summary>
    /// Offers only the plus plan, for moving down from premium; the purchase is delegated to
    /// PurchaseAction.
    /// </summary>
    public class DegradeToPlus  : Android.App.Dialog
    {
        public DegradeToPlus(Context context) : base(context)
        {
        }

        public DegradeToPlus(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected DegradeToPlus(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected DegradeToPlus(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected DegradeToPlus(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        /// <summary>
        /// Handed to GooglePurchaseHelper on each plus-product lookup, both in Setup and on a
        /// subscribe tap.
        /// </summary>
        public App.Background.Work.Views.Base.LogicActivity Activity { get; set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Drops the window title; window features have to be requested before SetContentView
            // adds content.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.degrade_to_plus_dialog);
            // The background comes from TextBackgroundHelper at runtime and replaces the one the
            // layout declares.
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// Call after Show; looks up views inflated in OnCreate.
        /// </summary>
        public async Task Setup()
        {
            // The view with id button is the bottom close button; it gets TopClose_Click further
            // down.
            var bottomClose = FindViewById<Button>(Resource.Id.button);
            var btnDalvetraPlusSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPlus);
            // Handlers are attached only after this await, so taps made before the lookup finishes
            // do nothing.
            var dalvetraPlus = await GooglePurchaseHelper.GetPlusProductListFromCache(Activity);
            // Takes the first offer's first pricing phase; no offer means an index exception.
            var plusPrice = dalvetraPlus.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0].FormattedPrice;

            // A fixed label with the store's formatted price string inserted as is, currency
            // included.
            btnDalvetraPlusSubscribe.Text = $"Підписатися за {plusPrice}/місяць";
            // Subscribe uses the secondary button colours here and close uses the primary ones.
            btnDalvetraPlusSubscribe.BackgroundTintList = UiStyles.Instance.GetSecondaryButtonColors(Context);

            // Detach before attach so repeated Setup calls do not stack handlers.
            btnDalvetraPlusSubscribe.Click -= BtnDalvetraPlusSubscribe_Click;
            btnDalvetraPlusSubscribe.Click += BtnDalvetraPlusSubscribe_Click;

            bottomClose.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);
            bottomClose.Click -= TopClose_Click;
            bottomClose.Click += TopClose_Click;
        }

        /// <summary>
        /// Receives the cached plus product; Purchase awaits the task it returns before closing the
        /// dialog.
        /// </summary>
        public Func<ProductDetails, Task> PurchaseAction { get; set; }

        private async void BtnDalvetraPlusSubscribe_Click(object sender, EventArgs e)
        {
            // Read from the cache again at tap time instead of reusing the product loaded in
            // Setup.
            var sku = await GooglePurchaseHelper.GetPlusProductListFromCache(Activity);
            await Purchase(sku);
        }

        /// <summary>
        /// Dismisses after the purchase task ends; if it throws, the dialog stays open.
        /// </summary>
        private async Task Purchase(ProductDetails sku)
        {
            // With no PurchaseAction set, the null-coalescing falls back to a completed task, so
            // the tap only closes the dialog.
            await (PurchaseAction?.Invoke(sku) ?? Task.CompletedTask);
            Dismiss();
        }

        /// <summary>
        /// Attached to the bottom button in Setup; closes the dialog without starting a purchase.
        /// </summary>
        private void TopClose_Click(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
