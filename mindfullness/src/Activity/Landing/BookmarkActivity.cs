/*
 * Builds the layout and the endless list once in OnCreate, then fetches the bookmarks for the
 * stored user each time the screen resumes. Results and errors both come back through
 * RunOnUiThreadSafe; a list is shown as cards, an error as a server-error snackbar.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Header;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using BookMarksPortal = App.Helpers.Portals.v2.BookMarksPortal;

namespace mindfullness.src.Activity.Landing
{
    /// <summary>
    /// The user's bookmarked media as cards; reloaded whenever the screen comes back.
    /// </summary>
    [Android.App.Activity(Label = "BookmarkActivity")]
    public class BookmarkActivity : DalvetraMenuActivity
    {
        /// <summary>
        /// Looked up on every access; the list must be initialised before RefreshData.
        /// </summary>
        protected EndlessList List => FindViewById<EndlessList>(Resource.Id.bookmarksList);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.bookmarks_layout);
            Initialize();
            FindViewById<TextHeader>(Resource.Id.include1010).Title = Resources.GetString(Resource.String.bookmarks_title);
            List.Init(this, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A null answer is treated as an empty list, so the empty label shows instead of a
            // crash.
            BookMarksPortal.GetBookmarks(bookmarks => RunOnUiThreadSafe(() => ShowBookmarks(bookmarks ?? new List<BookmarkedMedia>())),
                this, LocalUser.Get(this).Id, (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this)));
        }

        protected void ShowBookmarks(List<BookmarkedMedia> bookmarks)
        {
            FindViewById<TextView>(Resource.Id.bookmarksEmpty).Visibility = bookmarks.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            var items = MenueItem.FromBookmarkedMedia(bookmarks, this, ActivityPicker.MeditationDetails);
            // Users eligible for premium get the premium card adapter; everyone else gets the
            // plain one.
            var adapter = ActivityPicker.ElidgebleForPremium(this) ? new PremiumDetailsCardAdapter(items, this) : new DetailsCardAdapter(items, this);
            List.RefreshData(adapter, items.Count);
        }
    }
}
