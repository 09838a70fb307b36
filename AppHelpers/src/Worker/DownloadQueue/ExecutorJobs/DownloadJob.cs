/*
 * Base for download jobs. It sends a GET for the URL and, on a 200 response, passes the body
 * stream and its Content-Length to the subclass's ReadStream.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs
{
    public abstract class DownloadJob
    {
        public abstract System.Threading.Tasks.Task ReadStream(Stream str, Int64 totalBytes);

        public async Task Download(string url)
        {
            // A blank URL returns without any request, so ReadStream and its progress and
            // completion events never run.
            if (string.IsNullOrWhiteSpace(url))
                return;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            HttpStatusCode HttpStatus;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                HttpStatus = ((HttpWebResponse)response).StatusCode;
                using (Stream str = response.GetResponseStream())
                {
                    // Error status codes make GetResponseAsync throw WebException, which reaches
                    // the job's Execute catch. Other success codes skip the body.
                    if (HttpStatus == HttpStatusCode.OK)
                    {
                        // This is -1 when the response has no Content-Length; the jobs then report
                        // 100 at end of stream.
                        var size = ((HttpWebResponse)response).ContentLength;
                        await ReadStream(str, size);
                    }
                }
            }
        }
    }
}
