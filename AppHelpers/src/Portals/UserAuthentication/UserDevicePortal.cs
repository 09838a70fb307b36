using App.Helpers.Entities;
using App.Helpers.Worker.HttpHandler;
using System;
using System.Net;

namespace App.Helpers.Portals.UserAuthentication
{
    /// <summary>
    /// UserDevice Portal class
    /// </summary>
    public class UserDevicePortal
    {

        /// <summary>
        /// Link device with current session as owner.
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="deviceToken">Source device token</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void LinkDevice(Action<string> callback, string deviceToken, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = (strId) => callback.Invoke(strId);
            // The token is wrapped in quotes so the body is a JSON string literal. A token
            // containing a quote or backslash is not escaped.
            httpObject.Content = $"\"{deviceToken}\"";
            // PUT links the device, while AuthenticateDevice POSTs to the same route. The verb
            // alone selects the action.
            httpObject.Method = "put";
            httpObject.Url = "api/UserDevice/";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        /// <summary>
        /// Generates an 8 digit code necessary to link devices
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="deviceToken">device token of the link</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void GetLink(Action<string> callback, string deviceToken, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            // The callback receives the raw response text, which is not deserialized.
            httpObject.CallBack = (strId) => callback.Invoke(strId);
            httpObject.Method = "post";
            httpObject.Content = $"\"{deviceToken}\"";
            httpObject.Url = "api/UserDevice/Link";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }

        /// <summary>
        /// Authenticates a device
        /// </summary>
        /// <param name="callback">Data to perform after a successful response is returned</param>
        /// <param name="deviceToken">device token</param>
        /// <param name="ba">BaseActivity performing the request</param>
        /// <param name="requestFailed">Error Code</param>
        public static void AuthenticateDevice(Action<string> callback, string deviceToken, IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            HttpQueueObject httpObject = new HttpQueueObject();
            httpObject.Ba = ba;
            httpObject.CallBack = (strId) => callback.Invoke(strId);
            httpObject.Content = $"\"{deviceToken}\"";
            httpObject.Method = "post";
            // Same URL as LinkDevice; only the POST verb distinguishes authentication from
            // linking.
            httpObject.Url = $"api/UserDevice/";
            httpObject.RequestFailed = requestFailed;

            HttpConductor.Instance.AddToQueue(httpObject);
        }
    }
}
