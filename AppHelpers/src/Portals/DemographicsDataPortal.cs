/*
 * Fetches and submits user demographics through api/DemograficsData on the shared HttpConductor.
 * GetDemoRequest sends an empty GET and turns the reply into a UserDemRequest, while
 * PutDemoRequest sends the UserDemographics as JSON in a PUT and hands the raw reply string back
 * to the caller.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.UserDemographics;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class DemographicsDataPortal
    {
        public static void GetDemoRequest(Action<UserDemRequest> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                // A reply of exactly 1 is not deserialized; the caller instead gets a new
                // UserDemRequest whose TypeOfRequest is -1, with its other fields left at their
                // defaults.
                if (str.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                {
                    var udr = new UserDemRequest();
                    udr.TypeOfRequest = "-1";
                    callback(udr);
                }
                else
                {
                    // Any other reply must be JSON that fits UserDemRequest, or deserialization
                    // throws inside this callback.
                    callback(JsonConvert.DeserializeObject<UserDemRequest>(str));
                }


            };
            job.Content = string.Empty;
            job.Method = "get";
            job.Url = "api/DemograficsData";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }

        public static void PutDemoRequest(UserDemographics ud, Action<string> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(str);
            };
            job.Content = JsonConvert.SerializeObject(ud);
            job.Method = "put";
            job.Url = "api/DemograficsData";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
