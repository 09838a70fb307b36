/*
 * Picks the job class for a target by its exact runtime type, so any other type, including a
 * further subclass of these targets, gets null.
 */
namespace App.Helpers.Worker.DownloadQueue.ExecutorJobs
{
    public class DownloadJobPicker
    {
        public static IDownloadJob GetJob(DownloadTarget target)
        {
            if (target.GetType() == typeof(BinaryDownloadTarget))
            {
                // Exact type checks keep an EncryptedFileDownloadTarget or FileDownloadTarget,
                // both of which derive from BinaryDownloadTarget, from matching this branch.
                return new BinaryDownloadJob(target as BinaryDownloadTarget);
            }
            else if (target.GetType() == typeof(EncryptedFileDownloadTarget))
            {
                return new EncryptedFileDownloadJob(target as EncryptedFileDownloadTarget);
            }
            else if (target.GetType() == typeof(FileDownloadTarget))
            {
                return new FileDownloadJob(target as FileDownloadTarget);
            }
            return null;
        }
    }
}
