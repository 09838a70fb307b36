/*
 * Sends an author to the server as JSON in a PUT to api/author, queued on the shared
 * HttpConductor, and hands the caller the long the returned string deserializes to.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class AuthorPortal
    {
        public static void SaveAuthor(Author author, Action<long> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.Ba = ba;
            job.CallBack = (strId) =>
            {
                // The returned text is read as JSON, so a reply of 42 gives 42L, and non-numeric
                // text throws inside this callback.
                callback(JsonConvert.DeserializeObject<long>(strId));
            };
            job.Content = JsonConvert.SerializeObject(author);
            job.Method = "put";
            job.Url = "api/author";
            job.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
