/*
 * Saves, deletes and lists offline media entries by queueing requests on the shared HttpConductor,
 * with the entry serialized by Json.NET as the body of both writes. Responses are parsed before
 * they reach the caller: a new id for save, a flag for delete, and a list for the per-user read.
 */
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class OfflineMediaPortal
    {
        public static void Save(Action<long> callback, OfflineMedia med, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {            
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(long.Parse(strId));
                },
                Content = JsonConvert.SerializeObject(med),
                Method = "put",
                Url = "api/OfflineMedia",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// The entry goes in the body of a delete, not in the URL. bool.Parse accepts true or false
        /// in any letter case and throws FormatException on other text.
        /// </summary>
        public static void Delete(Action<bool> callback, OfflineMedia med, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {            
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(bool.Parse(strId));
                },
                Content = JsonConvert.SerializeObject(med),
                Method = "delete",
                Url = "api/OfflineMedia",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// The user id is the last path segment, so user 4 gives api/OfflineMedia/4.
        /// </summary>
        public static void GetList(Action<List<OfflineMedia>> callback, Entities.IBaseView ba, long userId)
        {
            HttpConductor.Instance.AddToQueue("api/OfflineMedia/" + userId, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<List<OfflineMedia>>(str));
            }, ba);
        }
    }
}
