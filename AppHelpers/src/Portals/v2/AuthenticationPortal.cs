/*
 * Signs users in and looks them up under api/v2/Account/ through HttpConductor.Instance.
 * Authenticate and ReSignIn post a quoted string body and hand the raw reply text straight to the
 * callback. GetUserById parses its reply into a User.
 */
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Net;

namespace App.Helpers.Portals.v2
{
    public class AuthenticationPortal
    {
        protected static string ServiceBasePath = "api/v2/Account/";
        public static void Authenticate(string token, string provider, Action<string> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed = null)
        {
            // Provider and token are joined with >>> inside one quoted string, e.g. provider p and
            // token t give the body "p>>>t".
            HttpConductor.Instance.AddToQueue(new HttpQueueObject { Url = ServiceBasePath + "signin", Content = "\"" + provider + ">>>" + token + "\"", Method = "post", CallBack = callback, Ba = ba, RequestFailed = requestFailed });
        }
        public static void ReSignIn(string token, Action<string> callback, IBaseView ba)
        {
            // This short overload takes no failure handler.
            HttpConductor.Instance.AddToQueue(ServiceBasePath + "Reauthenticate", "\"" + token + "\"", "post", callback, ba);
        }

        public static void GetUserById(long id, Action<User> callback, IBaseView ba, Action<HttpStatusCode, string> failed)
        {
            var obj = new HttpQueueObject();
            obj.Ba = ba;
            obj.CallBack = (strId) =>
            {
                callback(JsonConvert.DeserializeObject<User>(strId));
            };
            obj.Method = "get";
            obj.Url = ServiceBasePath + id.ToString();
            obj.RequestFailed = failed;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
