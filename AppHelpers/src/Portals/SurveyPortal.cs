/*
 * Drives a survey from listing to scoring through api/Questionaries routes on
 * HttpConductor.Instance. List yields triples of a long and two strings, and Details loads one
 * CompleteSurvey by id. Process posts the user's answers for that same id and receives a
 * SurveyResult. Each call only queues the request; replies and failures reach the caller through
 * the delegates.
 */
using System;
using System.Collections.Generic;
using App.Helpers.Entities;
using App.Helpers.Objects.Survey;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Net;

namespace App.Helpers.Portals
{
    public class SurveyPortal
    {
        

        public static void Details(Action<CompleteSurvey> callback, IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<CompleteSurvey>(strId));
            };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Questionaries/"+id.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
        public static void List(Action<List<Tuple<long,string,string>>> callback,IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                // Json.NET maps each array element's Item1, Item2 and Item3 properties onto the
                // tuple, so the reply must use those property names.
                callback(JsonConvert.DeserializeObject <List<Tuple<long,string,string>>>(strId));
            };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Questionaries/";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void Process(Action<SurveyResult> callback, IBaseView ba, Dictionary<int,int> results,long surveyId, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<SurveyResult>(strId));
            };
            // Json.NET writes the int-keyed dictionary as a JSON object with string keys, e.g.
            // entries 1:3 and 2:5 become {"1":3,"2":5}.
            obj.Content = JsonConvert.SerializeObject(results);
            obj.Method = "post";
            obj.Url = "api/Questionaries/"+surveyId.ToString();
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }


   


}
