/*
 * Fetches the current Google Play purchase for a subscription and reports it as the result Single.
 * It runs only when enqueued, because it implements IEnqueryLoadData. Every failure is routed
 * through the overridden Failed. That override still delivers a result, flagged with IsError, so
 * the enqueuer's callback always fires.
 */
using System;
using Android.BillingClient.Api;
using Android.Content;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Helpers.Objects;
using App.Helpers.Objects.Exceptions;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using mindfullness.src.Helpers.Billing;

namespace mindfullness.src.DataLoad.GoogleBilling
{
    public class FetchPurchasesDataLoad : BaseLoadData, IEnqueryLoadData
    {
        private SubscriptionInfo SInfo { get; set; }
        private DalvetraBaseActivity Activity { get; set; }
        public Action<DataLoadResult> CallBack { get; set; }
        public FetchPurchasesDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, SubscriptionInfo into, DalvetraBaseActivity activity) : base(ctx, view)
        {
            SInfo = into;
            Activity = activity;
        }

        /// <summary>
        /// This method is async void, so every exception must be caught here; the catches pass each
        /// one to Failed.
        /// </summary>
        public override async void LoadData()
        {
            try
            {
                var helper = new GooglePurchaseHelper();
                var purchase = await helper.FetchPurchasesAsync(Activity, true, SInfo);
                var result = new DataLoadResult() { Single = purchase };
                Succeded(result);
            }
            catch (SubscriptionAlreadyInUse e)
            {
                Failed(e);
            }
            catch (Exception e)
            {
                Failed(e);
            }
        }

        public override void Failed(Exception ex)
        {
            // Succeded is called with an error result first, so the callback sees IsError and
            // Error. A SubscriptionAlreadyInUse then skips the base failure handling, while any
            // other exception also goes through it.
            View.ExecuteOnUIThread(() => {
                Succeded(new DataLoadResult() { IsError = true, Error = ex });
                if (!(ex is SubscriptionAlreadyInUse))
                {
                    base.Failed(ex);
                }
            });
        }
    }
}
