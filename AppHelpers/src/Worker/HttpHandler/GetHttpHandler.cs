/*
 * Sends queued GET requests through the base pipeline. GetRequest is public because the base
 * class's host lookup also uses it directly, outside the queue.
 */
using System.Net;
using System;
using System.Threading.Tasks;
using System.Net.Http;

namespace App.Helpers.Worker.HttpHandler {
    using System.Collections.Generic;
    using System.Net.Http.Headers;

    public class GetHttpHandler : BaseHttpHandler, IHttpRequestHandler {
        protected Action<Exception> HandleError { get; set; }

        #region Constructors

        /// <summary>
        /// Unlike the other handlers, the token comes first and the error handler second. The
        /// factory and ReadHost pass arguments in that order.
        /// </summary>
        public GetHttpHandler(string token, Action<Exception> handler, string authenticatedDeviceToken) : base(handler, token, authenticatedDeviceToken) { }

        #endregion

        #region IHttpRequestHandler implementation

        /// <summary>
        /// Builds a fresh client per call and adds the bearer and device headers only when they are
        /// not blank. Only a 200 returns the body; every other status returns an empty string with
        /// its code.
        /// </summary>
        public async Task<KeyValuePair<HttpStatusCode, string>> GetRequest(string host, string url) {
            using (HttpClient client = new HttpClient()) {
                client.BaseAddress = new Uri(host);

                if (!string.IsNullOrWhiteSpace(AuthToken)) { client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken); }

                if (!string.IsNullOrWhiteSpace(AuthenticatedDeviceToken)) { client.DefaultRequestHeaders.Add("authenticatedDevice", AuthenticatedDeviceToken); }

                var result = await client.GetAsync(url);

                if (result.IsSuccessStatusCode && result.StatusCode == HttpStatusCode.OK) {
                    var content = await result.Content.ReadAsStringAsync();

                    return KeyValuePair.Create(result.StatusCode, content);
                }
                return KeyValuePair.Create(result.StatusCode, "");
            }
        }

        /// <summary>
        /// A 200 with a blank body ends in EmptyResultException handling, because GET does not
        /// substitute a value the way DELETE does.
        /// </summary>
        public async Task Request(HttpQueueObject toProcess) {
            await HandleExceptionCascade(async () => {
                await CheckIfHostNeeded(toProcess);

                var result = await GetRequest(toProcess.Host, toProcess.Url);

                ProcessHttpResult(result, toProcess);
            }, toProcess);
        }

        #endregion
    }
}
