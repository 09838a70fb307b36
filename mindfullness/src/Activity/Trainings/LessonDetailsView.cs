/*
 * Lays out one lesson's page: an intro recording row and a main media recording row, each with a
 * play/pause button, time label and loading spinner, plus the lesson name, description and task
 * text. Initialize must be called first. It adds the inflated layout to this view, finds and
 * styles the child views, and wires both buttons. A button click goes through PlayerFacade.Play,
 * and the returned status decides the spinner, the button icon and whether playback should start
 * once the player is ready. Player broadcasts arrive through the shared PlayerIntentReceiver. Each
 * handler compares MediaPlaybackServicePicker's service info with this lesson's id and its intro
 * and media record ids, so pages of other lessons ignore them. SubScribeToEvents and
 * UnsubscribeToEvents attach and detach those handlers and can be called repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using App.Background.Work.Helpers;
using mindfullness.src.Helpers;
using Object = Java.Lang.Object;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using Android.Util;
using static Android.Icu.Text.CaseMap;
using Google.Android.Material.BottomSheet;
using Android.Graphics;
using Android.Graphics.Drawables;
using App.Helpers.Objects;
using App.Helpers.Entities;
using App.Helpers.Enums;
using mindfullness.src.Activity.Base;
using AndroidX.ConstraintLayout.Core.Motion.Parse;
using mindfullness.src.Adapters;
using static Android.InputMethodServices.Keyboard;
using mindfullness.src.Helpers.IntentWork;
using mindfullness.src.BroadcaseReceivers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;

namespace mindfullness.src.Activity.Trainings
{
    public class LessonDetailsView : RelativeLayout
    {
        /// <summary>
        /// Null when the hosting context is not a DalvetraBaseActivity; the tint setup and the
        /// UI-thread callbacks depend on it.
        /// </summary>
        private DalvetraBaseActivity Activity { get; set; }

        #region Constructors
        public LessonDetailsView(Android.Content.Context context) : base(context)
        {
        }

        public LessonDetailsView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LessonDetailsView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public LessonDetailsView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected LessonDetailsView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        #endregion
        public ImageButton IntroPlayPause { get; set; }
        public TextView IntroTime { get; set; }
        public TextView IntroName { get; set; }
        public TextView TaskLabel { get; set; }
        public TextView LessonName { get; set; }
        public TextView LessonDescription { get; set; }
        public ImageButton MediaPlayPause { get; set; }
        public TextView MediaTime { get; set; }
        public TextView MediaName { get; set; }
        public TextView TaskText { get; set; }
        public ProgressBar IntroLoading { get; set; }
        public ProgressBar MediaLoading { get; set; }
        protected Drawable Play { get; set; }
        protected Drawable Pause { get; set; }
        protected bool ShouldStartPlayingUpponPlayerReadieness { get; set; }
        private Lesson CurrentLesson { get; set; }
        private PlayerIntentReceiver Receiver { get; set; }
        
        /// <summary>
        /// Both icons are resolved against a newly created theme instead of the context's theme.
        /// They are loaded once per Initialize and shared by both buttons.
        /// </summary>
        protected void LoadIcons()
        {
            Play = Resources.GetDrawable(Resource.Drawable.rounded_icon_play, Resources.NewTheme());
            Pause = Resources.GetDrawable(Resource.Drawable.rounded_icon_paus, Resources.NewTheme());
            
        }

        /// <summary>
        /// The order matters. Activity must be set before the tint lookups below use it, Play and
        /// Pause must be loaded before any click handler runs, and CurrentLesson must be set before
        /// broadcasts are handled. All child lookups search the passed view, which AddView places
        /// inside this layout.
        /// </summary>
        public void Initialize(View view, Lesson lesson, PlayerIntentReceiver receiver)
        {
            Activity = Context as DalvetraBaseActivity;
            Receiver = receiver;
            LoadIcons();
            AddView(view);
            CurrentLesson = lesson;
            var introParent = view.FindViewById<ViewGroup>(Resource.Id.introtextParent);
            var mediaParent = view.FindViewById<ViewGroup>(Resource.Id.mediatextParent);
            var taskParent = view.FindViewById<ViewGroup>(Resource.Id.taskLabelParent);
            var lessonParent = view.FindViewById<ViewGroup>(Resource.Id.lessonNameParent);
            // Each of the four section parents gets its own background object from a separate
            // helper call.
            introParent.Background = TextBackgroundHelper.GetTextBackground(Context, false, false);
            mediaParent.Background = TextBackgroundHelper.GetTextBackground(Context, false, false);
            taskParent.Background = TextBackgroundHelper.GetTextBackground(Context, false, false);
            lessonParent.Background = TextBackgroundHelper.GetTextBackground(Context, false, false);
            TaskText = view.FindViewById<TextView>(Resource.Id.taskTextContent);
            TaskLabel = view.FindViewById<App.Background.Work.Views.Controls.TextFields.DayNightTextView>(Resource.Id.taskTextLabel);
            LessonName = view.FindViewById<App.Background.Work.Views.Controls.TextFields.DayNightTextView>(Resource.Id.lessonName);
            LessonDescription = view.FindViewById<TextView>(Resource.Id.lessonDescription);

            // GetDimension returns pixels and TextSize takes scaled pixels, so dividing by Density
            // converts the header size back. For example, 18dp at density 2 gives 36px, then 18.
            TaskLabel.TextSize = LessonName.TextSize = Context.Resources.GetDimension(Resource.Dimension.sub_header_text_size) / Context.Resources.DisplayMetrics.Density;
            // Body texts use the pixel unit so the dimension's pixel value is applied without
            // being scaled a second time.
            LessonDescription.SetTextSize(ComplexUnitType.Px, Context.Resources.GetDimension(Resource.Dimension.default_text_size));
            TaskText.SetTextSize(ComplexUnitType.Px, Context.Resources.GetDimension(Resource.Dimension.default_text_size));

            LessonName.SetTypeface(LessonName.Typeface, TypefaceStyle.Bold);
            TaskLabel.SetTypeface(TaskLabel.Typeface, TypefaceStyle.Bold);

            IntroPlayPause = view.FindViewById<ImageButton>(Resource.Id.playButton);
            IntroTime = view.FindViewById<TextView>(Resource.Id.timeLabel);
            IntroName = view.FindViewById<TextView>(Resource.Id.introTextBody);
            IntroTime.SetTextSize(ComplexUnitType.Px, Context.Resources.GetDimension(Resource.Dimension.lesson_intro_text_size));

            MediaPlayPause = view.FindViewById<ImageButton>(Resource.Id.playMediaButton);
            MediaPlayPause.ImageTintList = UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Activity), Activity);
            IntroPlayPause.ImageTintList = UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Activity), Activity);
            MediaTime = view.FindViewById<TextView>(Resource.Id.mediatimeLabel);
            MediaName = view.FindViewById<TextView>(Resource.Id.mediaTextBody);
            MediaTime.SetTextSize(ComplexUnitType.Px, Context.Resources.GetDimension(Resource.Dimension.lesson_intro_text_size));

            IntroLoading = view.FindViewById<ProgressBar>(Resource.Id.introLoading);
            MediaLoading = view.FindViewById<ProgressBar>(Resource.Id.mediaLoading);

            // Invisible rather than Gone keeps each spinner's space, so swapping it with its
            // button in ToglleLoading does not shift the layout.
            IntroLoading.Visibility = ViewStates.Invisible;
            MediaLoading.Visibility = ViewStates.Invisible;

            // Unsubscribing first keeps a single handler per button if Initialize is called again
            // on the same view.
            IntroPlayPause.Click -= IntroPlayPause_Click;
            IntroPlayPause.Click += IntroPlayPause_Click;
            MediaPlayPause.Click -= MediaPlayPause_Click;
            MediaPlayPause.Click += MediaPlayPause_Click;
        }

        /// <summary>
        /// Starts the lesson's main recording. The intro button is reset to Play so that only the
        /// pressed button can show Pause.
        /// </summary>
        private void MediaPlayPause_Click(object sender, EventArgs e)
        {
            StartPlaying(CurrentLesson.GetMediaBaseModel(), MediaLoading, MediaPlayPause);
            IntroPlayPause.SetImageDrawable(Play);
        }
        /// <summary>
        /// Starts the intro recording and mirrors MediaPlayPause_Click by resetting the media
        /// button to Play.
        /// </summary>
        private void IntroPlayPause_Click(object sender, EventArgs e)
        {
            StartPlaying(CurrentLesson.GetIntroBaseModel(), IntroLoading, IntroPlayPause);
            MediaPlayPause.SetImageDrawable(Play);
        }

        /// <summary>
        /// Attaches the four player handlers, then shows Pause on whichever button matches the
        /// recording named in the service info. This happens whenever the info names one of this
        /// lesson's recordings, whether or not it is currently playing.
        /// </summary>
        public void SubScribeToEvents()
        {
            Receiver.PlayerTimeChanged -= Receiver_PlayerTimeChanged;
            Receiver.PlayerTimeChanged += Receiver_PlayerTimeChanged;
            Receiver.PlayerReady -= Receiver_PlayerReady;
            Receiver.PlayerReady += Receiver_PlayerReady;
            Receiver.PlayerPlayedOrPaused -= Receiver_PlayerPlayedOrPaused;
            Receiver.PlayerPlayedOrPaused += Receiver_PlayerPlayedOrPaused;
            Receiver.PlayerPlaybackFinished -= Receiver_PlayerPlaybackFinished;
            Receiver.PlayerPlaybackFinished += Receiver_PlayerPlaybackFinished;
            // The Lesson type id marks lesson media in the service info; the lesson id and the record id
            // together pick out which of the two buttons is active.
            if(MediaPlaybackServicePicker.GetServiceInfo != null && MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson && MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaId == CurrentLesson.Id)
            {
                if(MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaMediaId == CurrentLesson.IntroRecordId)
                {
                    SetCorrectDrawable(IntroPlayPause, true);
                }
                if(MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaMediaId == CurrentLesson.MediaRecordId)
                {
                    SetCorrectDrawable(MediaPlayPause, true);
                }
            }
        }
        /// <summary>
        /// Detaches the same four handlers. It is harmless to call even if SubScribeToEvents was
        /// never called.
        /// </summary>
        public void UnsubscribeToEvents()
        {
            Receiver.PlayerTimeChanged -= Receiver_PlayerTimeChanged;
            Receiver.PlayerReady -= Receiver_PlayerReady;
            Receiver.PlayerPlayedOrPaused -= Receiver_PlayerPlayedOrPaused;
            Receiver.PlayerPlaybackFinished -= Receiver_PlayerPlaybackFinished;
        }
        /// <summary>
        /// Resets a button to Play when the service is playing something other than that button's
        /// recording. For example, while lesson 7's media plays, lesson 5's view resets both
        /// buttons. A button whose own recording is playing keeps its icon, and nothing changes
        /// when the service is not playing.
        /// </summary>
        public void CorrectPlayPauseImage()
        {
            if(MediaPlaybackServicePicker.IsPlaying && CurrentLesson != null && MediaPlaybackServicePicker.GetServiceInfo != null)
            {
                if (!(MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaId == CurrentLesson.Id 
                    && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.IntroRecordId))
                {
                    IntroPlayPause.SetImageDrawable(Play);
                }
            }
            if (MediaPlaybackServicePicker.IsPlaying && CurrentLesson != null && MediaPlaybackServicePicker.GetServiceInfo != null)
            {
                if (!(MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson 
                    && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaId == CurrentLesson.Id 
                    && MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.MediaRecordId))
                {
                    MediaPlayPause.SetImageDrawable(Play);
                }
            }

        }
        /// <summary>
        /// Shows either the spinner or the button in the same slot, never both.
        /// </summary>
        private void ToglleLoading(bool show, ProgressBar laoding, ImageButton button)
        {
            if (show)
            {
                laoding.Visibility = ViewStates.Visible;
                button.Visibility = ViewStates.Invisible;
            }
            else
            {
                laoding.Visibility = ViewStates.Invisible;
                button.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// At the end of playback the label is reset to the recording's full duration instead of
        /// the last elapsed tick, and its button to Play. The service stops when a recording ends,
        /// so the finished recording is known only by the broadcast's media id.
        /// </summary>
        private void Receiver_PlayerPlaybackFinished(long mediaId)
        {
            // The two checks are independent, so each button whose record id matches is reset.
            if (mediaId == CurrentLesson.IntroRecordId)
            {
                SetIntroTime(DateTimeUtilities.GetTimeString(CurrentLesson.IntroDuration));
                SetCorrectDrawable(IntroPlayPause, false);
            }
            if (mediaId == CurrentLesson.MediaRecordId)
            {
                SetMediaTime(DateTimeUtilities.GetTimeString(CurrentLesson.MediaDuration));
                SetCorrectDrawable(MediaPlayPause, false);
            }
        }

        /// <summary>
        /// Broadcasts may arrive off the UI thread, so the icon update is posted through Activity.
        /// The icon is set only on the button whose record id the service reports, for this
        /// lesson's id.
        /// </summary>
        private void Receiver_PlayerPlayedOrPaused(bool isPlaying)
        {
            Activity.RunOnUiThreadSafe(() =>
            {
                if (MediaPlaybackServicePicker.GetServiceInfo != null)
                {
                    if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson)
                    {
                        if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaId == CurrentLesson.Id)
                        {
                            if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.IntroRecordId)
                            {

                                SetCorrectDrawable(IntroPlayPause, isPlaying);

                            }
                            if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.MediaRecordId)
                            {

                                SetCorrectDrawable(MediaPlayPause, isPlaying);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Only the spinner of this lesson's recording that the service has loaded is hidden (type
        /// id 4 and the lesson id, as in SubScribeToEvents). If a start was deferred, the click
        /// handler runs again, and now the player is ready.
        /// </summary>
        private void Receiver_PlayerReady(string time)
        {
            if (MediaPlaybackServicePicker.GetServiceInfo != null && 
                MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson && MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaId == CurrentLesson.Id &&
                MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.IntroRecordId)
            {
                // The intro row's spinner is replaced by its button as soon as its recording is
                // ready.
                ToglleLoading(false, IntroLoading, IntroPlayPause);
                if (ShouldStartPlayingUpponPlayerReadieness)
                {
                    // The flag is cleared before the click runs again. That second Play call may
                    // set it again, but it cannot loop on this same ready event.
                    ShouldStartPlayingUpponPlayerReadieness = false;
                    IntroPlayPause_Click(null, EventArgs.Empty);
                }
            }
            if (MediaPlaybackServicePicker.GetServiceInfo != null &&
                MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson && MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaId == CurrentLesson.Id &&
                MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.MediaRecordId)
            {
                ToglleLoading(false, MediaLoading, MediaPlayPause);
                // The deferred-start flag is shared by both rows, so whichever matching recording
                // reports ready first consumes it.
                if (ShouldStartPlayingUpponPlayerReadieness)
                {
                    ShouldStartPlayingUpponPlayerReadieness = false;
                    MediaPlayPause_Click(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Updates only the time label of the recording the service is playing for this lesson, on
        /// the UI thread. Ticks of 0 or less are ignored, so the label keeps its previous value.
        /// </summary>
        private void Receiver_PlayerTimeChanged(int time)
        {
            Activity.RunOnUiThreadSafe(() =>
            {
                if (CurrentLesson != null && time > 0 && MediaPlaybackServicePicker.GetServiceInfo != null)
                {
                    if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaTypeId == (int)MediaTypeEnum.Lesson)
                    {
                        if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaId == CurrentLesson.Id)
                        {
                            if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.IntroRecordId)
                            {

                                SetIntroTime(DateTimeUtilities.GetTimeString(time));

                            }
                            if (MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaMediaId == CurrentLesson.MediaRecordId)
                            {

                                SetMediaTime(DateTimeUtilities.GetTimeString(time));
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Accepts a null button and does nothing. Otherwise it maps isPlaying to the Pause icon
        /// and not playing to the Play icon.
        /// </summary>
        private void SetCorrectDrawable(ImageButton button, bool isPlaying)
        {
            if(button == null)
            {
                return;
            }
            if (isPlaying)
            {
                button.SetImageDrawable(Pause);
            }
            else
            {
                button.SetImageDrawable(Play);
            }
        }


        /// <summary>
        /// Asks PlayerFacade to play or toggle the recording, passing the lesson's training id
        /// under the "trainingid" key. The status flags are checked independently, so one call can
        /// set the deferred-start flag, show the spinner and set an icon. The spinner stays up
        /// until Receiver_PlayerReady hides it for the matching recording.
        /// </summary>
        private void StartPlaying(BaseMediaDetailedModel model, ProgressBar progress, ImageButton button)
        {
            var other = new Dictionary<string, string>()
            {
                { "trainingid", CurrentLesson.TrainingId.ToString() }
            };
            var status = PlayerFacade.Play(model, Activity, other);
            if (status.ShouldStartPlaying)
                ShouldStartPlayingUpponPlayerReadieness = true;
            if (status.ShouldShowLoading)
                ToglleLoading(true, progress, button);
            // The status alone picks the icon: Play when ShouldShowPlayButton is set, otherwise
            // Pause.
            if (status.ShouldShowPlayButton)
            {
                button.SetImageDrawable(Play);
            }
            else
            {
                button.SetImageDrawable(Pause);
            }


        }






        /// <summary>
        /// Called both from playback ticks and, with the full duration, when playback finishes.
        /// </summary>
        public void SetIntroTime(string timeString)
        {
            IntroTime.Text = timeString;
        }
        public void SetMediaTime(string timeString)
        {
            MediaTime.Text = timeString;
        }
        /// <summary>
        /// A bitmap set here replaces the icon only until the next SetImageDrawable call from the
        /// click or broadcast handlers.
        /// </summary>
        public void SetIntroPlayButtn(Android.Graphics.Bitmap bmp)
        {
            IntroPlayPause.SetImageBitmap(bmp);
        }
        public void SetMediaPlayButtn(Android.Graphics.Bitmap bmp)
        {
            MediaPlayPause.SetImageBitmap(bmp);
        }
        public void SetIntroName(string introName)
        {
            IntroName.Text = introName;
        }
        public void SetMediaName(string mediaName)
        {
            MediaName.Text = mediaName;
        }
        public void SetTaskText(string taskText)
        {
            TaskText.Text = taskText;
        }
        public void SetLessonName(string lessonName)
        {
            LessonName.Text = lessonName;
        }
        public void SetDescriptionText(string description)
        {
            LessonDescription.Text = description;
        }
    }
}
