/*
 * Base activity that turns failures into user feedback and logging, loads the application
 * configuration, and keeps a download-progress label on screen. HandleBaseError is the hub: an
 * UnauthorizedAccessException opens a dialog whose OK logs the user out, and anything else goes to
 * ErrorHandler with an "Is View Destroyed" entry. RunOnUiThreadSafe and InvokeAction run work on
 * the main thread and send its exceptions back into HandleBaseError. Initialize connects the
 * shared DownloadQueue and HttpConductor instances to this activity, so their errors and progress
 * reach the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Entities;
using App.Helpers.Portals;
using App.Helpers.Settings;
using App.Helpers.Worker;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;

namespace App.Background.Work.Views.Base
{
    public class LogicActivity : BaseActivity, IBaseView
    {
        private ViewGroup _rootView;
        /// <summary>
        /// Fixed view id under which the DownloadStats label is created and later found again in
        /// the content root.
        /// </summary>
        protected int _downloadStatsId = 9878976;
        public LogicActivity() : base()
        {
        }

        /// <summary>
        /// Handless the supplied exception
        /// </summary>
        /// <param name="ex">Exception tha occured</param>
        public void HandleError(Exception ex)
        {
            HandleBaseError(ex);
        }

        /// <summary>
        /// Shows a message to the user
        /// </summary>
        /// <param name="action">Action to execute when the message gets closed</param>
        public void ShowFinalActionableMessage(Action action)
        {
            // Builds a new dialog on each call, with the generic error title and the unauthorized
            // message; OK runs the action, which may be null.
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            dialog.SetTitle(Resource.String.generic_error_message);
            dialog.SetMessage(Resource.String.message_unauthorized);
            dialog.SetPositiveButton("OK", (sender, arg) =>
            {
                action?.Invoke();
            });
            dialog.Create().Show();
        }

        /// <summary>
        /// Returns the configuration stored as JSON under "ConfigObject" in preferences. When none
        /// is stored, it is fetched through UtilitiesPortal and its CdnUrl is decrypted. The result
        /// is then kept in GlobalSettings under "config" and in preferences, so later calls take
        /// the first branch. When the fetch yields nothing, it shows a snackbar whose action logs
        /// out and returns null.
        /// </summary>
        public async Task<App.Helpers.Settings.ApplicationConfiguration> GetConfig()
        {
            var strCgf = Helpers.PreferencesHelper.GetValue(this, "ConfigObject");
            if (!string.IsNullOrWhiteSpace(strCgf))
            {
                return JsonConvert.DeserializeObject<App.Helpers.Settings.ApplicationConfiguration>(strCgf);
            }
            else
            {
                ApplicationConfiguration configuration = null;
                
                var strConfig = Helpers.PreferencesHelper.GetValue(this, "ConfigObject");

                if (string.IsNullOrWhiteSpace(strConfig))
                {
                    // If the fetch throws before assigning, configuration stays null and the check
                    // below turns that into the logout prompt.
                    await new App.Helpers.Worker.TaskHandler.TaskExecuter((ex, str) => ErrorHandler.HandleBaseError(ex), 1000).ExecuteAsync(async () =>

                     {
                         configuration = await UtilitiesPortal.GetApplicationConfig(this);
                     });

                    if (configuration == null)
                    {
                        SnackBarMessages.ShowInfiniteMessageWithAction(this, Resources.GetString(Resource.String.message_unauthorized), LogOut);
                        return null;
                    }

                    var encryptHelper = new EncryptHelper();
                    // CdnUrl is decrypted before caching, so both the stored JSON and the
                    // GlobalSettings copy hold the decrypted value.
                    configuration.CdnUrl = encryptHelper.DecryptString(configuration.CdnUrl);
                    GlobalSettings.Instance.AddStore("config", configuration);
                    Helpers.PreferencesHelper.SaveValue(this, "ConfigObject", JsonConvert.SerializeObject(configuration));
                    return configuration;
                }
                return JsonConvert.DeserializeObject<App.Helpers.Settings.ApplicationConfiguration>(strConfig);
            }
        }

        /// <summary>
        /// Logs first, then shows the message. ShowErrorMessage still runs when the logging
        /// overload returned early for a destroyed view or an unauthorized error. An empty message
        /// falls back to the server-error snackbar.
        /// </summary>
        public void HandleBaseError(Exception ex, string message)
        {
            HandleBaseError(ex);
            ShowErrorMessage(message);
        }

        public void HandleBaseError(Exception ex)
        {
            // Nothing is logged or shown once the activity is destroyed.
            if (IsDestroyed)
                return;

            // Unauthorized errors are not logged; they only open the logout dialog.
            if (ex is UnauthorizedAccessException)
            {
                TriggerAnAuthorizedError();
                return;
            }

            // A DataMessageException acts as a wrapper: its inner exception is what gets logged,
            // together with the data gathered on the wrapper plus the destroyed flag.
            if (ex is DataMessageException)
            {
                (ex as DataMessageException).SignificantData.Add("Is View Destroyed", IsDestroyed.ToString());
                ErrorHandler.HandleBaseError(ex.InnerException, (ex as DataMessageException).SignificantData);
            }
            else
            {
                var data = new Dictionary<string, string>();
                data.Add("Is View Destroyed", IsDestroyed.ToString());
                ErrorHandler.HandleBaseError(ex, data);
            }
        }

        public void RunOnUiThreadSafe(Action action)
        {
            // On the main looper the action runs inline and synchronously; from any other thread
            // it is posted, and this method returns before it runs.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                InvokeAction(action);
                return;
            }
            RunOnUiThread(() => { InvokeAction(action); });
        }


        /// <summary>
        /// Same split as the Action overload, but off the main thread the returned task completes
        /// once the work is posted, not when the awaited action finishes.
        /// </summary>
        public async Task RunOnUiThreadSafe(Func<Task> action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                await InvokeAction(action);
            }
            else
            {
                RunOnUiThread(async () => { await InvokeAction(action); });
            }
        }

        /// <summary>
        /// Exceptions from the action or its task are wrapped with the activity's type name and
        /// passed to HandleBaseError with the unexpected-error message. After destruction they are
        /// dropped silently.
        /// </summary>
        protected async Task InvokeAction(Func<Task> action)
        {
            try
            {
                await (action?.Invoke());
            }
            catch (Exception e)
            {
                if (!IsDestroyed)
                {
                    var ex = new DataMessageException("RunOnUiThreadSafe", e);
                    ex.AddData("type", this.GetType().ToString());
                    HandleBaseError(ex, Resources.GetString(Resource.String.error_unexpected_error));
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart of the overload above, with the same wrapping and the same
        /// silence after destruction.
        /// </summary>
        protected void InvokeAction(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                if (!IsDestroyed)
                {
                    var ex = new DataMessageException("RunOnUiThreadSafe", e);
                    ex.AddData("type", this.GetType().ToString());
                    HandleBaseError(ex, Resources.GetString(Resource.String.error_unexpected_error));
                }
            }
        }


        protected void SetupHttpErrorHandling()
        {
            // Assignment replaces any handler set by another activity, so errors from these shared
            // instances reach whichever activity ran Initialize last. Each handler moves to the UI
            // thread before touching views.
            HttpConductor.Instance.HandleError = ex =>
            {
                RunOnUiThreadSafe(() =>
                {
                    HandleBaseError(ex);
                });
            };

            DownloadQueue.Instance.HandleError = ex =>
            {
                RunOnUiThreadSafe(() =>
                {
                    HandleBaseError(ex);
                });
            };


        }


        /// <summary>
        /// Static so any Context can build it. Each literal backslash followed by n in the message
        /// becomes a real line break, e.g. "A\nB" shows on two lines. The caller must call Show.
        /// </summary>
        public static Dialog CreateInfoDialog(Context ba, string title, string message, Action onDismiss)
        {
            AlertDialog alertDialog = new AlertDialog.Builder(ba).Create();
            alertDialog.SetTitle(title);
            alertDialog.SetMessage(message.Replace("\\n", System.Environment.NewLine));
            // OK runs onDismiss first, then dismisses and disposes the dialog, so each dialog
            // serves a single use.
            alertDialog.SetButton("OK", (sender, arg) =>
            {
                onDismiss?.Invoke();
                alertDialog.Dismiss();
                alertDialog.Dispose();
            });
            return alertDialog;
        }


        protected void TriggerAnAuthorizedError()
        {
            // Routed through RunOnUiThreadSafe so HandleBaseError may call this from any thread;
            // OK on the dialog logs out through BaseActivity.LogOut.
            RunOnUiThreadSafe(() =>
            {
                var dialog = CreateInfoDialog(this, "", Resources.GetString(Resource.String.message_unauthorized), () =>
                {
                    LogOut();
                });
                dialog.Show();
            });
        }


        /// <summary>
        /// Looks the label up in the content root on every access and creates it on first use. It
        /// is added to the content frame with top-right gravity and brought to the front, with
        /// black text on a translucent white background.
        /// </summary>
        protected AdjustableTextView DownloadStats
        {
            get
            {
                var root = FindViewById(Android.Resource.Id.Content) as ViewGroup;
                var progress = GetViewByIdAndType<AdjustableTextView>(_downloadStatsId, root);
                if (progress == null)
                {
                    progress = new AdjustableTextView(this);
                    progress.Id = _downloadStatsId;
                    var paramms = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Top | GravityFlags.Right);
                    paramms.LeftMargin = (int)Resources.GetDimension(Resource.Dimension.default_margin_horizontal);
                    paramms.TopMargin = (int)Resources.GetDimension(Resource.Dimension.default_margin_horizontal);
                    progress.LayoutParameters = paramms;
                    progress.SetPadding(paramms.RightMargin, paramms.RightMargin, paramms.RightMargin, 0);
                    progress.SetBackgroundColor(Color.ParseColor("#B3ffffff"));
                    progress.SetTextColor(Color.Black);
                    root.AddView(progress);
                    progress.BringToFront();
                }
                return progress;

            }

        }

        protected void Instance_UpdateProgressEvent(int queueLength, double progress)
        {
            RunOnUiThreadSafe(() =>
            {
                // Hidden only when the queue is empty and progress is exactly 100; the text is
                // updated either way. E.g. queueLength 3 and progress 42.5 give the downloading
                // label, " 42.5%", a line break, then " 3" and the in-queue label.
                if (queueLength == 0 && progress == 100)
                {
                    DownloadStats.Visibility = ViewStates.Invisible;
                }
                else
                {
                    DownloadStats.Visibility = ViewStates.Visible;
                }
                DownloadStats.Text = $"{Resources.GetString(Resource.String.message_downloading)} {progress}%{System.Environment.NewLine} {queueLength} {Resources.GetString(Resource.String.message_downloading_in_queue)}";
            });
        }

        /// <summary>
        /// The tinted icon is built in a Task started inside the delegate given to
        /// BackgroundExecuter. The third argument hands its value to action on the UI thread. Color
        /// replaces the icon's colours while its alpha is kept (see TintImage).
        /// </summary>
        public void PrepareImage(int resource, Action<Drawable> action, Color color)
        {
            BackgroundExecuter.Instance.Do(() =>
            {
                var task = new Task<Drawable>(() =>
                {
                    var bmb = TintImage(App.Background.Work.Helpers.IconCache.GetButtonIcon(this, resource), color);
                    return new BitmapDrawable(Resources, bmb);
                });
                task.Start();
                return task;
            }, this, (arg) => RunOnUiThreadSafe(() => action?.Invoke(arg)), null);
        }

        /// <summary>
        /// Wraps the base handling, including BaseActivity's media-picker result parsing, so any
        /// exception it throws is logged here rather than escaping the callback.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
            catch (Exception ex)
            {
                this.HandleBaseError(ex);
            }
        }

        /// <summary>
        /// Executes the given action on the UI thread
        /// </summary>
        /// <param name="action">Action to execute</param>
        public void ExecuteOnUIThread(Action action)
        {
            RunOnUiThreadSafe(action);
        }

        protected override void Initialize(bool ensure = true)
        {
            // Removing before adding keeps a single subscription even when Initialize runs more
            // than once on the same activity.
            DownloadQueue.Instance.UpdateProgressEvent -= Instance_UpdateProgressEvent;
            DownloadQueue.Instance.UpdateProgressEvent += Instance_UpdateProgressEvent;
            base.Initialize(ensure);
            // Failures while installing the error handlers are ignored, so initialization still
            // completes.
            try
            {
                SetupHttpErrorHandling();
            }
            catch
            {

            }
        }

        public ViewGroup RootView
        {
            get
            {
                // Cached only once found; a null lookup, e.g. before the content view is set, is
                // retried on the next access.
                if (_rootView == null)
                {
                    _rootView = FindViewById<ViewGroup>(Resource.Id.rootView);
                }
                return _rootView;
            }
        }


    }
}
