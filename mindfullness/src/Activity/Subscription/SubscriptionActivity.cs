/*
 * Shows a subscription screen with buttons for two tiers and starts a Google Play purchase for the
 * chosen tier. OnCreate sets the layout and base initialization, then awaits Setup, which fetches
 * both products through GooglePurchaseHelper, writes their prices onto the buttons and wires the
 * click handlers. If billing is unavailable, the buttons are disabled and an info dialog is shown.
 * Any other failure is reported and a dialog closes the screen. Each click handler fetches its
 * product again and passes it to Purchase.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using App.Background.Work.Helpers;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using mindfullness.src.Dialogs;
using mindfullness.src.Activity.Base;
using Android.BillingClient.Api;
using mindfullness.src.Helpers.Billing;
using mindfullness.src.Exceptions;
using Xamarin.Essentials;
using IList = System.Collections.Generic.IList<Android.BillingClient.Api.ProductDetails>;

namespace mindfullness.src.Activity.Subscription
{
    [Android.App.Activity(Label = "SubscriptionActivity")]
    public class SubscriptionActivity : DalvetraMenuActivity
    {
        /// <summary>
        /// Lifecycle overrides return void, so this is async void. The outer try is where failures
        /// from layout, initialization or Setup end up, except BillingUnAvailableException.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.subscription_new);
                Initialize();

                try
                {
                    await Setup();
                }
                catch (BillingUnAvailableException)
                {
                    // Both buttons are disabled so no purchase can start. The dialog gets a null
                    // callback, so the screen stays open.
                    var btnSubscribePlus = FindViewById<Button>(Resource.Id.btnDalvetraPlusSubscribe);
                    var btnSubscribePremium = FindViewById<Button>(Resource.Id.btnDalvetraPremiumSubscribe);
                    btnSubscribePremium.Enabled = btnSubscribePlus.Enabled = false;
                    GeneralDialog.CreateInfoDialog(this, GetString(Resource.String.c_billing_unavailable_title),
                        GetString(Resource.String.c_billing_unavailable_description), null).Show();
                }
            }
            catch (Exception exception)
            {
                var data = new Dictionary<string, string>();
                // Records whether the activity was already destroyed when the error occurred,
                // since the dialog below is shown on this same activity.
                data.Add("isviewdestroyed", IsDestroyed.ToString());

                ErrorHandler.HandleBaseError(exception, data);

                // Closing this dialog finishes the activity, because the screen has no usable
                // prices to show.
                GeneralDialog.CreateInfoDialog(this, GetString(Resource.String.t_error), GetString(Resource.String.m_data_fetch_failure), () =>
                {
                    Finish();
                }).Show();
            }
        }

        public async Task Setup()
        {
            var btnTopClose = FindViewById<Button>(Resource.Id.btnTopClosePrimary);
            // Removing before adding means a repeated call to the public Setup leaves exactly one
            // handler attached.
            btnTopClose.Click -= TopClose_Click;
            btnTopClose.Click += TopClose_Click;


            var btnDalvetraPlusSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPlusSubscribe);
            var btnDalvetraPremiumSubscribe = FindViewById<Button>(Resource.Id.btnDalvetraPremiumSubscribe);

            var dalvetraPlus = await GooglePurchaseHelper.GetPlusProductListFromCache(this);
            var dalvetraPremimum = await GooglePurchaseHelper.GetPremiumProductListFromCache(this);

            // Uses the first pricing phase of the first offer. An empty offer or phase list throws
            // here, and the exception is handled by OnCreate's outer catch.
            var dalvetraPlusFormattedPrice = dalvetraPlus.GetSubscriptionOfferDetails()[0].PricingPhases
                .PricingPhaseList[0].FormattedPrice;
            var dalvetraPremimumFormattedPrice = dalvetraPremimum.GetSubscriptionOfferDetails()[0].PricingPhases
                .PricingPhaseList[0].FormattedPrice;

            // FormattedPrice is already a display string, so it is inserted as is into the monthly
            // label.
            btnDalvetraPlusSubscribe.Text = $"Підписатися за {dalvetraPlusFormattedPrice}/місяць";
            btnDalvetraPremiumSubscribe.Text = $"Підписатися за {dalvetraPremimumFormattedPrice}/місяць";

            btnDalvetraPlusSubscribe.Click -= BtnDalvetraPlusSubscribe_Click;
            btnDalvetraPlusSubscribe.Click += BtnDalvetraPlusSubscribe_Click;

            btnDalvetraPremiumSubscribe.Click -= BtnDalvetraPremiumSubscribe_Click;
            btnDalvetraPremiumSubscribe.Click += BtnDalvetraPremiumSubscribe_Click;
        }

        private async Task Purchase(ProductDetails sku)
        {
            // A fresh helper instance is created for every purchase, so no helper state carries
            // over between purchases.
            GooglePurchaseHelper googlePurchaseHelper = new GooglePurchaseHelper();
            await googlePurchaseHelper.RunPurchaseFlow(this, sku);
        }

        private async void BtnDalvetraPremiumSubscribe_Click(object sender, EventArgs e)
        {
            // The product details are fetched again at click time instead of reusing the ones
            // loaded in Setup.
            var premium = await GooglePurchaseHelper.GetPremiumProductListFromCache(this);
            await Purchase(premium);
        }

        private async void BtnDalvetraPlusSubscribe_Click(object sender, EventArgs e)
        {
            var premium = await GooglePurchaseHelper.GetPlusProductListFromCache(this);
            await Purchase(premium);
        }

        private void TopClose_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
