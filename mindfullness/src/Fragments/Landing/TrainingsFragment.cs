/*
 * Lists the trainings from TrainingPortal, newest first, as a single-column endless list of large
 * cards, reusing the shelf layout. Premium-eligible users get the premium card adapter. Both hooks
 * are virtual, so subclasses can change how data is loaded or bound.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Objects;
using App.Helpers.Portals;
using AndroidX.RecyclerView.Widget;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Adapters.CardAdapters.TopicAdapters;
using mindfullness.src.Dialogs;
using mindfullness.src.Exceptions;
using mindfullness.src.Permissions;

namespace mindfullness.src.Fragments.Landing {
    public class TrainingsFragment : BaseFragment
    {
        /// <summary>
        /// It must match the layout that holds shelfList, or the List property will return null.
        /// </summary>
        protected const int LayoutView = Resource.Layout.shelfFlow;
        private EndlessList _list;

        public TrainingsFragment() : base(LayoutView)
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
            // Sorting by Created, descending, happens inside the callback before binding, so
            // SetupTrainings receives the list newest first.
            TrainingPortal.GetList((arg) =>
            {
                Ctx.RunOnUiThreadSafe(() =>
                    {
                        SetupTrainings(arg.OrderByDescending(a => a.Created).ToList());
                    });
            }, Ctx);
        }

        protected virtual void SetupTrainings(List<Training> arg)
        {
            // The picker decides which details screen each card opens, and this fragment's runtime
            // type is passed along with the items.
            var items = MenueItem.FromTrainings(arg, Ctx, ActivityPicker.TrainingDetailsPicker(Ctx), GetType());
            TopicLargeCardAdapter adapter = null;
            if (ActivityPicker.ElidgebleForPremium(Ctx)) {
                adapter = new PremiumTopicLargeBlackFontCardAdapter(items, Ctx);
            } else {
                adapter = new TopicLargeBlackFontCardAdapter(items, Ctx);
            }
            var layoutManager = new GridLayoutManager(Ctx, 1);
            List.SetLayoutManager(layoutManager);
            var offset = new AllInOffsetDecoration((int) Ctx.Resources.GetDimension(Resource.Dimension.headerHeight));
            // The decoration is added only once, however many times the list is rebound.
            if (List.ItemDecorationCount == 0)
                List.AddItemDecoration(offset);
            List.RefreshData(adapter, arg.Count);
        }

        /// <summary>
        /// The list is cached after its first lookup.
        /// </summary>
        protected EndlessList List => _list ?? (_list = RootView.FindViewById<EndlessList>(Resource.Id.shelfList));
    }
}
