/*
 * Reads and saves user accounts and per-user lists by queuing requests on HttpConductor.Instance.
 * GetUser and SaveUser use full HttpQueueObjects with failure handlers, and both return a
 * deserialized User. The history, bookmark and reaction lookups use the short AddToQueue overload,
 * which takes no failure handler. Every method returns before the reply arrives.
 */
using System;
using System.Collections.Generic;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Net;

namespace App.Helpers.Portals
{
    public class UserPortal
    {
        public static void GetUser(string exid, Action<User> callback, IBaseView ba, Action<HttpStatusCode, string> failed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<User>(strId));
            };
            // No Content is set on this GET, and exid is appended to the path exactly as given.
            obj.Method = "get";
            obj.Url = "api/Account/" + exid;
            obj.RequestFailed = failed;
            HttpConductor.Instance.AddToQueue(obj);
        }
        public static void SaveUser(User user, Action<User> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<User>(strId));
            };
            // The whole User is posted as JSON, and the reply is parsed back into a User for the
            // callback.
            obj.Content = JsonConvert.SerializeObject(user);
            obj.Method = "post";
            obj.Url = "api/users";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void GetFullHistory(long id, Action<List<WatchedMediaExt>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/users/fullhistory/" + id.ToString(), string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<WatchedMediaExt>>(str));
            }, ba);
        }

        public static void GetBookmarks(long id, Action<List<BookmarkedMedia>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/users/bookmarks/" + id.ToString(), string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<BookmarkedMedia>>(str));
            }, ba);

        }

        public static void HasReactionbeenSet(long id, Action<bool> callback)
        {
            // No view is passed here, unlike the other short-form calls; the reply is parsed as a
            // JSON boolean.
            HttpConductor.Instance.AddToQueue("api/MeditationReaction/ReactionLeft/" + id.ToString(), string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<bool>(str));
            });
        }





    }
}
