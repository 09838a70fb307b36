/*
 * Shows the offline list in an endless list, first from the preferences cache and then refreshed
 * from the server. LoadList fetches the stored copies and requests each item's details in
 * parallel. Once every request has answered, it passes the ordered list to Loaded, which rewrites
 * the cache and redraws. Delete reads the cache and asks for confirmation; after the server
 * removes the entry, it deletes the local file and saves the shorter list through the same Loaded
 * path. The header's button reloads the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Helper;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Header;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Permissions;
using Newtonsoft.Json;
using MeditationPortal = App.Helpers.Portals.v2.MeditationPortal;

namespace mindfullness.src.Activity.Offilne
{
    /// <summary>
    /// The media the user keeps for offline listening. The list comes from the server with each
    /// item's details and is kept in the preferences, so it shows without a network too. A tap on
    /// a card plays it (the service takes the downloaded copy); its trash button, after a
    /// confirmation, removes it on the server and deletes the copy. Users without Plus see the
    /// not-available header, whose button offers the plan.
    /// </summary>
    [Android.App.Activity(Label = "OfflineListActivity")]
    public class OfflineListActivity : DalvetraBaseActivity
    {
        /// <summary>
        /// Preference key holding the shown list as a JSON array of Meditation.
        /// </summary>
        public const string OfflineListKey = "OfflineMediaList";

        protected EndlessList List => FindViewById<EndlessList>(Resource.Id.offlineList);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.offline_list);
            Initialize();
            // Plus eligibility decides which of the two headers is visible.
            var available = ActivityPicker.ElidgebleForPlus(this);
            var header = FindViewById<OfflineModeHeader>(Resource.Id.offlineHeader);
            var notAvailable = FindViewById<OfflineModeNotAvailableHeader>(Resource.Id.offlineNotAvailableHeader);
            header.Visibility = available ? ViewStates.Visible : ViewStates.Gone;
            notAvailable.Visibility = available ? ViewStates.Gone : ViewStates.Visible;
            notAvailable.ClickAction = () => SubscriptionActivityPicker.GetDialog(1, this);
            header.ClickAction = LoadList;
            List.Init(this, true);
            // Users without Plus get no list content and no server request.
            if (!available)
                return;
            // The cached list shows first, before or without a network. A missing pref becomes "",
            // which Json.NET turns into null, hence the empty-list fallback.
            ShowList(JsonConvert.DeserializeObject<List<Meditation>>(PreferencesHelper.GetValue(this, OfflineListKey) ?? "") ?? new List<Meditation>());
            LoadList();
        }

        /// <summary>
        /// Without a network the kept list stays.
        /// </summary>
        protected void LoadList()
        {
            if (!ValidateInternetConnection())
                return;
            OfflineMediaPortal.GetList(copies =>
            {
                var media = new List<Meditation>();
                // Counts the detail requests still open. Each answer decrements it under the lock,
                // so only the one that reaches 0 calls Done.
                var left = copies?.Count ?? 0;
                // The details come in any order; the list keeps the order of the stored copies.
                void Done() => Loaded(media.OrderBy(m => copies.FindIndex(c => c.MediaId == m.MediaId)).ToList());
                // With no copies no request starts, so the empty list is saved and shown here.
                if (left == 0)
                    Loaded(media);
                foreach (var copy in copies ?? new List<OfflineMedia>())
                    MeditationPortal.Details(meditation =>
                    {
                        lock (media)
                        {
                            // A null detail or a failed request leaves the item out, but the count
                            // still drops; 3 copies with one failure give a list of 2 in stored
                            // order.
                            if (meditation != null)
                                media.Add(meditation);
                            if (--left == 0)
                                Done();
                        }
                    }, this, copy.MediaId, (code, message) =>
                    {
                        lock (media)
                            if (--left == 0)
                                Done();
                    });
            }, this, LocalUser.Get(this).Id);
        }

        private void Loaded(List<Meditation> media)
        {
            // Saving here keeps the cache, which Delete reads, in step with what is shown.
            PreferencesHelper.SaveValue(this, OfflineListKey, JsonConvert.SerializeObject(media));
            RunOnUiThreadSafe(() => ShowList(media));
        }

        protected void ShowList(List<Meditation> media)
        {
            // The empty-state text appears only for a list of zero items.
            FindViewById<TextView>(Resource.Id.offlineEmpty).Visibility = media.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            var items = MenueItem.FromBaseMediaObject(media, this, Delete);
            foreach (var item in items)
                item.ActionMethod = (id, typeId) => PlayerFacade.Play(media.First(m => m.Id == id), this, null);
            List.RefreshData(new DeletableCardAdapter(items, this), items.Count);
        }

        protected void Delete(MenueItem item)
        {
            // Deletion works from the cached list, not from the adapter; an item missing from the
            // cache makes the tap do nothing.
            var media = JsonConvert.DeserializeObject<List<Meditation>>(PreferencesHelper.GetValue(this, OfflineListKey) ?? "") ?? new List<Meditation>();
            var meditation = media.FirstOrDefault(m => m.Id == item.Id);
            if (meditation == null)
                return;
            var dialog = new ConfirmDeleteDialog(this);
            dialog.Create();
            // On success the dialog is dismissed and the local copy at the download's cache path
            // is deleted if present; the list is then shortened, saved and redrawn. On failure the
            // dialog stays open and a server error is shown.
            dialog.Show(this, 0, () => OfflineMediaPortal.Delete(deleted => RunOnUiThreadSafe(() =>
            {
                dialog.Dismiss();
                var copy = FilePathsCollection.MeditationCacheFolder(meditation.CdnMediaUrl, LocalUser.Get(this).Id);
                if (File.Exists(copy))
                    File.Delete(copy);
                media.RemoveAll(m => m.Id == meditation.Id);
                Loaded(media);
            }), new OfflineMedia { MediaId = meditation.MediaId, UserId = LocalUser.Get(this).Id }, this,
                (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this))));
            // The title's text is used as a format string after Create and Show, with the name in
            // guillemets; a {0} placeholder becomes «Morning calm».
            var title = dialog.FindViewById<TextView>(Resource.Id.obj_title);
            title.Text = string.Format(title.Text, "«" + meditation.Name + "»");
        }
    }
}
