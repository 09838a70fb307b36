/*
 * Fetches trending media with one GET to the api/v2/Media/ base path itself, queued on
 * HttpConductor.Instance. The JSON reply reaches the callback as a list of SearchAllResult, and
 * failures go to requestFailed.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals.v2
{
    public class MediaPortal
    {
        protected static string ServiceBasePath = "api/v2/Media/";

        public static void GetTrending(Action<List<SearchAllResult>> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<List<SearchAllResult>>(str)); };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = ServiceBasePath;
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
