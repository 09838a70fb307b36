using System;

namespace App.Helpers.Objects.Exceptions
{
    /// <summary>
    /// The purchase is already bound to another account (HTTP 410).
    /// </summary>
    public class SubscriptionAlreadyInUse : Exception
    {
    }
}
