using Android.Widget;
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Worker.HttpHandler;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Landing;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>The onboarding chat (issue 10): its way to the main menu, a stored answer that skips its question, the error step.</summary>
public class ChatTests
{
    static ChatActivity Chat() => Assert.IsType<ChatActivity>(Device.Launch(typeof(ChatActivity)));

    static List<Button> Buttons(ChatActivity chat) => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<Button>().ToList());

    static List<string> Messages(ChatActivity chat) => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_LinearLayoutC1CLC)).OfType<TextView>().Select(t => t.Text).ToList());

    static void Press(ChatActivity chat, string text)
    {
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == text), 20, "the button " + text);
        var button = Buttons(chat).Last(b => b.Text == text);
        Device.RunOnMain(() => button.PerformClick());
        Device.WaitFor(() => !Buttons(chat).Contains(button), 2000);
    }

    [Fact]
    public void MainScreenButtonEndsTheChatInTheMainMenu()
    {
        Signed.In("chat-main");
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "LstLogInDate", DateTime.Now.ToString("o")));

        Press(Chat(), "На головну");

        AppPhone.Until(() => Device.TopActivity is LandingMenuActivity, 10, "the main menu");
        Assert.Single(Device.BackStack);
    }

    [Fact]
    public void ReminderQuestionIsSkippedOnceAsked()
    {
        Signed.In("chat-asked", sex: null);
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "ScheduleAsked", "1"));
        var chat = Chat();
        AppPhone.Until(() => Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Any()), 20, "the name field");
        Device.TypeText(Device.RunOnMain(() => Signed.All(chat.FindViewById(R.Id.MainActivity_ActionsContainer)).OfType<EditText>().Single()), "Петро");

        Press(chat, "Далі");
        Press(chat, "Пане");

        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the main question");
        Assert.Contains("Рада знайомству, шановний Пане Петро!", Messages(chat));
        Assert.DoesNotContain("Як часто нагадувати Вам про практику?", Messages(chat));
    }

    [Fact]
    public void FailedStepApologisesAndOffersTheChoicesAgain()
    {
        Signed.In("chat-error");
        Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, "UserSex", "1"));
        var chat = Chat();
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the main question");
        var host = HttpConductor.Instance.Host;
        // A host that answers every API call with an error: the blob storage.
        HttpConductor.Instance.Host = $"http://127.0.0.1:{Environment.GetEnvironmentVariable("MINDFULLNESS_BLOB_PORT")}/";
        try
        {
            Press(chat, "Поділитися настроєм");

            AppPhone.Until(() => Messages(chat).Contains("Вибачте, щось пішло не так. Спробуймо ще раз."), 30, "the apology");
        }
        finally
        {
            HttpConductor.Instance.Host = host;
        }
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Поділитися настроєм"), 20, "the choices again");
        Press(chat, "Поділитися настроєм");
        AppPhone.Until(() => Buttons(chat).Any(b => b.Text == "Тривога"), 20, "the moods");
    }
}
