/*
 * Shows a notification-schedule form, the latest questionnaire results and personalised meditation
 * and course recommendations. OnCreateView lets the base class inflate RootView, sets up the
 * controls, then starts three independent portal requests (schedule, test results, offer list) and
 * asks for the notification permission. Every portal callback moves its view changes onto the UI
 * thread through Ctx.ExecuteOnUIThread. Each control property looks its view up in RootView on
 * every read, so none of them can be used before the base OnCreateView has run. Saving posts the
 * form as a NotificationSchedule and then fetches it again to show the end date.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Background.Work.Views.Controls.TextFields;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.Survey;
using App.Helpers.Portals;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.SwitchMaterial;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mindfullness.src.Fragments.Landing
{
    public class RecomendationsFragment : BaseFragment
    {
        /// <summary>
        /// The same layout id goes to the base constructor and into LayoutResource.
        /// </summary>
        protected const int LayoutView = Resource.Layout.apprecommendations;
        /// <summary>
        /// Read by Save_Click to pick the timestamp passed to GetUpdates; while it is null a value
        /// two minutes before now is used.
        /// </summary>
        private NotificationSchedule Schedule { get; set; }

        #region Controll properties
        /// <summary>
        /// This getter and the ones below call FindViewById on each access rather than caching, so
        /// they depend on RootView being inflated.
        /// </summary>
        protected global::Google.Android.Material.SwitchMaterial.SwitchMaterial SwitchButton { get => RootView.FindViewById<global::Google.Android.Material.SwitchMaterial.SwitchMaterial>(Resource.Id.switchButton); }

        protected global::AndroidX.AppCompat.Widget.AppCompatSpinner Cadence { get => RootView.FindViewById<global::AndroidX.AppCompat.Widget.AppCompatSpinner>(Resource.Id.cadence); }

        protected global::AndroidX.AppCompat.Widget.AppCompatSpinner TurnOffTimeSpinner { get => RootView.FindViewById<global::AndroidX.AppCompat.Widget.AppCompatSpinner>(Resource.Id.turnOffTime); }

        protected global::Android.Widget.TimePicker NotificationSpice { get => RootView.FindViewById<global::Android.Widget.TimePicker>(Resource.Id.notificationTime); }

        protected global::Android.Widget.ImageView IconNotification { get => RootView.FindViewById<global::Android.Widget.ImageView>(Resource.Id.notificationMore); }

        protected MaterialButtonReverseDayNight Save { get => RootView.FindViewById<MaterialButtonReverseDayNight>(Resource.Id.saveNotification); }

        protected DayNightTextView NotificationEnd { get => RootView.FindViewById<DayNightTextView>(Resource.Id.notificationEndsValue); }

        protected DayNightTextView TextResultsHeader { get => RootView.FindViewById<DayNightTextView>(Resource.Id.questionaryHeaderText); }

        protected DayNightTextView Results { get => RootView.FindViewById<DayNightTextView>(Resource.Id.questionaryResultsText); }

        protected DayNightTextView MeditationRecomendation { get => RootView.FindViewById<DayNightTextView>(Resource.Id.meditationRecomendationHeader); }

        protected DayNightTextView CourcesRecomendation { get => RootView.FindViewById<DayNightTextView>(Resource.Id.courcesRecomendationHeader); }

        protected HorizontalScrollMenu Cources { get => RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.courcesRecomendationList); }

        protected HorizontalScrollMenu Meditations { get => RootView.FindViewById<HorizontalScrollMenu>(Resource.Id.meditationRecomendationList); }

        protected RelativeLayout NoResultTextContainer { get => RootView.FindViewById<RelativeLayout>(Resource.Id.noQuestionaryResultsContainer); }

        protected RelativeLayout ResultsContainer { get => RootView.FindViewById<RelativeLayout>(Resource.Id.questionaryResultsContainer); }

        protected RelativeLayout MeditationListContainer { get => RootView.FindViewById<RelativeLayout>(Resource.Id.meditationRecomendationListContainer); }

        protected RelativeLayout CourcesListContainer { get => RootView.FindViewById<RelativeLayout>(Resource.Id.courcesRecomendationListContainer); }

        protected MaterialButtonDayNight RefreshButton { get => RootView.FindViewById<MaterialButtonDayNight>(Resource.Id.refreshQuestionariesButton); }
        #endregion

        #region Ctor

        public RecomendationsFragment() : base(LayoutView)
        {
            LayoutResource = LayoutView;
        }
        private void RequestPermission()
        {
            // POST_NOTIFICATIONS is a runtime permission only from API 33 (Tiramisu), so older
            // versions skip the request entirely.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // When no rationale is due, the system request is made straight away; when one is
                // due, the app's own dialog comes first.
                bool shouldProvideRationale = ShouldShowRequestPermissionRationale(Android.Manifest.Permission.PostNotifications);
                if (!shouldProvideRationale)
                {
                    Ctx.RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 97663);
                }
                else
                {
                    // A rationale dialog is shown only if the permission is not yet granted.
                    if (Ctx.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                    {
                        if (shouldProvideRationale)
                        {
                            // The confirm action repeats the same permission request with the same
                            // request code; the cancel action is null, so dismissing does nothing.
                            mindfullness.src.Dialogs.GeneralDialog.CreateDualOptionsInfoDialog(Ctx, this.Resources.GetString(Resource.String.NeedsNotificationPermission), this.Resources.GetString(Resource.String.EnableNotificationPermission), Resource.String.Ok, Resource.String.Cancel, () =>
                            {
                                Ctx.RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 97663);
                            }, null).Show();
                        }
                    }
                }
            }
        }

        #endregion

        #region Public
        /// <summary>
        /// Called when [create view].
        /// </summary>
        /// <param name="inflater"></param>
        /// <param name="container"></param>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // Must come first: it inflates RootView, which SetupUi and every control property
            // read.
            base.OnCreateView(inflater, container, savedInstanceState);
            SetupUi();
            GetNotification();
            GetTestResults();
            GetMeditationProgram();
            AdjustIconsTint();
            // Runs after the three loads are started, so the permission dialog does not hold them
            // back.
            RequestPermission();
            // The base class inflates the layout into RootView, and that view is what this
            // method returns.
            return RootView;
        }
        #endregion

        #region UI

        /// <summary>
        /// Tints the four notification-section icons with the regular day/night colour from
        /// TextBackgroundHelper.
        /// </summary>
        protected void AdjustIconsTint()
        {
            var controlls = new List<int>()
            {
                Resource.Id.notificationMore,
                Resource.Id.notificationEnds,
                Resource.Id.timeIcon,
                Resource.Id.notificationTimeMore
            };

            foreach (var item in controlls)
            {
                RootView.FindViewById<ImageView>(item).SetColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx));
            }
        }

        protected void SetupUi()
        {
            // Gives the listed containers the semitransparent text-field panel.
            SetProperBackgroundForTextFields(RootView, semitransparent: true, new int[] { Resource.Id.notificationSettingsContainer, Resource.Id.noQuestionaryResultsContainer, Resource.Id.questionaryResultsContainer, Resource.Id.meditationRecomendationListContainer, Resource.Id.courcesRecomendationListContainer });
            TextResultsHeader.SetTypeface(TextResultsHeader.Typeface, Android.Graphics.TypefaceStyle.Bold);
            MeditationRecomendation.SetTypeface(MeditationRecomendation.Typeface, Android.Graphics.TypefaceStyle.Bold);
            CourcesRecomendation.SetTypeface(CourcesRecomendation.Typeface, Android.Graphics.TypefaceStyle.Bold);

            // Item order matters: the selected position is saved as Cadence in Save_Click and
            // restored with SetSelection in SetupNotification.
            var cadenceItems = new string[] { Ctx.Resources.GetString(Resource.String.Weekly), Ctx.Resources.GetString(Resource.String.Biwseekly), Ctx.Resources.GetString(Resource.String.Monthly) };
            // Positions 0 to 3 here match the cases of the end-time switch in Save_Click, so the
            // order must stay in step with it.
            var endTime = new string[] { Ctx.Resources.GetString(Resource.String.TwoWeeks), Ctx.Resources.GetString(Resource.String.Month), Ctx.Resources.GetString(Resource.String.TreeMonths), Ctx.Resources.GetString(Resource.String.Forever) };
            var cadenceAdapter = new ArrayAdapter(Context, Resource.Layout.spinner_spice_item, cadenceItems);
            Cadence.Adapter = cadenceAdapter;
            Cadence.SetSelection(0);
            Cadence.SetBackgroundResource(Resource.Mipmap.spice_drop_icon);
            Cadence.SetPopupBackgroundDrawable(Ctx.Resources.GetDrawable(Resource.Mipmap.spice_drop_background, Ctx.Resources.NewTheme()));
            // One filter object is shared by both spinner popups so they take the same reversed
            // day/night colour.
            Android.Graphics.ColorFilter filter = new PorterDuffColorFilter(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColors(Ctx), PorterDuff.Mode.SrcIn);
            Cadence.PopupBackground.SetColorFilter(filter);

            var endAdapter = new ArrayAdapter(Context, Resource.Layout.spinner_spice_item, endTime);
            TurnOffTimeSpinner.Adapter = endAdapter;
            TurnOffTimeSpinner.SetSelection(0);
            TurnOffTimeSpinner.SetBackgroundResource(Resource.Mipmap.spice_drop_icon);
            TurnOffTimeSpinner.SetPopupBackgroundDrawable(Ctx.Resources.GetDrawable(Resource.Mipmap.spice_drop_background, Ctx.Resources.NewTheme()));
            TurnOffTimeSpinner.PopupBackground.SetColorFilter(filter);

            NotificationSpice.SetIs24HourView(true);
            // Looks up the platform's internal minute picker inside the TimePicker by its "minute"
            // id; the change applies only when that view is a NumberPicker.
            View m = NotificationSpice.FindViewById(Ctx.Resources.GetIdentifier("minute", "id", "android"));
            if (m != null && m is NumberPicker)
            {
                (m as NumberPicker).MinValue = 0;
                (m as NumberPicker).MaxValue = 3;
                // After this the minute picker holds index 0 to 3 shown as quarter hours, so
                // TimePicker.Minute returns the index, not real minutes.
                string[] nums = new string[] { "00", "15", "30", "45" };
                (m as NumberPicker).SetDisplayedValues(nums);
            }

            Android.Graphics.ColorFilter filter1 = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), PorterDuff.Mode.SrcIn);
            IconNotification.SetColorFilter(filter1);

            // Calls the handler directly so the thumb tint matches the current checked state
            // before any user change.
            SwitchButton_CheckedChange(null, new CompoundButton.CheckedChangeEventArgs(SwitchButton.Checked));
            SwitchButton.TrackTintList = UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), Context);
            // Removing before adding keeps one subscription even if SetupUi runs more than once;
            // the Save click below uses the same pattern.
            SwitchButton.CheckedChange -= SwitchButton_CheckedChange;
            SwitchButton.CheckedChange += SwitchButton_CheckedChange;

            Save.Click -= Save_Click;
            Save.Click += Save_Click;
             
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // Spinner positions are saved as they are; Cadence stores the position itself.
            int cadenceSelectedItemId = Cadence.SelectedItemPosition;
            int endTimeSelectedItemId = TurnOffTimeSpinner.SelectedItemPosition;

            int hour = NotificationSpice.Hour;
            // This is the quarter index set up in SetupUi, which the switch below turns into
            // minutes.
            int minuteSpice = NotificationSpice.Minute;
            DateTime validUntil = DateTime.UtcNow;

            int minutes = 0;
            // Maps index to minutes: 0→0, 1→15, 2→30, 3→45; any other value, such as a real minute
            // if the picker lookup failed, becomes 0.
            switch (minuteSpice)
            {
                case 0:
                    minutes = 0;
                    break;
                case 1:
                    minutes = 15;
                    break;
                case 2:
                    minutes = 30;
                    break;
                case 3:
                    minutes = 45;
                    break;
                default:
                    minutes = 0;
                    break;
            }

            // Turns the end-time position into a UTC expiry: 14 days, 30 days, 90 days, or 14
            // years for the last item; unknown positions fall back to 14 days.
            switch (endTimeSelectedItemId)
            {
                case 0:
                    validUntil = validUntil.AddDays(14);
                    break;
                case 1:
                    validUntil = validUntil.AddDays(30);
                    break;
                case 2:
                    validUntil = validUntil.AddDays(90);
                    break;
                case 3:
                    validUntil = validUntil.AddYears(14);
                    break;
                default:
                    validUntil = validUntil.AddDays(14);
                    break;
            }

            // Minutes after midnight, e.g. hour 8 with index 2 gives 8*60+30 = 510.
            int notificationMinutes = hour * 60 + minutes;

            // The local time zone id is sent with Time; the error callback passed at the end does
            // nothing.
            NotoficationSchedulePortal.SaveNotificationSchedulle(new NotificationSchedule
            {
                Cadence = cadenceSelectedItemId,
                Time = notificationMinutes,
                TimeZoneId = TimeZoneInfo.Local.Id,
                Active = SwitchButton.Checked,
                ValidUntil = validUntil 
            }, () =>
            {
                // The snackbar is posted to the UI thread because it touches views from inside a
                // portal callback.
                Ctx.ExecuteOnUIThread(() =>
               {
                   SnackBarMessages.ShowMessage(Ctx, Ctx.Resources.GetString(Resource.String.notification_saved));
               });
                // Timestamp handed to GetUpdates: the held schedule's Updated value, or two
                // minutes before now when none is held.
                var m = Schedule == null ? DateTime.UtcNow.AddMinutes(-2) : Schedule.Updated;
                // No view is passed, and the error callback is empty; only a non-null result
                // changes the screen.
                NotoficationSchedulePortal.GetUpdates(res =>
                {
                    if (res != null)
                    {
                        Ctx.ExecuteOnUIThread(() =>
                        {
                            NotificationEnd.Visibility = ViewStates.Visible;
                            // The UTC expiry is converted to local time and formatted as day,
                            // short month and year after the localised "ends" text.
                            NotificationEnd.Text = $"{Ctx.Resources.GetString(Resource.String.ends)} {res.ValidUntil.ToLocalTime().ToString("dd MMM yyyy")}";
                        });
                    }
                }, (IBaseView)null, m, (code, result) =>
                {
                });

            }, Ctx, (code, str) => {
            });
        }
        #endregion

        #region handle
        /// <summary>
        /// Gets the notification.
        /// </summary>
        protected void GetNotification()
        {
            // The success path re-enables the switch and fills the form only when a schedule is
            // returned; a null result leaves the defaults from SetupUi.
            NotoficationSchedulePortal.Get(res =>
            {
                Ctx.ExecuteOnUIThread(() =>
                {
                    // A load that succeeds after a failed one gives the switch back.
                    SwitchButton.Enabled = true;
                    if (res != null)
                    {
                        SetupNotification(res);
                    }
                });
            }, Ctx, (code, res) =>
            {
                // On failure the switch is unchecked and disabled, which also tints its thumb grey
                // through the CheckedChange handler.
                Ctx.ExecuteOnUIThread(() =>
                {
                    SwitchButton.Checked = false;
                    SwitchButton.Enabled = false;
                });
            });
        }

        /// <summary>
        /// Gets the test results.
        /// </summary>
        public void GetTestResults()
        {
            // The error callback is empty, so a failed load leaves the results section as it was.
            QuestionaryResponsePortal.GetResults(result =>
            {
                Ctx.ExecuteOnUIThread(() =>
                {
                    // A null result exits before touching any view.
                    if (result == null) return;
                    // Highest value first, e.g. {A: 3, B: 5} becomes the lines "1. B: 5" and "2.
                    // A: 3".
                    var res = result.Results.OrderByDescending(r => r.Value);

                    var build = new StringBuilder();
                    var i = 1;
                    foreach (var item in res)
                    {
                        build.Append(i);
                        build.Append(". ");
                        build.Append(item.Key);
                        build.Append(": ");
                        build.Append(item.Value);
                        build.Append(System.Environment.NewLine);
                        i++;
                    }
                    Results.Text = build.ToString();
                    // The header pairs a fixed prefix with the survey name from the result.
                    TextResultsHeader.Text = $"Результат: {result.SurveyName}";
                    ResultsContainer.Visibility = ViewStates.Visible;
                });
            }, Ctx, (code, res) =>
            {

            });
        }

        /// <summary>
        /// Gets the meditation program.
        /// </summary>
        public void GetMeditationProgram()
        {
            // Fills both recommendation lists from one offer; a null offer or a failed call both
            // end in HandleNoQuestionary.
            SurveyPersonalizedOffer.List(res =>
            {
                Ctx.ExecuteOnUIThread(() =>
                {
                    if (res == null)
                    {
                        HandleNoQuestionary();
                        return;
                    }
                    NoResultTextContainer.Visibility = ViewStates.Gone;
                    List<SearchAllResult> sortByRating;

                    // Users eligible for premium get results ordered descending by Premium, others
                    // ascending, so the opposite group comes first.
                    if (!ActivityPicker.ElidgebleForPremium(Ctx))
                    {
                        sortByRating = res.Results.OrderBy(r => r.Premium).ToList();
                    }
                    else
                    {
                        sortByRating = res.Results.OrderByDescending(r => r.Premium).ToList();
                    }

                    // The meditation list takes every sorted entry that is not a course, and
                    // always gets the Meditation entity type.
                    PrepareMenu(Meditations, sortByRating.Where(t => t.EntityType != (int)EntityTypes.Course).ToList(), (int)EntityTypes.Meditation);
                   

                    MeditationRecomendation.Text = res.OfferHeaderText;
                    MeditationListContainer.Visibility = ViewStates.Visible;

                    // Courses are taken from the unsorted Results, so they keep the order the
                    // service returned.
                    var courceOffer = res.Results.Where(r => r.EntityType == (int)EntityTypes.Course).ToList();

                    if (courceOffer != null && courceOffer.Count > 0)
                    {
                        PrepareMenu(Cources, courceOffer, courceOffer[0].EntityType);

                        // With more than one course the header switches to the Courses_new string;
                        // with exactly one it keeps its layout text.
                        if (courceOffer.Count > 1)
                        {
                            CourcesRecomendation.SetText(Resource.String.Courses_new);
                        }
                        CourcesListContainer.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        CourcesListContainer.Visibility = ViewStates.Gone;
                    }

                });
            }, Ctx, (code, str) =>
            {
                Ctx.ExecuteOnUIThread(() => { HandleNoQuestionary(); });

            });
        }

        /// <summary>
        /// Course lists get training-detail activity types and items; any other entity type gets
        /// meditation-detail ones. The card adapter follows premium eligibility.
        /// </summary>
        protected void PrepareMenu(HorizontalScrollMenu menu, List<SearchAllResult> results, int entityType)
        {
            Type type = null;
            List<MenueItem> allItems = null;
            if (entityType != (int)EntityTypes.Course)
            {
                type = ActivityPicker.MeditationDetails(Ctx);
                allItems = MenueItem.FromSearchResults(results, Ctx, type, GetType());
            }
            else
            {
                type = ActivityPicker.TrainingDetailsPicker(Ctx);
                allItems = MenueItem.FromSearchItemTrainings(results, Ctx, type, GetType());
            }

            LargeDetailsCardAdapter adapter;
            if (ActivityPicker.ElidgebleForPremium(Ctx))
            {
                adapter = new PremiumJustTitleSquareCardAdapters(allItems, Ctx);
            }
            else
            {
                adapter = new JustTitleSquareCardAdapters(allItems, Ctx);
            }
            var decoration = new AllInOffsetDecoration((int)Ctx.Resources.GetDimension(Resource.Dimension.middle_space));
            menu.Init(adapter);
            // The spacing decoration is added only to a menu that has none, so a refresh calling
            // this again does not stack extra offsets.
            if (menu.ItemDecorationCount == 0)
            {
                menu.AddItemDecoration(decoration);
            }
        }

        /// <summary>
        /// Hides every results section, shows the empty-state container and wires the refresh
        /// button, again with remove-then-add so one click handler stays.
        /// </summary>
        protected void HandleNoQuestionary()
        {
            NoResultTextContainer.Visibility = ViewStates.Visible;
            ResultsContainer.Visibility = ViewStates.Gone;
            MeditationListContainer.Visibility = ViewStates.Gone;
            CourcesListContainer.Visibility = ViewStates.Gone;
            RefreshButton.Click -= RefreshButton_Click;
            RefreshButton.Click += RefreshButton_Click;

        }

        /// <summary>
        /// Restores switch state, cadence and time from a saved schedule; the end-time spinner is
        /// not set, and the end date is shown as text instead.
        /// </summary>
        protected void SetupNotification(NotificationSchedule ns)
        {
            SwitchButton.Checked = ns.Active;
            Cadence.SetSelection(ns.Cadence);
            NotificationSpice.Hour = ns.Time / 60;
            // Reverses the save mapping: Time 510 gives hour 8 and 510 % 60 / 15 = 2; a Time of
            // 500 gives 20 / 15 = 1, shown as 15.
            NotificationSpice.Minute = ns.Time % 60 / 15;
            NotificationEnd.Visibility = ViewStates.Visible;
            NotificationEnd.Text = $"{Ctx.Resources.GetString(Resource.String.ends)} {ns.ValidUntil.ToLocalTime().ToString("dd MMM yyyy")}";
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Reruns all three loads; their callbacks reset the section visibility depending on what
        /// comes back.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            GetNotification();
            GetTestResults();
            GetMeditationProgram();
        }

        /// <summary>
        /// Only the thumb colour changes here: the accent colour when checked, grey otherwise. The
        /// value is saved only by Save_Click.
        /// </summary>
        private void SwitchButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
                SwitchButton.ThumbTintList = UiStyles.Instance.GetColorStateList(Ctx.Resources.GetColor(Resource.Color.accent, Ctx.Resources.NewTheme()), Context);
            else
                SwitchButton.ThumbTintList = UiStyles.Instance.GetColorStateList(Color.Gray, Context);
        }
        #endregion    
    }
}
