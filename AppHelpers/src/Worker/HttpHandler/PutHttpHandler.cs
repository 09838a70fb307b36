/*
 * Sends queued PUT requests through the base pipeline, with the content sent as a UTF-8 JSON body.
 * It shares host lookup, status mapping and exception routing with the other verb handlers.
 */
using System.Net;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;

namespace App.Helpers.Worker.HttpHandler {
    using System.Collections.Generic;
    using System.Net.Http.Headers;

    public class PutHttpHandler : BaseHttpHandler, IHttpRequestHandler {
        public PutHttpHandler(Action<Exception> handler, string authToken, string authenticatedDeviceToken) : base(handler, authToken, authenticatedDeviceToken) { }

        /// <summary>
        /// Runs host lookup, send and result mapping inside HandleExceptionCascade, so any failure
        /// is routed and not thrown to BackgroundExecuter.
        /// </summary>
        public async Task Request(HttpQueueObject toProcess) {
            await HandleExceptionCascade(async () => {
                await CheckIfHostNeeded(toProcess);

                var result = await PutRequest(toProcess.Host, toProcess.Url, toProcess.Content);

                ProcessHttpResult(result, toProcess);
            }, toProcess);
        }

        /// <summary>
        /// Uses a new client per call and adds the bearer and device headers only when they are not
        /// blank. Only a 200 returns the body; other statuses return an empty string, so 204
        /// callbacks and failures get no server text.
        /// </summary>
        public async Task<KeyValuePair<HttpStatusCode, string>> PutRequest(string host, string url, string content) {
            using (HttpClient client = new HttpClient()) {
                client.BaseAddress = new Uri(host);

                if (!string.IsNullOrWhiteSpace(AuthToken)) { client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken); }

                if (!string.IsNullOrWhiteSpace(AuthenticatedDeviceToken)) { client.DefaultRequestHeaders.Add("authenticatedDevice", AuthenticatedDeviceToken); }

                var result = await client.PutAsync(url, new StringContent(content, Encoding.UTF8, "application/json"));

                if (result.IsSuccessStatusCode && result.StatusCode == HttpStatusCode.OK) {
                    var rslt = await result.Content.ReadAsStringAsync();

                    return KeyValuePair.Create(result.StatusCode, rslt);
                }
                return KeyValuePair.Create(result.StatusCode, "");
            }
        }
    }
}
