/*
 * Runs a singleton download queue: each URL is queued once, and a thread-pool timer checks every
 * 300 ms whether to start the next job through BackgroundExecuter. Three pieces of state gate the
 * work. Status is available, suspended or no internet; EngineStatus is idle or downloading;
 * TargetUrls blocks a repeated URL until its job completes, fails or has no job type. A job
 * returns the engine to Idle by reporting exactly 100 progress or by failing. A failed job is
 * requeued up to five times, and a failed connection check switches the queue to NoInternet until
 * a later tick finds the connection back. Errors go to HandleError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Helpers.Worker.DownloadQueue.ExecutorJobs;
using System.Threading;

namespace App.Helpers.Worker.DownloadQueue
{
    public class DownloadQueue
    {
        protected static DownloadQueue _inst;

        /// <summary>
        /// The first access builds the queue and so starts its timer.
        /// </summary>
        public static DownloadQueue Instance => _inst ?? (_inst = new DownloadQueue());
        public event BackgroundExecuter.ProgressUpdated UpdateProgressEvent;
        public event InternetConnectionStateChanged NetworkChanged;
        /// <summary>
        /// Enqueue and dequeue happen under lock(_queue).
        /// </summary>
        private readonly Queue<DownloadTarget> _queue;
        private QueueDownloaderStatusEnum Status { get; set; }
        private InternalDownloadStatus EngineStatus { get; set; }
		public Action<Exception> HandleError { get;set; }

		/// <summary>
		/// Holds the URLs that are queued or in progress. An entry is removed when its job
		/// completes, fails, or has no job type, and only then can that URL be queued again.
		/// </summary>
		private List<string> TargetUrls { get; set; }

		private Timer _timer;

        protected DownloadQueue()
        {
            _queue = new Queue<DownloadTarget>();
            TargetUrls = new List<string>();
            Status = QueueDownloaderStatusEnum.Available;
            EngineStatus = InternalDownloadStatus.Idle;
            // The timer starts at once (due time 0) and fires every 300 ms. It is kept in a field:
            // an unreferenced timer is collected and stops firing.
            ThreadPool.QueueUserWorkItem(state =>
            {
                _timer = new Timer(HandleTimerCallback, null, 0, 300);
            });
        }

        public void DiableDownloading()
        {
            Status = QueueDownloaderStatusEnum.Suspended;
        }

        public void EnableDownloading()
        {
            Status = QueueDownloaderStatusEnum.Available;
        }

        public bool IsInQueue(string url)
        {
            return TargetUrls.Contains(url);
        }

        /// <summary>
        /// Despite the name, this removes the head item and returns it, or returns false when the
        /// queue is empty.
        /// </summary>
        protected bool TryPeak(out DownloadTarget toProcess)
        {
            lock (_queue)
            {
                if (_queue.TryPeek(out toProcess))
                {
                    toProcess = _queue.Dequeue();
                    return true;
                }
                return false;
            }
        }

        protected bool TryPeakNoDequeue(out DownloadTarget toProcess)
        {
            lock (_queue)
            {
                if (_queue.TryPeek(out toProcess))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A job that reports exactly 100 sets EngineStatus back to Idle, and that lets the timer
        /// start the next job.
        /// </summary>
        void Job_UpdateProgressEvent(double progress)
        {
            // The comparison is exact. The jobs round to one decimal, so a known-length body gives
            // exactly 100 only when the bytes read reach Content-Length.
            if (progress == 100)
                EngineStatus = InternalDownloadStatus.Idle;
			if (UpdateProgressEvent != null)
            	UpdateProgressEvent(_queue.Count, progress);
        }


        private void HandleTimerCallback(object state)
        {
            try
            {
                if (_queue == null)
                {
                    HandleError?.Invoke(new Exception("DownloadQueue queue == null"));
                    return;
                }

                // While offline, each tick tests the connection through the head target's view.
                // With an empty queue the status stays NoInternet until something is queued.
                if (Status == QueueDownloaderStatusEnum.NoInternet)
                {
                    if (TryPeakNoDequeue(out DownloadTarget targetH) && CheckInternet(targetH))
                    {
                        Status = QueueDownloaderStatusEnum.Available;
                        NetworkChanged?.Invoke(InternetConnectionStatus.Connected);
                    }
                }

                DownloadTarget target;
                // Peeking first leaves items in place while the queue is suspended, offline or
                // busy. The head is dequeued only once all conditions hold.
                while (TryPeakNoDequeue(out target) && Status == QueueDownloaderStatusEnum.Available && EngineStatus == InternalDownloadStatus.Idle)
                {
                    if (target == null)
                        break;

                    try
                    {
                        TryPeak(out target);

                        // Set before the job starts, so the loop check and later ticks see the
                        // engine as busy.
                        EngineStatus = InternalDownloadStatus.Downloading;
                        var job = DownloadJobPicker.GetJob(target);
                        // If the target type has no job, the item is already dequeued, so its URL
                        // is freed and the engine goes back to Idle.
                        if (job == null)
                        {
                            TargetUrls.Remove(target.TargetUrl);
                            EngineStatus = InternalDownloadStatus.Idle;
                            return;
                        }
                        // Removing each handler before adding it keeps a handler from being
                        // attached twice to the same job.
                        job.UpdateProgressEvent -= Job_UpdateProgressEvent;
                        job.UpdateProgressEvent += Job_UpdateProgressEvent;
                        job.JobFailedEvent -= Job_JobFailedEvent;
                        job.JobFailedEvent += Job_JobFailedEvent;
                        job.JobCompleted -= Job_JobCompleted;
                        job.JobCompleted += Job_JobCompleted;
						
						BackgroundExecuter.Instance.Do(job.Execute);
                    }
					catch (IndexOutOfRangeException ex)
					{
						EngineStatus = InternalDownloadStatus.Idle;
						try
						{
							// Failures while building or sending this report are swallowed, so the
							// timer callback does not throw.
							var trackedEx = new Entities.DataMessageException("HandleTimerCallback. Index out of range", ex);

							if (TargetUrls != null)
							{
								trackedEx.AddData("TargetUrls.Count", TargetUrls.Count.ToString());
								
								for (int x = 0; x < TargetUrls.Count; x++)
								{
									trackedEx.AddData("TargetUrls" + x.ToString(), TargetUrls.Count.ToString());
								}
							}

							HandleError?.Invoke(trackedEx);
						}
						catch
						{

						}
					}
                    catch (Exception x)
                    {
                        EngineStatus = InternalDownloadStatus.Idle;
                        try
                        {
                            // Tells the target's owner the item failed and frees its URL so it can
                            // be queued again.
                            target?.ProcessFailed?.Invoke();
                            if (!string.IsNullOrWhiteSpace(target.TargetUrl) && TargetUrls.Contains(target.TargetUrl))
                            {
                                TargetUrls.Remove(target.TargetUrl);
                            }
                            HandleError?.Invoke(x);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception x)
            {
                // A failing handler is swallowed as well, because an exception escaping a
                // thread-pool timer callback would end the process.
                try
                {
                    HandleError?.Invoke(x);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This only frees the URL; the engine goes back to Idle through the 100 progress report,
        /// not here.
        /// </summary>
        private void Job_JobCompleted(App.Helpers.Worker.DownloadQueue.DownloadTarget target)
        {
            if(target != null
                && !string.IsNullOrWhiteSpace(target.TargetUrl)
                && TargetUrls.Contains(target.TargetUrl))
            {
                TargetUrls.Remove(target.TargetUrl);
            }
        }

        private void Job_JobFailedEvent(DownloadTarget target, Exception ex)
        {
            // Reset first, so the next tick can start another job even if the steps below throw.
            EngineStatus = InternalDownloadStatus.Idle;
            try
            {
                if (!string.IsNullOrWhiteSpace(target.TargetUrl) && TargetUrls.Contains(target.TargetUrl))
                {
                    TargetUrls.Remove(target.TargetUrl);
                }
            }
            catch (Exception x)
            {
                HandleError?.Invoke(x);
            }

            try
            {
                // If the connection check fails, the queue stops starting jobs until the timer
                // sees the connection back.
                if (!CheckInternet(target))
                {
                    Status = QueueDownloaderStatusEnum.NoInternet;
                    EngineStatus = InternalDownloadStatus.Idle;
                    if (NetworkChanged != null)
                        NetworkChanged(InternetConnectionStatus.NoInternet);
                }

                // Requeuing works because the URL was removed above; otherwise AddToQueue would
                // ignore it as a duplicate. On final failure, listeners get 100 progress so they
                // see an end, then the target's failure callback runs and the original exception
                // is reported.
                if (!ReAddToQ(target))
                {
					if (UpdateProgressEvent != null)
						UpdateProgressEvent(_queue.Count, 100);
                    target.ProcessFailed?.Invoke();
					HandleError?.Invoke(ex);
                }
            }
            catch (Exception x)
            {
                target?.ProcessFailed?.Invoke();
                HandleError?.Invoke(x);
            }
        }

        protected bool CheckInternet(App.Helpers.Worker.DownloadQueue.DownloadTarget target)
        {
            // A target with no view, or whose view does not implement IConnectionValidation,
            // counts as connected.
            return target?.Activity == null || !(target.Activity is Entities.IConnectionValidation) ||
                   (target.Activity as Entities.IConnectionValidation).ValidateInternetConnection();
        }

        /// <summary>
        /// The target built here has no Activity, so connection checks pass for it, and
        /// BinaryDownloadJob does not save its data to the cache.
        /// </summary>
        public void AddToQueue(string url, Action<byte[]> callBack)
        {
            AddToQueue(new BinaryDownloadTarget {TargetUrl = url, PostDownloadAction = callBack});
        }

        protected bool ReAddToQ(DownloadTarget target)
        {
            // RetryTimes starts at 0, so failures with counts 0 to 4 are requeued and the count at
            // 5 gives up. That allows six attempts in all.
            if (target.RetryTimes < 5)
            {
                target.RetryTimes++;
                AddToQueue(target);
                return true;
            }
            return false;
        }

        public void AddToQueue(DownloadTarget target)
        {
            lock (_queue)
            {
                // A URL already queued or in progress is ignored without notice. A new item raises
                // progress 0 with the new queue length.
                if (!IsInQueue(target.TargetUrl))
                {
                    _queue.Enqueue(target);
                    TargetUrls.Add(target.TargetUrl);
                    UpdateProgressEvent?.Invoke(_queue.Count, 0);
                }
            }
        }
    }
}
