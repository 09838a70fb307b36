/*
 * Saves and reads topics through HttpConductor.Instance. Save queues a full HttpQueueObject with a
 * failure handler. GetList and Details use the shorter AddToQueue overload, which takes URL, body,
 * verb, callback and view but no failure handler.
 */
using System;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class TopicPortal
    {
        public static void Save(Action<long> callback, Topic med, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            // The reply is the saved topic's id as text, parsed to a long; non-numeric text makes
            // long.Parse throw.
            obj.CallBack = (strId) =>
            {
                callback(long.Parse(strId));
            };
            obj.Content = JsonConvert.SerializeObject(med);
            // Saving uses PUT with the serialized Topic as the body.
            obj.Method = "put";
            obj.Url = "api/Topic";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void GetList(Action<List<SearchResult>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/Topic/", string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<SearchResult>>(str));
            }, ba);

        }

        public static void Details(Action<Topic> callback, IBaseView ba, long id)
        {
            HttpConductor.Instance.AddToQueue("api/Topic/"+id.ToString(), string.Empty, "get", (str) =>
             {
                 callback(JsonConvert.DeserializeObject<Topic>(str));
             }, ba);

        }
    }




}
