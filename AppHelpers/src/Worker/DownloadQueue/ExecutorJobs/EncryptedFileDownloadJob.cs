/*
 * Downloads a URL and writes it AES-encrypted to Target.OutputFile while reporting percent
 * progress, then runs the target's async path callback and raises JobCompleted. Execute turns any
 * exception into JobFailedEvent. ReadStream deletes the output file on any error before
 * rethrowing, so the queue's failure handling sees the exception and no partial file is left.
 */
using App.Helpers.Helper;
using System;
using System.IO;
using System.Threading.Tasks;

namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs
{
	public class EncryptedFileDownloadJob : DownloadJob, IDownloadJob
    {
        public event BackgroundExecuter.JobStatus UpdateProgressEvent;
        public event BackgroundExecuter.JobFailed JobFailedEvent;
        public event BackgroundExecuter.JobStatusCompleted JobCompleted;

        protected EncryptedFileDownloadTarget Target { get; set; }

        public EncryptedFileDownloadJob(EncryptedFileDownloadTarget target)
        {
            Target = target;
        }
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

        public override async System.Threading.Tasks.Task ReadStream(Stream str, long total)
        {
            using (str)
            {
                Int64 totalRead = 0;
                byte[] buffer = new byte[4096];
                bool isMoreToRead = true;
				try
				{
					// Creates the output folder if needed, so FileMode.Create can make the file.
					if (!Directory.Exists(StringHelper.GetFolderPath(Target.OutputFile)))
						Directory.CreateDirectory(StringHelper.GetFolderPath(Target.OutputFile));

					using (FileStream file = new FileStream(Target.OutputFile, FileMode.Create))
					{
						// A new IV is generated for every write stream and leads the file.
						using (var stream = App.Helpers.Helper.Crypto.AesCryptoStreamHandler.CreateCryptoStreamAESWrite((size) => Target.Generator(size), file))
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
									stream.Write(buffer, 0, readed);
									totalRead += readed;

									// Example: with Content-Length 10000, the first 4096-byte read
									// reports Math.Round(40.96, 1) = 41.
									if (UpdateProgressEvent != null && total > 0)
										UpdateProgressEvent(Math.Round(totalRead * 1.0 / (total * 1.0) * 100.0, 1));
								}
							} while (isMoreToRead);
							// CryptoStream.Flush does not write the final padded block; that
							// happens when the crypto stream is disposed at the end of this using.
							stream.Flush();
							file.Flush();
						}
					}
					// A body shorter than Content-Length is deleted, for example 500 of 1000
					// bytes. With an unknown length (-1) nothing is deleted. The callback and
					// JobCompleted still run after a delete.
					if (totalRead < total)
					{
						DeleteFile(Target.OutputFile);
					}

					if (Target.PostDownloadAction != null)
					{
						await Target.PostDownloadAction(Target.OutputFile);
					}

					if (JobCompleted != null)
						JobCompleted(Target);
				}
				catch (Exception)
				{
					// The rethrow reaches Execute's catch, which raises JobFailedEvent.
					DeleteFile(Target.OutputFile);
					throw;
				}
            }
        }

        /// <summary>
        /// A missing file is skipped, so this can run after a failed or repeated delete.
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
