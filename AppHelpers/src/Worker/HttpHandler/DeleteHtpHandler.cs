/*
 * Sends queued DELETE requests through the shared base pipeline. It differs from the other verbs
 * in two ways: an optional JSON body, and a blank response replaced by "Ok" so that success
 * without content still reaches the callback.
 */
using System.Net;
using System;
using System.Threading.Tasks;
using System.Net.Http;

namespace App.Helpers.Worker.HttpHandler {
    using System.Collections.Generic;
    using System.Net.Http.Headers;

    public class DeleteHtpHandler : BaseHttpHandler, IHttpRequestHandler {

        /// <summary>
        /// Parameter order here is handler, auth token, device token, which the factory follows.
        /// </summary>
        public DeleteHtpHandler(Action<Exception> handler, string authToken, string authenticatedDeviceToken) : base(handler, authToken, authenticatedDeviceToken) { }

        #region IHttpRequestHandler implementation
        public async Task Request(HttpQueueObject toProcess) {
            await HandleExceptionCascade(async () => {
                await CheckIfHostNeeded(toProcess);

                var result = await DeleteRequest(toProcess.Host, toProcess.Url, toProcess.Content);

                // The send method returns an empty body for every status but 200. Without this
                // line, a blank 200 would throw EmptyResultException in ProcessHttpResult. With
                // it, a 200 or 204 with no body calls back with "Ok", while a 404 reaches
                // RequestFailed because only the key decides that branch.
                if (string.IsNullOrWhiteSpace(result.Value)) { result = KeyValuePair.Create(result.Key, "Ok"); }

                ProcessHttpResult(result, toProcess);
            }, toProcess);
        }

        #endregion

        /// <summary>
        /// A new client is built per call. The bearer and device headers are sent only when
        /// non-blank, and a non-blank body is sent as JSON. Only 200 returns the body,
        /// and every other status returns an empty string.
        /// </summary>
        protected async Task<KeyValuePair<HttpStatusCode, string>> DeleteRequest(string host, string url, string body = null) {
            using (HttpClient client = new HttpClient()) {
                client.BaseAddress = new Uri(host);

                if (!string.IsNullOrWhiteSpace(AuthToken)) { client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken); }

                if (!string.IsNullOrWhiteSpace(AuthenticatedDeviceToken)) { client.DefaultRequestHeaders.Add("authenticatedDevice", AuthenticatedDeviceToken); }

                // DeleteAsync cannot carry a body, so a non-blank body is sent through an explicit
                // DELETE HttpRequestMessage.
                var result = string.IsNullOrWhiteSpace(body) ? await client.DeleteAsync(url) : await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, url) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") });

                if (result.IsSuccessStatusCode && result.StatusCode == HttpStatusCode.OK) {
                    var content = await result.Content.ReadAsStringAsync();

                    return KeyValuePair.Create(result.StatusCode, content);
                }
                return KeyValuePair.Create(result.StatusCode, "");
            }
        }
    }
}
