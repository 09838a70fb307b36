/*
 * Sorts each failure passed in by an HTTP handler into a retry or a final failure. Retries go
 * through RetryRequest, which raises RetryCount on the shared HttpQueueObject and puts it back on
 * the HttpConductor singleton queue after a delay, so the count carries across attempts. Final
 * failures are first wrapped with request context by AcknowledgeError and sent to
 * Exceptionhandler, then reported through RequestFailed. The caller builds a new instance for each
 * exception, so no state is kept between failures beyond what the queue object holds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using App.Helpers.Entities;
using App.Helpers.Worker.HeepExceptions;

namespace App.Helpers.Worker.HttpHandler {
    using System.Net.Http;
    using App.Helpers.Worker.DownloadQueue;

    public class HttpConductorExceptionHandlingUtility {
        #region Properties

        /// <summary>
        /// Maximum retries. RetryCount runs from 0 to 5 before RequestRailed-style failure: the
        /// sixth failure reports RequestTimeout.
        /// </summary>
        public const int retryTimes = 5;

        /// <summary>
        /// Every use goes through ?., so a null handler silently drops error reports but does not
        /// stop retries or RequestFailed.
        /// </summary>
        protected Action<Exception> Exceptionhandler { get; set; }

        /// <summary>
        /// Raised only by HandleHttpRequestException when the connection check fails. Each failure
        /// gets a new instance, so subscribers must attach before that method is called.
        /// </summary>
        public event InternetConnectionStateChanged NetworkChanged;
        #endregion

        #region Constructors

        public HttpConductorExceptionHandlingUtility(Action<Exception> handler) {
            Exceptionhandler = handler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Classification is a case-insensitive substring test on the message text, so a reworded
        /// platform message moves a failure from retry to fail.
        /// </summary>
        public void HandleWebException(WebException ex, HttpQueueObject toProcess) {
            // DNS and reset failures are treated as transient and retried. Every other
            // WebException is reported once and failed.
            if (ex.Message.Contains("No such host is known", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("NameResolutionFailure", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("reset by peer", StringComparison.InvariantCultureIgnoreCase)) {
                RetryRequest(toProcess, ex);
            }
            else {
                AcknowledgeError(ex, toProcess);
                // Unused marks a non-retryable failure, while RequestTimeout marks exhausted
                // retries, so RequestFailed callers can tell the two apart.
                toProcess.RequestFailed?.Invoke(HttpStatusCode.Unused, "");
            }
        }

        /// <summary>
        /// Empty OK bodies are always retried. A server that keeps answering empty ends with
        /// RequestTimeout once retries run out.
        /// </summary>
        public void HandleEmptyResultException(EmptyResultException ex, HttpQueueObject toProcess) { RetryRequest(toProcess, ex); }

        /// <summary>
        /// When Ba implements IConnectionValidation a down connection is reported and failed at
        /// once. Otherwise, and while the connection is up, the request is retried.
        /// </summary>
        public void HandleHttpRequestException(HttpRequestException ex, HttpQueueObject toProcess) {
            // Defaults to up, so a null Ba, or one without IConnectionValidation, skips the check
            // and retries.
            bool isConnctionUP = true;
            DataMessageException dm = null;

            if (toProcess?.Ba is IConnectionValidation) {
                isConnctionUP = (toProcess?.Ba as IConnectionValidation).ValidateInternetConnection();

                if (!isConnctionUP) {
                    //Invoke this event if the check shows internet is down
                    if (NetworkChanged != null) { NetworkChanged.Invoke(InternetConnectionStatus.NoInternet); }

                    // A confirmed outage is failed at once, without using a retry and without
                    // raising RetryCount.
                    dm = new DataMessageException("No Internet Connection", ex);
                    // Only reached when the connection is down, so this always records "DOWN".
                    dm.AddData("INTERNET CONNECTION", !isConnctionUP ? "DOWN" : "UP");
                    dm.AddData("Server Url", toProcess.Host);
                    dm.AddData("Url", toProcess.Url);
                    dm.AddData("Parameters", toProcess.Content);
                    dm.AddData("Retry Times", toProcess.RetryCount.ToString());

                    Exceptionhandler?.Invoke(dm);

                    toProcess.RequestFailed?.Invoke(HttpStatusCode.Unused, "");
                }
                else { RetryRequest(toProcess, ex); }
            }
            else { RetryRequest(toProcess, ex); }
        }

        /// <summary>
        /// Socket errors are treated as transient, so they are retried with no message test.
        /// </summary>
        public void HandleSocketException(SocketException ex, HttpQueueObject toProcess) { RetryRequest(toProcess, ex); }

        /// <summary>
        /// A 400 reaches here from ProcessHttpResult and is retried like a transient error.
        /// </summary>
        public void HandleBadRequestException(BadRequestException ex, HttpQueueObject toProcess) { RetryRequest(toProcess, ex); }

        /// <summary>
        /// The fallback for unclassified failures: report once and fail, with no retry.
        /// </summary>
        public void HandleException(Exception ex, HttpQueueObject toProcess) {
            AcknowledgeError(ex, toProcess);
            toProcess.RequestFailed?.Invoke(HttpStatusCode.Unused, "");
        }

        /// <summary>
        /// Known transient cancellation messages are retried. The inner message list is shorter and
        /// omits timeout and interrupted.
        /// </summary>
        public void HandleTaskCanceledException(Exception ex, HttpQueueObject toProcess) {
            // Example: a message "The operation was canceled." contains the last phrase, so it is
            // retried.
            if (ex.Message.Contains("MobileAuthenticatedStream", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("Operation aborted", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("Connection timed out", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("interrupted", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("A task was canceled", StringComparison.InvariantCultureIgnoreCase) || ex.Message.Contains("The operation was canceled", StringComparison.InvariantCultureIgnoreCase)) {
                RetryRequest(toProcess, ex);
                return;
            }

            // Only consulted when the outer message matched none of the phrases above.
            if (ex.InnerException != null) {
                if (ex.InnerException.Message.Contains("MobileAuthenticatedStream", StringComparison.InvariantCultureIgnoreCase) || ex.InnerException.Message.Contains("Operation aborted", StringComparison.InvariantCultureIgnoreCase) || ex.InnerException.Message.Contains("A task was canceled", StringComparison.InvariantCultureIgnoreCase) || ex.InnerException.Message.Contains("The operation was canceled", StringComparison.InvariantCultureIgnoreCase)) {
                    RetryRequest(toProcess, ex);
                    return;
                }
            }

            AcknowledgeError(ex, toProcess);
            toProcess.RequestFailed?.Invoke(HttpStatusCode.Unused, "");
        }

        public void HandleObjectReferenceException(Exception ex, HttpQueueObject toProcess) {
            // A NullReferenceException is retried only when its message names
            // MobileAuthenticatedStream.
            if (ex.Message.Contains("MobileAuthenticatedStream", StringComparison.InvariantCultureIgnoreCase))
            { RetryRequest(toProcess, ex); }
            else {
                AcknowledgeError(ex, toProcess);
                toProcess.RequestFailed?.Invoke(HttpStatusCode.Unused, "");
            }
        }


        /// <summary>
        /// Requeues after a 1000 ms delay. Once retries are exhausted it reports the error and
        /// fails with RequestTimeout.
        /// </summary>
        private void RetryRequest(HttpQueueObject toProcess, Exception ex) {
            // Example: RetryCount goes 0→1 on the first failure and reaches 5 on the fifth. On the
            // sixth failure 5 < 5 is false and the request fails, so there are up to six attempts.
            if (toProcess.RetryCount < retryTimes) {
                toProcess.RetryCount += 1;
                // This is not awaited, so the method returns at once. The conductor's AddToQueue
                // stamps the current shared host on the object again.
                Task.Delay(1000).ContinueWith(t => { AddToQueue(toProcess); });
            }
            else {
                AcknowledgeError(ex, toProcess);
                toProcess.RequestFailed?.Invoke(HttpStatusCode.RequestTimeout, "");
            }
        }

        private void AcknowledgeError(Exception ex, HttpQueueObject toProcess) {
            // Holds the request context and the original exception as inner, so one report
            // explains which call failed.
            DataMessageException dm = new DataMessageException("Error communication to server", ex);
            
            dm.AddData("Server Url", toProcess.Host);
            dm.AddData("Url", toProcess.Url);
            dm.AddData("Parameters", toProcess.Content);
            dm.AddData("Retry Times", toProcess.RetryCount.ToString());
            dm.AddData("Full Stack Trace", ex.StackTrace);

            Exceptionhandler?.Invoke(dm);
        }

        /// <summary>
        /// Goes through the singleton, so the retried object joins the same queue as new requests.
        /// </summary>
        private void AddToQueue(HttpQueueObject obj) {
            HttpConductor.Instance.AddToQueue(obj);
        }
        #endregion
    }
}
