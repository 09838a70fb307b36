/*
 * Reads data from the PinMenuData and Images routes under api/v4/Utilities/ through
 * HttpConductor.Instance. GetTileImages uses the short AddToQueue overload without a failure
 * handler, while GetAllImages builds an HttpQueueObject whose failure handler is optional.
 */
using System;
using System.Collections.Generic;
using App.Helpers.Entities;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;

namespace App.Helpers.Portals.v4
{
    public class UtilitiesPortal
    {
        protected static string ServiceBasePath = "api/v4/Utilities/";

        public static void GetTileImages(Action<List<Tuple<int,string, string>>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue(ServiceBasePath+"PinMenuData", string.Empty, "get", (str) =>
            {
                // Each element maps to a tuple of an int and two strings through Item1 to Item3.
                callback(JsonConvert.DeserializeObject<List<Tuple<int,string, string>>>(str));
            }, ba);
        }

        public static void GetAllImages(Action<List<string>> callback, IBaseView ba, Action<System.Net.HttpStatusCode, string> requestFailed = null)
        {
            HttpConductor.Instance.AddToQueue(new HttpQueueObject { Url = ServiceBasePath + "Images", Content = string.Empty, Method = "get", Ba = ba, RequestFailed = requestFailed, CallBack = (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<string>>(str));
            } });
        }
    }
}
