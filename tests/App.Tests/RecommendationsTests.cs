/*
 * Tests the recommendations tab of the landing menu: saving a reminder schedule, asking again for
 * a refused notification permission, and showing a survey result with its recommended practices
 * and courses. Each test signs in its own account and opens the tab through Tab; Reopen switches
 * to the home tab and back so the tab reloads. The Signed class here also serves the other test
 * classes with a sign-in, a depth-first walk of a view tree, main-thread reads of a view's text
 * and visibility, and a card tap.
 */
using System.Net;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.Survey;
using App.Helpers.Portals;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Shared by the tests of issues 8-12 (MeditationScreen, Course, Chat, Recommendations, PushAndLinks): a signed-in user of its own, the server's answers, views.</summary>
static class Signed
{
    /// <summary>A signed-in user of its own (AppPhone.SignIn; sex: what an earlier chat told).</summary>
    public static void In(string account, int? sex = 1) => AppPhone.SignIn(account, "Reviewer", sex);

    /// <summary>
    /// Lists a view and then, child by child, the whole tree under each child. For a group A
    /// holding B (which holds C) and then D, the order is A, B, C, D.
    /// </summary>
    public static IEnumerable<View> All(View view) =>
        new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : Enumerable.Empty<View>());

    /// <summary>
    /// Reads on the main thread; a missing view makes .Text throw.
    /// </summary>
    public static string Text(Activity screen, int id) => Device.RunOnMain(() => screen.FindViewById<TextView>(id).Text);

    /// <summary>
    /// False when the view is missing, since the null check yields null, and false when it is
    /// invisible or gone.
    /// </summary>
    public static bool Shown(Activity screen, int id) => Device.RunOnMain(() => screen.FindViewById(id)?.Visibility == ViewStates.Visible);

    /// <summary>A tap on a list's card: the innermost view of it that reacts.</summary>
    public static void Tap(View card) => Device.RunOnMain(() => All(card).Reverse().Any(v => v.PerformClick()));
}

/// <summary>The recommendations tab (issue 12): the reminder, the notification permission, the survey's result and program.</summary>
public class RecommendationsTests
{
    /// <summary>
    /// Signs in the account, launches the landing menu, asserts it is that activity, then opens the
    /// recommendations tab through Reopen.
    /// </summary>
    static LandingMenuActivity Tab(string account)
    {
        Signed.In(account);
        var menu = Assert.IsType<LandingMenuActivity>(Device.Launch(typeof(LandingMenuActivity)));
        Reopen(menu);
        return menu;
    }

    /// <summary>Away to the home tab and back: a new fragment loads what the server has.</summary>
    static void Reopen(Activity menu)
    {
        AppPhone.Tap(menu, R.Id.navHome);
        AppPhone.Tap(menu, R.Id.navRecommendations);
        // The tab counts as shown once its switchButton exists.
        AppPhone.Until(() => Device.RunOnMain(() => menu.FindViewById(R.Id.switchButton)) != null, 10, "the recommendations tab");
    }

    [Fact]
    public void WeeklyReminderAtQuarterPastEightForAMonthIsSavedAndShownAgain()
    {
        var menu = Tab("rec-reminder");
        var time = Device.RunOnMain(() => menu.FindViewById<TimePicker>(R.Id.notificationTime));
        // Turns the reminder on, picks the first cadence and the second turn-off choice, and sets
        // the picker to 8:01.
        Device.Check(Device.RunOnMain(() => menu.FindViewById<CompoundButton>(R.Id.switchButton)), true);
        Device.SelectItem(Device.RunOnMain(() => menu.FindViewById<AdapterView>(R.Id.cadence)), 0);
        Device.SelectItem(Device.RunOnMain(() => menu.FindViewById<AdapterView>(R.Id.turnOffTime)), 1);
        Device.RunOnMain(() => { time.Hour = 8; time.Minute = 1; });

        AppPhone.Tap(menu, R.Id.saveNotification);

        AppPhone.Until(() => Signed.Shown(menu, R.Id.notificationEndsValue), 10, "the end of the saved reminder");
        var saved = AppPhone.Within<NotificationSchedule>(done => NotoficationSchedulePortal.Get(done.SetResult, null, AppPhone.Fails(done)));
        // The server holds cadence 0, time 8*60+15 = 495 minutes, active, and the device's time
        // zone id, so the picked 8:01 is saved as quarter past eight.
        Assert.Equal((0, 8 * 60 + 15, true, TimeZoneInfo.Local.Id), (saved.Cadence, saved.Time, saved.Active, saved.TimeZoneId));
        // The second turn-off choice ends the reminder about a month from now, checked as between
        // 29 and 31 days.
        Assert.InRange(saved.ValidUntil, DateTime.UtcNow.AddDays(29), DateTime.UtcNow.AddDays(31));
        Reopen(menu);
        AppPhone.Until(() => Signed.Shown(menu, R.Id.notificationEndsValue), 10, "the saved reminder");
        // After a reload, the end is shown as the ends text, a space and the local date in dd MMM
        // yyyy form.
        Assert.Equal(AppPhone.Text(R.String.ends) + " " + saved.ValidUntil.ToLocalTime().ToString("dd MMM yyyy"), Signed.Text(menu, R.Id.notificationEndsValue));
        Device.RunOnMain(() =>
        {
            var shown = menu.FindViewById<TimePicker>(R.Id.notificationTime);
            // The picker shows 8:01 again, as picked, while the server holds 495, and the switch
            // is on.
            Assert.Equal((8, 1, true), (shown.Hour, shown.Minute, menu.FindViewById<CompoundButton>(R.Id.switchButton).Checked));
        });
    }

    [Fact]
    public void RefusedNotificationsAreAskedForAgainWithTheirReason()
    {
        var permission = Android.Manifest.Permission.PostNotifications;
        // Starts with the permission reset and every request denied, so the first opening of the
        // tab leaves it denied.
        Device.ResetPermission(permission);
        Device.AllowPermissions = false;
        try
        {
            var menu = Tab("rec-permission");
            Device.WaitIdle();
            Assert.Equal(Permission.Denied, Device.Application.CheckSelfPermission(permission));
            // Requests are granted from here on; reopening the tab shows a dialog with the reason,
            // and its OK button asks again and gets the permission.
            Device.AllowPermissions = true;

            Reopen(menu);

            AppPhone.Until(() => Device.Dialogs.Any(d => d.IsShowing), 10, "the reason");
            var ok = Device.RunOnMain(() => Signed.All(Device.ViewOf(Device.Dialogs.Last())).OfType<Button>().Single(b => b.Text == AppPhone.Text(R.String.Ok)));
            Device.RunOnMain(() => ok.PerformClick());
            AppPhone.Until(() => Device.Application.CheckSelfPermission(permission) == Permission.Granted, 5, "the permission");
        }
        finally
        {
            // Restores granting even when an assertion fails, so later tests do not run with
            // requests denied.
            Device.AllowPermissions = true;
        }
    }

    [Fact]
    public void RefreshShowsTheSurveyResultAndItsProgram()
    {
        var menu = Tab("rec-survey");
        // A fresh account first shows the no-results container.
        AppPhone.Until(() => Signed.Shown(menu, R.Id.noQuestionaryResultsContainer), 10, "no survey yet");
        // Answers survey 61 on the server with 3, 1 and 0 for questions 1, 3 and 5.
        AppPhone.Within<SurveyResult>(done => SurveyPortal.Process(done.SetResult, null, new Dictionary<int, int> { [1] = 3, [3] = 1, [5] = 0 }, 61, AppPhone.Fails(done)));

        // The refresh button loads the new result without reopening the tab.
        AppPhone.Tap(menu, R.Id.refreshQuestionariesButton);

        AppPhone.Until(() => Signed.Shown(menu, R.Id.questionaryResultsContainer) && Signed.Shown(menu, R.Id.courcesRecomendationListContainer), 10, "the result");
        Assert.False(Signed.Shown(menu, R.Id.noQuestionaryResultsContainer));
        Assert.Equal("Результат: Рівень стресу", Signed.Text(menu, R.Id.questionaryHeaderText));
        // One numbered line per area with its score: the answers 3, 1 and 0 reappear as the
        // stress, anxiety and sleep lines.
        Assert.Equal("1. Стрес: 3\n2. Тривога: 1\n3. Сон: 0\n", Signed.Text(menu, R.Id.questionaryResultsText));
        Assert.Equal(("Практики, що знімають напругу", AppPhone.Text(R.String.Courses_new)), (Signed.Text(menu, R.Id.meditationRecomendationHeader), Signed.Text(menu, R.Id.courcesRecomendationHeader)));
        var courses = Device.RunOnMain(() => Signed.All(menu.FindViewById(R.Id.courcesRecomendationList)).OfType<TextView>().Select(t => t.Text).ToList());
        Assert.Contains("Основи медитації", courses);
        Assert.Contains("Стійкість до стресу", courses);

        // Free items first for a free user.
        Signed.Tap(Device.RunOnMain(() => ((ViewGroup)menu.FindViewById(R.Id.meditationRecomendationList)).GetChildAt(0)));
        Device.WaitIdle();
        // The first card opens the media with id 23 in a SoundActivity or a subclass of it.
        Assert.Equal("23", Assert.IsAssignableFrom<SoundActivity>(Device.TopActivity).Intent.GetStringExtra("id"));
    }
}
