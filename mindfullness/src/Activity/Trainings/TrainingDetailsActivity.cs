/*
 * Shows a course and its lessons. It uses the course passed as JSON when that already has lessons,
 * and otherwise fetches the course by id. LoadTraining shows the loading overlay while it waits.
 * On success it stores the course in Training and renders it. On failure it opens the plan offer
 * for a forbidden answer and shows a not-found message for anything else. ShowTraining rebuilds
 * the lesson rows sorted by Order, and each row hands the whole sorted list and its own index to
 * the lesson screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.TextFields;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Permissions;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Trainings
{
    /// <summary>
    /// A course and its lessons. The course comes as JSON in the "object" extra or is fetched by
    /// the "trainingid" extra (also when the object has no lessons, as premium courses come to
    /// free users); a forbidden course opens the plan offer. A lesson opens the lesson screen at
    /// its page.
    /// </summary>
    [Android.App.Activity(Label = "TrainingDetailsActivity")]
    public class TrainingDetailsActivity : DalvetraMenuActivity
    {
        /// <summary>
        /// Set either from the extra or by LoadTraining. ShowTraining and OpenLesson both read it,
        /// so it must be non-null before either runs.
        /// </summary>
        protected Training Training { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.training_details);
            Initialize();

            var json = Intent.GetStringExtra("object");
            if (!string.IsNullOrWhiteSpace(json))
            {
                Training = JsonConvert.DeserializeObject<Training>(json);
            }
            // A missing or invalid extra leaves trainingId at 0.
            long.TryParse(Intent.GetStringExtra("trainingid"), out var trainingId);

            // A course from the extra that has no lessons is fetched again by its own id, which
            // wins over the trainingid extra. With neither, id 0 is requested.
            if (Training?.Lessons != null && Training.Lessons.Count > 0)
            {
                ShowTraining();
            }
            else
            {
                LoadTraining(Training?.Id ?? trainingId);
            }
        }

        protected void LoadTraining(long trainingId)
        {
            ShowLoading();
            TrainingPortal.Details(training => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                Training = training;
                // A successful call that returns no course is treated the same as a not-found
                // error.
                if (Training == null)
                {
                    ShowErrorMessage(Resources.GetString(Resource.String.training_not_found_message));
                    return;
                }
                ShowTraining();
            }), this, trainingId, (code, result) => RunOnUiThreadSafe(() =>
            {
                HideLoading();
                // A forbidden answer opens the plan offer; every other failure code shows the
                // not-found message.
                if (code == HttpStatusCode.Forbidden)
                {
                    SubscriptionActivityPicker.GetDialog(2, this);
                }
                else
                {
                    ShowErrorMessage(Resources.GetString(Resource.String.training_not_found_message));
                }
            }));
        }

        protected void ShowTraining()
        {
            FindViewById<DayNightTextView>(Resource.Id.trainingName).Text = Training.Name;
            FindViewById<AdvImageView>(Resource.Id.trainingImage).DownloadImage(Training.Img, ImageMode.Horizontal);

            // Null lessons produce no rows. Sorting sets the numbering: lessons with Order 3, 1, 2
            // are listed as rows 1, 2 and 3 in ascending Order.
            var lessons = (Training.Lessons ?? new List<Lesson>()).OrderBy(l => l.Order).ToList();
            var container = FindViewById<LinearLayout>(Resource.Id.trainingLessons);
            // Cleared first so that a repeated render does not append duplicate rows.
            container.RemoveAllViews();
            for (int i = 0; i < lessons.Count; i++)
            {
                // Copied on each pass because the for-loop variable is shared by all iterations;
                // without the copy, every click would see the final value of i.
                var step = i;
                var row = new DayNightTextView(this)
                {
                    Text = string.Format("{0}. {1}\n{2}", i + 1, lessons[i].Name, lessons[i].Description),
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                };
                var padding = (int)Resources.GetDimension(Resource.Dimension.base_default_margin);
                row.SetPadding(padding, padding, padding, padding);
                // The handler gets the sorted list, so the step index matches the row the user
                // tapped.
                row.Click += (sender, e) => OpenLesson(lessons, step);
                container.AddView(row);
            }
        }

        protected void OpenLesson(List<Lesson> lessons, int step)
        {
            // The lesson screen receives every lesson as JSON, plus the tapped index and the
            // course's premium flag as strings.
            var extras = new Dictionary<string, string>
            {
                { "object", JsonConvert.SerializeObject(lessons) },
                { "step", step.ToString() },
                { "ispremium", Training.IsPremium.ToString() }
            };
            Navigation.GoTo(this, ActivityPicker.LessonDetailsPicker(this), extras);
        }
    }
}
