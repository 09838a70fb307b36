using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Android.Content;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Helpers.Billing;
using Newtonsoft.Json;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// One Google Play billing client for the app's two subscriptions, "svitlobase" (Plus) and
    /// "svitlopremium" (Premium). A bought subscription is acknowledged and saved on the server
    /// before the caller's success callback runs.
    /// </summary>
    public class GoogleBillinigHelper
    {
        public static readonly string[] ProductIds = { "svitlobase", "svitlopremium" };

        protected BillingClient Client { get; set; }

        protected Action FailAction { get; set; }

        /// <summary>
        /// Builds the client; ok and fail are called when a purchase this client launches ends.
        /// </summary>
        public void CreateGoogleBilling(LogicActivity activity, Action ok, Action fail)
        {
            FailAction = fail;
            var listener = new PurchaseUpdateListener(activity, ok, fail) { ProcessPurchase = ProcessPurchase };
            Client = BillingClient.NewBuilder(activity).SetListener(listener).EnablePendingPurchases().Build();
        }

        /// <summary>
        /// Connects the client; the result says whether billing can be used (null: disconnected).
        /// </summary>
        public Task<BillingResult> ConnectGoogleBilling()
        {
            var connected = new TaskCompletionSource<BillingResult>();
            Client.StartConnection(result => connected.TrySetResult(result), () => connected.TrySetResult(null));
            return connected.Task;
        }

        /// <summary>
        /// The subscriptions as Google Play offers them; empty when it offers none.
        /// </summary>
        public async Task<IList<ProductDetails>> QueryProductsFromoGoogle()
        {
            var products = ProductIds.Select(id => QueryProductDetailsParams.Product.NewBuilder()
                .SetProductId(id).SetProductType(BillingClient.ProductType.Subs).Build()).ToList();
            var result = await Client.QueryProductDetailsAsync(QueryProductDetailsParams.NewBuilder().SetProductList(products).Build());
            return result.Result.ResponseCode == BillingResponseCode.Ok ? result.ProductDetails : new List<ProductDetails>();
        }

        public async Task GetProductsFromGoogle(Action<IList<ProductDetails>> callback)
        {
            callback(await QueryProductsFromoGoogle());
        }

        /// <summary>
        /// Opens Google Play's purchase sheet for the product's first offer.
        /// </summary>
        public void LaunchBillingFlow(LogicActivity activity, ProductDetails product)
        {
            Launch(activity, Flow(product).Build());
        }

        /// <summary>
        /// Opens the sheet that replaces the subscription bought with oldToken by the product.
        /// </summary>
        public void LaunchSubscriptionChangeFlow(LogicActivity activity, string oldToken, ProductDetails product)
        {
            var change = BillingFlowParams.SubscriptionUpdateParams.NewBuilder().SetOldPurchaseToken(oldToken)
                .SetSubscriptionReplacementMode(BillingFlowParams.SubscriptionUpdateParams.ReplacementMode.WithTimeProration).Build();
            Launch(activity, Flow(product).SetSubscriptionUpdateParams(change).Build());
        }

        /// <summary>
        /// The subscriptions this Google account has bought.
        /// </summary>
        public Task<QueryPurchasesResult> FetchBillingPurchases(LogicActivity activity)
        {
            return Client.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.ProductType.Subs).Build());
        }

        static BillingFlowParams.Builder Flow(ProductDetails product)
        {
            var item = BillingFlowParams.ProductDetailsParams.NewBuilder().SetProductDetails(product)
                .SetOfferToken(product.GetSubscriptionOfferDetails()[0].OfferToken).Build();
            return BillingFlowParams.NewBuilder().SetProductDetailsParamsList(new List<BillingFlowParams.ProductDetailsParams> { item });
        }

        void Launch(LogicActivity activity, BillingFlowParams flow)
        {
            if (Client.LaunchBillingFlow(activity, flow).ResponseCode != BillingResponseCode.Ok)
                FailAction?.Invoke();
        }

        /// <summary>
        /// A new purchase: acknowledged with Google Play (else it is refunded), saved on the server
        /// and kept in the preferences, then ok; any failure calls fail.
        /// </summary>
        async void ProcessPurchase(Context context, Purchase purchase, Action ok, Action fail)
        {
            try
            {
                var acknowledged = await Client.AcknowledgePurchaseAsync(AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build());
                if (acknowledged.ResponseCode != BillingResponseCode.Ok)
                {
                    fail?.Invoke();
                    return;
                }
                var info = await App.Helpers.Portals.v2.SubscriptionPortal.SaveAsync(new SubscriptionInfo
                {
                    OrderId = purchase.OrderId,
                    PurchaseToken = purchase.PurchaseToken,
                    SubscriptionDetails = purchase.Products[0],
                    UserId = LocalUser.Get(context).Id,
                    SkuType = purchase.Products[0].Equals("svitlopremium", StringComparison.OrdinalIgnoreCase) ? 2 : 1,
                    PackageName = context.PackageName,
                    PurchasedDate = purchase.PurchaseTime
                });
                if (info == null)
                {
                    fail?.Invoke();
                    return;
                }
                PreferencesHelper.SaveValue(context, PreferencesHelper.SubscriptionInfo, JsonConvert.SerializeObject(info));
                ok?.Invoke();
            }
            catch (Exception e)
            {
                e.HandleBaseError();
                fail?.Invoke();
            }
        }
    }
}
