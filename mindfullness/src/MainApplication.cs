using System;
using Android.App;
using Android.Runtime;
using App.Background.Work.Helpers;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Worker.HttpHandler;

namespace mindfullness.src
{
    /// <summary>
    /// The app's process. Requests and downloads can fail before any screen has set its own
    /// error handler (push registration, the player service), so a handler that reports the
    /// error is in place from the start; each screen replaces it with its own (LogicActivity).
    /// </summary>
    [Application(Label = "@string/app_name", Icon = "@mipmap/icon")]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            HttpConductor.Instance.HandleError = ex => ErrorHandler.HandleBaseError(ex);
            DownloadQueue.Instance.HandleError = ex => ErrorHandler.HandleBaseError(ex);
        }
    }
}
