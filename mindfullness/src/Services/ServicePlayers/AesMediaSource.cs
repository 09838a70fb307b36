using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Helper.Crypto;
using Java.Interop;
using Java.IO;
using System;
using System.IO;

namespace mindfullness.src.Services.ServicePlayers
{
    /// <summary>
    /// Serves the decrypted recording to MediaPlayer from memory. The whole plaintext is held in
    /// RAM while the source is alive.
    /// </summary>
    public class AesMediaSource : MediaDataSource
    {
        private Stream DecryptedStream { get; set; }

        private MemoryStream ReadStream { get; set; }

        public AesMediaSource(string fileUrl, Func<int, byte[]> generator, Action playbackReady = null)
        {
            //Extremely important to allow reading in the android AudioPlayer 
            ReadStream = new MemoryStream();

            // The file and the crypto stream are closed once copying ends; only ReadStream stays
            // open.
            using (Stream fs = new FileStream(fileUrl, FileMode.Open))
            using (DecryptedStream = AesCryptoStreamHandler.CreateCryptoStreamAESRead(generator, fs))
            {
                DecryptedStream.CopyTo(ReadStream);
            }

            // This runs only after the full decrypt, so the data is ready to read.
            playbackReady?.Invoke();
        }

        /// <summary>
        /// Size of data
        /// </summary>
        public override long Size
        {
            get
            {
                if (ReadStream == null)
                {
                    // MediaDataSource treats -1 as unknown size.
                    return -1;
                }
                return ReadStream.Length;
            }
        }

        /// <summary>
        /// Close the decryption stream
        /// </summary>
        public override void Close()
        {
            try
            {
                // DecryptedStream is already disposed by the using block, so errors are ignored
                // here.
                DecryptedStream.Close();
            }
            catch { }

            try
            {
                ReadStream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Read from the decrypted MemoryStream
        /// into the buffer
        /// </summary>
        /// <param name="position">seek position</param>
        /// <param name="buffer">whats being filled</param>
        /// <param name="offset">offset in the buffer</param>
        /// <param name="size">size of the buffer</param>
        /// <returns></returns>
        public override int ReadAt(long position, byte[] buffer, int offset, int size)
        {
            // Every read seeks first, because MediaPlayer may ask for any position in any order.
            ReadStream.Seek(position, System.IO.SeekOrigin.Begin);
            // At or past the end, Read returns 0.
            return ReadStream.Read(buffer, offset, size);
        }

        /// <summary>
        /// Dispose the resources
        /// </summary>
        /// <param name="disposing">disposing managed resources</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                ReadStream.Dispose();
            }
            catch { }

            try
            {
                DecryptedStream.Dispose();
            }
            catch { }
            base.Dispose(disposing);
        }
    }
}
