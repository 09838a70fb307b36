/*
 * Loads the Google Play product list for a page's initial batch, since it does not implement
 * IEnqueryLoadData. It connects billing and, on an Ok response, reports the returned
 * ProductDetails list as the result Value. When the connection is not Ok, returns null or throws,
 * it still reports an empty list as a success before calling Failed, so consumers always get a
 * list to read. A BillingUnavailable response reports only the empty list and raises no failure.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using mindfullness.src.Activity.Base;
using mindfullness.src.Helpers;

namespace mindfullness.src.DataLoad.GoogleBilling
{
    public class GetProductsDataLoad : BaseLoadData
    {
        private DalvetraBaseActivity Activity { get; set; }
        public GetProductsDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, DalvetraBaseActivity activity) : base(ctx, view)
        {
            Activity = activity;
        }

        public override async void LoadData()
        {
            try
            {
                var helper = new GoogleBillinigHelper();
                // The two callbacks passed at creation do nothing. Completion is driven by the
                // awaited connect and product calls below.
                helper.CreateGoogleBilling(Activity, () => { }, () => { });
                var connectResult = await helper.ConnectGoogleBilling();
                if (connectResult is not null)
                {
                    if (connectResult.ResponseCode == BillingResponseCode.Ok)
                    {
                        await helper.GetProductsFromGoogle((IList<ProductDetails> res) =>
                        {
                            Succeded(new DataLoadResult { Value = res });
                        });
                    }
                    else
                    {
                        Succeded(new DataLoadResult { Value = new List<ProductDetails>() });
                        // The response code is matched by its enum name, so only
                        // BillingUnavailable skips Failed; every other non-Ok code is reported
                        // with its name.
                        if (!connectResult.ResponseCode.ToString().Equals("BillingUnavailable", StringComparison.OrdinalIgnoreCase))
                        {
                            Failed(new Exception("Billing returned " + connectResult.ResponseCode.ToString()));
                        }
                    }
                }
                else
                {
                    // A null connect result is treated like an unavailable service: an empty list,
                    // then a failure.
                    Succeded(new DataLoadResult { Value = new List<ProductDetails>() });
                    Failed(new Exception("Billing unavailable returned"));
                }
            }
            catch (Exception e)
            {
                Succeded(new DataLoadResult { Value = new List<ProductDetails>() });
                Failed(new Exception("Billing unavailable returned", e));
            }
        }
    }
}
