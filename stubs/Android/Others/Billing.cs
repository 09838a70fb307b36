// Stand-in for Google Play Billing (Xamarin.Android.Google.BillingClient 6/7, Android.BillingClient.Api): connects at once (unless AndroidStandIn.Billing.Unavailable), answers from AndroidStandIn.Billing (the catalogue file; unpaid: no purchases, a billing flow ends as cancelled); listeners are called on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Store = AndroidStandIn.Billing;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode { ServiceTimeout = -3, FeatureNotSupported = -2, ServiceDisconnected = -1, Ok = 0, UserCancelled = 1, ServiceUnavailable = 2, BillingUnavailable = 3, ItemUnavailable = 4, DeveloperError = 5, Error = 6, ItemAlreadyOwned = 7, ItemNotOwned = 8, NetworkError = 12 }
    public enum PurchaseState { UnspecifiedState = 0, Purchased = 1, Pending = 2 }

    public sealed class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code, string message = "") { ResponseCode = code; DebugMessage = message; }
        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }
    }

    public interface IPurchasesUpdatedListener { void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases); }
    public interface IPurchasesResponseListener { void OnQueryPurchasesResponse(BillingResult billingResult, IList<Purchase> purchases); }
    public interface IBillingClientStateListener { void OnBillingSetupFinished(BillingResult billingResult); void OnBillingServiceDisconnected(); }
    public interface IAcknowledgePurchaseResponseListener { void OnAcknowledgePurchaseResponse(BillingResult billingResult); }

    public class BillingClient : Java.Lang.Object
    {
        readonly IPurchasesUpdatedListener _listener;
        BillingClient(IPurchasesUpdatedListener listener) { _listener = listener; }

        public bool IsReady { get; private set; }
        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener listener) => StartConnection(listener.OnBillingSetupFinished, listener.OnBillingServiceDisconnected);
        /// <summary>
        /// The disconnect callback is never called in this stub. Readiness comes only from
        /// Store.Unavailable and stays until EndConnection.
        /// </summary>
        public void StartConnection(Action<BillingResult> setupFinished, Action onDisconnected) =>
            Looper.MainLooper.Post(() => { IsReady = !Store.Unavailable; setupFinished(IsReady ? Ok : new BillingResult(BillingResponseCode.BillingUnavailable, "Billing is unavailable on this device")); });
        public void EndConnection() => IsReady = false;

        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams @params) =>
            Task.FromResult(IsReady ? new QueryProductDetailsResult(Ok, Store.Products(@params.Products)) : new QueryProductDetailsResult(Disconnected, new List<ProductDetails>()));
        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams @params) => Task.FromResult(IsReady ? new QueryPurchasesResult(Ok, Store.Owned(@params.ProductType)) : new QueryPurchasesResult(Disconnected, new List<Purchase>()));
        public void QueryPurchasesAsync(QueryPurchasesParams @params, IPurchasesResponseListener listener) =>
            Looper.MainLooper.Post(() => listener.OnQueryPurchasesResponse(IsReady ? Ok : Disconnected, IsReady ? Store.Owned(@params.ProductType) : new List<Purchase>()));

        /// <summary>Shows Play's purchase sheet: the user cancels, unless a test bought the product beforehand (AndroidStandIn.Billing.AddTestPurchase).</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            if (!IsReady) return Disconnected;
            var product = @params.ProductDetailsParamsList.FirstOrDefault()?.ProductDetails;
            if (product == null) return new BillingResult(BillingResponseCode.DeveloperError, "No product in the billing flow");
            // Only the first product's id is passed on. The activity, the offer token and any
            // SubscriptionUpdateParams go unread, so no offer is chosen and no old subscription is
            // replaced, unlike Play Billing.
            var bought = Store.Flow(product.ProductId);
            Looper.MainLooper.Post(() =>
            {
                if (bought == null) _listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCancelled), null);
                else _listener?.OnPurchasesUpdated(Ok, new List<Purchase> { bought });
            });
            return Ok;
        }

        /// <summary>
        /// There is no IsReady check here or in AcknowledgePurchaseAsync. The real client answers
        /// ServiceDisconnected when not connected, while this stub acknowledges anyway and reports
        /// only Ok or ItemNotOwned.
        /// </summary>
        public void AcknowledgePurchase(AcknowledgePurchaseParams @params, IAcknowledgePurchaseResponseListener listener) =>
            Looper.MainLooper.Post(() => listener.OnAcknowledgePurchaseResponse(new BillingResult(Store.Acknowledge(@params.PurchaseToken) ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned)));
        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams @params) =>
            Task.FromResult(new BillingResult(Store.Acknowledge(@params.PurchaseToken) ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned));

        static BillingResult Ok => new BillingResult(BillingResponseCode.Ok);
        static BillingResult Disconnected => new BillingResult(BillingResponseCode.ServiceDisconnected, "Client is not ready; call StartConnection");

        public static class ProductType { public const string Inapp = "inapp", Subs = "subs"; }

        public class Builder : Java.Lang.Object
        {
            IPurchasesUpdatedListener _listener;
            internal Builder() { }
            public Builder SetListener(IPurchasesUpdatedListener listener) { _listener = listener; return this; }
            public Builder SetListener(Action<BillingResult, IList<Purchase>> listener) { _listener = new ActionListener(listener); return this; }
            /// <summary>
            /// This is a no-op. The real builder's Build throws IllegalArgumentException when this
            /// was not called or no listener was set; this stub builds in both cases, and a null
            /// listener silently drops purchase updates.
            /// </summary>
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => new BillingClient(_listener);
        }

        sealed class ActionListener : Java.Lang.Object, IPurchasesUpdatedListener
        {
            readonly Action<BillingResult, IList<Purchase>> _action;
            public ActionListener(Action<BillingResult, IList<Purchase>> action) { _action = action; }
            public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases) => _action(billingResult, purchases);
        }
    }

    public class QueryProductDetailsResult
    {
        internal QueryProductDetailsResult(BillingResult result, IList<ProductDetails> productDetails) { Result = result; ProductDetails = productDetails; }
        public BillingResult Result { get; }
        public IList<ProductDetails> ProductDetails { get; }
    }

    public class QueryPurchasesResult
    {
        internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases) { Result = result; Purchases = purchases; }
        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public sealed class ProductDetails : Java.Lang.Object
    {
        readonly IList<SubscriptionOfferDetails> _offers;
        internal ProductDetails(string productId, string productType, string name, string title, string description, IList<SubscriptionOfferDetails> offers) =>
            (ProductId, ProductType, Name, Title, Description, _offers) = (productId, productType, name, title, description, offers);
        public string ProductId { get; }
        public string ProductType { get; }
        public string Name { get; }
        public string Title { get; }
        public string Description { get; }
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => _offers;

        public sealed class SubscriptionOfferDetails : Java.Lang.Object
        {
            internal SubscriptionOfferDetails(string basePlanId, string offerToken, PricingPhases pricingPhases) => (BasePlanId, OfferToken, PricingPhases) = (basePlanId, offerToken, pricingPhases);
            public string BasePlanId { get; }
            public string OfferToken { get; }
            public PricingPhases PricingPhases { get; }
        }

        public sealed class PricingPhases : Java.Lang.Object
        {
            internal PricingPhases(IList<PricingPhase> list) { PricingPhaseList = list; }
            public IList<PricingPhase> PricingPhaseList { get; }
        }

        public sealed class PricingPhase : Java.Lang.Object
        {
            internal PricingPhase(string formattedPrice, long priceAmountMicros, string priceCurrencyCode, string billingPeriod) =>
                (FormattedPrice, PriceAmountMicros, PriceCurrencyCode, BillingPeriod) = (formattedPrice, priceAmountMicros, priceCurrencyCode, billingPeriod);
            public string FormattedPrice { get; }
            public long PriceAmountMicros { get; }
            public string PriceCurrencyCode { get; }
            public string BillingPeriod { get; }
        }
    }

    public sealed class Purchase : Java.Lang.Object
    {
        internal Purchase(string productId, string orderId, string purchaseToken, long purchaseTime) =>
            (Products, OrderId, PurchaseToken, PurchaseTime) = (new List<string> { productId }, orderId, purchaseToken, purchaseTime);
        public IList<string> Products { get; }
        public string OrderId { get; }
        public string PurchaseToken { get; }
        public long PurchaseTime { get; }
        /// <summary>
        /// These are fixed values. Every purchase reads as Purchased and auto-renewing, including
        /// one-time in-app products, which Play reports as not auto-renewing, so a Pending state
        /// never occurs.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
        public bool IsAcknowledged { get; internal set; }
        public bool IsAutoRenewing => true;
    }

    public sealed class QueryProductDetailsParams : Java.Lang.Object
    {
        internal IList<Product> Products { get; private set; }
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly QueryProductDetailsParams _p = new QueryProductDetailsParams();
            public Builder SetProductList(IList<Product> productList) { _p.Products = productList; return this; }
            public QueryProductDetailsParams Build() => _p;
        }

        public sealed class Product : Java.Lang.Object
        {
            internal string ProductId { get; private set; }
            internal string ProductType { get; private set; }
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                readonly Product _p = new Product();
                public Builder SetProductId(string productId) { _p.ProductId = productId; return this; }
                public Builder SetProductType(string productType) { _p.ProductType = productType; return this; }
                public Product Build() => _p;
            }
        }
    }

    public sealed class QueryPurchasesParams : Java.Lang.Object
    {
        internal string ProductType { get; private set; }
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly QueryPurchasesParams _p = new QueryPurchasesParams();
            public Builder SetProductType(string productType) { _p.ProductType = productType; return this; }
            public QueryPurchasesParams Build() => _p;
        }
    }

    public sealed class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken { get; private set; }
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly AcknowledgePurchaseParams _p = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string purchaseToken) { _p.PurchaseToken = purchaseToken; return this; }
            public AcknowledgePurchaseParams Build() => _p;
        }
    }

    public sealed class BillingFlowParams : Java.Lang.Object
    {
        internal IList<ProductDetailsParams> ProductDetailsParamsList { get; private set; } = new List<ProductDetailsParams>();
        internal SubscriptionUpdateParams UpdateParams { get; private set; }
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly BillingFlowParams _p = new BillingFlowParams();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList) { _p.ProductDetailsParamsList = productDetailsParamsList; return this; }
            public Builder SetSubscriptionUpdateParams(SubscriptionUpdateParams subscriptionUpdateParams) { _p.UpdateParams = subscriptionUpdateParams; return this; }
            public BillingFlowParams Build() => _p;
        }

        public sealed class ProductDetailsParams : Java.Lang.Object
        {
            internal ProductDetails ProductDetails { get; private set; }
            internal string OfferToken { get; private set; }
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                readonly ProductDetailsParams _p = new ProductDetailsParams();
                public Builder SetProductDetails(ProductDetails productDetails) { _p.ProductDetails = productDetails; return this; }
                public Builder SetOfferToken(string offerToken) { _p.OfferToken = offerToken; return this; }
                public ProductDetailsParams Build() => _p;
            }
        }

        public sealed class SubscriptionUpdateParams : Java.Lang.Object
        {
            internal string OldPurchaseToken { get; private set; }
            internal int Mode { get; private set; }
            public static Builder NewBuilder() => new Builder();

            public static class ReplacementMode { public const int WithTimeProration = 1, ChargeProratedPrice = 2, WithoutProration = 3, ChargeFullPrice = 5, Deferred = 6; }

            public sealed class Builder : Java.Lang.Object
            {
                readonly SubscriptionUpdateParams _p = new SubscriptionUpdateParams();
                public Builder SetOldPurchaseToken(string purchaseToken) { _p.OldPurchaseToken = purchaseToken; return this; }
                public Builder SetSubscriptionReplacementMode(int subscriptionReplacementMode) { _p.Mode = subscriptionReplacementMode; return this; }
                public SubscriptionUpdateParams Build() => _p;
            }
        }
    }
}
