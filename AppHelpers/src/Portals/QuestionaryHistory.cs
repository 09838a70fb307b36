/*
 * Fetches the survey history with one get on api/QuestionaryHistory through the shared
 * HttpConductor queue. The body is parsed with Json.NET into a SurveyHistoryResult before the
 * callback runs, and requestFailed is attached to the request.
 */
using App.Helpers.Objects;
using App.Helpers.Objects.Survey;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals
{

    public class QuestionaryHistory
    {
        public static void GetResults(Action<SurveyHistoryResult> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback(JsonConvert.DeserializeObject<SurveyHistoryResult>(strId)); 
                },
                Content = "",
                Method = "get",
                Url = "api/QuestionaryHistory",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
    }
}
