/*
 * Extends the standard media screen with a player that has bookmark, comments, share and download
 * buttons, and reflects the bookmark and download state. CreatePlayer wires the button handlers.
 * After the base has built the screen, ShowMedia asks the server whether the media is bookmarked
 * and already kept offline, and sets the button images to match. Downloading writes an encrypted
 * copy through the shared download queue and then registers it in the user's offline list; the
 * confirmation dialog is told the outcome either way. The Facebook callback records a share when
 * sharing succeeds.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Background.Work.Helpers;
using App.Helpers.Helper;
using App.Helpers.Helper.Crypto;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Worker.DownloadQueue;
using mindfullness.src.Controls.Player;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.AnxilaryObjects;
using Xamarin.Facebook;

namespace mindfullness.src.Activity.MeditationDetails
{
    /// <summary>
    /// The meditation screen of Plus users: the player adds bookmark, comments, share and the
    /// download for offline use.
    /// </summary>
    [Android.App.Activity(Label = "SoundPlusActivity")]
    public class SoundPlusActivity : SoundActivity, IFacebookCallback
    {
        /// <summary>
        /// One tutorial page for each player button, starting with play.
        /// </summary>
        protected override int[] TutorialImages => new[]
        {
            Resource.Drawable.play, Resource.Drawable.icon_likes_bookmarks, Resource.Drawable.ic_comments, Resource.Drawable.ic_share, Resource.Drawable.ic_download
        };

        /// <summary>
        /// Null whenever Player is null; the handlers below fire only from a player that ShowMedia
        /// built.
        /// </summary>
        protected PlayerFull FullPlayer => Player as PlayerFull;

        protected override PlayerBasic CreatePlayer()
        {
            // The handlers are attached at creation, so they are wired before base.ShowMedia calls
            // Init.
            var player = new PlayerFull(this);
            player.BookmarksButtonClicked += Player_BookmarksButtonClicked;
            player.CommentsByttonClicked += Player_CommentsByttonClicked;
            player.ShareButtonClicked += Player_ShareButtonClicked;
            player.DownloadButtonClicked += Player_DownloadButtonClicked;
            return player;
        }

        protected override void ShowMedia(BaseMediaDetailedModel model)
        {
            base.ShowMedia(model);
            if (Player == null)
                return; // premium media that this user may not play: the plans are shown instead
            // Errors are ignored, so the bookmark image stays as Init set it.
            App.Helpers.Portals.v2.BookMarksPortal.IsMediaBookmarked(isBookmarked =>
                RunOnUiThreadSafe(() => FullPlayer.CalibrateBookmarkImage(isBookmarked)), this, model.MediaId, (code, res) => { });
            // The user's offline list is matched by MediaId; only a match turns the download
            // button into a check mark.
            OfflineMediaPortal.GetList(list =>
            {
                if (list.Any(o => o.MediaId == model.MediaId))
                    RunOnUiThreadSafe(() => FullPlayer.ChangeDownloadButtonImage(Resource.Drawable.check));
            }, this, LocalUser.Get(this).Id);
        }

        private void Player_BookmarksButtonClicked()
        {
            var bookmark = new Bookmarks { MediaId = Model.MediaId, UserId = LocalUser.Get(this).Id };
            // This handler only adds a bookmark, and the image is turned on only after the server
            // accepts it.
            App.Helpers.Portals.v2.BookMarksPortal.AddBookMark(res => RunOnUiThreadSafe(() => FullPlayer.CalibrateBookmarkImage(true)), this, bookmark,
                (code, res) => RunOnUiThreadSafe(() => SnackBarMessages.ShowGenericError(this)));
        }

        private void Player_CommentsByttonClicked()
        {
            new CommentsDialog(this).ShowInExecutionContext(Model.MediaId, this);
        }

        private void Player_ShareButtonClicked()
        {
            // Sharing uses the model's Id and its derived type id, while bookmarks and comments
            // use MediaId.
            ShareButtonHelper.Click(this, this, Model.Id, MediaOperations.GetTypeIdByObject(Model));
        }

        private void Player_DownloadButtonClicked()
        {
            var dialog = new AddMeditationOfflineDialog(this) { Activity = this };
            // The dialog calls this when the user confirms. SaveOffline only queues work, so a
            // completed task is returned at once and the outcome arrives later through
            // OfflineDone.
            dialog.MarkMediationOffline = () =>
            {
                SaveOffline(dialog);
                return Task.CompletedTask;
            };
            dialog.Show();
        }

        /// <summary>
        /// The copy is kept encrypted where the player looks for its cache, under the key of this
        /// user and path; a copy already cached is only registered with the server.
        /// </summary>
        protected void SaveOffline(AddMeditationOfflineDialog dialog)
        {
            var user = LocalUser.Get(this);
            var file = FilePathsCollection.MeditationCacheFolder(Model.CdnMediaUrl, user.Id);
            if (File.Exists(file))
            {
                RegisterOffline(dialog, user.Id);
                return;
            }
            // The queue writes to the same cache path the check above uses, with a key that
            // Generator derives from the user, the path and the size. Registration runs only after
            // a finished download; a failed one only reports offline_failed.
            DownloadQueue.Instance.AddToQueue(new EncryptedFileDownloadTarget
            {
                TargetUrl = Model.CdnMediaUrl,
                OutputFile = file,
                Activity = this,
                Generator = size => AesCryptoStreamHandler.GenerateKey(user, file, size),
                PostDownloadAction = path =>
                {
                    RegisterOffline(dialog, user.Id);
                    return Task.CompletedTask;
                },
                ProcessFailed = () => OfflineDone(dialog, Resource.String.offline_failed)
            });
        }

        private void RegisterOffline(AddMeditationOfflineDialog dialog, long userId)
        {
            // Success updates the dialog and also swaps the download button to the check mark; a
            // failed save only updates the dialog.
            OfflineMediaPortal.Save(id =>
            {
                OfflineDone(dialog, Resource.String.offline_saved);
                RunOnUiThreadSafe(() => FullPlayer.ChangeDownloadButtonImage(Resource.Drawable.check));
            }, new OfflineMedia { MediaId = Model.MediaId, UserId = userId }, this, (code, res) => OfflineDone(dialog, Resource.String.offline_failed));
        }

        private void OfflineDone(AddMeditationOfflineDialog dialog, int message)
        {
            // Posted to the UI thread because it is reached from portal and download-queue
            // callbacks.
            RunOnUiThreadSafe(() =>
            {
                dialog.SetUserMessage(message);
                dialog.SetDialogReady();
            });
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The share is recorded for this media and user, and the server's answer is ignored.
            MediaPortal.AddShare(res => { }, this, new MeditationShares { MediaId = Model.MediaId, UserId = LocalUser.Get(this).Id });
        }

        public void OnCancel()
        {
        }

        public void OnError(FacebookException error)
        {
            // A Facebook error goes to the general error handler; a cancel does nothing.
            ErrorHandler.HandleBaseError(error);
        }
    }
}
