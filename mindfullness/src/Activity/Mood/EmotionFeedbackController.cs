/*
 * Builds a two-step mood question from the server's reactions and saves the answer. OnCreate
 * parses the push payload, fills the title, text and media name, then loads the reactions. Each
 * reaction becomes a button whose tap selects it, loads its emotions into the picker and reveals
 * the recommendations button. That button stores the answer locally, sends media feedback when the
 * push names a media item, saves the mood on the server and then opens the recommendations with
 * the chosen emotions. Skip closes the screen and falls back to the main menu when nothing is
 * under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Controls.MoodEmotions;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Mood
{
    /// <summary>
    /// Opened by a feedback push (extra "com.full.mind.mindfullness.Feedback", an
    /// AndroidFeedbackPush in JSON): asks how the user feels after the media, first the mood, then
    /// up to three of its emotions; the answer is saved as the user's mood and as the media's
    /// feedback, and the mood suggestions follow.
    /// </summary>
    [Android.App.Activity(Label = "EmotionFeedbackController")]
    public class EmotionFeedbackController : DalvetraBaseActivity
    {
        /// <summary>
        /// The sender of the push intent and this screen must use the same key.
        /// </summary>
        public const string FeedbackExtra = "com.full.mind.mindfullness.Feedback";

        protected AndroidFeedbackPush Feedback { get; set; }
        protected EmotionReaction SelectedReaction { get; set; }
        /// <summary>
        /// Looked up again on each access rather than cached.
        /// </summary>
        protected EmotionPicker Picker => FindViewById<EmotionPicker>(Resource.Id.feedbackEmotions);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.emotion_feedback);
            Initialize();

            var json = Intent.GetStringExtra(FeedbackExtra);
            // A blank extra is never given to the parser; an empty AndroidFeedbackPush is used
            // instead.
            Feedback = string.IsNullOrWhiteSpace(json) ? new AndroidFeedbackPush() : JsonConvert.DeserializeObject<AndroidFeedbackPush>(json);
            FindViewById<TextView>(Resource.Id.feedbackTitle).Text = Feedback.Nots.Title;
            // The data text is preferred, and the notification body is shown only when it is null.
            FindViewById<TextView>(Resource.Id.feedbackText).Text = Feedback.Dat.Text ?? Feedback.Nots.Body;
            FindViewById<TextView>(Resource.Id.feedbackMedia).Text = Feedback.Dat.MediaObject?.Name;

            FindViewById<Button>(Resource.Id.btnShowRecomendations).Click += ShowRecomendations_Click;
            FindViewById<Button>(Resource.Id.btnFeedbackSkip).Click += (sender, e) => Leave();

            ShowLoading();
            EmotionPortal.GetEmotions(result => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                ShowReactions(result.Reactions);
            }), this, (code, res) => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                // A failure code such as 500 is logged as "EmotionPortal.GetEmotions Error code
                // 500", while the user sees the no-connection message.
                HandleBaseError(new Exception("EmotionPortal.GetEmotions Error code " + code), Resources.GetString(Resource.String.no_server_connection));
            }));
        }

        protected void ShowReactions(List<EmotionReaction> reactions)
        {
            var container = FindViewById<LinearLayout>(Resource.Id.feedbackMoods);
            foreach (var reaction in reactions)
            {
                var button = new Button(this)
                {
                    Text = reaction.Uk,
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                };
                button.Click += (sender, e) =>
                {
                    // Every child is compared with the sender, so only the tapped mood is marked
                    // and any earlier choice is cleared.
                    for (int i = 0; i < container.ChildCount; i++)
                        container.GetChildAt(i).Selected = container.GetChildAt(i) == sender;
                    SelectedReaction = reaction;
                    // The picker is reset with this mood's emotion names, which drops choices made
                    // under another mood.
                    Picker.Setup(reaction.Emotions.Select(em => em.EmotionName).ToList());
                    FindViewById<View>(Resource.Id.btnShowRecomendations).Visibility = ViewStates.Visible;
                };
                container.AddView(button);
            }
        }

        /// <summary>
        /// With no emotion picked every emotion of the mood counts. The suggestions open even when
        /// saving fails, since they are read from the pref.
        /// </summary>
        private void ShowRecomendations_Click(object sender, EventArgs e)
        {
            var emotions = Picker.SelectedItems();
            var userId = LocalUser.Get(this).Id;
            // Emotions are joined with commas, for example "calm,joy"; MoodRecomendationsActivity
            // turns the commas back into spaces when it reads this pref.
            var response = new MoodResponse
            {
                Mood = SelectedReaction.Uk,
                Emotions = string.Join(",", emotions),
                UserId = userId,
                SavedAt = DateTime.Now
            };
            PreferencesHelper.SaveValue(this, "recomendations", JsonConvert.SerializeObject(response));
            if (Feedback.Dat.MediaObject != null)
            {
                var feedback = new MeditationFeedback { UserId = userId, MoodId = Feedback.Dat.MoodResponse, MediaId = Feedback.Dat.MediaObject.MediaId, Feedback = SelectedReaction.Id };
                // The media feedback is sent without waiting, and its result is ignored.
                MeditationFeedbackPortal.Put(feedback, () => { }, this, (code, res) => { });
            }

            ShowLoading();
            // The emotions travel in the "sc" extra separated by spaces, for example "calm joy",
            // and Finish removes this screen from the back stack.
            Action open = () => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                Navigation.GoTo(this, typeof(MoodRecomendationsActivity), new Dictionary<string, string> { { "sc", string.Join(' ', emotions) } });
                Finish();
            });
            EmotionPortal.PutEmotion(response, res => open(), this, (code, res) => open());
        }

        private void Leave()
        {
            // Opened straight from the push there is no screen below, so the main menu is started
            // before this one closes.
            if (IsTaskRoot)
                Navigation.GoTo(this, typeof(LandingMenuActivity));
            Finish();
        }
    }
}
