/*
 * Fetches survey results with one get on api/QuestionaryResponse/, trailing slash included,
 * through the shared HttpConductor queue. The callback gets the SurveyResult parsed by Json.NET,
 * and requestFailed is attached to the request.
 */
using App.Helpers.Objects;
using App.Helpers.Objects.Survey;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{

    public class QuestionaryResponsePortal
    {
        public static void GetResults(Action<SurveyResult> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(JsonConvert.DeserializeObject<SurveyResult>(strId));
                },
                Content = "", 
                Method = "get",
                Url = "api/QuestionaryResponse/",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
    }
}
