/*
 * Describes one queued HTTP request, holding its target, payload, verb, callbacks, retry count and
 * owning view. HttpConductor copies it before dispatch.
 */
using App.Helpers.Entities;
using System;
using System.Net;

namespace App.Helpers.Worker.HttpHandler {
    public class HttpQueueObject {

        public HttpQueueObject() { }

        /// <summary>
        /// Copies all eight properties. Delegates and Ba are shared references, and RetryCount
        /// carries over, so retries keep counting across copies.
        /// </summary>
        public HttpQueueObject(HttpQueueObject obj) {
            Url = obj.Url;
            Content = obj.Content;
            Method = obj.Method;
            CallBack = obj.CallBack;
            RetryCount = obj.RetryCount;
            Ba = obj.Ba;
            RequestFailed = obj.RequestFailed;
            Host = obj.Host;
        }

        public string Host { get; set; }

        public string Url { get; set; }

        public string Content { get; set; }

        public string Method { get; set; }

        public Action<string> CallBack { get; set; }

        public int RetryCount { get; set; }

        public IBaseView Ba { get; set; }

        public Action<HttpStatusCode, string> RequestFailed { get; set; }
    }
}
