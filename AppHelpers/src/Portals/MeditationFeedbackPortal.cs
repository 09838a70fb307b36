/*
 * Queues HTTP jobs for feedback and search endpoints on the shared HttpConductor rather than
 * sending them directly. Each method fills a new HttpQueueObject with the verb, relative URL,
 * body, calling view and failure handler, then enqueues it. The reply arrives later as a string in
 * the job's CallBack. Search deserializes that string into a result list, while Get and Put ignore
 * it and only signal completion.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class MeditationFeedbackPortal
    {
        /// <summary>
        /// The reply is dropped, so this only confirms the request finished.
        /// </summary>
        public static void Get(Action callback, long mediaId, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback();
            };
            // A GET carries no body, so the content is left empty.
            job.Content = string.Empty;
            job.Method = "get";
            // The id is appended as decimal text, so mediaId 42 requests
            // api/MeditationFeedback/42.
            job.Url = "api/MeditationFeedback/" + mediaId.ToString();
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }

        /// <summary>
        /// The criteria string is escaped, so slashes or question marks stay part of it.
        /// </summary>
        public static void Search(Action<List<SearchAllResult>> callback,string criteria, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<SearchAllResult>>(str));
            };
            job.Content = string.Empty;
            job.Method = "get";
            job.Url = "api/MoodFeedbackOffering/" + Uri.EscapeDataString(criteria);
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }

        /// <summary>
        /// The callback takes no data; the server reply is discarded.
        /// </summary>
        public static void Put(MeditationFeedback mr, Action callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback();
            };
            // The whole feedback object is serialized as the JSON request body, and the URL
            // carries no id.
            job.Content = JsonConvert.SerializeObject(mr);
            job.Method = "put";
            job.Url = "api/MeditationFeedback";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
