using App.Helpers.Entities;
using App.Helpers.Objects.InApp;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals.InApp
{
    /// <summary>
    /// Handles requests related to In App purchases
    /// </summary>
    public class DescriptionPortal
    {

        /// <summary>
        /// Requests <see cref="ContentDescription"/> for a topic
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void GetTopicDescription(Action<ContentDescription> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            // An empty or "null" body gives the callback null.
            httpObject.CallBack = (strId) => callback.Invoke(JsonConvert.DeserializeObject<ContentDescription>(strId));
            httpObject.Content = string.Empty;
            httpObject.Method = "get";
            httpObject.Url = "api/Description/topic";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        /// <summary>
        /// Requests <see cref="ContentDescription"/> for a training
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void GetTrainingDescription(Action<ContentDescription> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            // Same shape as GetTopicDescription; only the route segment differs.
            httpObject.CallBack = (strId) => callback.Invoke(JsonConvert.DeserializeObject<ContentDescription>(strId));
            httpObject.Content = string.Empty;
            httpObject.Method = "get";
            httpObject.Url = "api/Description/training";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }
    }
}
