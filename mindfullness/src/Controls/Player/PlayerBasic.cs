/*
 * Provides a media player view on top of PlayerControl that shows one BaseMediaDetailedModel with
 * its image, name, duration and a square media area. Init stores the model, runs the base Init and
 * sets the background, button visibility and title. SetupControls then tints the icons and
 * connects the info button. Play presses go to PlayerFacade, and the returned status decides the
 * play or pause icon and the loading spinner, which HandlePayerReady hides again. Bookmark,
 * comments, share and download are hidden in this variant; PlayerFull shows and raises them.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Objects;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using System;
using System.Threading.Tasks;

namespace mindfullness.src.Controls.Player {
    public class PlayerBasic : PlayerControl {
        public PlayerBasic(Context context) : base(context) { }
        public PlayerBasic(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PlayerBasic(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public PlayerBasic(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected PlayerBasic(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// This player has no close button, so the base class gets null.
        /// </summary>
        protected override ImageButton CloseButton => null;
        protected override int LayoutResource => Resource.Layout.playerbasic;
        protected BaseMediaDetailedModel Model { get; set; }

        public event ButtonClicked InfoButtonClicked;

        public void Init(BaseMediaDetailedModel model) {
            // The model is stored first because SetupControls and PlayPauseButton_Click read it.
            Model = model;
            Init();
            var relativeLayout = FindViewById<RelativeLayout>(Resource.Id.OuterContainer);
            relativeLayout.Background = TextBackgroundHelper.GetTextBackground(Context, false, false);
            HandleButtonVisibility();
            if (MeditationName != null) {
                MeditationName.Text = Model.Name;
                MeditationName.SetTypeface(MeditationName.Typeface, TypefaceStyle.Bold);
            }
        }

        /// <summary>
        /// Hides all five action buttons; subclasses override this to choose which ones appear.
        /// </summary>
        protected virtual void HandleButtonVisibility() {
            Bookmark.Visibility = ViewStates.Gone;
            Comments.Visibility = ViewStates.Gone;
            Share.Visibility = ViewStates.Gone;
            InfoButton.Visibility = ViewStates.Gone;
            Download.Visibility = ViewStates.Gone;
        }
        public async Task SetImage(string filePath) {
            MainImage.SetImageBitmap(await BitmapFactory.DecodeFileAsync(filePath));
        }

        public void EnablePlayButton(bool enabled) {
            PlayPauseButton.Enabled = enabled;
        }

        /// <summary>
        /// The tint is applied after the image is set, because SetImageResource replaces the
        /// drawable and so drops any filter on the old one.
        /// </summary>
        public void CalibrateBookmarkImage(bool isBookmarked) {
            if (isBookmarked) {
                Bookmark.SetImageResource(Resource.Drawable.icon_following);
            } else {
                Bookmark.SetImageResource(Resource.Drawable.icon_likes_bookmarks);
            }
            var colorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            Bookmark.Drawable.SetColorFilter(colorFilter);
        }

        protected override void HandlePlaybackTimeChange(int time) {
            base.HandlePlaybackTimeChange(time);
            // TimePlayed shows MeditationTotalTime minus time and TimeLeft shows time itself; e.g.
            // total 600 and time 150 give 450 and 150, formatted.
            TimePlayed.Text = DateTimeUtilities.GetTimeString(MeditationTotalTime - time);
            TimeLeft.Text = DateTimeUtilities.GetTimeString(time);
        }

        protected override void HandlePayerReady() {
            base.HandlePayerReady();
            // The spinner turned on by a play press stays visible until the player reports it is
            // ready.
            ShowLoading(false);
        }

        protected override void SetupControls() {
            base.SetupControls();
            SetupMediaContainer();
            // Before playback starts, TimeLeft shows the model's full duration.
            TimeLeft.Text = DateTimeUtilities.GetTimeString(Model.Details.Duration);
            var colorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            InfoButton.Drawable.SetColorFilter(colorFilter);
            Comments.Drawable.SetColorFilter(colorFilter);
            Share.Drawable.SetColorFilter(colorFilter);
            Download.Drawable.SetColorFilter(colorFilter);
            InfoButton.Click -= InfoButton_Click;
            InfoButton.Click += InfoButton_Click;
        }

        private void InfoButton_Click(object sender, EventArgs e) {
            ButtonClicked handler = InfoButtonClicked;
            handler?.Invoke();
        }

        /// <summary>
        /// Makes the media container square, with the window width less its left and right margins
        /// as the side; e.g. 1080 - 32 - 32 gives 1016 by 1016.
        /// </summary>
        protected void SetupMediaContainer() {
            var layoutParams = MediaContainer.LayoutParameters as RelativeLayout.LayoutParams;
            var leftMargin = layoutParams.LeftMargin;
            var rightMargin = layoutParams.RightMargin;

            var windowWidth = UiStyles.GetWindowWidthFromContext(Context);
            var sideWidth = windowWidth - leftMargin - rightMargin;
            layoutParams.Width = sideWidth;
            layoutParams.Height = sideWidth;
            MediaContainer.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Swaps the play button and the spinner. Invisible keeps each view's layout space, so the
        /// controls do not shift. Nothing happens before the play button can be found.
        /// </summary>
        public void ShowLoading(bool shouldShow) {
            if (PlayPauseButton == null)
                return;

            if (shouldShow) {
                PlayPauseButton.Visibility = ViewStates.Invisible;
                LoadingProgress.Visibility = ViewStates.Visible;
            } else {
                PlayPauseButton.Visibility = ViewStates.Visible;
                LoadingProgress.Visibility = ViewStates.Invisible;
            }
        }

        public void ChangeDownloadButtonImage(int resource) {
            Download.SetImageResource(resource);
            var colorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            Download.Drawable.SetColorFilter(colorFilter);
        }

        /// <summary>
        /// Playback is left to PlayerFacade.Play. This handler only reflects the returned status:
        /// it shows loading when asked, and it shows the play icon when ShouldShowPlayButton is set
        /// and the pause icon otherwise.
        /// </summary>
        protected override void PlayPauseButton_Click(object sender, EventArgs e) {
            PlayerPlayStatus playerStatus = PlayerFacade.Play(Model, Context as App.Background.Work.Views.Base.LogicActivity, null);

            if (playerStatus.ShouldShowLoading) {
                ShowLoading(true);
            }

            if (playerStatus.ShouldShowPlayButton) {
                PlayPauseButton.SetImageDrawable(Play);
            } else {
                PlayPauseButton.SetImageDrawable(Pause);
            }
        }

        /// <summary>
        /// Each of these properties calls FindViewById on every access, so the views come from the
        /// inflated layout and are null if they are not in it.
        /// </summary>
        protected ProgressBar LoadingProgress => FindViewById<ProgressBar>(Resource.Id.LoadingProgress);

        protected AdjustableTextView TimePlayed => FindViewById<AdjustableTextView>(Resource.Id.TimePlayed);
        protected AdjustableTextView TimeLeft => FindViewById<AdjustableTextView>(Resource.Id.TimeLeft);
        protected AdvImageView MainImage => FindViewById<AdvImageView>(Resource.Id.MainImage);
        protected RoundedRelativeLayout MediaContainer => FindViewById<RoundedRelativeLayout>(Resource.Id.MediaContainer);
        protected ImageButton InfoButton => FindViewById<ImageButton>(Resource.Id.InfoButton);
        protected ImageButton Bookmark => FindViewById<ImageButton>(Resource.Id.Bookmark);
        protected ImageButton Comments => FindViewById<ImageButton>(Resource.Id.Comments);
        protected ImageButton Share => FindViewById<ImageButton>(Resource.Id.Share);
        protected ImageButton Download => FindViewById<ImageButton>(Resource.Id.Download);

        /// <summary>
        /// Action-button events carry no arguments; listeners read any state they need from the
        /// player.
        /// </summary>
        public delegate void ButtonClicked();
    }
}
