using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.Exceptions;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;

namespace App.Helpers.Portals.v2
{
    /// <summary>
    /// Handles all subscription related API calls
    /// </summary>
    public class SubscriptionPortal
    {
        /// <summary>
        /// Stores a subscription receip from Apple 
        /// </summary>
        /// <param name="info">Object containing all the necessary information</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="requestFailed">Error Code</param>
        public static void SaveAppleReceipt(SubscriptionInfo info, IBaseView ba, Action<SubscriptionInfo> callback, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = response => callback.Invoke(JsonConvert.DeserializeObject<SubscriptionInfo>(response));
            httpObject.Content = JsonConvert.SerializeObject(info);
            httpObject.Method = "post";
            // The Apple receipt goes to the "Receipt" sub-route, while Android receipts post to
            // the bare Subscription route.
            httpObject.Url = $"api/v2/Subscription/Receipt";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        /// <summary>
        /// Stores the receipt for Android subscriptions
        /// </summary>
        /// <param name="info">Object containing all the necessary information</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="requestFailed">Error Code</param>
        public static void SaveAndroidReceipt(SubscriptionInfo info, IBaseView ba, Action<SubscriptionInfo> callback, Action<HttpStatusCode, string> requestFailed)
        {

            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = response => callback.Invoke(JsonConvert.DeserializeObject<SubscriptionInfo>(response));
            httpObject.Content = JsonConvert.SerializeObject(info);
            httpObject.Method = "post";
            // Same endpoint that SaveAsync posts to, so both paths store Android receipts the same
            // way.
            httpObject.Url = "api/v2/Subscription";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        /// <summary>
        /// Async version of <see cref="SaveAndroidReceipt(SubscriptionInfo, IBaseView, Action{SubscriptionInfo}, Action{HttpStatusCode, string})  " />
        /// </summary>
        public static async Task<SubscriptionInfo> SaveAsync(SubscriptionInfo info, IBaseView ba = null)
        {

            // This bypasses the queue and builds its own handler. When ba is null, errors have no
            // handler, and the conductor's current tokens are read once, at call time.
            PostHttpHandler postHandler = new PostHttpHandler(ba == null ? default(Action<Exception>) : ba.HandleError, HttpConductor.Instance.Token, HttpConductor.Instance.AuthenticatedDeviceToken);
            var response = await postHandler.PostRequest(HttpConductor.Instance.Host, "api/v2/Subscription", JsonConvert.SerializeObject(info));
            if (response.Key == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<SubscriptionInfo>(response.Value);
            }
            else if (response.Key == HttpStatusCode.Gone)
            {
                throw new SubscriptionAlreadyInUse();
            }
            // Any other status returns null, so callers must check for null as well as catch the
            // exception.
            return default(SubscriptionInfo);
        }

        /// <summary>
        /// Gets existing subscription.
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void Get(Action<SubscriptionInfo> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.CallBack = str => callback.Invoke(JsonConvert.DeserializeObject<SubscriptionInfo>(str));
            httpObject.Content = string.Empty;
            httpObject.Method = "get";
            // The trailing slash differs from the Android POST route; the path is kept exactly as
            // the server expects it.
            httpObject.Url = "api/v2/Subscription/";
            httpObject.RequestFailed = requestFailed;
            httpObject.Ba = ba;

            HttpConductor.Instance.AddToQueue(httpObject);
        }
    }
}
