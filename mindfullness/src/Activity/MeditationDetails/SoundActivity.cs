/*
 * Shows one media item in a player and asks for a rating after it plays to its end. OnCreate reads
 * the id and type extras, and LoadMedia finds the matching media type and fetches the model.
 * ShowMedia then builds the player through the overridable CreatePlayer and fills the author,
 * description, views, comments and author's-items sections from separate asynchronous calls. The
 * PlayerIntentReceiver is subscribed only between OnResume and OnPause and is disposed in
 * OnDestroy. Its playback-finished event checks Model, so a finish reported before the model
 * loads, or for other media, is dropped. Subclasses change the player and the tutorial pages.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Header;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Controls.Player;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.AnxilaryObjects;
using mindfullness.src.Helpers.IntentWork;
using mindfullness.src.Objects.Internal;
using mindfullness.src.Permissions;

namespace mindfullness.src.Activity.MeditationDetails
{
    /// <summary>
    /// A meditation or practice (extras "id" and "typeid", strings) in the full player, with its
    /// author, description, views, comments count and the author's other items. When the media
    /// plays to its end the user is asked for a rating once.
    /// </summary>
    [Android.App.Activity(Label = "SoundActivity")]
    public class SoundActivity : DalvetraMenuActivity
    {
        /// <summary>
        /// Preference key whose non-blank value marks the tutorial as already shown; any value
        /// counts, and "1" is what gets written.
        /// </summary>
        const string TutorialShownKey = "MeditationDetailsTutorialShown";

        protected long ItemId { get; set; }
        protected int TypeId { get; set; }
        /// <summary>
        /// Null until ShowMedia accepts a loaded model, and it stays null when the premium check
        /// sends the user to the plans instead.
        /// </summary>
        protected BaseMediaDetailedModel Model { get; set; }
        /// <summary>
        /// Created in ShowMedia, so it is null before loading and for blocked premium media;
        /// subclasses test it to detect that case.
        /// </summary>
        protected PlayerBasic Player { get; set; }
        protected MediaOperations Operations { get; set; }
        /// <summary>
        /// Receives playback events only while subscribed, which is from OnResume to OnPause.
        /// </summary>
        protected PlayerIntentReceiver Receiver { get; set; }

        /// <summary>The pictures the tutorial pages through.</summary>
        protected virtual int[] TutorialImages => new[] { Resource.Drawable.play };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.sound_activity);
            Initialize();

            Operations = new MediaOperations(this);
            // The receiver is created here, before loading starts, so OnResume always has one to
            // subscribe and OnDestroy one to dispose.
            Receiver = new PlayerIntentReceiver(this);
            Receiver.PlayerPlaybackFinished += Receiver_PlayerPlaybackFinished;

            // TryParse leaves 0 for a missing or non-numeric extra, so id 0 or type 0 is looked up
            // instead of failing here.
            long.TryParse(Intent.GetStringExtra("id"), out var id);
            int.TryParse(Intent.GetStringExtra("typeid"), out var typeId);
            ItemId = id;
            TypeId = typeId;
            LoadMedia();

            // The flag is saved before the dialog opens, so the tutorial appears on its own only
            // once; after that it opens only from the player's info button.
            if (string.IsNullOrWhiteSpace(PreferencesHelper.GetValue(this, TutorialShownKey)))
            {
                PreferencesHelper.SaveValue(this, TutorialShownKey, "1");
                ShowTutorial();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Receiver.Subscribe();
        }

        protected override void OnPause()
        {
            base.OnPause();
            Receiver.Unsubscribe();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Receiver.Dispose();
        }

        /// <summary>
        /// Type 1 loads a meditation, 2 a practice; any other type id has nothing to show.
        /// </summary>
        protected async void LoadMedia()
        {
            // The CDN base URL from the config is needed to build the list of media types, which
            // is then matched against TypeId.
            var cdn = (await GetConfig()).CdnUrl;
            var decoration = MediaTypeGenerator.GetExistingMediaTypes(cdn).FirstOrDefault(mt => mt.MediaType == TypeId);
            if (decoration == null)
            {
                // The loading indicator is never shown on this path, so there is nothing to hide.
                ShowErrorMessage(Resources.GetString(Resource.String.cantfindmedia));
                return;
            }
            ShowLoading();
            // A null model from a successful request gets the same can't-find message as a failed
            // request.
            decoration.Get(this, model =>
            {
                HideLoading();
                if (model == null)
                {
                    ShowErrorMessage(Resources.GetString(Resource.String.cantfindmedia));
                    return;
                }
                ShowMedia(model);
            }, ItemId, (code, message) => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                ShowErrorMessage(Resources.GetString(Resource.String.cantfindmedia));
            }));
        }

        /// <summary>
        /// Called once for each shown model; SoundPlusActivity overrides it to return a fuller
        /// player with its button events already attached.
        /// </summary>
        protected virtual PlayerBasic CreatePlayer()
        {
            return new PlayerBasic(this);
        }

        protected virtual void ShowMedia(BaseMediaDetailedModel model)
        {
            // Premium media opens the plans for a user who may not see it, as its locked card does.
            if (((model as Meditation)?.Premium ?? (model as Practice)?.Premium ?? 0) > 0 && !ActivityPicker.ElidgebleForPremium(this))
            {
                // Nothing else on the screen is built after this, and Model and Player stay null,
                // so the rating handler and subclass code that test them do nothing.
                SubscriptionActivityPicker.GetDialog(2, this);
                return;
            }
            // Model is set before the player is built, so the playback-finished handler can match
            // its MediaId from here on.
            Model = model;
            FindViewById<TextHeader>(Resource.Id.include1010).Title = model.Name;
            Player = CreatePlayer();
            // The player is sized in code because it is added to the holder at runtime.
            Player.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            FindViewById<ViewGroup>(Resource.Id.playerHolder).AddView(Player);
            Player.Init(model);
            // The info button reopens the tutorial with this activity's TutorialImages.
            Player.InfoButtonClicked += ShowTutorial;
            Player.FindViewById<AdvImageView>(Resource.Id.MainImage).DownloadImage(model.CdnThumbUrl, ImageMode.Square);

            FindViewById<TextView>(Resource.Id.authorName).Text = model.AuthorFullName;
            FindViewById<TextView>(Resource.Id.mediaDescription).Text = model.Description;
            // Only Meditation and Practice carry aggregated values; for any other model the rating
            // text keeps its layout value until the user rates.
            var aggregated = (model as Meditation)?.AgregatedValues ?? (model as Practice)?.AgregatedValues;
            if (aggregated != null)
                ShowRatingResult(false, aggregated.Rating.ToString());
            // Views, comments count and author's items load independently, and each fills its view
            // when its answer arrives, in any order.
            Operations.GetViews(model.MediaId, views => FindViewById<TextView>(Resource.Id.mediaViews).Text = views);
            Operations.GetCommentsCount(model.MediaId, count =>
                FindViewById<TextView>(Resource.Id.mediaComments).Text = string.Format(Resources.GetString(Resource.String.comments_title), count));
            Operations.GetItemsByAuthor(model.AuthorId, MediaOperations.GetTypeIdByObject(model), model.Id, ActivityPicker.MeditationDetails(this), GetType(), items =>
            {
                // An empty result leaves the title and the scroll menu as the layout has them.
                if (items.Count == 0)
                    return;
                FindViewById<View>(Resource.Id.authorItemsTitle).Visibility = ViewStates.Visible;
                // The adapter depends on the same premium eligibility check that ShowMedia uses
                // for this item.
                FindViewById<HorizontalScrollMenu>(Resource.Id.authorItems).Init(ActivityPicker.ElidgebleForPremium(this) ? new PremiumDetailsCardAdapter(items, this) : new DetailsCardAdapter(items, this));
            });
        }

        /// <summary>
        /// The pages come from TutorialImages, so a subclass gets its own set of pages.
        /// </summary>
        protected void ShowTutorial()
        {
            new MeditationDetailsTutorialDialog(this) { ImageIds = TutorialImages }.Show();
        }

        /// <summary>
        /// Only the end of this screen's media counts, and only a user who has not rated it yet is
        /// asked.
        /// </summary>
        private void Receiver_PlayerPlaybackFinished(long mediaId)
        {
            if (Model == null || mediaId != Model.MediaId)
                return;
            // The server is asked whether the user already reacted; ShowRating is posted to the UI
            // thread because the callback may arrive elsewhere.
            UserPortal.HasReactionbeenSet(Model.MediaId, isSet =>
            {
                if (!isSet)
                    RunOnUiThreadSafe(ShowRating);
            });
        }

        /// <summary>
        /// 1 to 3 stars are posted with the user's comment, 4 and 5 as they are; 5 also offers the
        /// store page.
        /// </summary>
        protected void ShowRating()
        {
            // The user id is read once when the dialog opens and is captured by both posting
            // callbacks.
            var userId = LocalUser.Get(this).Id;
            var dialog = new RatingDialog(this);
            dialog.Create();
            // Both posting paths report through ShowRatingResult, so the rating line shows the
            // average the server returns.
            dialog.LeaveComment = (mark, comment) => Operations.AddreactionWithComments(userId, Model.MediaId, mark, comment, ShowRatingResult);
            dialog.RateUsAction = () =>
            {
                try
                {
                    // A market: URI opens the store listing of this package; Android throws
                    // ActivityNotFoundException when nothing can handle it, which the catch below
                    // passes on.
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + PackageName)));
                }
                catch (Exception e)
                {
                    ErrorHandler.HandleBaseError(e);
                }
            };
            // The callback given to Show posts a mark without a comment.
            dialog.Show(this, mark => Operations.Addreaction(userId, Model.MediaId, mark, ShowRatingResult));
        }

        /// <summary>
        /// Fills the media_rating format with the given average; it is used both for the model's
        /// aggregate on load and for the server's answer after rating, so "4.5" fills it with 4.5.
        /// </summary>
        private void ShowRatingResult(bool failed, string average)
        {
            FindViewById<TextView>(Resource.Id.mediaRating).Text = string.Format(Resources.GetString(Resource.String.media_rating), average);
        }
    }
}
