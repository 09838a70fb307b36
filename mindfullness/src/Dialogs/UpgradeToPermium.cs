/*
 * Shows a dialog offering only the premium subscription. OnCreate inflates the layout and sets the
 * background, and the caller then awaits Setup. Setup reads the premium product from
 * GooglePurchaseHelper's cache, shows its price on the subscribe button and wires the subscribe
 * and close buttons. A subscribe tap fetches the product again and passes it to PurchaseAction,
 * and the dialog closes once that task ends. Activity is passed to each cache lookup, so it should
 * be set before Setup runs.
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
    /// Offers only the premium plan; the purchase is delegated to PurchaseAction.
    /// </summary>
    public class UpgradeToPermium : Android.App.Dialog
    {
        public UpgradeToPermium(Context context) : base(context)
        {
        }

        public UpgradeToPermium(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected UpgradeToPermium(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected UpgradeToPermium(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected UpgradeToPermium(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        /// <summary>
        /// Gets the premium product on each subscribe tap; its task is awaited before the dialog
        /// dismisses.
        /// </summary>
        public Func<ProductDetails, Task> PurchaseAction { get; set; }
        /// <summary>
        /// Passed to GooglePurchaseHelper for the premium-product lookup in Setup and on each tap.
        /// </summary>
        public App.Background.Work.Views.Base.LogicActivity Activity { get; set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Hides the title bar; window features must be requested before SetContentView.
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.upgrade_to_premium_dialog);
            // The background comes from TextBackgroundHelper and overrides the layout's own.
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// Call after Show so the views from OnCreate exist.
        /// </summary>
        public async Task Setup()
        {
            var btnDalvetraPremiumSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPremium);

            // Awaited before any handler is attached, so the subscribe button does nothing until
            // the lookup finishes.
            var dalvetraPremium = await GooglePurchaseHelper.GetPremiumProductListFromCache(Activity);
            // Shows the first pricing phase of the first offer; an empty offer list throws here.
            var primiumPrice = dalvetraPremium.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0].FormattedPrice;

            // A fixed label with the store's formatted price string inserted as is, currency
            // included.
            btnDalvetraPremiumSubscribe.Text = $"Підписатися за {primiumPrice}/місяць";
            // Subscribe gets the primary colours and close the secondary ones, the reverse of the
            // plus-only dialog.
            btnDalvetraPremiumSubscribe.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);

            // Detach before attach keeps a single click handler across repeated Setup calls.
            btnDalvetraPremiumSubscribe.Click -= BtnDalvetraPremiumSubscribe_Click;
            btnDalvetraPremiumSubscribe.Click += BtnDalvetraPremiumSubscribe_Click;

            // The bottom button with id button closes the dialog without buying.
            var closeBottom = FindViewById<Button>(Resource.Id.button);
            closeBottom.BackgroundTintList = UiStyles.Instance.GetSecondaryButtonColors(Context);
            closeBottom.Click -= BtnCloseBottom_Click;
            // Detached first so repeated Setup calls leave one close handler.
            closeBottom.Click += BtnCloseBottom_Click; ;
        }

        /// <summary>
        /// Closes without calling PurchaseAction.
        /// </summary>
        private void BtnCloseBottom_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        private async void BtnDalvetraPremiumSubscribe_Click(object sender, EventArgs e)
        {
            // Looked up again at tap time rather than kept from Setup.
            var sku = await GooglePurchaseHelper.GetPremiumProductListFromCache(Activity);
            await Purchase(sku);
        }

        /// <summary>
        /// Dismisses only after the supplied purchase task completes; a null action dismisses at
        /// once.
        /// </summary>
        private async Task Purchase(ProductDetails sku)
        {
            await (PurchaseAction?.Invoke(sku) ?? Task.CompletedTask);
            // Reached only if the awaited purchase task completes without throwing.
            Dismiss();
        }
    }
}
