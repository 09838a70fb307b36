/*
 * Describes what to download and what to do afterwards. A base holds the URL, view, failure
 * callback and retry count; subclasses add a byte callback, an output file with an async path
 * callback, and a key generator for encrypted output.
 */
using App.Helpers.Entities;
using System;

namespace App.Helpers.Worker.DownloadQueue
{
    public abstract class DownloadTarget
    {
        public string TargetUrl { get; set; }
        public string AlternativeUrl { get;set; }
        public IBaseView Activity { get; set; }
        public Action ProcessFailed { get; set; }
        public int RetryTimes { get; set; }

    }

    public class BinaryDownloadTarget : DownloadTarget
    {
        public Action<byte[]> PostDownloadAction { get; set; }
    }

    public class FileDownloadTarget : BinaryDownloadTarget
    {
        public string OutputFile { get; set; }

        /// <summary>
        /// new hides the byte[] callback, so code that sees the target as BinaryDownloadTarget
        /// reaches the base property instead of this one.
        /// </summary>
        public new Func<string, System.Threading.Tasks.Task> PostDownloadAction { get; set; }

    }

    public class EncryptedFileDownloadTarget : FileDownloadTarget
    {
        public Func<int, byte[]> Generator { get; set; }
    }

}
