/*
 * Adds a callback to the subscription loader, so the execution context runs it only through
 * Enqueue and hands its result to the caller.
 */
using System;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;

namespace mindfullness.src.DataLoad.Subscription
{
    public class SubscriptionEnqueryDataLoad : SubscriptionDataLoad, IEnqueryLoadData
    {
        public SubscriptionEnqueryDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, long userId) : base(ctx, view, userId)
        {
            this.UserId = userId;
        }

        public Action<DataLoadResult> CallBack { get; set; }
    }
}
