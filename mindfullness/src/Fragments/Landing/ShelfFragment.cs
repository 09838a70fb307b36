/*
 * Shows a single-column, endless list of topics fetched from TopicPortal once the view is created.
 * Each topic card opens TopicDetailsActivity, and the data is bound on the UI thread.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Portals;
using AndroidX.RecyclerView.Widget;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Adapters.CardAdapters.TopicAdapters;
using mindfullness.src.Dialogs;
using mindfullness.src.Exceptions;
using mindfullness.src.Objects.Internal;
using mindfullness.src.Permissions;

namespace mindfullness.src.Fragments.Landing
{
    public class ShelfFragment : BaseFragment
    {
        protected const int LayoutView = Resource.Layout.shelfFlow;
        private EndlessList _list;

        public ShelfFragment() : base(LayoutView)
        {
            LayoutResource = LayoutView;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            SetupList();
            return RootView;
        }

        protected virtual void SetupList()
        {
            // Only a success callback is given, so nothing here reacts to a failed request.
            TopicPortal.GetList(a =>
            {
                Ctx.RunOnUiThreadSafe(() => { SetupTopics(a); });
            }, Ctx);
        }

        protected virtual void SetupTopics(List<SearchResult> arg)
        {
            // Every topic item gets TopicDetailsActivity as its destination screen.
            var adapter = new TopicLargeCardAdapter(MenueItem.FromSearchResults(arg, Ctx, typeof(mindfullness.src.Activity.Topic.TopicDetailsActivity)), Ctx);
            var layoutManager = new GridLayoutManager(Ctx, 1);
            List.SetLayoutManager(layoutManager);
            var offset = new AllInOffsetDecoration((int) Ctx.Resources.GetDimension(Resource.Dimension.headerHeight));
            // The offset decoration is added only if none exists, so calling SetupTopics again
            // does not stack offsets.
            if (List.ItemDecorationCount == 0)
                List.AddItemDecoration(offset);
            // The adapter is handed to the list together with the item count.
            List.RefreshData(adapter, arg.Count);
        }

        /// <summary>
        /// The list is looked up once by id and cached in _list.
        /// </summary>
        protected EndlessList List => _list ?? (_list = RootView.FindViewById<EndlessList>(Resource.Id.shelfList));
    }
}
