/*
 * Reads and writes mood reactions through api/MoodReactions on the shared HttpConductor:
 * GetEmotions sends a GET with empty content and deserializes the returned string into an
 * EmotionRequestResult, while PutEmotion sends the MoodResponse as JSON in a PUT and passes the
 * reply string back untouched. Each job carries the view and the failure delegate given by the
 * caller.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class EmotionPortal
    {
        public static void GetEmotions(Action<EmotionRequestResult> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(JsonConvert.DeserializeObject<EmotionRequestResult>(str));
            };
            job.Content = string.Empty;
            job.Method = "get";
            job.Url = "api/MoodReactions";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }

        public static void PutEmotion(MoodResponse mr, Action<string> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(str);
            };
            job.Content = JsonConvert.SerializeObject(mr);
            job.Method = "put";
            job.Url = "api/MoodReactions";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
