/*
 * Fetches the user's subscription info, caches it as JSON in preferences under "SubscriptionInfo",
 * and reports it as the Single field of a DataLoadResult through Succeded. The stored device
 * authentication token decides which portal is called. Both branches handle success and failure
 * the same way. On a server error a snackbar is shown on the UI thread and Succeded is not called.
 */
using System;
using System.Net;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using Newtonsoft.Json;

namespace mindfullness.src.DataLoad.Subscription
{
    public class SubscriptionDataLoad : BaseLoadData
    {
        /// <summary>
        /// Used only by the branch without a device token; the v2 call takes no user id.
        /// </summary>
        protected long UserId { get; set; }
        public SubscriptionDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, long userId) : base(ctx, view)
        {
            UserId = userId;
        }

        public override void LoadData()
        {
            // Without a device authentication token, the user-id based portal is used; otherwise
            // the v2 portal.
            if (string.IsNullOrWhiteSpace(PreferencesHelper.GetValue((Android.Content.Context)View, "DeviceAuthenticationToken")))
            {
                App.Helpers.Portals.SubscriptionPortal.Get((SubscriptionInfo info) =>
                {
                    if (info is not null)
                    {
                        PreferencesHelper.SaveValue(Ctx, "SubscriptionInfo", JsonConvert.SerializeObject(info));
                    }
                    else
                    {
                        // A null result clears the cached subscription so stale status is not
                        // reused.
                        PreferencesHelper.SaveValue(Ctx, "SubscriptionInfo", (string)null);
                    }
                    // Succeded runs even when info is null, so listeners get a result whose Single
                    // is null.
                    Succeded(new DataLoadResult { Single = info });
                }, null, UserId, (HttpStatusCode httpStatus, string arg) =>
                {
                    // The status code and message are ignored; every failure shows the same
                    // generic server error. Portal callbacks may arrive off the UI thread, so the
                    // snackbar is marshalled onto it.
                    View.ExecuteOnUIThread(() =>
                    {
                        SnackBarMessages.ShowServerError(Ctx as BaseActivity);
                    });
                });
            }
            else
            {

                // Same caching and reporting as the branch above, but there is no user id
                // argument.
                App.Helpers.Portals.v2.SubscriptionPortal.Get((SubscriptionInfo info) =>
                {
                    if (info is not null)
                    {
                        PreferencesHelper.SaveValue(Ctx, "SubscriptionInfo", JsonConvert.SerializeObject(info));
                    }
                    else
                    {
                        PreferencesHelper.SaveValue(Ctx, "SubscriptionInfo", (string)null);
                    }
                    Succeded(new DataLoadResult { Single = info });
                }, null, (HttpStatusCode httpStatus, string arg) =>
                {
                    View.ExecuteOnUIThread(() =>
                    {
                        SnackBarMessages.ShowServerError(Ctx as BaseActivity);
                    });
                });
            }
        }
    }
}
