/*
 * Requests watch statistics for one user: Details queues a GET to api/Stats/{userid} on
 * HttpConductor.Instance, e.g. user 12 gives api/Stats/12. It passes the JSON reply to the
 * callback as a WatchStats object and routes failures to requestFailed.
 */
using System;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Net;

namespace App.Helpers.Portals
{
    public class StatsPortal
    {
        public static void Details(Action<WatchStats> callback, IBaseView ba,long userid, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<WatchStats>(str)); };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Stats/" + userid.ToString();
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
