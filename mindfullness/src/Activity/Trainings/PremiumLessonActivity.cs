/*
 * A lesson screen that passes every lesson list it obtains through PermissionValidator, so premium
 * URLs carry the media token before they are used. Lessons read from settings are validated right
 * after the base class parses them. Lessons fetched from the server are validated on the UI thread
 * before being stored and built. A Forbidden response shows a subscription dialog instead.
 */
using Android.App;
using App.Helpers.Objects;
using App.Helpers.Entities;
using System.Collections.Generic;
using mindfullness.src.Activity.Trainings.Helpers;
using App.Helpers.Portals;

namespace mindfullness.src.Activity.Trainings
{
    [Activity(Label = "PremiumLessonActivity")]
    public class PremiumLessonActivity : LessonActivity
    {
        protected override List<Lesson> ReadLessonFromSettings(string lessonsString, bool isPremium)
        {
            List<Lesson> lessons = base.ReadLessonFromSettings(lessonsString, isPremium);
            PermissionValidator.ValidateForBeingPremium(lessons, this);
            return lessons;
        }
        protected override void PopulateTraining(long trainingId, long lessonId)
        {
            TrainingPortal.Details(
                callback: training =>
                {
                    this.ExecuteOnUIThread(action: () =>
                    {
                        // Validation has to happen before Lessons is assigned and BuildLessons
                        // runs, so that the built views receive the tokenized URLs.
                        PermissionValidator.ValidateForBeingPremium(training, this);
                        Lessons = training.Lessons;
                        // lessonId is turned into a step within the fetched lessons, and that step
                        // selects the lesson to build.
                        var stepNum = GetStepFromLessons(Lessons, lessonId);
                        BuildLessons(stepNum);
                    });
                },
                ba: (IBaseView)this,
                id: trainingId,
                requestFailed: (code, result) =>
                {
                    // Failure codes other than Forbidden are not handled here.
                    if (code == System.Net.HttpStatusCode.Forbidden)
                    {
                        RunOnUiThreadSafe(() =>
                        {
                            Permissions.SubscriptionActivityPicker.GetDialog(2, this);
                            return;
                        });
                    }
                }
            );
        }
    }
}
