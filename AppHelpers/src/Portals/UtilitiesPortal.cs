/*
 * Reads app-wide data (token renewal, configuration, tile images, messages and backgrounds),
 * mostly by queuing requests on HttpConductor.Instance and returning at once. GetApplicationConfig
 * also has an awaitable form that skips the queue. That form issues the GET itself through
 * GetHttpHandler, using the conductor's token and device token, and throws when the status is not
 * OK. The queued forms hand parsed results to callbacks, and only GetBackground supplies a failure
 * handler.
 */
using System;
using System.Collections.Generic;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Settings;
using App.Helpers.Worker.HttpHandler;
using App.Helpers.Worker.TaskHandler;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;

namespace App.Helpers.Portals
{
    public class UtilitiesPortal
    {
        public static void RenewToken(Action<String[]> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/Utilities/RefreshToken", string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<String[]>(str));
            }, ba);
        }

        public static void GetApplicationConfig(Action<ApplicationConfiguration> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/Utilities/Config", string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<ApplicationConfiguration>(str));
            }, ba);
        }

        public async static Task<ApplicationConfiguration> GetApplicationConfig(IBaseView ba)
        {
            // The handler is built from the conductor's current token and device token. Because
            // ba.HandleError is read here, ba must not be null.
            GetHttpHandler h = new GetHttpHandler(HttpConductor.Instance.Token, ba.HandleError, HttpConductor.Instance.AuthenticatedDeviceToken);
            var result = await h.GetRequest(Settings.GlobalSettings.HostSetting("https://portal-api.example/"), "api/Utilities/Config");
            if(result.Key == System.Net.HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ApplicationConfiguration>(result.Value);
            }
            else
            {
                // Any status other than OK ends in an exception that names it, e.g. Response code
                // NotFound; Server URL api/Utilities/Config.
                throw new TaskExecutionFailedException("Response code " + result.Key.ToString() +"; Server URL api/Utilities/Config");
            }
            
        }

        public static void GetTileImages(Action<List<string>> callback, IBaseView ba)
        {
            HttpConductor.Instance.AddToQueue("api/Utilities/Images", string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<string>>(str));
            }, ba);
        }

        /// <summary>
        /// The invariant format puts a space between date and time; EscapeUriString turns that
        /// space into %20, while colons stay as they are.
        /// </summary>
        public static void GetUserMessages(Action<List<UserMessage>> callback, DateTime utc, IBaseView ba)
        {
            // The date is written in the invariant culture whatever the device locale; slashes
            // become dashes so the date stays one path segment.
            HttpConductor.Instance.AddToQueue("api/Utilities/Messages/" + Uri.EscapeUriString(utc.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace("/", "-")), string.Empty, "get", (str) =>
            {
                callback(JsonConvert.DeserializeObject<List<UserMessage>>(str));
            }, ba);
        }

        public static void GetBackground(Action<List<Tuple<int, string>>> callback, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var obj = new HttpQueueObject();
            // Each reply element maps to a tuple of an int and a string through Item1 and Item2.
            obj.CallBack = (str) => { callback(JsonConvert.DeserializeObject<List<Tuple<int, string>>>(str)); };
            obj.Content = string.Empty;
            obj.Method = "get";
            obj.Url = "api/Utilities/Background";
            obj.RequestFailed = requestFailed;
            obj.Ba = ba;
            HttpConductor.Instance.AddToQueue(obj);
        }
    }
}
