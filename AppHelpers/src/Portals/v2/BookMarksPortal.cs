/*
 * Adds and reads bookmarks by queuing HttpQueueObjects on HttpConductor.Instance. AddBookMark and
 * GetBookmarks build their URLs from the v2 base path, while IsMediaBookmarked uses a route
 * outside it under api/Bookmarks/Media. Each method returns before the reply comes back; parsed
 * results go to the callback and failures to requestFailed.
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
    public class BookMarksPortal
    {
        protected static string ServiceBasePath = "api/v2/Bookmarks/";


        public static void AddBookMark(Action<string> callback, IBaseView ba, Bookmarks bm,Action<HttpStatusCode,string> requestFailed) 
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            // The caller's callback is stored directly, so it receives the reply text unparsed.
            obj.CallBack = callback;
            obj.Content = JsonConvert.SerializeObject(bm);
            // Adding a bookmark is a PUT to the base path with the serialized Bookmarks as the
            // body.
            obj.Method = "put";
            obj.Url = ServiceBasePath;
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void GetBookmarks(Action<List<BookmarkedMedia>> callback, IBaseView ba, long userId, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (arg) => {
                var bookmarks = JsonConvert.DeserializeObject<List<BookmarkedMedia>>(arg);
                callback(bookmarks);
            };
            obj.Content = "";
            obj.Method = "get";
            // The user id is the only path segment after the base, e.g. user 3 gives
            // api/v2/Bookmarks/3.
            obj.Url = ServiceBasePath + userId.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }


        public static void IsMediaBookmarked(Action<bool> callback, IBaseView ba, long mediaid, Action<HttpStatusCode, string> requestFailed) 
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (arg) => {
                // The reply is read as a JSON boolean, true or false.
                callback(JsonConvert.DeserializeObject<bool>(arg));
            };
            obj.Content = "";
            obj.Method = "get";
            obj.Url = "api/Bookmarks/Media/" + mediaid.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
