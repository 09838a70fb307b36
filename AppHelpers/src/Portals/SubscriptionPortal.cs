/*
 * Reads, deletes and submits subscriptions by queuing one HttpQueueObject per call on
 * HttpConductor.Instance. Get and Delete address a subscription through a numeric id in the path.
 * SaveAppleReceipt sends the whole SubscriptionInfo as a JSON body and gets a SubscriptionInfo
 * back. Each call returns at once, and results and failures arrive later through the delegates.
 */
using System;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Net;

namespace App.Helpers.Portals
{
    public class SubscriptionPortal
    {
        public static void Get(Action<SubscriptionInfo> callback, IBaseView ba,long userid, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<SubscriptionInfo>(str)); };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Subscription/" + userid.ToString();
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }

        /// <summary>
        /// requestFailed defaults to null here, so callers may omit a failure handler; the callback
        /// receives the response text unparsed.
        /// </summary>
        public static void Delete(Action<string> callback, IBaseView ba, long subsId, Action<HttpStatusCode, string> requestFailed = null)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(str); };
            obj.Content = string.Empty;
            obj.Method = "delete";
            obj.Url = "api/Subscription/" + subsId.ToString();
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void SaveAppleReceipt(SubscriptionInfo info, IBaseView ba, Action<SubscriptionInfo> callback,Action<HttpStatusCode, string> requestFailed) 
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<SubscriptionInfo>(strId));
            };
            // The whole SubscriptionInfo, receipt data included, is serialized to JSON for the
            // POST body.
            obj.Content = JsonConvert.SerializeObject(info);
            obj.Method = "post";
            obj.Url = "api/Subscription/Receipt";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }





    }
}
