using System.Net;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Chat.Actions.Base;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Activity.Mood;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.PlayerSimplified;
using mindfullness.src.Services;
using App.Helpers.SharedLogic.Chat.Objects;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The meditation screen and playback (issue 8), courses and lessons (9), the onboarding
/// chat (10) and the mood feedback (12), each on a signed-in user of its own.</summary>
public class MediaTests
{
    /// <summary>
    /// The application context, used for preferences and for starting the media service.
    /// </summary>
    static Android.Content.Context Phone => Device.Application;

    /// <summary>A signed-in user of its own (AppPhone.SignIn; publicSex: what an earlier chat told).</summary>
    static User SignIn(string account, int? publicSex = null) => AppPhone.SignIn(account, "Media", publicSex);

    /// <summary>
    /// Launches the activity with the given string extras and waits up to 20 seconds for its
    /// loading state to end; a launched screen of any other type fails the test at IsType, and
    /// duplicate keys in extras would throw from ToDictionary.
    /// </summary>
    static T Open<T>(params (string Key, string Value)[] extras) where T : Activity
    {
        var screen = Assert.IsType<T>(Device.Launch(typeof(T), extras.ToDictionary(e => e.Key, e => e.Value)));
        AppPhone.Until(() => !AppPhone.Loading(screen), 20, typeof(T).Name + " to load");
        return screen;
    }

    /// <summary>
    /// Pre-order walk of a view and all its descendants: the view itself first, then each child's
    /// subtree in index order, so First and Last below pick by that order.
    /// </summary>
    static IEnumerable<View> All(View view) =>
        new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : Enumerable.Empty<View>());

    static View Top => Device.ViewOf(Device.TopWindow);

    /// <summary>
    /// True when any button in the top window's tree has exactly that text; it runs on the main
    /// thread because it reads views.
    /// </summary>
    static bool Shows(string button) => Device.RunOnMain(() => All(Top).OfType<Button>().Any(b => b.Text == button));

    /// <summary>Waits for the button with that text on the top window and taps it.</summary>
    static void Press(string button)
    {
        AppPhone.Until(() => Shows(button), 20, "the button " + button);
        // With several buttons of the same text, the last one in tree order is the one tapped.
        var tapped = Device.RunOnMain(() => All(Top).OfType<Button>().Last(b => b.Text == button));
        Device.RunOnMain(() => tapped.PerformClick());
        // The chat swaps its buttons after an animation; the next press must not find these.
        Device.WaitFor(() => !All(Top).Contains(tapped), 2000);
    }

    /// <summary>A tap on the view once the screen shows it (the player comes with the media).</summary>
    static void Tap(Activity screen, int id)
    {
        // Polls up to 10 seconds for the view to exist before tapping, since FindViewById returns
        // null until the screen has added it.
        AppPhone.Until(() => Device.RunOnMain(() => screen.FindViewById(id)) != null, 10, "the view " + id);
        AppPhone.Tap(screen, id);
    }

    static void Play(Activity screen) => Tap(screen, R.Id.brnPlayPause);

    static string Text(Activity screen, int id) => Device.RunOnMain(() => screen.FindViewById<TextView>(id).Text);

    /// <summary>
    /// Texts of every TextView under the chat's message container, in tree order, which the chat
    /// tests compare as its transcript.
    /// </summary>
    static List<string> Messages(Activity chat) => Device.RunOnMain(() => All(chat.FindViewById(R.Id.MainActivity_LinearLayoutC1CLC)).OfType<TextView>().Select(t => t.Text).ToList());

    /// <summary>
    /// Waits up to the given seconds for a showing dialog of type T and returns the last showing
    /// one, so dialogs already closed are ignored.
    /// </summary>
    static T Shown<T>(int seconds) where T : Dialog
    {
        AppPhone.Until(() => Device.Dialogs.OfType<T>().Any(d => d.IsShowing), seconds, typeof(T).Name);
        return Device.Dialogs.OfType<T>().Last(d => d.IsShowing);
    }

    /// <summary>
    /// Server-side view count for a media id; the tests call it with 101 and 102 while their
    /// screens open items 21 and 22.
    /// </summary>
    static long Views(long mediaId) => AppPhone.Within<long>(done => MeditationPortal.GetViews(done.SetResult, null, mediaId));

    [Fact]
    public void MeditationPlaysToItsEndCountsTheViewAndAsksForARatingThatNeedsAReason()
    {
        SignIn("media-play");
        // Removing the flag makes the tutorial dialog appear on this opening, so it is dismissed
        // before the play button is used.
        Device.RunOnMain(() => PreferencesHelper.RemoveValue(Phone, "MeditationDetailsTutorialShown"));
        // Count taken before playback so the check after the recording ends can expect exactly one
        // more.
        var views = Views(101);
        var screen = Open<SoundActivity>(("id", "21"), ("typeid", "1"));
        var tutorial = Shown<MeditationDetailsTutorialDialog>(5);
        Device.RunOnMain(() => tutorial.FindViewById(R.Id.button).PerformClick());

        Play(screen);

        // The elapsed label is accepted at 0:01 or 0:02 because a poll can land on either second.
        AppPhone.Until(() => Text(screen, R.Id.TimePlayed) is "0:01" or "0:02", 10, "the elapsed time");
        // While playing, the service posts a notification under its service id whose text is the
        // item's name.
        Assert.Contains(Device.Notifications, n => n.Id == MediaServiceConstants.ServiceId && n.Text == "Ранкове пробудження");
        // The rating dialog appears only once playback has finished, so this 20-second wait also
        // covers the rest of the recording; by then the view count has risen by one and the
        // service is down.
        var rating = Shown<RatingDialog>(20);
        Assert.Equal(views + 1, Views(101));
        Assert.False(MediaPlaybackServicePicker.IsUp);

        // Two stars with the comment still empty: the submit click leaves the dialog showing, as
        // the next assertion checks.
        Device.RunOnMain(() => { rating.FindViewById(R.Id.two).PerformClick(); rating.FindViewById(R.Id.submit_mark).PerformClick(); });
        Assert.True(rating.IsShowing);
        // With a reason typed, the same submit closes the dialog, the rating label shows 2 through
        // the media_rating format, and the server reports a reaction for the item.
        Device.RunOnMain(() => rating.FindViewById<AdvEditText>(R.Id.comment).Text = "Запис обривається посередині");
        Device.RunOnMain(() => rating.FindViewById(R.Id.submit_mark).PerformClick());
        AppPhone.Until(() => !rating.IsShowing, 5, "the rating to close");
        AppPhone.Until(() => Text(screen, R.Id.mediaRating) == string.Format(AppPhone.Text(R.String.media_rating), 2), 10, "the new rating");
        Assert.True(AppPhone.Within<bool>(done => UserPortal.HasReactionbeenSet(101, done.SetResult)));
    }

    [Fact]
    public void NotificationPausesAndStopsBeforeSeventyPercentWithoutAViewOrARating()
    {
        SignIn("media-rule");
        var views = Views(102);
        var screen = Open<SoundActivity>(("id", "22"), ("typeid", "1"));
        Play(screen);
        AppPhone.Until(() => Text(screen, R.Id.TimePlayed) == "0:02", 10, "two seconds played");

        // Action 0 of the notification pauses; the label staying at 0:02 after 1.5 seconds shows
        // the clock stopped as well.
        Device.OpenNotification(MediaServiceConstants.ServiceId, 0);
        Assert.False(MediaPlaybackServicePicker.IsPlaying);
        Thread.Sleep(1500);
        Assert.Equal("0:02", Text(screen, R.Id.TimePlayed));
        // Action 1 stops the player and removes its notification; stopped at two seconds, no
        // rating dialog opens and the view count is unchanged.
        Device.OpenNotification(MediaServiceConstants.ServiceId, 1);

        AppPhone.Until(() => !MediaPlaybackServicePicker.IsUp, 5, "the player to stop");
        Assert.DoesNotContain(Device.Notifications, n => n.Id == MediaServiceConstants.ServiceId);
        Assert.DoesNotContain(Device.Dialogs, d => d is RatingDialog && d.IsShowing);
        Assert.Equal(views, Views(102));
    }

    [Fact]
    public void MiniPlayerOfThePreviousScreenStopsPlaybackWhenClosed()
    {
        SignIn("media-mini");
        // The course screen is opened first so that going back from the player lands on it.
        var course = Open<TrainingDetailsActivity>(("trainingid", "11"));
        var screen = Open<SoundActivity>(("id", "23"), ("typeid", "2"));
        Play(screen);
        AppPhone.Until(() => MediaPlaybackServicePicker.IsPlaying, 10, "playback");

        // Back from the player leaves playback running; the course screen then shows its mini
        // player, whose cancel button must stop the service and hide the control again.
        Device.RunOnMain(screen.OnBackPressed);
        Device.WaitIdle();

        Assert.Same(course, Device.TopActivity);
        var player = Device.RunOnMain(() => course.FindViewById(R.Id.playerControl));
        Assert.Equal(ViewStates.Visible, player.Visibility);
        Device.RunOnMain(() => player.FindViewById(R.Id.imgCancel).PerformClick());
        AppPhone.Until(() => !MediaPlaybackServicePicker.IsUp, 5, "the player to stop");
        Assert.Equal(ViewStates.Gone, player.Visibility);
    }

    [Fact]
    public void MiniPlayerThatNeverShowedIsReleasedWithoutAnError()
    {
        SignIn("media-mini-unused");
        var course = Open<TrainingDetailsActivity>(("trainingid", "11"));
        var player = Device.RunOnMain(() => course.FindViewById(R.Id.playerControl));
        // The mini player is still Gone because nothing has played.
        Assert.Equal(ViewStates.Gone, player.Visibility);

        // Disposing the never-shown control on the main thread must not throw; there is no other
        // assertion.
        Device.RunOnMain(player.Dispose);
    }

    [Fact]
    public void OwnCommentIsAddedEditedAndDeleted()
    {
        SignIn("media-comments");
        // Comments are opened on the Plus screen for item 26, while the portal checks below query
        // 106.
        var screen = Open<SoundPlusActivity>(("id", "26"), ("typeid", "1"));
        Tap(screen, R.Id.Comments);
        var dialog = Shown<CommentsDialog>(10);
        Device.TypeText(dialog.FindViewById<EditText>(R.Id.commentInput), "Дуже гарна медитація");

        Device.RunOnMain(() => dialog.FindViewById(R.Id.btnSendComment).PerformClick());
        AppPhone.Until(() => Device.RunOnMain(() => All(dialog.FindViewById(R.Id.commentsList)).OfType<TextView>().Any(t => t.Text == "Дуже гарна медитація")), 10, "the comment");
        // The edit and delete buttons act on the comment just added.
        Device.RunOnMain(() => dialog.FindViewById(R.Id.btnEdit).PerformClick());
        Device.TypeText(dialog.FindViewById<EditText>(R.Id.commentInput), "Дуже гарна медитація, дякую");
        Device.RunOnMain(() => dialog.FindViewById(R.Id.btnSendComment).PerformClick());
        // The edit is confirmed on the server: the item's list must hold one comment with the new
        // text; SingleOrDefault gives null on an empty list and throws on more than one.
        AppPhone.Until(() => AppPhone.Within<List<MeditationComments>>(done => MeditationPortal.GetCommentsList(done.SetResult, null, 106, 0)).SingleOrDefault()?.Text == "Дуже гарна медитація, дякую", 10, "the edit");
        Device.RunOnMain(() => dialog.FindViewById(R.Id.btnDelete).PerformClick());

        // After the delete, both the dialog title formatted with a count of 0 and the server count
        // of 0 confirm the removal.
        AppPhone.Until(() => Device.RunOnMain(() => dialog.FindViewById<TextView>(R.Id.commentsTitle).Text) == string.Format(AppPhone.Text(R.String.comments_title), 0), 10, "no comments");
        Assert.Equal(0, AppPhone.Within<long>(done => MeditationPortal.GetCommentsCount(done.SetResult, null, 106)));
    }

    [Fact]
    public void BookmarkedMeditationIsInTheBookmarks()
    {
        var user = SignIn("media-bookmark");
        var screen = Open<SoundPlusActivity>(("id", "21"), ("typeid", "1"));

        Tap(screen, R.Id.Bookmark);

        // The bookmark is saved asynchronously, so the v2 bookmarks list for this user is polled
        // until it holds item 21; AppPhone.Fails(done) is passed as the failure callback.
        AppPhone.Until(() => AppPhone.Within<List<BookmarkedMedia>>(done => App.Helpers.Portals.v2.BookMarksPortal.GetBookmarks(done.SetResult, null, user.Id, AppPhone.Fails(done))).Any(b => b.Id == 21), 10, "the bookmark");
    }

    [Fact]
    public void DownloadKeepsAnEncryptedCopyThatThePlayerPlays()
    {
        var user = SignIn("media-offline");
        var screen = Open<SoundPlusActivity>(("id", "26"), ("typeid", "1"));
        Tap(screen, R.Id.Download);
        var dialog = Shown<AddMeditationOfflineDialog>(5);

        Device.RunOnMain(() => dialog.FindViewById(R.Id.btnDownload).PerformClick());

        // The dialog's prompt switches to the offline_saved text once the copy is written; up to
        // 20 seconds are allowed.
        AppPhone.Until(() => Device.RunOnMain(() => dialog.FindViewById<TextView>(R.Id.promtText).Text) == AppPhone.Text(R.String.offline_saved), 20, "the saved copy");
        // The server records the copy under media id 106 for this user.
        Assert.Contains(AppPhone.Within<List<OfflineMedia>>(done => OfflineMediaPortal.GetList(done.SetResult, null, user.Id)), o => o.MediaId == 106);
        var url = AppPhone.Within<Meditation>(done => MeditationPortal.Details(done.SetResult, null, 26)).CdnMediaUrl;
        // The copy's path is built from the recording's CDN URL and the user id.
        var file = App.Helpers.Helper.FilePathsCollection.MeditationCacheFolder(url, user.Id);
        // The first four bytes must differ from RIFF, the ASCII header of an unencrypted RIFF
        // container such as WAV.
        Assert.NotEqual("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));

        // The player decrypts the copy (a copy it cannot read would be deleted and streamed).
        Device.RunOnMain(dialog.Dismiss);
        Play(screen);
        AppPhone.Until(() => Text(screen, R.Id.TimePlayed) is "0:01" or "0:02", 10, "the elapsed time");
        // PlayingMeduaIsOffline shows the local copy was used, and the file still existing shows
        // it was read rather than deleted.
        Assert.True(MediaPlaybackServicePicker.GetServiceInfo.PlayingMeduaIsOffline);
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void CourseOpensItsLessonWhoseIntroPlaysToTheEnd()
    {
        SignIn("media-course");
        var course = Open<TrainingDetailsActivity>(("trainingid", "11"));
        // Lesson rows are found by their numbered text; the one starting with "1. " is clicked.
        Device.RunOnMain(() => All(course.FindViewById(R.Id.trainingLessons)).OfType<TextView>().First(t => t.Text.StartsWith("1. ")).PerformClick());
        Device.WaitIdle();
        var lesson = Assert.IsType<LessonActivity>(Device.TopActivity);
        // The play button exists only after the lesson pages are built.
        AppPhone.Until(() => Device.RunOnMain(() => lesson.FindViewById(R.Id.playButton)) != null, 10, "the lesson pages");

        Device.RunOnMain(() => lesson.FindViewById(R.Id.playButton).PerformClick());

        AppPhone.Until(() => Text(lesson, R.Id.timeLabel) is "0:02" or "0:01", 10, "the intro's time");
        Assert.Equal("Увага до дихання", MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaName);
        // The intro runs three seconds: the test passes when the service is down and the label
        // rests on 0:03.
        AppPhone.Until(() => !MediaPlaybackServicePicker.IsUp && Text(lesson, R.Id.timeLabel) == "0:03", 15, "the intro's end");
    }

    [Fact]
    public void LessonOfAnotherCourseTakesItsCourseToThePlayer()
    {
        SignIn("media-lesson-change");
        // Local helper that launches a lesson for the given course id and waits until its play
        // button exists.
        LessonActivity Lesson(string course)
        {
            var lesson = Assert.IsType<LessonActivity>(Device.Launch(typeof(LessonActivity), new Dictionary<string, string> { ["trainingid"] = course }));
            AppPhone.Until(() => Device.RunOnMain(() => lesson.FindViewById(R.Id.playButton)) != null, 10, "the lesson pages");
            return lesson;
        }
        var first = Lesson("11");
        Tap(first, R.Id.playButton);
        AppPhone.Until(() => MediaPlaybackServicePicker.IsPlaying, 10, "the first intro");
        // The first intro's button is tapped again before the other course's lesson is opened.
        Tap(first, R.Id.playButton);

        var second = Lesson("13");
        Tap(second, R.Id.playButton);

        // Starting the second course's intro replaces what the service plays; GetServiceInfo is
        // read with ?. because it can be null during the swap, and the name, training id 13 and
        // the second screen's clock must follow.
        AppPhone.Until(() => MediaPlaybackServicePicker.GetServiceInfo?.PlayingMediaName == "Пауза", 10, "the other course's intro");
        Assert.Equal(13, MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaTrainingId);
        AppPhone.Until(() => Text(second, R.Id.timeLabel) is "0:02" or "0:01", 5, "the other intro's time");
    }

    [Fact]
    public void StartingTheMediaAgainWhilePlayingLeavesOnlyTheNewPlayer()
    {
        SignIn("media-restart");
        var screen = Open<SoundActivity>(("id", "23"), ("typeid", "2"));
        Play(screen);
        // Waits until four seconds have played, of the six the wait message names.
        AppPhone.Until(() => Text(screen, R.Id.TimePlayed) == "0:04", 10, "four of six seconds played");

        // Starting the service again while it plays: the new playback must outlive the point where
        // the first would have ended.
        Device.RunOnMain(() => MediaPlaybackServicePicker.StartService(Phone, MediaServiceConstants.StartServiceStr));

        // The first player's end, two seconds on, must not end the new playback.
        Assert.False(Device.WaitFor(() => !MediaPlaybackServicePicker.IsPlaying, 4000));
        // The new playback then finishes on its own within 10 seconds.
        AppPhone.Until(() => !MediaPlaybackServicePicker.IsUp, 10, "the new playback's end");
    }

    [Fact]
    public void PracticeThatCannotBeLoadedSaysSo()
    {
        SignIn("media-practice-fails");

        // Inside this block the API is made to fail, so the screen cannot load the practice.
        AppPhone.WithFailingApi(() =>
        {
            var screen = Device.Launch(typeof(SoundActivity), new Dictionary<string, string> { ["id"] = "23", ["typeid"] = "2" });
            // The cantfindmedia message arrives as a snackbar whose text is found by walking its
            // view, within 30 seconds; the loading state must then clear.
            AppPhone.Until(() => Device.Snackbars.Any(s => All(s.View).OfType<TextView>().Any(t => t.Text == AppPhone.Text(R.String.cantfindmedia))), 30, "the message");
            AppPhone.Until(() => !AppPhone.Loading(screen), 5, "the loading screen to go");
        });
    }

    [Fact]
    public void FreeUserOpeningAPremiumCourseGetsThePlans()
    {
        SignIn("media-premium");

        // The free account opening course 12 must get the subscription dialog within 10 seconds.
        Open<TrainingDetailsActivity>(("trainingid", "12"));

        Shown<SubscriptionDialog>(10);
    }

    [Fact]
    public void FreeUserOpeningPremiumMediaDirectlyGetsThePlansInsteadOfThePlayer()
    {
        SignIn("media-premium-link");

        var screen = Open<SoundActivity>(("id", "24"), ("typeid", "1"));

        Shown<SubscriptionDialog>(10);
        // The player view is never added and the media service never starts.
        Assert.Null(Device.RunOnMain(() => screen.FindViewById(R.Id.brnPlayPause)));
        Assert.False(MediaPlaybackServicePicker.IsUp);
    }

    [Fact]
    public void NewUsersChatKeepsNameSexAndReminderThenMoodLeadsToSuggestions()
    {
        SignIn("media-chat");
        var chat = Assert.IsType<ChatActivity>(Device.Launch(typeof(ChatActivity)));
        // The name field is the only EditText in the actions container once it appears, which
        // Single enforces.
        AppPhone.Until(() => Device.RunOnMain(() => All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Any()), 20, "the name field");
        Device.TypeText(Device.RunOnMain(() => All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Single()), "Оля");

        // Each Press waits for its button and for the previous one to leave the screen, so the
        // answers go in order: name, form of address, reminder cadence, save.
        Press("Далі");
        Press("Пані");
        Press("Щотижня");
        Press("Зберегти");
        AppPhone.Until(() => Shows("Поділитися настроєм"), 20, "the main question");

        // The greeting uses the chosen form of address and the typed name; the stored user has
        // that name and sex 0, and the server schedule has cadence 0 and is active.
        Assert.Contains("Рада знайомству, шановна Пані Оля!", Messages(chat));
        var user = Assert.IsType<LoggedInUser>(Device.RunOnMain(() => LocalUser.Get(Phone)));
        Assert.Equal(("Оля", (int?)0), (user.PublicName, user.PublicSex));
        var schedule = AppPhone.Within<NotificationSchedule>(done => NotoficationSchedulePortal.Get(done.SetResult, null, AppPhone.Fails(done)));
        Assert.Equal((0, true), (schedule.Cadence, schedule.Active));

        // The mood path ends on the suggestions screen once its list has children; the chosen
        // emotion is shown and the mood is kept as JSON in the "recomendations" preference.
        Press("Поділитися настроєм");
        Press("Тривога");
        Press("хвилювання");
        Press("Показати рекомендації");

        AppPhone.Until(() => Device.TopActivity is MoodRecomendationsActivity m && Device.RunOnMain(() => ((ViewGroup)m.FindViewById(R.Id.moodRecomendations)).ChildCount) > 0, 20, "the suggestions");
        Assert.Equal("хвилювання", Text(Device.TopActivity, R.Id.moodEmotions));
        Assert.Equal("Тривога", JsonConvert.DeserializeObject<MoodResponse>(AppPhone.Pref("recomendations")).Mood);
    }

    [Fact]
    public void SurveyInTheChatScoresTheAnswersAndSaysThePersonalOffer()
    {
        // The account starts with sex 1, and a last login two days back makes the chat greet a
        // returning user.
        SignIn("media-survey", publicSex: 1);
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Phone, "LstLogInDate", DateTime.Now.AddDays(-2).ToString("o")));
        var chat = Assert.IsType<ChatActivity>(Device.Launch(typeof(ChatActivity)));

        Press("Пройти опитування");
        Press("Енергія і фокус");
        Press("Почати");
        Press("Так");
        // The second question is recognised by its "2 of 2" heading before the second answer is
        // pressed.
        AppPhone.Until(() => Messages(chat).Any(m => m.StartsWith("Запитання 2 з 2")), 20, "the second question");
        Press("Трохи");
        AppPhone.Until(() => Shows("На головну"), 20, "the offer");

        Assert.Contains("З поверненням! Я скучила.", Messages(chat));
        // The two answers score 2 and 1, shown in the chat and stored on the server under the
        // survey name.
        Assert.Contains("Енергія і фокус\nЕнергія: 2\nФокус: 1", Messages(chat));
        Assert.Contains(Messages(chat), m => m.StartsWith("Щоб прокинутися бадьоро\n• "));
        var result = AppPhone.Within<App.Helpers.Objects.Survey.SurveyResult>(done => QuestionaryResponsePortal.GetResults(done.SetResult, null, AppPhone.Fails(done)));
        Assert.Equal(("Енергія і фокус", 2, 1), (result.SurveyName, result.Results["Енергія"], result.Results["Фокус"]));
    }

    [Fact]
    public void ChatOfTheSameDaySkipsTheQuestionsAlreadyAnswered()
    {
        SignIn("media-today", publicSex: 0);
        // A last login of today makes the chat open with only two lines and go straight to the
        // main question.
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Phone, "LstLogInDate", DateTime.Now.ToString("o")));

        var chat = Assert.IsType<ChatActivity>(Device.Launch(typeof(ChatActivity)));

        AppPhone.Until(() => Shows("Поділитися настроєм"), 20, "the main question");
        Assert.Equal(new[] { "Dalvetra", "Ще раз вітаю сьогодні!" }, Messages(chat));
    }

    [Fact]
    public void ConditionsCompareStoredValues()
    {
        SignIn("media-conditions");
        var screen = Open<MoodRecomendationsActivity>();
        // Saved evaluates a SavedPropertyCondition directly; Stored wraps the same kind of
        // condition, with Type "saved", in a SaveAction run by ConditionCommand; both read the
        // UserSex preference.
        bool Saved(string value) => new SavedConditionCommand(screen, new SavedPropertyCondition { SavePropertyKey = "UserSex", Value = value }).Execute();
        bool Stored(string value) => new ConditionCommand(screen, new SaveAction { Condition = new SavedPropertyCondition { Type = "saved", SavePropertyKey = "UserSex", Value = value } }, null, null).Execute();

        // Traced in order: with nothing stored, "null" holds and "!null" does not; a stored "[]"
        // still counts as null; with "1" stored, "!null" holds and ConditionCommand does not match
        // "1", while SavedConditionCommand matches "1", rejects "!1" and accepts "!0".
        Device.RunOnMain(() =>
        {
            Assert.True(Stored("null"));
            Assert.False(Stored("!null"));
            PreferencesHelper.SaveValue(Phone, "UserSex", "[]");
            Assert.True(Stored("null"));
            PreferencesHelper.SaveValue(Phone, "UserSex", "1");
            Assert.True(Stored("!null"));
            Assert.False(Stored("1"));
            Assert.True(Saved("1"));
            Assert.False(Saved("!1"));
            Assert.True(Saved("!0"));
        });
    }

    [Fact]
    public void FeedbackPushAsksHowTheUserFeelsAndShowsSuggestions()
    {
        SignIn("media-feedback");

        // A push with action 3 carries the finished media as JSON plus the mood prompt, and opens
        // the feedback screen directly.
        Device.Push(new Dictionary<string, string>
        {
            ["action"] = "3", ["MediaObject"] = "{\"Id\":22,\"MediaId\":102,\"Name\":\"Спокій перед сном\"}", ["MoodResponse"] = "0", ["Text"] = "Як Ви почуваєтеся?"
        }, "Як минула практика?", "Розкажіть нам");

        var screen = Assert.IsType<EmotionFeedbackController>(Device.TopActivity);
        Assert.Equal("Спокій перед сном", Text(screen, R.Id.feedbackMedia));
        Press("Смуток");
        Press("втома");
        Press(AppPhone.Text(R.String.show_recomendations));

        // The mood and emotion chosen here appear on the suggestions screen once its list is
        // filled.
        AppPhone.Until(() => Device.TopActivity is MoodRecomendationsActivity m && Device.RunOnMain(() => ((ViewGroup)m.FindViewById(R.Id.moodRecomendations)).ChildCount) > 0, 20, "the suggestions");
        Assert.Equal(("Смуток", "втома"), (Text(Device.TopActivity, R.Id.moodName), Text(Device.TopActivity, R.Id.moodEmotions)));
    }
}
