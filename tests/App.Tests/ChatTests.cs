using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Objects.Survey;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Chat.Actions;
using mindfullness.src.Activity.Chat.Engine;
using mindfullness.src.Activity.Landing;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The onboarding chat (issue 10): its way to the main menu, a stored answer that skips its question, the error step,
/// a script without one, a survey added while the script cannot load.</summary>
public class ChatTests
{
    /// <summary>
    /// Assert.IsType both checks and casts, so a different launched screen fails the test here.
    /// </summary>
    static ChatActivity Chat() => Assert.IsType<ChatActivity>(Device.Launch(typeof(ChatActivity)));

    static List<Button> Buttons(ChatActivity chat) => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<Button>().ToList());

    static List<string> Messages(ChatActivity chat) => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_LinearLayoutC1CLC)).OfType<TextView>().Select(t => t.Text).ToList());

    /// <summary>
    /// Press is used for each choice, so a step's buttons are always looked up again after the
    /// previous click.
    /// </summary>
    static void Press(ChatActivity chat, string text)
    {
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == text), 20, "the button " + text);
        // Last picks the newest button when an earlier step left one with the same text.
        var button = Buttons(chat).Last(b => b.Text == text);
        Device.RunOnMain(() => button.PerformClick());
        // The result of this wait is ignored, so a button that stays for 2000 ms does not fail the
        // test. The wait only keeps the next lookup from finding the old button.
        Device.WaitFor(() => !Buttons(chat).Contains(button), 2000);
    }

    [Fact]
    public void MainScreenButtonEndsTheChatInTheMainMenu()
    {
        Signed.In("chat-main");
        // Stores the current time in round-trip ("o") form under LstLogInDate before the chat
        // starts.
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "LstLogInDate", DateTime.Now.ToString("o")));

        Press(Chat(), "На головну");

        AppPhone.Until(() => Device.TopActivity is LandingMenuActivity, 10, "the main menu");
        // Only the menu may remain, so the chat must have been finished rather than covered.
        Assert.Single(Device.BackStack);
    }

    [Fact]
    public void ReminderQuestionIsSkippedOnceAsked()
    {
        Signed.In("chat-asked", sex: null);
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "ScheduleAsked", "1"));
        var chat = Chat();
        // The name field comes from a later step, so the test polls for it before typing. Single
        // then fails if more than one field appears.
        AppPhone.Until(() => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Any()), 20, "the name field");
        Device.TypeText(Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Single()), "Петро");

        Press(chat, "Далі");
        Press(chat, "Пане");

        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the main question");
        // The greeting must combine the chosen form of address with the typed name.
        Assert.Contains("Рада знайомству, шановний Пане Петро!", Messages(chat));
        Assert.DoesNotContain("Як часто нагадувати Вам про практику?", Messages(chat));
    }

    [Fact]
    public void FailedStepApologisesAndOffersTheChoicesAgain()
    {
        Signed.In("chat-error");
        // With UserSex already stored, the test expects the chat to reach the main question
        // directly.
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "UserSex", "1"));
        var chat = Chat();
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the main question");
        // While the host is swapped, the press must produce the apology within 30 s. After the
        // block restores the host, the same choice must lead on to the moods.
        AppPhone.WithFailingApi(() =>
        {
            Press(chat, "Поділитися настроєм");

            AppPhone.Until(() => Messages(chat).Contains("Вибачте, щось пішло не так. Спробуймо ще раз."), 30, "the apology");
        });
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the choices again");
        Press(chat, "Поділитися настроєм");
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Тривога"), 20, "the moods");
    }

    [Fact]
    public void FailedButtonsOfAScriptWithoutAnErrorStepEndInTheMainMenu()
    {
        Signed.In("chat-no-error-step");
        var chat = Chat();
        // A button step without its buttons, in a script that has no error step (39909).
        var source = new ChatSource { Actions = new List<IChatAction> { new ShowButtonsChatAction(new ShowButtonsActionType(), chat) } };

        // Execute runs on the main thread because the step builds views inside the activity.
        Device.RunOnMain(() => new ChatExecuter(new ChatContext(chat, source), chat).Execute());

        AppPhone.Until(() => Device.TopActivity is LandingMenuActivity, 10, "the main menu");
    }

    [Fact]
    public void SurveyAddedWhileTheScriptCannotLoadKeepsItsQuestions()
    {
        Signed.In("chat-survey-no-script");
        var chat = Chat();
        // The survey is fetched while the API still works, so the later append has real questions
        // to add.
        var survey = AppPhone.Within<CompleteSurvey>(done => SurveyPortal.Details(done.SetResult, null, 62, AppPhone.Fails(done)));
        var source = new ChatSource();

        AppPhone.WithFailingApi(() =>
        {
            // AppendSource returns a task. It is started on the main thread and then polled for
            // completion for up to 30 s while API calls fail.
            var appended = Device.RunOnMain(() => source.AppendSource(chat, survey));
            AppPhone.Until(() => appended.IsCompleted, 30, "the survey's questions");
        });

        // The appended action's Order is the first question's Id plus the survey's Priority, e.g.
        // Id 5 and Priority 100 give 105.
        Assert.Contains(source.Actions, a => a.Order == survey.Questions.First().Id + survey.Priority);
    }
}
