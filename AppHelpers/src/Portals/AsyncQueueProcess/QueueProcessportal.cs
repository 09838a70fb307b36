/*
 * Queries the status of an asynchronous server process by message ID. GetEntityStatus builds a GET
 * request object, hands it to the shared HttpConductor queue and returns at once. Later the reply
 * string is deserialized into a QueueProcessingObject and passed to the callback, while a failed
 * request goes to requestFailed with its status code and a string.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals.AsyncQueueProcess
{
    public class QueueProcessportal
    {
        /// <summary>
        /// Ends with "messageId=", so the id is appended directly as that query value.
        /// </summary>
        public const string QueueProcessEndpoint = "api/QueueProcess?messageId=";
        public static void GetEntityStatus(Action<QueueProcessingObject> callback, string id, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = (strId) => callback.Invoke(JsonConvert.DeserializeObject<QueueProcessingObject>(strId));
            httpObject.Content = string.Empty;
            httpObject.Method = "get";
            httpObject.Url = $"{QueueProcessEndpoint}{id}";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }
    }
}
