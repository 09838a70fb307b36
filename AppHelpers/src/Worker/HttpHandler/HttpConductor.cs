using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Net.NetworkInformation;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Entities;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace App.Helpers.Worker.HttpHandler
{
    public class HttpConductor
    {
        #region Constants 

        public const string Post = "post";
        public const string Get = "get";
        public const string Put = "put";
        public const string Delete = "delete";

        #endregion

        #region Instance varialbes

        private static readonly Lazy<HttpConductor> _lazyInstance = new Lazy<HttpConductor>(true);

        private readonly ConcurrentQueue<HttpQueueObject> _httpQueue;

        private Timer _deployTimer;

        #endregion

        #region Properties

        public string Host { get; set; }

        public static bool IsInstantiated { get; set; }

        public string Token { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The timer is created on a pool thread and fires every 50 ms from time 0 to drain the
        /// queue.
        /// </summary>
        public HttpConductor() {
            _httpQueue = new ConcurrentQueue<HttpQueueObject>();

            ThreadPool.QueueUserWorkItem(arg => {
                _deployTimer = new Timer(DeployThreads, null, 0, 50);
            });
        }

        #endregion

        #region Singleton properties

        /// <summary>
        /// One Lazy shared by all callers builds the conductor once, even when two threads ask
        /// at once.
        /// </summary>
        public static HttpConductor Instance => _lazyInstance.Value;

        #endregion

        #region Queue managment

        public Action<Exception> HandleError { get; set; }

        public String AuthenticatedDeviceToken { get; set; }

        public event InternetConnectionStateChanged NetworkChanged;

        /// <summary>
        /// Queues a web request. The queue is worked off on a background timer
        /// and each request is run in line with the other requests.
        /// </summary>
        /// <param name="url">Relative request URL</param>
        /// <param name="content">Post content</param>
        /// <param name="method">Http method flag</param>
        /// <param name="callBack">Call back method</param>
        /// <param name="ba">View the request belongs to</param>
        public void AddToQueue(string url, string content, string method, Action<string> callBack, IBaseView ba = null) {
            AddToQueue(
                new HttpQueueObject() {
                    Url = url,
                    CallBack = callBack,
                    Content = content,
                    Method = method,
                    Ba = ba
                }
            );
        }

        /// <summary>
        /// Stamps the current shared host at enqueue time. If it is still empty, the handler
        /// resolves it later through CheckIfHostNeeded.
        /// </summary>
        public void AddToQueue(HttpQueueObject obj) {
            obj.Host = this.Host;
            _httpQueue.Enqueue(obj);
        }

        public void SetAuthenticationToken(string token) {
            Token = token;
        }

        /// <summary>
        /// Drains everything queued when the tick fires. The lock only serializes handing work to
        /// BackgroundExecuter. Requests run asynchronously, so they are not awaited one after another.
        /// </summary>
        void DeployThreads(object state) {
            while (true) {
                HttpQueueObject toAdd;
                var success = _httpQueue.TryDequeue(out toAdd);

                if (!success) { break; }

                lock (_httpQueue) {

                    if (toAdd != null) {
                        // Works on a copy, so the handler mutates its own instance when it
                        // requeues.
                        HttpQueueObject toProcess = new HttpQueueObject(toAdd);
                        
                        HttpHandlerFactory f = new HttpHandlerFactory();
                        // GetHandler returns null for an unknown Method, and hndlr.Request would
                        // then fail inside the BackgroundExecuter call.
                        IHttpRequestHandler hndlr = f.GetHandler(toProcess, HandleError, Token, AuthenticatedDeviceToken);
                        if (toProcess.Ba != null) {
                            Console.WriteLine($"[Dalvetra] Http request to: {toProcess.Url} initiated");
                            
                            BackgroundExecuter.Instance.Do(() => hndlr.Request(toProcess), toProcess.Ba, () => {
                                Console.WriteLine($"[Dalvetra] Http request to: {toProcess.Url} done");
                            });
                        }
                        else BackgroundExecuter.Instance.Do(() => hndlr.Request(toProcess));
                    }
                }
            }
        }

        #endregion
    }
}
