/*
 * Chooses the handler class for a queued request from its Method string. HttpConductor calls it
 * once for each dequeued request.
 */
namespace App.Helpers.Worker.HttpHandler {
    using System;

    public class HttpHandlerFactory {
        #region Constants 

        public const string Post = "post";
        public const string Get = "get";
        public const string Put = "put";
        public const string Delete = "delete";

        #endregion

        public string AuthenticatedDeviceToken { get; set; }

        /// <summary>
        /// Matches Method against the four constants without regard to case, so "POST" and "post"
        /// both give PostHttpHandler. Method must not be null. An unrecognised verb returns null,
        /// and the caller has to cope with that. Note the different argument order for
        /// GetHttpHandler.
        /// </summary>
        public IHttpRequestHandler GetHandler(HttpQueueObject toProcess, Action<Exception> handler, string authToken, string authenticatedDeviceToken) {
            if (toProcess.Method.Equals(Get, StringComparison.InvariantCultureIgnoreCase)) { return new GetHttpHandler(authToken, handler, authenticatedDeviceToken); }

            if (toProcess.Method.Equals(Post, StringComparison.InvariantCultureIgnoreCase)) { return new PostHttpHandler(handler, authToken, authenticatedDeviceToken); }

            if (toProcess.Method.Equals(Put, StringComparison.InvariantCultureIgnoreCase)) { return new PutHttpHandler(handler, authToken, authenticatedDeviceToken); }

            if (toProcess.Method.Equals(Delete, StringComparison.InvariantCultureIgnoreCase)) { return new DeleteHtpHandler(handler, authToken, authenticatedDeviceToken); }

            return null;
        }
    }
}
