/*
 * Creates, edits and reads practices through the shared HttpConductor queue, serializing a
 * BaseMediaDetailedModel for writes and reading Practice objects back. Save and Edit differ only
 * in put versus post on one URL, and both parse the response as a long id. The reads take either
 * an author id or a practice id in the path.
 */
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class PracticePortal
    {
        /// <summary>
        /// long.Parse needs the body to be plain digits, so 31 gives 31, and other text throws
        /// FormatException inside the callback.
        /// </summary>
        public static void Save(Action<long> callback, BaseMediaDetailedModel med, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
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
                Url = "api/Practice",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }


        public static void Edit(Action<long> callback, BaseMediaDetailedModel med, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(long.Parse(strId));
                },
                Content = JsonConvert.SerializeObject(med),
                Method = "post",
                Url = "api/Practice",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }


        public static void GetListByAuthor(Action<List<Practice>> callback, Entities.IBaseView ba, long author)
        {
            HttpConductor.Instance.AddToQueue("api/Practice/User/" + author, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<List<Practice>>(str));
            }, ba);
        }


        /// <summary>
        /// A failed request goes to requestFailed.
        /// </summary>
        public static void Details(Action<Practice> callback, Entities.IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed = null)
        {
            // The object form is used here rather than the positional call in GetListByAuthor,
            // which passes no failure handler. When callers omit requestFailed, null is stored in
            // the request.
            HttpConductor.Instance.AddToQueue(new HttpQueueObject { Url = "api/Practice/details/" + id, Content = string.Empty, Method = "get", CallBack = str =>
            {
                callback(JsonConvert.DeserializeObject<Practice>(str));
            }, Ba = ba, RequestFailed = requestFailed });
        }
    }
}
