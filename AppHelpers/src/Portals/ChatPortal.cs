/*
 * Queues a GET to api/Chat/ with empty content on the shared HttpConductor and passes the string
 * it gets back to the caller unchanged, with failures routed to the requestFailed delegate set on
 * the job.
 */
using App.Helpers.Entities;
using App.Helpers.Worker.HttpHandler;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class ChatPortal
    {
        public static void GetChat(Action<string> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.Ba = ba;
            job.CallBack = (strId) =>
            {
                callback(strId);
            };
            job.Content = string.Empty;
            job.Method = "get";
            job.Url = "api/Chat/";
            job.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
