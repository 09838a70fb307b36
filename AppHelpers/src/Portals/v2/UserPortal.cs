/*
 * Queues user-related API calls on the shared HttpConductor: fetching a user's history, saving
 * public profile data, and a DELETE on the users endpoint. Each method returns before its request
 * runs, and results reach the caller only through the callbacks.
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
    public class UserPortal
    {

        public static void GetHistory(long id, Action<List<BookmarkedMedia>> callback, IBaseView ba)
        {
            // Uses the shorter AddToQueue overload with URL, body, method, callback and view, and
            // passes no failure callback. Id 42 gives "api/v2/Users/historical/42", and the reply
            // becomes a list of BookmarkedMedia.
            HttpConductor.Instance.AddToQueue($"{ServiceBasePath}historical/{id}", string.Empty, "get", str => callback.Invoke(JsonConvert.DeserializeObject<List<BookmarkedMedia>>(str)), ba);
        }

        public static void SavePublicUser(PublicUser user, Action callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            // The reply body is discarded; the callback only signals that the request succeeded.
            httpObject.CallBack = (strId) => callback.Invoke();
            httpObject.Content = JsonConvert.SerializeObject(user);
            httpObject.Method = "put";
            httpObject.Url = "api/users/PublicUser";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        public static void DeleteLinkProfile(Action callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = (strId) => callback.Invoke();
            // No Content is assigned for this DELETE, and the reply is ignored just as in
            // SavePublicUser.
            httpObject.Method = "delete";
            httpObject.Url = "api/users";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        protected static string ServiceBasePath = "api/v2/Users/";
    }
}
