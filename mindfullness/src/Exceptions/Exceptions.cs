using System;

namespace mindfullness.src.Exceptions
{
    /// <summary>
    /// Google Play billing gives no subscription plans (not connected, or the store lists none).
    /// </summary>
    public class BillingUnAvailableException : Exception
    {
        public BillingUnAvailableException() : base("Billing is unavailable") { }
    }

    /// <summary>
    /// The screen needs a signed-in user, but no session token is stored.
    /// </summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException() : base("No valid session token") { }
    }
}
