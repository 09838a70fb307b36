/*
 * Loads trainings and their lessons through HttpConductor.Instance. The two detail methods
 * deserialize a Training and then stamp every lesson with the training's Id before the callback
 * sees it, so each lesson carries its parent's id on the client. GetList uses the short AddToQueue
 * overload with no failure handler.
 */
using System;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class TrainingPortal
    {
        public static void GetList(Action<List<Training>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/Trainings/", string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<Training>>(str));
            }, ba);

        }
        public static void Details(Action<Training> callback, IBaseView ba, long id,Action<HttpStatusCode, string > requestFailed = null)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (str) => {
                var training = JsonConvert.DeserializeObject<Training>(str);
                // The loop copies training.Id into each lesson's TrainingId, so a training with id
                // 5 gives all its lessons TrainingId 5.
                foreach(var i in training.Lessons)
                {
                    i.TrainingId = training.Id;
                }
                callback(training);
            };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Trainings/"+id.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);

        }

        public static void DetailsByMediaIntrolId(Action<Training> callback, IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (str) => {
                var training = JsonConvert.DeserializeObject<Training>(str);
                // A null result, which Json.NET returns for a body of null, skips the stamping and
                // reaches the callback as null.
                if(training != null)
                foreach (var i in training.Lessons)
                {
                    i.TrainingId = training.Id;
                }
                callback(training);
            };
            obj.Content = string.Empty;
            obj.Method = "get";
            // This route looks the training up under Trainings/Lessons by the id passed in, not by
            // training id.
            obj.Url = "api/Trainings/Lessons/" + id.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

    }
}
