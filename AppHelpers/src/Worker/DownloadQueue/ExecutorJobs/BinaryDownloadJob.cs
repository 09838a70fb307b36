using System;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.IO;
using App.Helpers.Settings;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs
{
    /// <summary>
    /// Buffers the whole body in memory, then saves a copy to the file cache and hands the bytes to
    /// PostDownloadAction.
    /// </summary>
    public class BinaryDownloadJob : DownloadJob, IDownloadJob
    {
        public event BackgroundExecuter.JobStatus UpdateProgressEvent;
        public event BackgroundExecuter.JobFailed JobFailedEvent;
        public event BackgroundExecuter.JobStatusCompleted JobCompleted;
        protected BinaryDownloadTarget Target { get; set; }

        /// <summary>
        /// Exceptions are reported through JobFailedEvent and are not thrown, so the queue retries
        /// through its handler.
        /// </summary>
        public async Task Execute()
        {
            try
            {
                await Download(Target.TargetUrl);
            }
            catch (Exception ex)
            {
                JobFailedEvent?.Invoke(Target, ex);
            }
        }

        public BinaryDownloadJob(BinaryDownloadTarget target)
        {
            Target = target;
        }

        public override async Task ReadStream(System.IO.Stream str, long total)
        {
            using (str)
            {
                Int64 totalRead = 0;
                byte[] buffer = new byte[4096];
                bool isMoreToRead = true;

                byte[] data;

                using (var received = new MemoryStream())
                {
                    do
                    {

                        var readed = await str.ReadAsync(buffer, 0, buffer.Length);
                        if (readed == 0)
                        {
                            isMoreToRead = false;
                            // Without a Content-Length (-1) the end of the body is the 100.
                            if (total <= 0)
                                UpdateProgressEvent?.Invoke(100);
                        }
                        else
                        {
                            received.Write(buffer, 0, readed);

                            totalRead += readed;
                            // The percentage uses Content-Length, so it is reported only when
                            // that is known.
                            if (total > 0)
                                UpdateProgressEvent?.Invoke(Math.Round(totalRead * 1.0 / (total * 1.0) * 100.0, 1));

                        }
                    } while (isMoreToRead);

                    data = received.ToArray();
                }

				// Only a non-empty body is saved to disk, but the callback runs even with empty
				// data. The config of Target.Activity supplies the CDN base for the cache file
				// name, so a target without one (AddToQueue(url, callBack)) is not saved.
				if(data != null && data.Length > 0 && Target.Activity != null)
				{
					var config = await Target.Activity.GetConfig();

					FileOperationHelper.SaveFile(StringHelper.GetFileName(Target.TargetUrl, config.CdnUrl), data);
				}
                Target.PostDownloadAction(data);
                JobCompleted?.Invoke(Target);
            }
        }
    }
}
