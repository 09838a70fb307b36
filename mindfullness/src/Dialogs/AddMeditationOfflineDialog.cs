/*
 * A dialog that offers to make a meditation available offline and reports the download's progress.
 * Pressing the download button disables it, subscribes to DownloadQueue progress events and starts
 * the MarkMediationOffline task. Each progress event writes a percentage into the prompt text on
 * the UI thread. SetDialogReady ends the progress subscription and turns the same button into an
 * OK button that closes the dialog. Activity and ShowMode must be set before the dialog is shown,
 * because OnCreate runs Setup and the progress handler uses Activity.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views.Base;
using App.Helpers.Worker.DownloadQueue;
using AndroidX.AppCompat.App;
using mindfullness.src.Helpers;

namespace mindfullness.src.Dialogs
{
    public class AddMeditationOfflineDialog : Android.App.Dialog
	{
		public AddMeditationOfflineDialog(Context context) : base(context)
		{
		}

        public AddMeditationOfflineDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected AddMeditationOfflineDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected AddMeditationOfflineDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected AddMeditationOfflineDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        public LogicActivity Activity { get; set; }

        /// <summary>
        /// Its returned task is not awaited; the dialog switches to its finished state only when
        /// SetDialogReady is called.
        /// </summary>
        public Func<System.Threading.Tasks.Task> MarkMediationOffline { get; set; }

        /// <summary>
        /// Only the value 1 changes anything: it swaps the title, the button label and the third
        /// star's image.
        /// </summary>
        public int ShowMode { get; set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            // Keeps the screen on while the dialog is showing.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            SetContentView(Resource.Layout.add_meditation_offline_dialog);
            Setup();
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        protected void Setup()
        {
            var downloadTitleText = FindViewById<TextView>(Resource.Id.titleText);
            downloadTitleText.SetTextSize(Android.Util.ComplexUnitType.Px, Context.Resources.GetDimension(Resource.Dimension.reg_size));
            var btnDownload = FindViewById<Button>(Resource.Id.btnDownload);
            // One SrcIn filter tints all three star images with the day/night colour.
            var filter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            var star1 = FindViewById<ImageView>(Resource.Id.star1);
            var star2 = FindViewById<ImageView>(Resource.Id.star2);
            var star3 = FindViewById<ImageView>(Resource.Id.star3);
            star1.SetColorFilter(filter);
            star2.SetColorFilter(filter);
            star3.SetColorFilter(filter);
            var button = FindViewById<ImageButton>(Resource.Id.btnClose);
            button.Click += (sender, arg) =>
            {
                this.Dismiss();
            };
            btnDownload.Click -= BtnDownload_Click;
            btnDownload.Click += BtnDownload_Click;
            if (ShowMode == 1)
            {
                downloadTitleText.SetText(Resource.String.downloading_offline_mode_text);
                btnDownload.SetText(Resource.String.offline_mode_download);
                this.FindViewById<ImageView>(Resource.Id.star3).SetImageResource(Resource.Drawable.offline_sign);
            }
        }

        private void BtnDownload_Click(object sender, EventArgs e)
        {
            var btnDownload = this.FindViewById<Button>(Resource.Id.btnDownload);
            // Disabling the button stops a second tap from starting the task again while it is
            // still loading.
            btnDownload.SetText(Resource.String.loading_title);
            btnDownload.Enabled = false;
            // DownloadQueue is a shared instance, so remove-then-add keeps exactly one
            // subscription from this dialog.
            DownloadQueue.Instance.UpdateProgressEvent -= Instance_UpdateProgressEvent;
            DownloadQueue.Instance.UpdateProgressEvent += Instance_UpdateProgressEvent;
            MarkMediationOffline?.Invoke();
        }

        /// <summary>
        /// Events may arrive off the UI thread, so the text update is posted through Activity. For
        /// example, progress 42.5 gives the progress string followed by "(42.5%)", with the decimal
        /// separator taken from the current culture.
        /// </summary>
        private void Instance_UpdateProgressEvent(int queueLength, double progress)
        {
            Activity.ExecuteOnUIThread(() =>
            {
                var text = string.Format("{0}({1}%)", Context.Resources.GetString(Resource.String.downloading_progress_text), progress);
                this.FindViewById<TextView>(Resource.Id.promtText).Text = text;
            });
        }

        public void SetDialogReady()
        {
            // Detaches from the shared queue first so that later progress events stop writing into
            // this dialog.
            DownloadQueue.Instance.UpdateProgressEvent -= Instance_UpdateProgressEvent;

            var btnDownload = this.FindViewById<Button>(Resource.Id.btnDownload);
            btnDownload.Enabled = true;
            btnDownload.SetText(Resource.String.btn_ok_key);
            // Drops the download handler so the next tap only closes. Removing Dialog_Close before
            // adding it keeps a single handler if this is called twice.
            btnDownload.Click -= BtnDownload_Click;
            btnDownload.Click -= Dialog_Close;
            btnDownload.Click += Dialog_Close;
        }

        /// <summary>
        /// Takes a string resource id, not text.
        /// </summary>
        public void SetUserMessage(int message)
        {
            this.FindViewById<TextView>(Resource.Id.promtText).SetText(message);
        }

        private void Dialog_Close(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
