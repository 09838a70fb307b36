/*
 * A tutorial dialog that shows the images in ImageIds one at a time, moving forward with each tap
 * on its button. Step indexes the current image. On the last image the button reads OK, and the
 * next tap dismisses the dialog. ImageIds must hold at least one id before the dialog is shown,
 * because OnCreate displays ImageIds[0].
 */
using System;
using System.Net.Http;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers;

namespace mindfullness.src.Dialogs
{
    public class MeditationDetailsTutorialDialog : Android.App.Dialog
    {
        public MeditationDetailsTutorialDialog(Context context) : base(context)
        {
        }

        public MeditationDetailsTutorialDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected MeditationDetailsTutorialDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected MeditationDetailsTutorialDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected MeditationDetailsTutorialDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        /// <summary>
        /// Ranges from 0 to ImageIds.Length - 1.
        /// </summary>
        protected int Step { get; set; }

        public int[] ImageIds { get; set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.meditation_details_tutorial_dialog);
            // Reset in OnCreate, so the tutorial starts at the first image each time the dialog is
            // created.
            Step = 0;
            NextButton.Click -= NextButton_Click;
            NextButton.Click += NextButton_Click;
            NextButton.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);
            FindViewById<ViewGroup>(Resource.Id.root).Background = TextBackgroundHelper.GetDialogBackground(Context);
            MainImage.SetImageResource(ImageIds[Step]);
            CheckCurentButtonState();
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // With three images: taps move Step from 0 to 1 and then to 2, where the label becomes
            // OK; the third tap dismisses.
            if (Step == ImageIds.Length - 1)
            {
                Dismiss();
                return;
            }
            Step++;
            CheckCurentButtonState();
            MainImage.SetImageResource(ImageIds[Step]);
        }

        /// <summary>
        /// Each access runs FindViewById again; nothing is cached.
        /// </summary>
        protected Button NextButton => FindViewById<Button>(Resource.Id.button);

        protected ImageView MainImage => FindViewById<ImageView>(Resource.Id.mainImage);

        /// <summary>
        /// With a single image, Step 0 already equals Length - 1, so the button reads OK from the
        /// start and the first tap closes.
        /// </summary>
        private void CheckCurentButtonState()
        {
            if(Step == ImageIds.Length - 1)
            {
                NextButton.SetText(Resource.String.btn_ok_key);
                return;
            }
            NextButton.SetText(Resource.String.next_step_text);
        }
    }
}
