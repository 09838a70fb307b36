/*
 * Downloads a target URL to a local file for the download queue. Execute awaits the inherited
 * Download and turns any exception into JobFailedEvent, so the queue can retry. ReadStream copies
 * the response into Target.OutputFile in 4 KB chunks and reports progress. Afterwards it runs
 * PostDownloadAction and only then raises JobCompleted. The target passed to the constructor is
 * the only state shared by these steps.
 */
using System;
using App.Helpers.Worker.DownloadQueue.ExecutorJobs;
using System.IO;
using System.Threading.Tasks;

namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs
{
    public class FileDownloadJob : DownloadJob, IDownloadJob
    {
        public event BackgroundExecuter.JobStatus UpdateProgressEvent;
        public event BackgroundExecuter.JobFailed JobFailedEvent;
        public event BackgroundExecuter.JobStatusCompleted JobCompleted;

        /// <summary>
        /// Set once by the constructor; Execute and ReadStream read TargetUrl, OutputFile and
        /// PostDownloadAction from it.
        /// </summary>
        protected FileDownloadTarget Target { get; set; }

        public FileDownloadJob(FileDownloadTarget target)
        {
            Target = target;
        }
        /// <summary>
        /// Returns a task that completes normally even when the download fails, because the catch
        /// reports the failure through JobFailedEvent instead of rethrowing.
        /// </summary>
        public async Task Execute()
        {
            try
            {
                await Download(Target.TargetUrl);
            }
            catch (Exception ex)
            {
                if (JobFailedEvent != null)
                    JobFailedEvent(Target, ex);
            }
        }

        /// <summary>
        /// Streams straight to OutputFile and creates its folder first. FileMode.Create overwrites
        /// any earlier copy.
        /// </summary>
        public override async System.Threading.Tasks.Task ReadStream(Stream str, long total)
        {
            // Disposes the incoming stream on every exit path, including a failed write.
            using (str)
            {
                Int64 totalRead = 0;
                byte[] buffer = new byte[4096];
                bool isMoreToRead = true;
                try
                {
                    if (!Directory.Exists(StringHelper.GetFolderPath(Target.OutputFile)))
                        Directory.CreateDirectory(StringHelper.GetFolderPath(Target.OutputFile));

                    using (FileStream file = new FileStream(Target.OutputFile, FileMode.Create))
                    {
                        do
                        {
                            var readed = await str.ReadAsync(buffer, 0, buffer.Length);
                            if (readed == 0)
                            {
                                isMoreToRead = false;
                                // Without a Content-Length (-1) the end of the body is the 100.
                                if (UpdateProgressEvent != null && total <= 0)
                                    UpdateProgressEvent(100);
                            }
                            else
                            {
                                file.Write(buffer, 0, readed);

                                // Example with a Content-Length of 10000: after the first 4096
                                // bytes, 4096 / 10000 * 100 = 40.96, which rounds to 41.0.
                                totalRead += readed;

                                // Progress is rounded to one decimal place, so 100 is reported
                                // only when the bytes read equal Content-Length exactly.
                                if (UpdateProgressEvent != null && total > 0)
                                    UpdateProgressEvent(Math.Round(totalRead * 1.0 / (total * 1.0) * 100.0, 1));
                            }
                        } while (isMoreToRead);

                        file.Flush();
                    }
                    // A truncated file is removed, yet the callback below still gets its path, so
                    // callers should check that the file exists.
                    if (totalRead < total)
                    {
                        DeleteFile(Target.OutputFile);
                    }

                    // The callback is awaited before JobCompleted, so listeners see completion
                    // only after it finishes. If it throws, the catch below deletes the file and
                    // JobCompleted is not raised.
                    if (Target.PostDownloadAction != null)
                    {
                        await Target.PostDownloadAction(Target.OutputFile);
                    }

                    if (JobCompleted != null)
                        JobCompleted(Target);
                }
                catch
                {
                    // Removes a partly written or unused file, then rethrows so the caller still
                    // sees the error.
                    DeleteFile(Target.OutputFile);
                    throw;
                }
            }
        }

        /// <summary>
        /// Used both for short reads and on errors. A file that does not exist is skipped.
        /// </summary>
        protected void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }
}
