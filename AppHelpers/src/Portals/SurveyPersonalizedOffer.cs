/*
 * Fetches and updates personalized survey offers through HttpConductor.Instance's queue. Get and
 * Put address the same resource, built from a numeric id and an area name. They differ only in
 * verb and in how the reply is handled: Get parses a SurveyOfferResult, while Put passes the raw
 * text on. List reads the collection without an id and also yields a single SurveyOfferResult.
 */
using System;
using App.Helpers.Entities;
using App.Helpers.Objects.Survey;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System.Net;

namespace App.Helpers.Portals
{
    public class SurveyPersonalizedOffer
    {
        public static void Get(Action<SurveyOfferResult> callback, IBaseView ba, long id,string area, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<SurveyOfferResult>(strId));
            };
            obj.Content = "";
            obj.Method = "get";
            // Id and area form two path segments, e.g. id 7 and area "home" give
            // api/SurveyPersonalizedOffer/7/home; area is appended exactly as given.
            obj.Url = "api/SurveyPersonalizedOffer/" + id.ToString() + "/" + area;
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
        public static void Put(Action<string> callback, IBaseView ba, long id, string area,Action<HttpStatusCode, string> requestFailed) 
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(strId);
            };
            // The PUT carries an empty body, so the id and area in the URL are all the server
            // receives.
            obj.Content = "";
            obj.Method = "put";
            obj.Url = "api/SurveyPersonalizedOffer/" + id.ToString() + "/" + area;
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
        public static void List(Action<SurveyOfferResult> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<SurveyOfferResult>(strId));
            };
            obj.Content = "";
            obj.Method = "get";
            obj.Url = "api/SurveyPersonalizedOffer/";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
