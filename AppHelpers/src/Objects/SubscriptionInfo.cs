/*
 * Subscription purchase record that SubscriptionPortal posts and deserializes: owner, purchase
 * token, expiry, SKU type, package, order ID and details. PurchasedDate is a decimal, not a
 * DateTime.
 */
using System;

namespace App.Helpers.Objects
{
    public class SubscriptionInfo : BaseModel
    {
        public long UserId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime ValidUntil { get; set; }
        public int SkuType { get; set; }
        public DateTime Updated { get; set; }
        public string PackageName { get; set; }

        public string SubscriptionDetails { get; set; }

        public string OrderId { get; set; }
        public string ContentToken { get; set; }
        public decimal PurchasedDate { get; set; }
    }
}
