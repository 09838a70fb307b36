/*
 * Fetches promotions and triggers a put at a caller-given endpoint, both by queueing an
 * HttpQueueObject on the shared HttpConductor with a failure handler attached.
 */
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class PromoPortal
    {
        public static void GetPromos(Action<List<Promo>> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                CallBack = str =>
                {
                    callback(JsonConvert.DeserializeObject<List<Promo>>(str));
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/Promo",
                RequestFailed = requestFailed,
                Ba = ba
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// endPoint is used verbatim as the URL. The put has an empty body, the response text is
        /// ignored, and a null callBack is skipped through the null-conditional call.
        /// </summary>
        public static void PromoAction(Action callBack, string endPoint, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                CallBack = str =>
                {
                    callBack?.Invoke();
                },
                Content = string.Empty,
                Method = "put",
                Url = endPoint,
                RequestFailed = requestFailed,
                Ba = ba
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
    }
}
