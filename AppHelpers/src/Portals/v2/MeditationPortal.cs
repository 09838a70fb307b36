/*
 * Loads one meditation by id: Details queues a GET to api/v2/Meditation/{id} on
 * HttpConductor.Instance, e.g. id 9 gives api/v2/Meditation/9. It parses the JSON reply into a
 * Meditation for the callback and routes failures to onFailed.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals.v2
{
    public class MeditationPortal
    {
        protected static string ServiceBasePath = "api/v2/Meditation/";

        public static void Details(Action<Meditation> callback, IBaseView ba, long id, Action<HttpStatusCode, string> onFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = ServiceBasePath + id.ToString();
            obj.CallBack = (res) => { callback(JsonConvert.DeserializeObject<Meditation>(res)); };
            obj.RequestFailed = onFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
