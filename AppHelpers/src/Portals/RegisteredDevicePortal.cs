/*
 * Sends device-registration requests by building an HttpQueueObject per call and adding it to
 * HttpConductor.Instance's queue, so no method waits for a reply. Results come back later through
 * the CallBack delegate as a string, which each method turns into the caller's type before handing
 * it on. HTTP failures go to the RequestFailed delegate the caller supplies. The two save variants
 * differ only in route and in whether the returned id is parsed.
 */
using System;
using App.Helpers.Objects;
using System.Net;
using Newtonsoft.Json;
using App.Helpers.Entities;
using App.Helpers.Worker.HttpHandler;

namespace App.Helpers.Portals
{
    public class RegisteredDevicePortal
    {
        public static void Save(Action<long> callback, DeviceRegistrationInfo device, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            // The returned id text is parsed to a long, so "42" becomes 42L; text that is not a
            // whole number makes long.Parse throw. The null check lets a caller pass no callback
            // and just fire the request.
            obj.CallBack = (strId) =>
            {
                if (callback != null)
                    callback(long.Parse(strId));
               };
            obj.Content = JsonConvert.SerializeObject(device);
            obj.Method = "post";
            obj.Url = "api/RegisteredDevice";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj); 
        }

        public static void SaveV2(Action<string> callback, DeviceRegistrationInfo device, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            // Unlike Save, the id is handed on as the raw reply string without parsing.
            obj.CallBack = (strId) =>
            {
                if (callback != null)
                    callback(strId);
            };
            obj.Content = JsonConvert.SerializeObject(device);
            obj.Method = "post";
            obj.Url = "api/v2/RegisteredDevice";
            obj.RequestFailed = requestFailed;
            HttpConductor.Instance.AddToQueue(obj);
        }

        public static void Get(Action<DeviceRegistrationInfo> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<DeviceRegistrationInfo>(str)); };
            obj.Method = "get";
            obj.Url = "api/RegisteredDevice";
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }


        public static void GetByDeviceToken(Action<DeviceRegistrationInfo> callback, string deviceToken, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<DeviceRegistrationInfo>(str)); };
            // The token is wrapped in double quotes so the POST body reads as a JSON string
            // literal, e.g. abc is sent as "abc".
            obj.Content = "\"" + deviceToken + "\"";
            obj.Method = "post";
            obj.Url = "api/RegisteredDevice/DeviceToken";
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }



    }
}
