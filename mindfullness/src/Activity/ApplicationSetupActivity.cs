using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Worker.DownloadQueue;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Landing;
using Newtonsoft.Json;

namespace mindfullness.src.Activity
{
    /// <summary>
    /// First start after sign-in: downloads the pictures the app shows (extra filesToDownload,
    /// JSON of FileDownloadTarget, from AuthenticationUIFlow) with a progress text, then goes on
    /// to the onboarding chat, or to the main menu when a feedback request or a link waits.
    /// A picture that fails here is fetched again when a screen needs it.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ApplicationSetupActivity : DalvetraBaseActivity
    {
        protected int Total { get; set; }

        protected int Done { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.application_setup);
            Initialize();

            var files = JsonConvert.DeserializeObject<List<FileDownloadTarget>>(Intent.GetStringExtra("filesToDownload") ?? "[]") ?? new List<FileDownloadTarget>();
            Total = files.Count;
            ShowProgress();
            if (Total == 0)
            {
                GoOn();
                return;
            }
            foreach (var file in files)
            {
                file.Activity = this;
                file.PostDownloadAction = path =>
                {
                    Downloaded();
                    return Task.CompletedTask;
                };
                file.ProcessFailed = Downloaded;
                DownloadQueue.Instance.AddToQueue(file);
            }
        }

        protected void Downloaded()
        {
            RunOnUiThreadSafe(() =>
            {
                Done++;
                ShowProgress();
                if (Done == Total)
                    GoOn();
            });
        }

        protected void ShowProgress()
        {
            var bar = FindViewById<ProgressBar>(Resource.Id.setup_progress_bar);
            bar.Max = Total;
            bar.Progress = Done;
            FindViewById<TextView>(Resource.Id.setup_progress).Text = string.Format(GetString(Resource.String.setup_progress), Done, Total);
        }

        protected void GoOn()
        {
            var chat = string.IsNullOrWhiteSpace(PreferencesHelper.GetValue(this, PreferencesHelper.FeedbackRequest))
                && string.IsNullOrWhiteSpace(PreferencesHelper.GetValue(this, PreferencesHelper.DeepLinkId));
            Navigation.GoTo(this, chat ? typeof(ChatActivity) : typeof(LandingMenuActivity), true);
            Finish();
        }
    }
}
