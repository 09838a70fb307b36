/*
 * Queues media requests on the shared HttpConductor: a DELETE of api/Media/{id} that calls back
 * with no arguments, a PUT of a share serialized as JSON to api/MediaShares, and a GET of
 * api/MediaShares/{mediaId} whose returned string goes to the caller.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;

namespace App.Helpers.Portals
{
    public class MediaPortal
    {
        public static void Delete(Action callback, IBaseView ba, long id)
        {
            // Uses the AddToQueue overload that takes url, content, method, callback and view, so
            // no failure delegate is passed.
            HttpConductor.Instance.AddToQueue("api/Media/" + id.ToString(),
                string.Empty,
                "delete",
                (str) =>
                {
                    callback();
                },
                ba);
        }

        public static void AddShare(Action<string> callback, IBaseView ba,MeditationShares ms)
        {
            var job = new HttpQueueObject();
            job.CallBack = callback;
            job.Content = JsonConvert.SerializeObject(ms);
            job.Method = "put";
            job.Url = $"api/MediaShares";
            HttpConductor.Instance.AddToQueue(job);
        }
        public static void GetSharesCount(Action<string> callback, long mediaId, IBaseView ba)
        {
            
            HttpConductor.Instance.AddToQueue("api/MediaShares/" + mediaId.ToString(),
                string.Empty,
                "get",
                (str) =>
                {
                    callback(str);
                },
                ba);
        }
    }
}
