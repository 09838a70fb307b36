/*
 * Wraps the meditation and practice portals for one activity. Each call starts an asynchronous
 * portal request and hands the result back through RunOnUiThreadSafe on the stored LogicActivity,
 * so callers may update views inside their callbacks. Some methods chain requests, starting the
 * next request from inside the previous callback. Failed comment and reaction writes show a
 * generic snackbar instead of calling the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using App.Background.Work.Views;
using App.Helpers.Entities;
using App.Helpers.Enums;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Settings;
using Xamarin.Essentials;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Background.Work.Views.Base;

namespace mindfullness.src.Helpers.AnxilaryObjects
{
    public class MediaOperations
    {
        /// <summary>
        /// Passed to every portal call and used to post results back to the UI thread, so the
        /// constructor must set it before any method is used.
        /// </summary>
        LogicActivity Activity { get; set; }
        /// <summary>
        /// A stored TypeId other than 0 wins, and 0 counts as unset so the runtime type decides. A
        /// Practice with TypeId 0 yields MediaTypeEnum.Practice, and an object that is neither type
        /// keeps 0.
        /// </summary>
        public static int GetTypeIdByObject(BaseMediaDetailedModel med)
        {
            var typeId = 0;
            if (med.TypeId == 0)
            {
                if (med is Meditation) typeId = (int)MediaTypeEnum.Meditation;
                if (med is Practice) typeId = (int)MediaTypeEnum.Practice;
            }
            else
            {
                typeId = med.TypeId;
            }
            return typeId;
        }
        public MediaOperations(LogicActivity ba)
        {
            this.Activity = ba;
        }
        /// <summary>
        /// A null ready is ignored.
        /// </summary>
        public void GetCommentsCount(long medidId, Action<long> ready)
        {
            MeditationPortal.GetCommentsCount(arg =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    ready?.Invoke(arg);
                });
            }, Activity, medidId);
        }

        public void GetBookMarks(long medidId, Action<long> ready)
        {
            MeditationPortal.GetBookmarks(arg =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    ready?.Invoke(arg);
                });
            }, Activity, medidId);
        }

        /// <summary>
        /// Prefixes the count with the localized view title, so a count of 12 becomes
        /// "&lt;title&gt;: 12".
        /// </summary>
        public void GetViews(long medidId, Action<string> ready)
        {
            MeditationPortal.GetViews(arg =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    ready?.Invoke($"{Activity.Resources.GetString(Resource.String.nav_view_title)}: {arg}");
                });
            }, Activity, medidId);
        }

        /// <summary>
        /// The practice request starts only inside the meditation callback, so both of the author's
        /// lists are available together.
        /// </summary>
        public void GetItemsByAuthor(long authorId, long typeId, long itemId, Type activity, Type toCompare, Action<List<MenueItem>> ready)
        {
            MeditationPortal.GetListByAuthor(meditations =>
            {
                PracticePortal.GetListByAuthor(practices =>
                {

                    // Removes the item currently shown (itemId) from the list of its own type, so
                    // it is not offered as its own suggestion; only the first entry with that id
                    // is removed.
                    if (typeId == (long)MediaTypeEnum.Meditation)
                    {
                        var itemToRemove = meditations.Where(a => a.Id == itemId).FirstOrDefault();
                        if (itemToRemove != null)
                        {
                            meditations.Remove(itemToRemove);
                        }
                    }

                    if (typeId == (long)MediaTypeEnum.Practice)
                    {
                        var itemToRemove = practices.Where(a => a.Id == itemId).FirstOrDefault();
                        if (itemToRemove != null)
                        {
                            practices.Remove(itemToRemove);
                        }
                    }

                    // Inactive items are filtered out, and meditations come before practices in
                    // the combined list.
                    var mItems = MenueItem.FromMeditationWithDetails(meditations.Where(i => i.Active).ToList(), Activity, activity, toCompare);
                    mItems.AddRange(MenueItem.FromPracticesWithDetails(practices.Where(i => i.Active).ToList(), Activity, activity, toCompare));

                    Activity.RunOnUiThreadSafe(() =>
                    {
                        ready?.Invoke(mItems);
                    });

                }, Activity, authorId);
            }, Activity, authorId);
        }

        /// <summary>
        /// Adds the comment, then re-reads the count, then the comment list (with 0 as the last
        /// argument), and calls result only after all three requests answer.
        /// </summary>
        public void SaveMeditationComment(string text, long userId, long mediaId, Action<long, List<MeditationComments>> result)
        {
            var meditationComments = new MeditationComments { Text = text, UserId = userId, MediaId = mediaId };
            MeditationPortal.AddComment(arg =>
            {
                MeditationPortal.GetCommentsCount(c =>
                {
                    MeditationPortal.GetCommentsList(arg1 =>
                    {
                        Activity.RunOnUiThreadSafe(() =>
                        {
                            result?.Invoke(c, arg1);
                        });
                    }, Activity, mediaId, 0);
                }, Activity, mediaId);
            }, Activity, meditationComments, (httpStatus, arg) =>
            {
                // When the add fails, the user sees a generic error and result is not called.
                Activity.RunOnUiThreadSafe(() =>
                {
                    SnackBarMessages.ShowGenericError(Activity);
                });
            });
        }

        /// <summary>
        /// Parses the server's answer with the invariant culture and rounds it to one decimal, so
        /// "4.26" becomes 4.3, but ToString uses the current culture and may print "4,3". The first
        /// argument passed to ready is always false.
        /// </summary>
        public void Addreaction(long userId, long mediaId, int reactionId, Action<bool, string> ready)
        {
            MeditationPortal.AddRating(res =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    ready.Invoke(false, Math.Round(double.Parse(res, CultureInfo.InvariantCulture), 1).ToString());
                });
            }, Activity, new MeditationReaction()
            {
                MediaId = mediaId,
                UserId = userId,
                ReactionId = reactionId
            }, (httpStatus, res) =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    SnackBarMessages.ShowGenericError(Activity);
                });
            });
        }

        /// <summary>
        /// Same flow as Addreaction, except the reaction carries a comment wrapped in
        /// ReactionComment.
        /// </summary>
        public void AddreactionWithComments(long userId, long mediaId, int reactionId, string comments, Action<bool, string> ready)
        {
            MeditationPortal.AddReactionWithComments((res) =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    ready.Invoke(false, Math.Round(double.Parse(res, CultureInfo.InvariantCulture), 1).ToString());
                });
            }, Activity, new MeditationReactionExtended()
            {
                MediaId = mediaId,
                UserId = userId,
                ReactionId = reactionId,
                Comment = new ReactionComment { comment = comments }
            }, (httpStatus, res) =>
            {
                Activity.RunOnUiThreadSafe(() =>
                {
                    SnackBarMessages.ShowGenericError(Activity);
                });
            });
        }
    }

    /// <summary>
    /// Plain data holder for a background image, its night-theme flag and the time it was assigned.
    /// </summary>
    public class ActiveBackground
    {
        public ActiveBackground()
        {
        }
        public string Image { get; set; }

        public bool IsNightTheme { get; set; }

        public DateTime AssignedTime { get; set; }

    }
}
