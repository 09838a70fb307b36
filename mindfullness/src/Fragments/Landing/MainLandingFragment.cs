/*
 * Builds the main landing screen: it inflates the layout, then starts several independent server
 * loads whose callbacks fill parts of the screen. These parts are tile pins, trending media, user
 * statistics, courses, promo pages and saved mood recommendations. The loads for tiles, trending,
 * stats and courses only start after the token renewal callback fires, and each result is posted
 * back through Ctx.RunOnUiThreadSafe before it touches views. Pull-to-refresh re-runs the same
 * InitScreen path, so every setup step is written to be repeatable: adapters are replaced,
 * decorations are added once and scroll listeners are cleared before being re-added. The
 * horizontal menus and the promo pager switch the shared SwipeRefreshLayout off while they scroll
 * and back on when idle, so that a horizontal drag does not start a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Helpers.Objects;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Entities;
using App.Helpers.Helper;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Portals.v2;
using App.Helpers.Portals.v4;
using App.Helpers.Worker;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Xamarin.Essentials;
using UtilitiesPortal = App.Helpers.Portals.v4.UtilitiesPortal;
using Android.OS;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager2.Widget;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Adapters;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Adapters.CardAdapters.TopicAdapters;
using mindfullness.src.Adapters.PinAdapters;
using mindfullness.src.Controls;
using mindfullness.src.Dialogs;
using mindfullness.src.Exceptions;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using mindfullness.src.Permissions;

namespace mindfullness.src.Fragments.Landing
{
    public class MainLandingFragment : BaseFragment
    {

        /// <summary>
        /// Attached to each horizontal menu so that dragging it switches pull-to-refresh off;
        /// states other than idle and dragging, such as settling, leave the current Enabled value
        /// unchanged.
        /// </summary>
        public class ScrollListener : RecyclerView.OnScrollListener
        {
            private SwipeRefreshLayout PullToRefresh { get; set; }

            public ScrollListener(SwipeRefreshLayout pullToRefresh)
            {
                PullToRefresh = pullToRefresh;
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                switch (newState)
                {
                    case RecyclerView.ScrollStateIdle:
                        PullToRefresh.Enabled = true;
                        break;
                    case RecyclerView.ScrollStateDragging:
                        PullToRefresh.Enabled = false;
                        break;
                }
            }
        }

        private SwipeRefreshLayout _sLayout;

        protected const int LayoutView = Resource.Layout.mainLanding;

        public MainLandingFragment() : base(LayoutView)
        {
            LayoutResource = LayoutView;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call must run first because every later step looks views up in RootView,
            // which the base inflation provides.
            base.OnCreateView(inflater, container, savedInstanceState);
            InitPullToRefresh();
            InitScreen();
            // Runs synchronously here, before the asynchronous loads that InitScreen has only
            // started.
            ContextPropertiesHelper.PopulateSubscriptionInfo(Ctx, null);
            
            ProcessPromoContent();
            PrepareRecomendations();
            AdjustIconsTint();
            return RootView;
        }

        //PullToRefesh
        protected void InitPullToRefresh()
        {
            SwipeRefreshLayout pullToRefresh = RootView.FindViewById<SwipeRefreshLayout>(Resource.Id.pullToRefresh);

            if (pullToRefresh != null)
            {
                // Removing the handler before adding it keeps exactly one subscription if this
                // method runs more than once on the same view.
                pullToRefresh.Refresh -= PullToRefresh_Refresh;
                pullToRefresh.Refresh += PullToRefresh_Refresh;
            }
        }

        /// <summary>
        /// Exceptions are caught here because this is an async void event handler. Without the
        /// catch, a failure in setup or config loading would not reach any caller.
        /// </summary>
        private async void PullToRefresh_Refresh(object sender, EventArgs e)
        {
            try
            {
                // The config is awaited before the screen is rebuilt, so the data loads that
                // follow run after it has been fetched.
                Ctx.EnsureSetup();
                await Ctx.GetConfig();
                InitScreen();
            }
            catch (Exception exception)
            {
                Ctx.HandleBaseError(exception);
            }
        }

        protected void InitScreen()
        {
            // Both stats containers start hidden on every load and refresh; GetmeditationStats
            // shows them again only when it receives non-null stats.
            RootView.FindViewById<LinearLayout>(Resource.Id.userStatsMainContainer).Visibility = ViewStates.Gone;
            RootView.FindViewById<LinearLayout>(Resource.Id.userStatsContainer).Visibility = ViewStates.Gone;
            SetProperBackgroundForTextFields(RootView, true, new int[]
            {
                Resource.Id.relato1,
                Resource.Id.trainingCheckContainer,
                Resource.Id.relato,
                Resource.Id.emoji_status_container});
            // The four loads start together once the token is renewed, and their callbacks can
            // finish in any order, so each one updates only its own views.
            RenewToken(() =>
            {
                GetTileImages();
                GetTrending();
                GetmeditationStats();
                GetCources();
            });

        }

        protected void RenewToken(Action toContinue)
        {
            // The value passed to the callback is handed to AzureHelper before continuing, so any
            // follow-up load that needs the renewed SAS token runs after it is set. A null
            // continuation is skipped.
            App.Helpers.Portals.UtilitiesPortal.RenewToken(a =>
            {
                AzureHelper.Instance.RenewSASToken(a);
                toContinue?.Invoke();
            }, Ctx);
        }

        protected void GetTileImages()
        {
            // Each tuple maps to one pin. Item1 is the position, Item2 is both the visible text
            // and the search phrase, and Item3 is the image URL.
            UtilitiesPortal.GetTileImages(res =>
            {
                var items = new List<QuiltedViewMenuItem>();
                foreach (var ti in res)
                {
                    items.Add(new QuiltedViewMenuItem()
                    {
                        ImageUrl = ti.Item3,
                        Position = ti.Item1,
                        SearchTag = ti.Item2,
                        Text = ti.Item2,
                        Click = new Action<string>((str) =>
                        {
                            // If ActivityPicker throws InvalidTokenException, t stays null. A
                            // dialog then handles the error and logs out, and the null check below
                            // skips navigation. Other exception types are not caught here.
                            Type t = null;
                            try
                            {
                                t = ActivityPicker.SearchPicker(Ctx);
                            }
                            catch (InvalidTokenException itex)
                            {
                                Ctx.RunOnUiThreadSafe(() =>
                                {
                                    GeneralDialog.ShowFinalActionableMessage(() =>
                                    {
                                        Ctx.HandleBaseError(itex);
                                        Ctx.LogOut();
                                    }, Ctx);
                                });
                            }
                            Dictionary<string,string> param = new Dictionary<string, string>();
                            param.Add("searchPhrase", str);
                            if (t != null)
                            {
                                Navigation.GoTo(Ctx, t, param);
                            }
                        }
                    )});
                }
                Ctx.RunOnUiThreadSafe(() =>
                {
                    var MeditationPins = RootView.FindViewById<RecyclerView>(Resource.Id.pinners);
                    var adapter = new PinTypeAdapter(items, Ctx);
                    // The pins are laid out three per row.
                    MeditationPins.SetLayoutManager(new GridLayoutManager(Ctx, 3));
                    // This runs on every load and refresh; the pin decorator is added only once.
                    if (MeditationPins.ItemDecorationCount == 0)
                        MeditationPins.AddItemDecoration(new PinOffsetDecorator((int)Ctx.Resources.GetDimension(App.Background.Work.Resource.Dimension.smallPadding)));
                    MeditationPins.SetAdapter(adapter);
                 });
                
            }, Ctx);
        }
        
        protected void GetTrending()
        {
            // The second callback handles a failed request. It only stops the refresh spinner and
            // leaves the trending menu as it was.
            App.Helpers.Portals.v2.MediaPortal.GetTrending(async (med) =>
            {
                await Ctx.RunOnUiThreadSafe(async () =>
                    {
                        if (med != null && med.Count > 0)
                        {
                            // The config is needed for its CdnUrl. Only the first media type that
                            // the generator returns supplies the view selector for the cards.
                            var config = await Ctx.GetConfig();
                            var trendingItems = MenueItem.FromSearchResults(med, Ctx, MediaTypeGenerator.GetExistingMediaTypes(config.CdnUrl)[0].GetPresentingViewByTypeId);
                            var trendingMenue = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.trendingMenu);
                            if (trendingMenue != null)
                            {
                                // Premium-eligible users get the premium card adapter; everyone
                                // else gets the standard LargeCardAdapter over the same items.
                                if (ActivityPicker.ElidgebleForPremium(Ctx)) {
                                    trendingMenue.Init(new PremiumLargeCardAdapter(trendingItems, Ctx));
                                } else {
                                    trendingMenue.Init(new LargeCardAdapter(trendingItems, Ctx));
                                }
                                var offset = new AllInOffsetDecoration((int) Ctx.Resources.GetDimension(Resource.Dimension.headerHeight));
                                // The decoration is added only while none is present, so repeated
                                // refreshes do not stack offsets.
                                if (trendingMenue.ItemDecorationCount == 0)
                                    trendingMenue.AddItemDecoration(offset);
                                // Stopping the spinner and re-binding scroll listeners happen only
                                // when data arrived and the menu was found.
                                SwipeRefresh.Refreshing = false;
                                FixScrollingConflicts();
                            }
                            else
                            {
                                SnackBarMessages.ShowGenericError(Ctx);
                            }
                        }
                        else
                        {
                            // An empty or null result hides the menu. Any exception is reported
                            // with a flag saying whether the view lookup returned null.
                            HorizontalScrollMenu trendingMenue = null;
                            try
                            {
                                trendingMenue =
                                    RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.trendingMenu);
                                trendingMenue.Visibility = ViewStates.Gone;
                            }
                            catch (Exception e)
                            {
                                var ex = new DataMessageException("MeditationPortal.GetTrending Med == null or empty", e);
                                ex.AddData("trendingMenue == null", (trendingMenue == null).ToString());
                                Ctx.HandleBaseError(ex);
                            }
                        }
                    });
            }, Ctx, (status, str) =>
            {
                Ctx.RunOnUiThreadSafe(() =>
                {
                    HideSwipeRefresh();
                });
            });
        }

        protected void GetmeditationStats()
        {
            // Stats are requested for the locally stored user's Id. The error callback only stops
            // the refresh spinner.
            StatsPortal.Details(stats =>
            {
                if (stats != null)
                {
                    Ctx.RunOnUiThreadSafe(() =>
                    {
                        // Each stat line has its own try block, so a failure in one line does not
                        // stop the other two from being filled.
                        try
                        {
                            RootView.FindViewById<LinearLayout>(Resource.Id.userStatsMainContainer)
                                .Visibility = ViewStates.Visible;
                            RootView.FindViewById<LinearLayout>(Resource.Id.userStatsContainer).Visibility =
                                ViewStates.Visible;
                                
                            // The plural helper picks one of three label resources from the count,
                            // and the result fills the second placeholder of the coursesStats
                            // format.
                            var coursateTitle = string.Format(
                                Ctx.Resources.GetString(Resource.String.coursesStats), 
                                stats.TotalMeditation, 
                                Ctx.Resources.GetString(StringHelper.GetCorrectCyryllicPluralCase(stats.TotalMeditation, Resource.String.coursesStatLabel2t, Resource.String.coursesStatLabel, Resource.String.coursesStatLabel1t)));
                            GetTextFieldAndAssignText(Resource.Id.coursesTotal, coursateTitle);
                        }
                        catch (Exception e)
                        {
                            var response = e.Message;
                        }

                        try
                        {
                            var durationTitle = string.Format(
                                Ctx.Resources.GetString(Resource.String.duationStats),
                                PrepareTimingString(stats.TotalSeconds)
                                );
                            GetTextFieldAndAssignText(Resource.Id.duration, durationTitle);
                        }
                        catch (Exception e)
                        {
                            var response = e.Message;
                        }

                        try
                        {
                            var streaktitle = "";
                            // A streak of 10 or less is shown as the exact number. For example, 7
                            // fills the streakStats10 format with "7". Larger values are passed
                            // through MathHelper.RoundToNextDec and use the streakStats format.
                            if (stats.RowNum <= 10) {
                                streaktitle = string.Format(Ctx.Resources.GetString(Resource.String.streakStats10), stats.RowNum.ToString());
                            } else {
                                streaktitle = string.Format(Ctx.Resources.GetString(Resource.String.streakStats), MathHelper.RoundToNextDec(stats.RowNum));
                            }
                            GetTextFieldAndAssignText(Resource.Id.streak, streaktitle);
                        }
                        catch (Exception e)
                        {
                            var response = e.Message;
                        }

                    });
                }
                else
                {
                    Ctx.RunOnUiThreadSafe(() =>
                    {
                        // With no stats, the containers stay hidden from InitScreen, and only the
                        // courses field gets a random prompt text.
                        GetTextFieldAndAssignText(Resource.Id.coursesTotal, SelectRandomString());
                    });
                }
            }, Ctx, LocalUser.Get(Ctx).Id, (status, str) =>
            {
                Ctx.RunOnUiThreadSafe(() =>
                {
                    HideSwipeRefresh();
                });
            });
        }
        
        
        protected void GetCources() {
            // Unlike the trending and stats loads, this call passes no error callback, so a failed
            // request does not stop the refresh spinner here.
            TrainingPortal.GetList(list => {
                Ctx.RunOnUiThreadSafe(() => {
                    var sm = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.cources);
                    if (list != null && list.Count > 0) {
                        if (sm != null) {
                            // Trainings are sorted newest first by Created before becoming menu
                            // items. The picker supplies the details screen, and this fragment's
                            // type is passed along with them.
                            var items = MenueItem.FromTrainings(list.OrderByDescending(l => l.Created).ToList(), Ctx, ActivityPicker.TrainingDetailsPicker(Ctx), this.GetType());
                            LargeDetailsCardAdapter adapter = null;
                            if (ActivityPicker.ElidgebleForPremium(Ctx)) {
                                adapter = new PremiumBlackTitleSquareCardAdapters(items, Ctx);
                            } else {
                                adapter = new BlackTitleSquareCardAdapters(items, Ctx);
                            }
                            var offset = new AllInOffsetDecoration((int) Ctx.Resources.GetDimension(Resource.Dimension.headerHeight));
                            sm.Init(adapter);
                            if (sm.ItemDecorationCount == 0)
                                sm.AddItemDecoration(offset);
                            SwipeRefresh.Refreshing = false;
                            // The training container stays hidden until a non-empty list is shown,
                            // unless earlier state has already made it visible.
                            RootView.FindViewById<RelativeLayout>(Resource.Id.trainingCheckContainer).Visibility = ViewStates.Visible;
                            FixScrollingConflicts();
                        } else {
                            SnackBarMessages.ShowGenericError(Ctx);
                        }
                    } else {
                        try {
                            // If the list is empty or null, the courses menu is hidden. An
                            // exception here is reported with a flag saying whether the lookup
                            // returned null.
                            sm.Visibility = ViewStates.Gone;
                        } catch (Exception e) {
                            var ex = new DataMessageException("MeditationPortal.GetTrending Med == null or empty", e);
                            ex.AddData("trendingMenue == null", (sm == null).ToString());
                            Ctx.HandleBaseError(ex);
                        }
                    }
                });
            }, Ctx);
        }

        protected void ProcessPromoContent() {
            var pager = RootView.FindViewById<ViewPager2>(App.Background.Work.Resource.Id.feature);
            var container = RootView.FindViewById<RoundedRelativeLayout>(App.Background.Work.Resource.Id.featureContainer);
            // A new handler is created on each call, so the unsubscribe before the subscribe has
            // nothing to remove on this fresh instance.
            var pch = new PromoContentHandler();
            
            pch.ScrollStateChengeEvent -= Pch_ScrollStateChengeEvent;
            pch.ScrollStateChengeEvent += Pch_ScrollStateChengeEvent;
            // The cast applies to the dimension before doubling. For example, a 16.5 px padding
            // becomes 16, and then 32. The promo width is the window width minus this value.
            var paddingDouble = (int) Ctx.Resources.GetDimension(Resource.Dimension.smallPadding) * 2;
            var dotIndicator = RootView.FindViewById<PageControl>(Resource.Id.pager_indicator);
            pch.GetPromoContentFromServer(Ctx, pager, container, dotIndicator, UiStyles.Instance.GetWindowWidth - paddingDouble);
        }
        
        protected void PrepareRecomendations() {
            // Saved recommendations are a JSON MoodResponse. They are used only if saved less than
            // four hours ago; older entries are deleted from preferences.
            var savedRecommendations = PreferencesHelper.GetValue(Ctx, "recomendations");
            if (!string.IsNullOrWhiteSpace(savedRecommendations)) {
                var allInfo = JsonConvert.DeserializeObject<MoodResponse>(savedRecommendations);
                if (allInfo != null) {
                    if (DateTime.Now - allInfo.SavedAt < TimeSpan.FromHours(4)) {
                        var emojiStatusMenu = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.emoji_status_menu);
                        // Emotions are stored comma-separated and searched space-separated. For
                        // example, "calm,tired" becomes "calm tired". The container is made
                        // visible only from the search callback.
                        mindfullness.src.Activity.Search.SearchAndPopulate.Search(allInfo.Emotions.Replace(",", " "), Ctx, emojiStatusMenu,
                            () => { RootView.FindViewById<RoundedRelativeLayout>(Resource.Id.emoji_status_container).Visibility = ViewStates.Visible; });
                    } else {
                        PreferencesHelper.RemoveValue(Ctx, "recomendations");
                    }
                }
            }
        }

        protected void AdjustIconsTint() {
            var iconsToTintList = new List<int>();
            iconsToTintList.Add(Resource.Id.iconLabel1);
            iconsToTintList.Add(Resource.Id.iconLabel3);
            iconsToTintList.Add(Resource.Id.iconLabel4);
            iconsToTintList.Add(Resource.Id.iconLabel7);
            iconsToTintList.Add(Resource.Id.iconLabel2);
            iconsToTintList.Add(Resource.Id.iconLabel5);

            // Every listed icon gets the same color filter from TextBackgroundHelper. Each id must
            // exist in the layout, or the lookup returns null and SetColorFilter throws.
            foreach (var r in iconsToTintList) {
                RootView.FindViewById<ImageView>(r).SetColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx));
            }
        }
        
        /// <summary>
        /// Works like ScrollListener but for the promo pager. Any state other than idle disables
        /// pull-to-refresh, including settling.
        /// </summary>
        private void Pch_ScrollStateChengeEvent(int state)
        {
            if (state == ViewPager2.ScrollStateIdle)
                SwipeRefresh.Enabled = true;
            else
                SwipeRefresh.Enabled = false;
        }
        
        private TextView GetTextFieldAndAssignText(int id, string text)
        {
            TextView textField = RootView.FindViewById<TextView>(id);
            // GetDimension returns pixels, so the size is applied with the Px unit to avoid
            // scaling it a second time.
            textField.SetTextSize(Android.Util.ComplexUnitType.Px, Ctx.Resources.GetDimension(Resource.Dimension.stats_text_size));
            textField.Text = text;
            
            return textField;
        }

        /// <summary>
        /// Picks one of the four prompt strings at random. A new Random instance is created on each
        /// call.
        /// </summary>
        protected string SelectRandomString()
        {
            var prestext = new List<int>();
            prestext.Add(Resource.String.metdInfoMainLanding1);
            prestext.Add(Resource.String.metdInfoMainLanding2);
            prestext.Add(Resource.String.metdInfoMainLanding3);
            prestext.Add(Resource.String.metdInfoMainLanding4);
            System.Random rnd = new System.Random();
            return Ctx.Resources.GetString(prestext[rnd.Next(prestext.Count)]);
        }

        /// <summary>
        /// For 3,600 seconds or more, the result gives hours and remaining whole minutes. For
        /// example, 3725 gives 1 hour and 2 minutes. Below that it gives whole minutes only: 150
        /// gives 2, and anything under 60 gives 0. Each number gets its plural label from
        /// StringHelper.
        /// </summary>
        protected string PrepareTimingString(int seconds)
        {
            string duration = string.Empty;
            if (seconds >= 3600)
            {
                int hours = seconds / 3600;
                int min = (seconds % 3600) / 60;
                duration = $"{hours} {Ctx.Resources.GetString(StringHelper.GetCorrectCyryllicPluralCase(hours, Resource.String.hourLabel1, Resource.String.hourLabel2, Resource.String.hourLabel))} {min} {Ctx.Resources.GetString(StringHelper.GetCorrectCyryllicPluralCase(min, Resource.String.minut1, Resource.String.minut2, Resource.String.minut))}";
            }
            else
            {
                int min = (seconds % 3600) / 60;
                duration = $"{min} {Ctx.Resources.GetString(StringHelper.GetCorrectCyryllicPluralCase(min, Resource.String.minut1, Resource.String.minut2, Resource.String.minut))}";
            }

            return duration;
        }

        /// <summary>
        /// Expects all four menus and the refresh layout to exist in this layout. Existing
        /// listeners are cleared before a new one is added, so repeated calls after refreshes leave
        /// one listener per menu.
        /// </summary>
        protected void FixScrollingConflicts()
        {
            var trendingMenue = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.trendingMenu);
            var cources = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.cources);
            var defaultCources = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.defaultCources);
            var emojiStatusMenu = RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.emoji_status_menu);
            var pullToRefresh = RootView.FindViewById<SwipeRefreshLayout>(Resource.Id.pullToRefresh);

            trendingMenue.ClearOnScrollListeners();
            trendingMenue.AddOnScrollListener(new ScrollListener(pullToRefresh));

            cources.ClearOnScrollListeners();
            cources.AddOnScrollListener(new ScrollListener(pullToRefresh));

            defaultCources.ClearOnScrollListeners();
            defaultCources.AddOnScrollListener(new ScrollListener(pullToRefresh));

            emojiStatusMenu.ClearOnScrollListeners();
            emojiStatusMenu.AddOnScrollListener(new ScrollListener(pullToRefresh));
        }
        
        /// <summary>
        /// The layout is looked up once and cached in _sLayout on first use.
        /// </summary>
        protected SwipeRefreshLayout SwipeRefresh => _sLayout ?? (_sLayout = RootView.FindViewById<SwipeRefreshLayout>(Resource.Id.pullToRefresh));

        protected void HideSwipeRefresh() {
            // Does the same as setting SwipeRefresh.Refreshing to false, but looks the view up
            // again instead of using the cached field.
            RootView.FindViewById<SwipeRefreshLayout>(Resource.Id.pullToRefresh).Refreshing = false;
        }
    }
}
