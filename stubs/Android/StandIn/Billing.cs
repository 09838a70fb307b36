// Stand-in machinery behind Google Play Billing: the products of billing-catalogue.json (embedded) and the purchases of this device, none unless a test adds one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.BillingClient.Api;
using Newtonsoft.Json.Linq;

namespace AndroidStandIn
{
    public static class Billing
    {
        static readonly List<Purchase> Purchases = new List<Purchase>();
        static readonly Lazy<JArray> Catalogue = new Lazy<JArray>(() =>
        {
            using var s = typeof(Billing).Assembly.GetManifestResourceStream("billing-catalogue.json");
            return JArray.Parse(new StreamReader(s).ReadToEnd());
        });

        /// <summary>For tests only: the product counts as bought on this device (QueryPurchases returns it) and the next billing flow for it succeeds with it.</summary>
        public static Purchase AddTestPurchase(string productId)
        {
            var n = Guid.NewGuid().ToString("N");
            var purchase = new Purchase(productId, "GPA.test-" + n.Substring(0, 12), "test-token-" + n, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            lock (Purchases) Purchases.Add(purchase);
            return purchase;
        }

        /// <summary>Google Play Billing is unavailable on this device (a connection answers BillingUnavailable): MINDFULLNESS_BILLING=unavailable, or a test's own call.</summary>
        public static bool Unavailable { get; set; } = Environment.GetEnvironmentVariable("MINDFULLNESS_BILLING") == "unavailable";

        /// <summary>For tests only: the device owns nothing again.</summary>
        public static void ClearTestPurchases() { lock (Purchases) Purchases.Clear(); }

        internal static IList<ProductDetails> Products(IEnumerable<QueryProductDetailsParams.Product> wanted) =>
            (wanted ?? new QueryProductDetailsParams.Product[0]).Select(w => Catalogue.Value.FirstOrDefault(p => (string)p["productId"] == w.ProductId && (string)p["type"] == w.ProductType))
                .Where(p => p != null).Select(p => new ProductDetails((string)p["productId"], (string)p["type"], (string)p["name"], $"{p["name"]} (mindfullness)", (string)p["description"],
                    p["offers"].Select(o => new ProductDetails.SubscriptionOfferDetails((string)o["basePlanId"], (string)o["offerToken"], new ProductDetails.PricingPhases(
                        o["phases"].Select(ph => new ProductDetails.PricingPhase((string)ph["formattedPrice"], (long)ph["priceAmountMicros"], (string)ph["currency"], (string)ph["billingPeriod"])).ToList()))).ToList()))
                .ToList();

        internal static IList<Purchase> Owned(string productType)
        {
            lock (Purchases) return Purchases.Where(p => Catalogue.Value.Any(c => (string)c["productId"] == p.Products[0] && (string)c["type"] == productType)).ToList();
        }

        /// <summary>The purchase a billing flow for the product ends with; null: the user cancels.</summary>
        internal static Purchase Flow(string productId) { lock (Purchases) return Purchases.LastOrDefault(p => p.Products[0] == productId); }

        internal static bool Acknowledge(string purchaseToken)
        {
            lock (Purchases)
            {
                var purchase = Purchases.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
                if (purchase != null) purchase.IsAcknowledged = true;
                return purchase != null;
            }
        }
    }
}
