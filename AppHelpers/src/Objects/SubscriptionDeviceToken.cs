/*
 * Pairs a subscription record with a client device token string.
 */
namespace App.Helpers.Objects
{
    public class SubscriptionDeviceToken
    {
        public SubscriptionInfo Subscription { get; set; }
        public string ClientDeviceToken { get; set; }
    }
}
