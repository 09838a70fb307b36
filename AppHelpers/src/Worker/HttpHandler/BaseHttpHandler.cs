/*
 * Shared base for the per-method HTTP handlers. Each handler's Request wraps its work in
 * HandleExceptionCascade, makes sure the queued object has a host through CheckIfHostNeeded, sends
 * the call, then passes the status and body to ProcessHttpResult. The host is read from an
 * encrypted host file, decrypted, and stored on the HttpConductor singleton, so every handler and
 * every later AddToQueue sees the same value. ProcessHttpResult turns each status into a callback,
 * a delayed requeue through the conductor, or an exception. The cascade then sends those
 * exceptions to HttpConductorExceptionHandlingUtility or to ErrorHandler.
 */
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App.Helpers.Objects;
using App.Helpers.Entities;

namespace App.Helpers.Worker.HttpHandler {
    using App.Helpers.Worker.DownloadQueue;
    using HeepExceptions;
    using System.Collections.Generic;
    using System.Linq;
    using App.Helpers.Worker;

    /// <summary>
    /// Subclasses supply the verb-specific send method. The base class holds the tokens, the host
    /// lookup, the mapping from status to outcome, and the exception routing.
    /// </summary>
    public abstract class BaseHttpHandler {
        
        /// <summary>
        /// Counts failed host reads for GetHost. It is an instance field, so a handler fresh from
        /// the factory starts at 0.
        /// </summary>
        int hostReadCount = 0;

        /// <summary>
        /// Raised only from Hcehu_NetworkChanged, which is attached when an HttpRequestException is
        /// handled.
        /// </summary>
        public event InternetConnectionStateChanged NetworkChanged;

        protected Action<Exception> ErrorHandler { get; set; }

        /// <summary>
        /// Sent by the subclasses as a Bearer Authorization header, and only when it is not blank.
        /// </summary>
        protected string AuthToken { get; set; }

        /// <summary>
        /// Sent by the subclasses as the "authenticatedDevice" header, and only when it is not
        /// blank.
        /// </summary>
        public string AuthenticatedDeviceToken { get; set; }

        public BaseHttpHandler(Action<Exception> handler, string authToken, string authenticatedDeviceToken) {
            ErrorHandler = handler;
            AuthToken = authToken;
            AuthenticatedDeviceToken = authenticatedDeviceToken;
        }

        #region Common methods

        /// <summary>
        /// Fetches the host file with a throwaway GetHttpHandler. That handler uses the conductor's
        /// token and error handler but this handler's device token. GetRequest returns an empty
        /// body for any status other than 200, and any exception is turned into (500, ""), so
        /// callers only need to check the key.
        /// </summary>
        protected async Task<KeyValuePair<HttpStatusCode, string>> ReadHost() {
            try {
                GetHttpHandler getter = new GetHttpHandler(HttpConductor.Instance.Token, HttpConductor.Instance.HandleError, AuthenticatedDeviceToken);
                return await getter.GetRequest(Settings.GlobalSettings.HostSetting("https://cdn.example", true), "files/Common/Host/host.file");
            }
            catch {
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.InternalServerError, "");
            }
        }

        /// <summary>
        /// Decrypts the response body, deserializes the JSON into Host, and stores only Prod on the
        /// conductor singleton. From then on, AddToQueue stamps that value onto every new queue
        /// object.
        /// </summary>
        protected void ParseSuccessfulHost(string encryptedHost) {
            EncryptHelper eh = new EncryptHelper();
            Host host = Newtonsoft.Json.JsonConvert.DeserializeObject<Host>(eh.DecryptString(encryptedHost));
            HttpConductor.Instance.Host = host.Prod;
        }

        /// <summary>
        /// Does a lookup only when the object's Host is blank. After GetHost it copies the
        /// conductor's host, which may be the fallback host.
        /// </summary>
        protected async Task CheckIfHostNeeded(HttpQueueObject toProcess) {
            if (string.IsNullOrWhiteSpace(toProcess.Host)) {
                await GetHost();
                toProcess.Host = HttpConductor.Instance.Host;
            }
        }

        /// <summary>
        /// Retries by calling itself. Failures at counts 0 through 5 each raise the count and read
        /// again, and a failure at count 6 switches to the fallback host. That makes seven reads at
        /// most, for example 0→1→…→6 then fallback. The count is reset to 0 on success and on
        /// fallback.
        /// </summary>
        protected async Task GetHost() {
            var host = await ReadHost();

            if (host.Key == HttpStatusCode.OK) {
                ParseSuccessfulHost(host.Value);
                hostReadCount = 0;
            }
            else {
                if (hostReadCount < 6) {
                    hostReadCount += 1;
                    await GetHost();
                }
                else {
                    hostReadCount = 0;
                    //If every try to get a host fails, use the default prod host
                    HttpConductor.Instance.Host = Settings.GlobalSettings.HostSetting("https://api.example/");
                }
            }
        }

        /// <summary>
        /// Maps the status of a finished request to its outcome. Exceptions thrown here leave
        /// Request's lambda and are routed by HandleExceptionCascade.
        /// </summary>
        protected void ProcessHttpResult(KeyValuePair<HttpStatusCode, string> result, HttpQueueObject toProcess) {
            switch (result.Key) {
                case HttpStatusCode.OK:
                    try {
                        // Queue-process polling URLs have a JSON status body and are decided by
                        // ProcessAsyncQueueRequest, not by the plain callback.
                        if (toProcess.Url.Contains("api/QueueProcess?messageId=", StringComparison.InvariantCultureIgnoreCase)) { ProcessAsyncQueueRequest(result, toProcess); }
                        else {
                            // A blank 200 body throws EmptyResultException. It is wrapped just
                            // below, and the cascade recognises it through InnerException.
                            if (string.IsNullOrWhiteSpace(result.Value)) { throw new EmptyResultException(); }
                            else { toProcess.CallBack?.Invoke(result.Value); }
                        }
                    }
                    catch (Exception ex) {
                        // Any failure in the callback or the polling logic is wrapped with the
                        // server value and URL attached. The cascade unwraps it by inner type or
                        // message.
                        DataMessageException d = new DataMessageException("Server OK, Handler Failed on " + toProcess.Url, ex);
                        d.AddData("Server value", result.Value);
                        d.AddData("Server Url", toProcess.Url);
                        throw d;
                    }
                    break;
                // Both 202 and 408 go through Requeue, so they count against the same retry limit.
                case HttpStatusCode.Accepted:
                    Requeue(toProcess);
                    break;
                case HttpStatusCode.RequestTimeout:
                    Requeue(toProcess);
                    break;
                // The send methods return an empty body for every status other than 200, so here
                // the callback normally gets an empty string. The delete handler is the exception:
                // it gets "Ok".
                case HttpStatusCode.NoContent:
                    toProcess.CallBack?.Invoke(result.Value);
                    break;
                // Caught by the cascade's UnauthorizedAccessException branch, which passes it
                // straight to ErrorHandler.
                case HttpStatusCode.Unauthorized:
                    throw new UnauthorizedAccessException();
                // A 422 still counts as an answer: the callback runs with an empty string instead
                // of the request failing.
                case HttpStatusCode.UnprocessableEntity:
                    toProcess.CallBack?.Invoke("");
                    break;
                case HttpStatusCode.BadRequest:
                    throw new BadRequestException();
                // Every other status, such as 404 or 500, reaches RequestFailed with an empty
                // message.
                default:
                    toProcess.RequestFailed.Invoke(result.Key, "");
                    break;
            }
        }

        /// <summary>
        /// Reads the polled job's status from the body, compared without regard to case.
        /// "Completed" passes the whole raw body to the callback, "Processing" requeues, and
        /// "EntityNotFound" or a null deserialisation gives the callback an empty string. Any other
        /// status calls neither the callback nor RequestFailed.
        /// </summary>
        protected void ProcessAsyncQueueRequest(KeyValuePair<HttpStatusCode, string> result, HttpQueueObject toProcess) {
            QueueProcessingObject pro = Newtonsoft.Json.JsonConvert.DeserializeObject<QueueProcessingObject>(result.Value);
            if (pro == null) {
                toProcess.CallBack?.Invoke(string.Empty);
                return;
            }

            if (pro != null && pro.Status.Equals("Completed", StringComparison.InvariantCultureIgnoreCase)) {
                toProcess.CallBack?.Invoke(result.Value);
            }


            if (pro != null && pro.Status.Equals("Processing", StringComparison.InvariantCultureIgnoreCase)) {
                Requeue(toProcess);
            }

            if (pro != null && pro.Status.Equals("EntityNotFound", StringComparison.InvariantCultureIgnoreCase)) {
                toProcess.CallBack?.Invoke(string.Empty);
            }
        }

        /// <summary>
        /// Below the retry limit, it raises RetryCount and hands a re-add to WithDelay.Execute with
        /// 3000. Because AddToQueue overwrites Host with the conductor's current host, a requeued
        /// object picks up any host change. At the limit, it reports Accepted whatever status led
        /// here.
        /// </summary>
        protected void Requeue(HttpQueueObject toProcess) {
            if (toProcess.RetryCount < HttpConductorExceptionHandlingUtility.retryTimes) {
                toProcess.RetryCount += 1;

                WithDelay.Execute(3000, delegate {
                    HttpConductor.Instance.AddToQueue(toProcess);
                });
            }
            else { toProcess.RequestFailed.Invoke(HttpStatusCode.Accepted, "Max retry times reached"); }
        }

        /// <summary>
        /// Catch order matters. TaskCanceledException derives from OperationCanceledException, so
        /// it has to come first, and Exception has to come last. Cancellations wrapped in
        /// DataMessageException are detected by comparing the message text of the exception or its
        /// inner exception.
        /// </summary>
        protected async Task HandleExceptionCascade(Func<Task> act, HttpQueueObject toProcess) {
            try { await act?.Invoke(); }
            catch (WebException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleWebException(ex, toProcess);
            }
            catch (DataMessageException ex) {
                if (ex.InnerException is EmptyResultException) {
                    HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                    hces.HandleEmptyResultException(ex.InnerException as EmptyResultException, toProcess);
                }
                else if (ex.Message.Equals("A task was canceled", StringComparison.InvariantCultureIgnoreCase)) {
                    HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                    hces.HandleTaskCanceledException(ex, toProcess);
                }
                else if (ex.InnerException != null && ex.InnerException.Message.Equals("A task was canceled", StringComparison.InvariantCultureIgnoreCase)) {
                    HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                    hces.HandleTaskCanceledException(ex, toProcess);
                }
                else {
                    HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                    hces.HandleException(ex, toProcess);
                }
            }
            catch (HttpRequestException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                // Attaches this handler so the utility can raise NoInternet through this handler's
                // own NetworkChanged event.
                hces.NetworkChanged -= Hcehu_NetworkChanged;
                hces.NetworkChanged += Hcehu_NetworkChanged;
                hces.HandleHttpRequestException(ex, toProcess);
            }
            catch (SocketException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleSocketException(ex, toProcess);
            }
            catch (TaskCanceledException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleTaskCanceledException(ex, toProcess);
            }
            catch (OperationCanceledException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleTaskCanceledException(ex, toProcess);
            }
            catch (NullReferenceException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleObjectReferenceException(ex, toProcess);
            }
            catch (BadRequestException ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleBadRequestException(ex, toProcess);
            }
            catch (UnauthorizedAccessException ex) {
                ErrorHandler.Invoke(ex);
            }
            catch (Exception ex) {
                HttpConductorExceptionHandlingUtility hces = new HttpConductorExceptionHandlingUtility(ErrorHandler);
                hces.HandleException(ex, toProcess);
            }
        }

        /// <summary>
        /// The incoming state is ignored and NoInternet is always forwarded. The utility raises this event
        /// only when the connection is down.
        /// </summary>
        protected void Hcehu_NetworkChanged(int state) {
            if (NetworkChanged != null) { NetworkChanged.Invoke(InternetConnectionStatus.NoInternet); }
        }

        /// <summary>
        /// Write http request body object
        /// </summary>
        protected async Task RequestWriter(HttpWebRequest request, string content) {
            // ContentLength has to be the UTF-8 byte count, not the character count, and it has to
            // be set before the request stream is opened. For example, "é" is 1 character but 2
            // bytes. StreamWriter's default UTF-8 encoding writes the same bytes.
            request.ContentLength = Encoding.UTF8.GetBytes(content).Length;

            using (var writer = new StreamWriter(await request.GetRequestStreamAsync())) {
                writer.Write(content);
                writer.Flush();
            }
        }

        /// <summary>
        /// Read http response
        /// </summary>
        protected async Task<KeyValuePair<HttpStatusCode, string>> ReadResponse(HttpWebRequest request) {
            try {
                string content = string.Empty;
                HttpStatusCode resultCode = HttpStatusCode.OK;

                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // caller's context.
                using (var wr = (HttpWebResponse)(await request.GetResponseAsync().ConfigureAwait(false))) {
                    resultCode = wr.StatusCode;
                    // A success status other than 200 returns an empty body without reading the
                    // stream.
                    if (wr.StatusCode != HttpStatusCode.OK) { return KeyValuePair.Create(resultCode, string.Empty); }

                    using (Stream stream = wr.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8)) {
                        content = sr.ReadToEnd();
                    }
                }
                return KeyValuePair.Create(resultCode, content);
            }
            catch (WebException ex) {
                // Disposes the error response, if any, once the catch block ends.
                using var errorResponse = ex.Response;
                ErrorHandler?.Invoke(ex);
                // Converts error responses into status pairs instead of rethrowing. A 422 gives an
                // empty body, and other HTTP statuses carry the exception message. When there is
                // no response at all, for example a failed connection, the result is BadGateway
                // plus the exception's type name.
                if (ex.Response != null && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.UnprocessableEntity) { return KeyValuePair.Create(HttpStatusCode.UnprocessableEntity, string.Empty); }
                if (ex.Response != null && ex.Response as HttpWebResponse != null) { return KeyValuePair.Create((ex.Response as HttpWebResponse).StatusCode, ex.Message); }
                return KeyValuePair.Create(HttpStatusCode.BadGateway, ex.GetType().ToString());
            }
            catch (Exception ex) {
                ErrorHandler?.Invoke(ex);
                return KeyValuePair.Create(HttpStatusCode.BadGateway, ex.GetType().ToString());
            }
        }

        #endregion
    }
}
