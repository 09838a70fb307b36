/*
 * Client-side calls for meditation records and their bookmarks, views, comments and reactions,
 * written as static methods that share no state. Every method queues one request on the shared
 * HttpConductor.Instance and returns nothing. Some methods fill an HttpQueueObject, and others use
 * the positional AddToQueue overload. The outcome reaches the caller only through the callback
 * delegates. Request bodies are the argument serialized with Json.NET, and the response text is
 * either parsed into a number or an object or handed over raw. Where a create and an edit share a
 * URL, the create uses put and the edit uses post, so the verb alone separates them.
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
    public class MeditationPortal
    {
        /// <summary>
        /// Creates with put. The response text must be plain digits, since long.Parse turns body 42
        /// into 42 and throws FormatException on anything else, inside the callback.
        /// </summary>
        public static void Save(Action<long> callback, Meditation med, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(long.Parse(strId));
                },
                Content = JsonConvert.SerializeObject(med),
                Method = "put",
                Url = "api/Meditation",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Differs from Save only in the post verb, so the URL and the long.Parse of the response
        /// must stay matched between the two.
        /// </summary>
        public static void Edit(Action<long> callback, Meditation med, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(long.Parse(strId));
                },
                Content = JsonConvert.SerializeObject(med),
                Method = "post",
                Url = "api/Meditation",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }


        /// <summary>
        /// Uses the positional overload, which is given no failure handler. The id becomes a path
        /// segment, so id 7 gives api/Meditation/details/7.
        /// </summary>
        public static void Details(Action<Meditation> callback, IBaseView ba, long id)
        {
            HttpConductor.Instance.AddToQueue("api/Meditation/details/" + id, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<Meditation>(str));
            }, ba);
        }

        public static void GetListByAuthor(Action<List<Meditation>> callback, IBaseView ba, long authorid)
        {
            HttpConductor.Instance.AddToQueue("api/Meditation/User/" + authorid, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<List<Meditation>>(str));
            }, ba);
        }

        /// <summary>
        /// GetBookmarks, GetViews and GetCommentsCount share one shape: a get on a path ending in
        /// the media id, with the body read as a JSON number, so body 15 yields 15.
        /// </summary>
        public static void GetBookmarks(Action<long> callback, IBaseView ba, long mediaId)
        {
            HttpConductor.Instance.AddToQueue("api/Bookmarks/" + mediaId, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<long>(str));
            }, ba);
        }

        public static void GetViews(Action<long> callback, IBaseView ba, long mediaId)
        {
            HttpConductor.Instance.AddToQueue("api/WatchedMedia/" + mediaId, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<long>(str));
            }, ba);
        }

        public static void GetCommentsCount(Action<long> callback, IBaseView ba, long mediaId)
        {
            HttpConductor.Instance.AddToQueue("api/Comments/" + mediaId, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<long>(str));
            }, ba);
        }

        /// <summary>
        /// The page number is a second path segment after the media id, so media 5, page 2 gives
        /// api/Comments/5/2. Without the page segment, the same prefix is the count query in
        /// GetCommentsCount.
        /// </summary>
        public static void GetCommentsList(Action<List<MeditationComments>> callback, IBaseView ba, long mediaId, int page)
        {
            HttpConductor.Instance.AddToQueue("api/Comments/" + mediaId + "/" + page, string.Empty, "get", str =>
            {
                callback(JsonConvert.DeserializeObject<List<MeditationComments>>(str));
            }, ba);
        }

        /// <summary>
        /// The raw response text goes to the callback unparsed, as in the other Add and comment
        /// methods below.
        /// </summary>
        public static void AddBookMark(Action<string> callback, IBaseView ba, Bookmarks bm, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(bm),
                Method = "put",
                Url = "api/Bookmarks",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }


        /// <summary>
        /// Serializes the watch record and puts it to api/WatchedMedia, the same base path that
        /// GetViews reads counts from.
        /// </summary>
        public static void AddWatch(Action<string> callback, IBaseView ba, WatchedMedia watch)
        {
            var hqo = new HttpQueueObject
            {
                CallBack = callback,
                Content = JsonConvert.SerializeObject(watch),
                Method = "put",
                Url = "api/WatchedMedia"
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        public static void AddReaction(Action<string> callback, IBaseView ba, MeditationReaction reaction, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(reaction),
                Method = "put",
                Url = "api/MeditationReaction",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Puts an extended reaction to a sub-path of the reaction URL, so plain reactions and
        /// reactions with comments go to separate endpoints.
        /// </summary>
        public static void AddReactionWithComments(Action<string> callback, IBaseView ba, MeditationReactionExtended reaction, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(reaction),
                Method = "put",
                Url = "api/MeditationReaction/Comment",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        public static void AddComment(Action<string> callback, IBaseView ba, MeditationComments comment, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(comment),
                Method = "put",
                Url = "api/Comments",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Same URL and body type as AddComment; only the post verb separates it from AddComment.
        /// </summary>
        public static void EditComment(Action<string> callback, IBaseView ba, MeditationComments comment, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(comment),
                Method = "post",
                Url = "api/Comments",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// The id travels in the path while the body stays empty, so id 12 targets api/Comments/12.
        /// </summary>
        public static void DeleteComment(Action<string> callback, IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = string.Empty,
                Method = "delete",
                Url = "api/Comments/" + id,
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }


        /// <summary>
        /// Builds a request identical to AddReaction, with the same verb, URL and body type, so a
        /// rating is sent as a MeditationReaction.
        /// </summary>
        public static void AddRating(Action<string> callback, IBaseView ba, MeditationReaction reaction, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = callback,
                Content = JsonConvert.SerializeObject(reaction),
                Method = "put",
                Url = "api/MeditationReaction",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
    }
}
