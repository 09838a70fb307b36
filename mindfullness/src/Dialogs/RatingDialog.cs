/*
 * Asks the user for a one-to-five star rating and closes itself shortly after a choice is sent.
 * Each star click stores the mark, redraws the stars and switches the panels. Marks 1 to 3 show
 * the feedback field, 4 hides both extras, and 5 shows a rate-us button. For marks of 3 or less,
 * Submit needs a real comment; it then disables the controls, sends the mark and text to
 * LeaveComment and closes after 500 ms. Higher marks, and the rate-us button, go through
 * CloseDialogDelayed, which reports the mark to OnSelect. The state shared by these steps is the
 * stored Mark and the view references that Show captures.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;


namespace mindfullness.src.Dialogs
{

    public class RatingDialog : Android.App.Dialog
    {

        /// <summary>
        /// OnSelect receives the final mark on the high-mark and rate-us paths. LeaveComment
        /// receives the mark and comment on the low-mark path, and RateUsAction runs before the
        /// rate-us close. Mark stays 0 until a star is picked.
        /// </summary>
        System.Action<int> OnSelect { get; set; }
        BaseActivity BA { get; set; }
        int Mark { get; set; }
        public System.Action RateUsAction { get; set; }
        public System.Action<int, string> LeaveComment { get; set; }
        public RatingDialog(Context context) : base(context)
        {
        }

        public RatingDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected RatingDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected RatingDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : base(context, cancelable, cancelListener)
        {
        }

        protected RatingDialog(Context context, bool cancelable, EventHandler cancelHandler)
            : base(context, cancelable, cancelHandler)
        {
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // NoTitle must be requested before SetContentView or Android throws.
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.rating_dialog);
        }


        /// <summary>
        /// These view references are filled by Show, and every click handler and MarkStars depend
        /// on them.
        /// </summary>
        private AdvImageButton One { get; set; }
        private AdvImageButton Two { get; set; }
        private AdvImageButton Three { get; set; }
        private AdvImageButton Four { get; set; }
        private AdvImageButton Five { get; set; }

        private AdvEditText Comment { get; set; }
        private AdvButton Submit { get; set; }
        private AdvButton RateUs { get; set; }

        public void Show(BaseActivity ba, System.Action<int> onSelect)
        {
            OnSelect = onSelect;
            BA = ba;
            var back = FindViewById<ImageButton>(Resource.Id.back_btn);
            back.Click += delegate
            {
                Dismiss();
            };

            var requestText = FindViewById<AdjustableTextView>(Resource.Id.request_text);
            // GetDimension returns pixels, so the size is applied in Px units to avoid scaling it
            // twice.
            requestText.SetTextSize(Android.Util.ComplexUnitType.Px, BA.Resources.GetDimension(Resource.Dimension.text_size_tiny_x));

            One = FindViewById<AdvImageButton>(Resource.Id.one);
            Two = FindViewById<AdvImageButton>(Resource.Id.two);
            Three = FindViewById<AdvImageButton>(Resource.Id.three);
            Four = FindViewById<AdvImageButton>(Resource.Id.four);
            Five = FindViewById<AdvImageButton>(Resource.Id.five);

            Comment = FindViewById<AdvEditText>(Resource.Id.comment);
            Comment.Hint = BA.Resources.GetString(Resource.String.token_comment);

            Submit = FindViewById<AdvButton>(Resource.Id.submit_mark);
            // Each handler is removed before it is added, here and for the stars, so calling Show
            // again does not stack handlers.
            Submit.Click -= SubmitMark;
            Submit.Click += SubmitMark;

            RateUs = FindViewById<AdvButton>(Resource.Id.rate_us_play_button);
            RateUs.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);
            RateUs.Click -= RateUs_Click;
            RateUs.Click += RateUs_Click;

            One.SetBackgroundColor(Color.Transparent);
            Two.SetBackgroundColor(Color.Transparent);
            Three.SetBackgroundColor(Color.Transparent);
            Four.SetBackgroundColor(Color.Transparent);
            Five.SetBackgroundColor(Color.Transparent);

            // One cached unchecked star bitmap is shared by all five buttons until MarkStars swaps
            // them.
            Bitmap starIcon = IconCache.GetActionIcon(ba, Resource.Drawable.star);
            One.SetImageBitmap(starIcon);
            Two.SetImageBitmap(starIcon);
            Three.SetImageBitmap(starIcon);
            Four.SetImageBitmap(starIcon);
            Five.SetImageBitmap(starIcon);

            One.Click -= One_Click;
            Two.Click -= Two_Click;
            Three.Click -= Three_Click;
            Four.Click -= Four_Click;
            Five.Click -= Five_Click;

            One.Click += One_Click;
            Two.Click += Two_Click;
            Three.Click += Three_Click;
            Four.Click += Four_Click;
            Five.Click += Five_Click;

            Comment.MinLines = 2;
            Comment.MaxLines = 4;

            Show();
        }

        /// <summary>
        /// The rate-us action runs first, then the current mark goes through the delayed close. The
        /// button only becomes visible after a 5 star pick.
        /// </summary>
        private void RateUs_Click(object sender, EventArgs e)
        {
            RateUsAction?.Invoke();
            CloseDialogDelayed(Mark);
        }

        /// <summary>
        /// Marks of 3 or less take the comment path, which never calls OnSelect. A failed comment
        /// check sets an error and returns, leaving everything enabled. Marks of 4 and 5 go to
        /// CloseDialogDelayed.
        /// </summary>
        private void SubmitMark(object sender, EventArgs e)
        {
            if (Mark <= 3)
            {
                // The trimmed comment needs at least 20 characters and a space. For example, "too
                // slow" is 8 characters and is rejected, while "the audio stops after a minute" is
                // 30 characters with spaces and passes.
                if (Comment.Text.Trim().Length >= 20 && Comment.Text.Trim().Contains(" "))
                {
                    Comment.Error = null;
                    One.Enabled = false;
                    Two.Enabled = false;
                    Three.Enabled = false;
                    Four.Enabled = false;
                    Five.Enabled = false;
                    Submit.Enabled = false;

                    // The comment is passed as typed, without trimming. The dialog closes 500 ms
                    // later, through BA.ExecuteOrDie.
                    LeaveComment?.Invoke(Mark, Comment.Text);

                    App.Helpers.Worker.WithDelay.Execute(500, () =>
                    {
                        BA.ExecuteOrDie(CloseDialog);
                    });
                }
                else
                {
                    Comment.Error = BA.Resources.GetString(Resource.String.err_please_tell_us_what_is_wrong);
                    return;
                }
            }

            // Reached only for 4 or 5, because low marks either returned above or already
            // scheduled their own close.
            if (Mark >= 4)
            {
                CloseDialogDelayed(Mark);
            }
        }

        protected void SetThankYouMessage()
        {
            var requestText = FindViewById<AdjustableTextView>(Resource.Id.request_text);
            requestText.Text = Context.Resources.GetString(Resource.String.thank_you_title);
        }

        protected void SetLowRatingMessage()
        {

            var requestText = FindViewById<AdjustableTextView>(Resource.Id.request_text);
            requestText.Text = Context.Resources.GetString(Resource.String.low_score_prompt);
            
        }

        /// <summary>
        /// Stars and buttons are disabled first so no further mark can be picked, nor the mark
        /// sent again, during the 500 ms before the dialog closes.
        /// </summary>
        protected void CloseDialogDelayed(int mark)
        {
            One.Enabled = false;
            Two.Enabled = false;
            Three.Enabled = false;
            Four.Enabled = false;
            Five.Enabled = false;
            Submit.Enabled = RateUs.Enabled = false;

            // OnSelect gets the mark before the 500 ms wait, so its callback runs while the dialog
            // is still showing.
            OnSelect.Invoke(mark);
            App.Helpers.Worker.WithDelay.Execute(500, () =>
            {
                BA.ExecuteOrDie(CloseDialog);
            });
        }


        /// <summary>
        /// MarkStars must come before ShowLowRating, because MarkStars ends by setting the
        /// thank-you text, and ShowLowRating then replaces it with the low score prompt. The same
        /// order holds for marks 2 and 3.
        /// </summary>
        private void One_Click(object sender, EventArgs e)
        {
            MarkStars(1);
            HideRateUs();
            ShowLowRating();
        }

        private void Two_Click(object sender, EventArgs e)
        {
            MarkStars(2);
            HideRateUs();
            ShowLowRating();
        }

        private void Three_Click(object sender, EventArgs e)
        {
            MarkStars(3);
            HideRateUs();
            ShowLowRating();
        }

        private void Four_Click(object sender, EventArgs e)
        {
            MarkStars(4);
            HideRateUs();
            HideLowRating();
        }

        /// <summary>
        /// Only 5 reveals the rate-us button. It also hides the feedback panel, so no comment is
        /// required.
        /// </summary>
        private void Five_Click(object sender, EventArgs e)
        {
            MarkStars(5);
            HideLowRating();
            ShowRateUs();
        }

        private void ShowRateUs()
        {
            SetThankYouMessage();
            RateUs.Visibility = ViewStates.Visible;
            FindViewById<RelativeLayout>(Resource.Id.feedback_reason).Visibility = ViewStates.Gone;
        }

        private void HideRateUs()
        {
            RateUs.Visibility = ViewStates.Gone;
        }

        private void ShowLowRating()
        {
            SetLowRatingMessage();
            FindViewById<RelativeLayout>(Resource.Id.feedback_reason).Visibility = ViewStates.Visible;
            
        }

        private void HideLowRating()
        {
            SetThankYouMessage();
            FindViewById<RelativeLayout>(Resource.Id.feedback_reason).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Hides, dismisses, then disposes, so the dialog cannot be shown again afterwards.
        /// </summary>
        private void CloseDialog()
        {
            Hide();
            Dismiss();
            Dispose();
        }

        /// <summary>
        /// Loads the checked and unchecked bitmaps, reveals Submit and stores the mark. The mark is
        /// stored even for values outside 1 to 5.
        /// </summary>
        protected void MarkStars(int mark)
        {
            Bitmap checked_ = IconCache.GetActionIcon(BA, mindfullness.Resource.Drawable.star_checked);
            Bitmap unchecked_ = IconCache.GetActionIcon(BA, mindfullness.Resource.Drawable.star);

            Submit.Visibility = ViewStates.Visible;
            Mark = mark;
            // Stars up to the mark are checked and the rest unchecked. For example, 3 checks One
            // to Three and clears Four and Five. Other values match no case and leave the images
            // as they were.
            switch (mark)
            {
                case 1:
                    One.SetImageBitmap(checked_);
                    Two.SetImageBitmap(unchecked_);
                    Three.SetImageBitmap(unchecked_);
                    Four.SetImageBitmap(unchecked_);
                    Five.SetImageBitmap(unchecked_);
                    break;
                case 2:
                    One.SetImageBitmap(checked_);
                    Two.SetImageBitmap(checked_);
                    Three.SetImageBitmap(unchecked_);
                    Four.SetImageBitmap(unchecked_);
                    Five.SetImageBitmap(unchecked_);
                    break;
                case 3:
                    One.SetImageBitmap(checked_);
                    Two.SetImageBitmap(checked_);
                    Three.SetImageBitmap(checked_);
                    Four.SetImageBitmap(unchecked_);
                    Five.SetImageBitmap(unchecked_);
                    break;
                case 4:
                    One.SetImageBitmap(checked_);
                    Two.SetImageBitmap(checked_);
                    Three.SetImageBitmap(checked_);
                    Four.SetImageBitmap(checked_);
                    Five.SetImageBitmap(unchecked_);
                    break;
                case 5:
                    One.SetImageBitmap(checked_);
                    Two.SetImageBitmap(checked_);
                    Three.SetImageBitmap(checked_);
                    Four.SetImageBitmap(checked_);
                    Five.SetImageBitmap(checked_);
                    break;
            }
            // Resets the prompt to the thank-you text. Callers that need the low score prompt set
            // it afterwards.
            SetThankYouMessage();
        }
    }
}
