/*
 * Redeems and reads codes through api/Codes on the shared HttpConductor: PutCode sends the code in
 * a PUT and deserializes the reply into a CodeRedeemResult, while GetMyCode sends an empty GET and
 * deserializes the reply into a CodeRecord, each job carrying the caller's view and failure
 * delegate.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{
    public class CodesPortal
    {
        public static void PutCode(string code, Action<CodeRedeemResult> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(JsonConvert.DeserializeObject<CodeRedeemResult>(str));
            };
            // The code is wrapped in double quotes so the body is a JSON string literal: ABC is
            // sent with quotes around it, as "ABC".
            job.Content = "\"" + code + "\"";
            job.Method = "put";
            job.Url = "api/Codes";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }

        public static void GetMyCode(Action<CodeRecord> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var job = new HttpQueueObject();
            job.CallBack = (str) =>
            {
                callback(JsonConvert.DeserializeObject<CodeRecord>(str));
            };
            job.Content = string.Empty;
            job.Method = "get";
            job.Url = "api/Codes";
            job.RequestFailed = requestFailed;
            job.Ba = ba;
            HttpConductor.Instance.AddToQueue(job);
        }
    }
}
