using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals.v2
{
    /// <summary>
    /// SearchPortal Class
    /// </summary>
    public class SearchPortal
    {

        /// <summary>
        /// Retrieves all entities that match specified criteria.
        /// </summary>
        /// <param name="ba">Base activity for  queue</param>
        public static void Search(string criteria, IBaseView ba, Action<List<SearchAllResult>> callback, Action<HttpStatusCode, string> failedAction)
        {

            HttpQueueObject queueObject = new HttpQueueObject();
            queueObject.Ba = ba;
            queueObject.Content = string.Empty;
            queueObject.Method = "get";
            // The criteria text is escaped, so a slash or question mark in it stays part of the
            // phrase.
            queueObject.Url = $"{ServiceBasePath}{Uri.EscapeDataString(criteria)}";
            queueObject.CallBack = (res) =>
            {

                // A JSON body of "null" gives the callback a null list rather than an empty one.
                callback.Invoke(JsonConvert.DeserializeObject<List<SearchAllResult>>(res));
            };

            queueObject.RequestFailed = failedAction;
            HttpConductor.Instance.AddToQueue(queueObject);
        }

        /// <summary>
        /// Performs a search and only retrieves top 5 results
        /// </summary>
        public static void SearchLimit(string criteria, IBaseView ba, Action<List<SearchAllResult>> callback, Action<HttpStatusCode, string> failedAction)
        {
            HttpQueueObject queueObject = new HttpQueueObject();
            queueObject.Ba = ba;
            queueObject.Content = string.Empty;
            queueObject.Method = "get";
            // Same route as Search with the "/lmt" suffix added; the result limit is applied by
            // the server, not here.
            queueObject.Url = $"{ServiceBasePath}{Uri.EscapeDataString(criteria)}/lmt";
            queueObject.CallBack = (res) =>
            {

                callback.Invoke(JsonConvert.DeserializeObject<List<SearchAllResult>>(res));
            };
            queueObject.RequestFailed = failedAction;
            HttpConductor.Instance.AddToQueue(queueObject);
        }
        /// <summary>
        /// Relative path; the conductor supplies the host. The trailing slash is needed because
        /// criteria is appended directly.
        /// </summary>
        protected static string ServiceBasePath = "api/v2/Search/";
    }
}
