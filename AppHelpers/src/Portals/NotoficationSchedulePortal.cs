/*
 * Reads and writes the notification schedule through the shared HttpConductor queue, one
 * HttpQueueObject per call, with Json.NET for bodies and responses. The save ignores the response
 * text and signals the reply with a parameterless callback. The two reads parse the body into a
 * NotificationSchedule: one fetches the whole schedule, and the other adds a timestamp to the
 * path.
 */
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class NotoficationSchedulePortal
    {
        public static void SaveNotificationSchedulle(NotificationSchedule ns, Action callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {            
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    // The response text is discarded; callback only signals that the put got its
                    // reply.
                    callback();
                },
                Content = JsonConvert.SerializeObject(ns),
                Method = "put",
                Url = "api/NotificationSchedule",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        public static void Get(Action<NotificationSchedule> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(JsonConvert.DeserializeObject<NotificationSchedule>(strId));
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/NotificationSchedule",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        public static void GetUpdates(Action<NotificationSchedule> callback, Entities.IBaseView ba, DateTime lastUpdated, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(JsonConvert.DeserializeObject<NotificationSchedule>(strId));
                },
                Content = string.Empty,
                Method = "get",
                Url = ("api/NotificationSchedule/" + JsonConvert.SerializeObject(lastUpdated)).Replace("\"", ""),
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
    }
}
