/*
 * Checks how incoming push messages, the update screen and links into the app are handled. Pushes
 * are delivered through Device.Push with a data dictionary built by Data. Their notifications are
 * then read back from Device.Notifications and opened to see which screen each leads to. Links are
 * either given to the sign-in screen as the data of a new task or passed straight to
 * DeepLinkNavigationHelper from the landing menu, and the intent extras of the activity that opens
 * are checked.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Settings;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Activity.NonNavigatableActivities;
using mindfullness.src.Activity.Org;
using mindfullness.src.Activity.Topic;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Push messages, the update screen and links into the app (issue 12).</summary>
public class PushAndLinksTests
{
    /// <summary>
    /// Builds push data from alternating keys and values, so Data("action", "4") gives { action: 4
    /// }. An odd count leaves a one-item chunk whose p[1] throws, and a repeated key makes
    /// ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> Data(params string[] pairs) => pairs.Chunk(2).ToDictionary(p => p[0], p => p[1]);

    [Fact]
    public void PushesRaiseTheirNotificationsWhoseTapsOpenTheirScreens()
    {
        Signed.In("push-actions");
        var menu = Device.Launch(typeof(LandingMenuActivity));
        // Four pushes, with actions 0, 1, 2 and 4; the last carries no message in its data, only a
        // title and a body.
        Device.Push(Data("action", "0", "message", "Нова практика тижня"), "Dalvetra");
        Device.Push(Data("action", "1", "message", "Доступна нова версія"), "Оновлення");
        Device.Push(Data("action", "2", "typeid", "1", "contentid", "22", "message", "Новий запис"), "Нове");
        Device.Push(Data("action", "4"), "Повернись", "Чекаємо на Вас");

        // Expects one notification per push, with ids 101020 to 101023 in push order, each showing
        // its data message or, for the last push, its body.
        Assert.Equal(new[] { (101020, "Нова практика тижня"), (101021, "Доступна нова версія"), (101022, "Новий запис"), (101023, "Чекаємо на Вас") },
            Device.Notifications.Where(n => n.Id is >= 101020 and <= 101023).OrderBy(n => n.Id).Select(n => (n.Id, n.Text)));
        // Opening the action-4 notification leaves the menu on top, action 1 opens the update
        // screen, and action 2 opens the media named by its data.
        Device.OpenNotification(101023);
        Assert.Same(menu, Device.TopActivity);
        Device.OpenNotification(101021);
        Assert.IsType<DalvetraUpdate>(Device.TopActivity);
        Device.OpenNotification(101022);
        AppPhone.Until(() => Device.TopActivity is SoundActivity, 60, "the new media");
        // The media screen receives contentid as its id extra and typeid as its typeid extra.
        Assert.Equal(("22", "1"), (Device.TopActivity.Intent.GetStringExtra("id"), Device.TopActivity.Intent.GetStringExtra("typeid")));
        // The install's messaging token, kept as it came.
        Assert.Equal(AppPhone.Pref(PreferencesHelper.ProviderDeviceToken), new StoredRegistrationInfo(AppPhone.Pref("FCNToken")).DeviceToken);
    }

    [Fact]
    public void PushWithANotificationAndOtherDataShowsItsBody()
    {
        // This push has no action key and no user is signed in, yet a notification with id 101020
        // still appears showing the push's body.
        Device.Push(Data("campaign", "spring"), "Весна", "Нові практики вже чекають");

        Assert.Contains(Device.Notifications, n => n.Id == 101020 && n.Text == "Нові практики вже чекають");
    }

    [Fact]
    public void UpdateButtonOpensTheStoreListing()
    {
        var screen = Device.Launch(typeof(DalvetraUpdate));
        // The text is the 16sp its dimension gives, not scaled by the density a second time.
        Assert.Equal(16, Device.RunOnMain(() => screen.FindViewById<TextView>(R.Id.textView3).TextSize));

        AppPhone.Tap(screen, R.Id.btnUpdate);

        // WaitIdle lets the tap's intent go out before the last outside intent is read, which must
        // open the store listing for the app's package.
        Device.WaitIdle();
        Assert.Equal("market://details?id=com.full.mind.mindfullness", Device.OutsideIntents.Last().Data.ToString());
    }

    [Fact]
    public void LinkThatOpensTheAppIsFollowedOnceSignedIn()
    {
        Signed.In("link-start");

        // Starts the sign-in screen the way a launch from a link does: with the link as data and
        // NewTask with ClearTask, so it is the only screen of a new task.
        Device.RunOnMain(() => Device.Application.StartActivity(new Intent(Device.Application, typeof(AuthenticateActivity))
            .SetData(Android.Net.Uri.Parse("https://dalvetra.app/media/Mi4yMw==")).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask)));

        // Once the session of Signed.In is restored, the link opens the media with the expected
        // extras. The landing menu sits directly below it, and the stored link id is empty
        // afterwards.
        AppPhone.Until(() => Device.TopActivity is SoundActivity, 60, "the linked media");
        Assert.Equal(("23", "2"), (Device.TopActivity.Intent.GetStringExtra("id"), Device.TopActivity.Intent.GetStringExtra("typeid")));
        Assert.IsType<LandingMenuActivity>(Device.BackStack[^2]);
        Assert.Empty(AppPhone.Pref(PreferencesHelper.DeepLinkId));
    }

    [Fact]
    public void TopicCourseAndOrganizationLinksOpenTheirScreens()
    {
        Signed.In("link-kinds");
        var menu = (LogicActivity)Device.Launch(typeof(LandingMenuActivity));
        // Follows one link from the menu and returns whichever activity comes on top of it, with
        // 10 as the limit and the link as the label.
        Activity Follow(string link)
        {
            Device.RunOnMain(() => DeepLinkNavigationHelper.NavigateToLink("https://dalvetra.app/" + link, menu));
            AppPhone.Until(() => Device.TopActivity != menu, 10, link);
            return Device.TopActivity;
        }
        // Finishes a screen and waits for the device to settle, so the menu is on top again before
        // the next Follow, which waits for any activity other than the menu.
        void Close(Activity screen) { Device.RunOnMain(screen.Finish); Device.WaitIdle(); }

        var topic = Assert.IsType<TopicDetailsActivity>(Follow("media/My40MQ=="));
        Assert.Equal("41", topic.Intent.GetStringExtra("id"));
        Close(topic);
        // IsAssignableFrom accepts the course screen or any subclass of it.
        var course = Assert.IsAssignableFrom<TrainingDetailsActivity>(Follow("media/NC4xMQ=="));
        Assert.Equal("11", course.Intent.GetStringExtra("trainingid"));
        Close(course);
        // An organization link opens the join screen with the organization's name and leaves "1"
        // under userorganizationinheritbenefits in the global store.
        var org = Assert.IsType<JoinOrganizationActivity>(Follow("organization/NzEuMQ=="));
        Assert.Equal("Команда Світло", Signed.Text(org, R.Id.organizationName));
        Assert.Equal("1", GlobalSettings.Instance.Store["userorganizationinheritbenefits"]);
    }

    [Fact]
    public void UnreadableLinkSaysTheMediaIsNotFound()
    {
        Signed.In("link-broken");
        var menu = (LogicActivity)Device.Launch(typeof(LandingMenuActivity));

        // The segment contains '*', which is outside the base64 alphabet, so it cannot be read.
        // The app shows the cantfindmedia snackbar and stays on the menu.
        Device.RunOnMain(() => DeepLinkNavigationHelper.NavigateToLink("https://dalvetra.app/media/not*base64", menu));

        AppPhone.Until(() => Device.Snackbars.Any(s => Signed.All(s.View).OfType<TextView>().Any(t => t.Text == AppPhone.Text(R.String.cantfindmedia))), 5, "the message");
        Assert.Same(menu, Device.TopActivity);
    }
}
