/*
 * Shows a training's lessons as swipeable pages with a numbered page control. The lessons come
 * either as JSON in the "object" extra, with an optional "step", or from TrainingPortal using the
 * "trainingid" and "lessonId" extras. Both paths end in BuildLessons, which creates the pager
 * adapter and then the page control and jumps to the start page. The page control and the pager
 * keep each other in sync through their page-changed events. One PlayerIntentReceiver is handed to
 * every lesson page through the adapter. It is subscribed in OnResume, unsubscribed in OnPause and
 * disposed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using mindfullness.src.Activity.Base;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Support.Annotation;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Text;
using Android.Text.Style;
using Android.Views.InputMethods;
using AndroidX.ConstraintLayout.Core.Motion.Utils;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using Java.Lang;
using Java.Util;
using static Android.Resource;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using Exception = System.Exception;
using Console = System.Console;
using File = Java.IO.File;
using Task = Android.OS.AsyncTask;
using App.Helpers.Objects;
using App.Helpers.Entities;
using Org.Json;
using Newtonsoft.Json;
using App.Helpers.Portals;
using AndroidX.ViewPager2.Widget;
using mindfullness.src.Dialogs;
using mindfullness.src.Controls.PageCOntrolls;
using mindfullness.src.Adapters;
using mindfullness.src.Helpers.IntentWork;
using mindfullness.src.BroadcaseReceivers;
using AndroidX.Biometric;
using AndroidX.RecyclerView.Widget;
using mindfullness.src.Activity.Ads;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;

namespace mindfullness.src.Activity.Trainings
{
    [Android.App.Activity(Label = "LessonActivity")]
    public class LessonActivity : DalvetraMenuActivity
    {
        #region Properties
        private ViewPager2 LessonPager { get; set; }
        private NumbredPageControl Page {get; set;}
        protected View BannerAd { get; set; }
        public List<Lesson> Lessons { get; set; }
        private PlayerIntentReceiver Receiver { get; set; }
        #endregion

        #region Overrides

        /// <summary>
        /// Receiver is created before any lessons are built because BuildLessons passes it to the
        /// adapter, and OnResume subscribes it right after OnCreate.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.generic_lessons_layout);
            Initialize();
            SetupAds();

            Receiver = new PlayerIntentReceiver(this);

            var jsonString = Intent.GetStringExtra("object");
            var step = Intent.GetStringExtra("step");
            var isPremium = Intent.GetStringExtra("ispremium");
            // With no "step" extra the pager opens on the first lesson. A step of "3" opens the
            // fourth lesson, since pager items count from 0.
            var stepi = 0;
            if (!string.IsNullOrWhiteSpace(step))
            {
                stepi = int.Parse(step);
            }
            if (!string.IsNullOrWhiteSpace(jsonString))
            {
                // The premium flag is only passed on here. The base ReadLessonFromSettings ignores
                // it, and overrides may use it.
                Lessons = ReadLessonFromSettings(jsonString, bool.Parse(isPremium));
                BuildLessons(stepi);
            }
            else
            {
                // If "trainingid" is missing or blank, neither path runs and no lessons are built.
                long id = 0;
                long lessonId = 0;
                var lesonIdString = Intent.GetStringExtra("lessonId");
                if (!string.IsNullOrWhiteSpace(lesonIdString))
                {
                    // When "lessonId" is absent, lessonId stays 0, and GetStepFromLessons then
                    // opens the lesson whose Id is 0, or the first lesson if none has that Id.
                    lessonId = int.Parse(lesonIdString);
                }
                var strid = Intent.GetStringExtra("trainingid");
                if (!string.IsNullOrWhiteSpace(strid))
                {
                    id = long.Parse(strid);
                    PopulateTraining(id, lessonId);
                }
            }
        }


        #endregion

        #region Virtuals
        /// <summary>
        /// Deserializes the extra's JSON array straight into Lesson objects. Subclasses can
        /// override this and use isPremium.
        /// </summary>
        protected virtual List<Lesson> ReadLessonFromSettings(string lessonsString, bool isPremium)
        {
            return JsonConvert.DeserializeObject<List<Lesson>>(lessonsString);
        }
        /// <summary>
        /// Loads the training's lessons asynchronously. The success callback is marshalled to the
        /// UI thread because BuildLessons touches views. Of the error codes, only 403 is handled,
        /// by showing the subscription dialog. Any other failure leaves the pager empty.
        /// </summary>
        protected virtual void PopulateTraining(long trainingId, long lessonId)
        {
            TrainingPortal.Details(arg =>
            {
                ExecuteOnUIThread(() =>
                {
                    Lessons = arg.Lessons;
                    var step = GetStepFromLessons(Lessons, lessonId);
                    BuildLessons(step);
                });
            },this, trainingId, (code, result) =>
            {
                if((int)code == 403)
                {
                    this.RunOnUiThreadSafe(() =>
                    {
                        SubscriptionActivityPicker.GetDialog(2, this);
                    });
                }
            });
        }
        /// <summary>
        /// SetupLessons must run first. SetupPage calls LessonPager.SetCurrentItem, which needs the
        /// pager and its adapter in place.
        /// </summary>
        protected void BuildLessons(int step)
        {
            SetupLessons();
            SetupPage(step);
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
        #endregion

        #region Setup
        /// <summary>
        /// Sizes the page control to Lessons.Count and wires its page clicks to the pager.
        /// </summary>
        protected void SetupPage(int step)
        {
            Page = GetViewByIdAndType<NumbredPageControl>(Resource.Id.pageControl, RootView);
            Page.Setup(Lessons.Count, this);
            // Removing the handler before adding it keeps a single subscription if BuildLessons
            // runs more than once.
            Page.PageChangedEvent -= Page_PageChangedEvent;
            Page.PageChangedEvent += Page_PageChangedEvent;
            // Step 0 is skipped because a fresh pager already shows item 0. The jump is not
            // animated.
            if (step > 0)
            {
                LessonPager.SetCurrentItem(step, false);
            }
        }

        protected void SetupLessons()
        {
            // An exception here is passed to ErrorHandler. SetupPage still runs afterwards.
            try
            {
                LessonPager = GetViewByIdAndType<ViewPager2>(Resource.Id.lessonsViewPager, RootView);
                var adapter = new LessonFragmentAdapter(SupportFragmentManager, Lessons, this, Receiver);
                adapter.OnError -= LesAd_OnError;
                adapter.OnError += LesAd_OnError;
                LessonPager.Adapter = adapter;

                var pc = new ViewPagerPageChanged();
                pc.PageChangedEvent -= Pc_PageChangedEvent;
                pc.PageChangedEvent += Pc_PageChangedEvent;
                LessonPager.RegisterOnPageChangeCallback(pc);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleBaseError(ex);
            }
        }

        /// <summary>
        /// Any adapter error shows a generic error dialog and closes the activity from the dialog's
        /// callback. The error text itself is not shown.
        /// </summary>
        private void LesAd_OnError(string error)
        {
            GeneralDialog
                .CreateInfoDialog(this, Resources.GetString(Resource.String.Error), Resources.GetString(Resource.String.ErrorOccured),
                    () =>
                    {
                        Finish();
                    })
                .Show();
        }

        /// <summary>
        /// Linear search that returns the index of the first lesson with a matching Id, or 0 when
        /// none matches. For example, for Ids 10, 20, 30 and id 20, it returns 1.
        /// </summary>
        protected int GetStepFromLessons(List<Lesson> lessons, long id)
        {
            for (int i = 0; i < lessons.Count; i++)
            {
                if (lessons[i].Id == id)
                {
                    return i;
                }
            }
            return 0;
        }
        #endregion


        /// <summary>
        /// The page control numbers pages from 1 and the pager from 0. Page 3 therefore selects
        /// item 2, with smooth scrolling.
        /// </summary>
        private void Page_PageChangedEvent(int page)
        {
            LessonPager.SetCurrentItem(page - 1, true);
        }

        /// <summary>
        /// Swipes on the pager move the active bubble, which completes the two-way sync with
        /// Page_PageChangedEvent.
        /// </summary>
        private void Pc_PageChangedEvent(int page)
        {
            Page.SetActiveBubble(page);
        }

        /// <summary>
        /// The receiver is disposed only here. OnPause has already unsubscribed it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Receiver.Dispose();
        }

        /// <summary>
        /// Attaches the banner relative to the lessons pager. It is virtual so subclasses can
        /// change or suppress the ads.
        /// </summary>
        protected virtual void SetupAds()
        {
            var adsHelper = new AdsHelper();
            adsHelper.AttachAddToTheView<ViewPager2>(this, BannerAd, Resource.Id.lessonsViewPager);
        }

    }
}
