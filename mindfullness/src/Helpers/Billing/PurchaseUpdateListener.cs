/*
 * Receives Google Play Billing purchase results and routes them to callbacks supplied by the
 * caller. The constructor stores an activity plus success and failure actions. The ProcessPurchase
 * delegate must be assigned before a successful result arrives, because each purchased but
 * unacknowledged item is handed to it on the UI thread together with those two actions. Cancelled
 * and already-owned results invoke neither callback, while any other response code invokes the
 * failure action.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Android.Content;
using App.Background.Work.Views.Base;

namespace mindfullness.src.Helpers.Billing
{
    public class PurchaseUpdateListener: Java.Lang.Object, IPurchasesUpdatedListener
    {
        public PurchaseUpdateListener(LogicActivity la, Action successAction, Action failAction)
        {
            this.Activity = la;
            this.SuccessAction = successAction;
            this.FailAction = failAction;
        }
        protected LogicActivity Activity { get; set; }
        protected Action SuccessAction { get; set; }
        protected Action FailAction { get; set; }

        /// <summary>
        /// Set by the caller. It receives the activity as the Context, the purchase, and the
        /// success and failure actions, so it can finish handling that item itself.
        /// </summary>
        public Action<Context, Purchase, Action, Action> ProcessPurchase { get; set; }

        public void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1)
        {
            switch (p0.ResponseCode)
            {
                case BillingResponseCode.Ok:
                    {
                        if (p1 != null)
                        {
                            foreach (var item in p1)
                            {
                                // Pending or already acknowledged purchases are skipped, so only
                                // newly completed ones reach ProcessPurchase, once per item.
                                if (item.PurchaseState == PurchaseState.Purchased && !item.IsAcknowledged)
                                {
                                    Activity.ExecuteOnUIThread(() =>
                                    {
                                        ProcessPurchase.Invoke(Activity, item, SuccessAction, FailAction);
                                    });
                                }

                            }
                        }
                        // An Ok result with no purchase list still counts as success.
                        if (p1 == null && p0.ResponseCode == BillingResponseCode.Ok)
                        {
                            SuccessAction.Invoke();
                        }
                        break;
                    }
                case BillingResponseCode.UserCancelled:
                    {
                        break;
                    }
                case BillingResponseCode.ItemAlreadyOwned:
                    {
                        break;
                    }
                default:
                    {
                        FailAction?.Invoke();
                        break;

                    }
            }



        }
    }
}
