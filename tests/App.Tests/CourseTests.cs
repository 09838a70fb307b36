/*
 * Exercises the course screens against the local server: the main menu's Courses tab, a lesson
 * screen's page control and player, the plans shown to a free user, and a premium user's course
 * and lesson. Lessons launches a lesson activity with training and lesson ids as extras, then
 * waits for the play button because the pages are built after the screen opens. The premium test
 * registers a test purchase with the server and stores the returned subscription where the app
 * reads it. It clears both in finally, so later tests run as free users.
 */
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Dialogs;
using mindfullness.src.Services;
using Newtonsoft.Json;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Courses and lessons (issue 9): the Courses tab, paging through the lessons, premium lessons.</summary>
public class CourseTests
{
    /// <summary>
    /// T must be LessonActivity or a subclass. IsType requires the launched screen to be exactly T.
    /// </summary>
    static T Lessons<T>(string trainingId, string lessonId) where T : LessonActivity
    {
        var screen = Assert.IsType<T>(Device.Launch(typeof(T), new Dictionary<string, string> { ["trainingid"] = trainingId, ["lessonId"] = lessonId }));
        // FindViewById returns null until the pages exist, so the wait is on a non-null play
        // button.
        AppPhone.Until(() => Device.RunOnMain(() => screen.FindViewById(R.Id.playButton)) != null, 10, "the lesson pages");
        return screen;
    }

    [Fact]
    public void CoursesTabListsTheServersCoursesAndOpensOne()
    {
        Signed.In("course-tab");
        var menu = Device.Launch(typeof(LandingMenuActivity));

        AppPhone.Tap(menu, R.Id.navCourses);

        // Before the list is inflated, the nullable ChildCount is null, which never equals 3, so
        // the wait keeps polling.
        AppPhone.Until(() => Device.RunOnMain(() => menu.FindViewById<ViewGroup>(R.Id.shelfList)?.ChildCount) == 3, 10, "the courses");
        var list = Device.RunOnMain(() => menu.FindViewById<ViewGroup>(R.Id.shelfList));
        // Each card pairs its view with its texts in tree order. The first text is used as the
        // card's title.
        var cards = Device.RunOnMain(() => Enumerable.Range(0, 3).Select(i => (View: list.GetChildAt(i), Texts: Signed.All(list.GetChildAt(i)).OfType<TextView>().Select(t => t.Text).ToList())).ToList());
        Assert.Equal(new[] { "Глибокий сон", "Основи медитації", "Стійкість до стресу" }, cards.Select(c => c.Texts[0]).OrderBy(n => n));
        // The premium label is read from the app's resources, so the test follows the resource
        // text rather than a literal.
        Assert.Contains(AppPhone.Text(R.String.card_premium), cards.Single(c => c.Texts[0] == "Глибокий сон").Texts);
        Signed.Tap(cards.Single(c => c.Texts[0] == "Основи медитації").View);
        AppPhone.Until(() => Device.TopActivity is TrainingDetailsActivity, 10, "the course");
        AppPhone.Until(() => Device.RunOnMain(() => Signed.All(Device.TopActivity.FindViewById(R.Id.trainingLessons)).OfType<TextView>().Count()) == 3, 10, "its lessons");
    }

    [Fact]
    public void PageControlMovesToTheNextLessonWhoseIntroPlays()
    {
        Signed.In("course-paging");
        var screen = Lessons<LessonActivity>("11", "31");
        // Single fails unless exactly one page bubble reads "2". The click below is sent to the
        // bubble's parent view, not to the text.
        var bubble = Device.RunOnMain(() => Signed.All(screen.FindViewById(R.Id.pageControl)).OfType<TextView>().Single(t => t.Text == "2"));

        Device.RunOnMain(() => ((View)bubble.Parent).PerformClick());

        // There is no wait here, so the lesson name must already have changed when the click
        // returns.
        Assert.Equal("Тіло тут і зараз", Signed.Text(screen, R.Id.lessonName));
        var play = Device.RunOnMain(() => screen.FindViewById<ImageButton>(R.Id.playButton));
        // The button's drawable is captured before the press, so the NotSame check below proves
        // that the icon was replaced.
        var image = play.Drawable;
        Device.RunOnMain(() => play.PerformClick());
        // Either value is accepted, since the label can be read on either side of a second
        // boundary.
        AppPhone.Until(() => Signed.Text(screen, R.Id.timeLabel) is "0:02" or "0:01", 10, "the intro's time");
        Assert.NotSame(image, play.Drawable);
        // The playback service must report the lesson's name as the media now playing.
        Assert.Equal("Тіло тут і зараз", MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaName);
    }

    [Fact]
    public void FreeUserOpeningAPremiumLessonGetsThePlans()
    {
        Signed.In("course-free");

        // No lesson screen is checked; the only pass condition is that a SubscriptionDialog is
        // showing within 10 s.
        Device.Launch(typeof(LessonActivity), new Dictionary<string, string> { ["trainingid"] = "12", ["lessonId"] = "35" });

        AppPhone.Until(() => Device.Dialogs.OfType<SubscriptionDialog>().Any(d => d.IsShowing), 10, "the plans");
    }

    [Fact]
    public async Task PremiumUserOpensThePremiumCourseAndPlaysItsPremiumRecording()
    {
        Signed.In("course-premium");
        // The product id matches the one Menu.Buy maps to SkuType 2.
        var purchase = Billing.AddTestPurchase("svitlopremium");
        try
        {
            var subscription = await App.Helpers.Portals.v2.SubscriptionPortal.SaveAsync(new SubscriptionInfo { PurchaseToken = purchase.PurchaseToken, OrderId = purchase.OrderId, SkuType = 2 });
            Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, PreferencesHelper.SubscriptionInfo, JsonConvert.SerializeObject(subscription)));
            // TrainingDetailsPicker chooses the activity type. With the subscription stored, the
            // test requires the premium variant.
            var course = Device.Launch(mindfullness.src.Permissions.ActivityPicker.TrainingDetailsPicker(Device.Application), new Dictionary<string, string> { ["trainingid"] = "12" });
            Assert.IsType<PremiumTrainingDetailsActivity>(course);
            AppPhone.Until(() => Device.RunOnMain(() => Signed.All(course.FindViewById(R.Id.trainingLessons)).OfType<TextView>().Count()) == 3, 10, "the lessons");

            // The second lesson is found by the "2. " prefix of its text.
            Device.RunOnMain(() => Signed.All(course.FindViewById(R.Id.trainingLessons)).OfType<TextView>().First(t => t.Text.StartsWith("2. ")).PerformClick());
            // WaitIdle lets the click's new activity come up before TopActivity is read.
            Device.WaitIdle();
            var lesson = Assert.IsType<PremiumLessonActivity>(Device.TopActivity);
            AppPhone.Until(() => Device.RunOnMain(() => lesson.FindViewById(R.Id.playMediaButton)) != null, 10, "the lesson");
            Assert.Equal("Тепло в тілі", Signed.Text(lesson, R.Id.lessonName));
            AppPhone.Tap(lesson, R.Id.playMediaButton);

            AppPhone.Until(() => Signed.Text(lesson, R.Id.mediatimeLabel) is "0:04" or "0:03", 10, "the premium recording");
        }
        finally
        {
            // This cleanup runs even after a failed assertion, so no later test sees a premium
            // user.
            Billing.ClearTestPurchases();
            Device.RunOnMain(() => PreferencesHelper.RemoveValue(Device.Application, PreferencesHelper.SubscriptionInfo));
        }
    }
}
