/*
 * Retries a failing asynchronous action after a fixed delay, up to a limit, then passes the last
 * exception to an error handler. retryTimes is one counter per instance; it is shared by every
 * method and call and only ever incremented, so retries used by one call leave fewer for later
 * ones. Execute schedules its retry without awaiting it, while both ExecuteAsync overloads await
 * the whole retry chain, and RetryTillContent drives a callback-style operation instead.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace App.Helpers.Worker.TaskHandler
{
    public class TaskExecuter
    {
        protected int retryTimes = 0;

        Action<Exception, string> ErrorHandler { get; set; }
        int RetryDelay { get; set; }

        public TaskExecuter(Action<Exception, string> errorHandler, int retryDelay = 1000)
        {
            ErrorHandler = errorHandler;
            RetryDelay = retryDelay;
        }

        public async Task Execute(Func<Task> action)
        {
            if (action == null)
                return;

            await Handler(action);
        }

        protected async Task Handler(Func<Task> action)
        {
            try
            {
                await action();
                return;
            }
            catch (Exception ex)
            {
                // On a fresh instance this allows five retries, six attempts in all; the sixth
                // failure reports "Retried 5" plus a newline, because retryTimes + NewLine joins
                // an int and a string.
                if (retryTimes >= 5)
                {
                    ErrorHandler?.Invoke(ex, $"Retried {retryTimes + Environment.NewLine}");
                    return;
                }

                retryTimes++;
                // The retry isn't awaited: Handler returns right after scheduling it, so the task
                // from Execute completes before the retry runs.
                WithDelay.Execute(this.RetryDelay, async () => await Handler(action));
            }
        }



        public async Task ExecuteAsync(Func<Task> action)
        {
            if (action == null)
                return;

            await HandlerAsync(action);
        }

        protected async Task HandlerAsync(Func<Task> action)
        {
            try
            {
                await action();
                return;
            }
            catch (Exception ex)
            {
                if (retryTimes >= 5)
                {
                    ErrorHandler.Invoke(ex, $"Retried {retryTimes + Environment.NewLine}");
                }
                else
                {
                    retryTimes++;
                    // The retry is awaited, so the caller's task completes only after a later
                    // attempt succeeds or the error is reported.
                    await WithDelay.ExecuteAsync(RetryDelay, async () => await HandlerAsync(action));
                }
            }
        }


        public async Task<T> ExecuteAsync<T>(Func<Task<T>> action)
        {
            if (action == null)
                return default(T);

            return await HandlerAsync<T>(action);
        }

        protected async Task<T> HandlerAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (Exception ex)
            {
                if (retryTimes >= 5)
                {
                    ErrorHandler.Invoke(ex, $"Retried {retryTimes + Environment.NewLine}");
                    // After the last retry fails, the caller gets default(T) instead of an
                    // exception.
                    return default(T);
                }
                else
                {
                    retryTimes++;
                    return await WithDelay.Execute(RetryDelay, async () => await HandlerAsync<T>(action));
                }
            }
        }

        /// <summary>
        /// A null result and any error callback both count as failure. The &lt;= 5 test allows six
        /// retries, seven calls of func, before fail runs, and each retry waits RetryDelay on a
        /// pool thread.
        /// </summary>
        public void RetryTillContent(Action<Action<object>, Action<HttpStatusCode, string>> func, Action<object> sucessAction, Action fail)
        {
            func?.Invoke(result =>
            {
                if (result == null)
                {
                    if (retryTimes <= 5)
                    {
                        retryTimes++;

                        WithDelay.Execute(RetryDelay, () =>
                        {
                            RetryTillContent(func, sucessAction, fail);
                        });
                    }
                    else
                    {
                        fail?.Invoke();
                    }

                    return;
                }

                sucessAction(result);
            }, (httpStatusCode, s) =>
            {
                if (retryTimes <= 5)
                {
                    retryTimes++;

                    WithDelay.Execute(RetryDelay, () =>
                    {
                        RetryTillContent(func, sucessAction, fail);
                    });
                }
                else
                {
                    fail?.Invoke();
                }
            });
        }

    }
}
