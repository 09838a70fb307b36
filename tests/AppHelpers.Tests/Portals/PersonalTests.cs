/*
 * Covers the signed-in user's own data: moods, meditation feedback, reminder schedules,
 * demographics, promo codes and questionnaire answers, history and offers. Each test calls one
 * portal through Portal.Call, or Portal.Status where only the HTTP status matters. The survey
 * tests share the Answer helper and post fixed answers to survey 61. They then check the per-area
 * scores, history and offers that follow from those answers.
 */
using System.Net;
using App.Helpers.Objects;
using App.Helpers.Objects.Survey;
using App.Helpers.Objects.UserDemographics;
using App.Helpers.Portals;

namespace AppHelpers.Tests.Portals;

/// <summary>The user's own data: moods, feedback, reminders, demographics, promo codes, questionnaires.</summary>
[Collection("Backend")]
public class PersonalTests(Backend b)
{
    [Fact]
    public async Task MoodsAreOfferedAndTheChosenOneIsSaved()
    {
        var moods = await Portal.Call<EmotionRequestResult>((ok, fail) => EmotionPortal.GetEmotions(ok, null, fail));
        // First throws if no reaction has the mood "anxiety"; its Uk text and joined emotion names
        // make up the saved response.
        var mood = moods.Reactions.First(r => r.Mood == "anxiety");
        var saved = await Portal.Call<string>((ok, fail) => EmotionPortal.PutEmotion(
            new MoodResponse { Mood = mood.Uk, Emotions = string.Join(",", mood.Emotions.Select(e => e.EmotionName)), SavedAt = DateTime.Now }, ok, null, fail));
        // The reply is a string holding a positive numeric id.
        Assert.True(long.Parse(saved) > 0);
        Assert.InRange(moods.Reactions.Count, 1, 6);
    }

    [Fact]
    public async Task FeedbackIsAskedForAndGiven()
    {
        // Neither call has an assertion, so the test passes or fails only on how the two awaited
        // calls end.
        await Portal.Call((ok, fail) => MeditationFeedbackPortal.Get(ok, 102, null, fail));
        await Portal.Call((ok, fail) => MeditationFeedbackPortal.Put(new MeditationFeedback { MediaId = 102, MoodId = 3, Feedback = 1 }, ok, null, fail));
    }

    [Fact]
    public async Task TheReminderScheduleIsSavedAndReportedOnlyWhenUpdated()
    {
        // The cutoff is two minutes before the save, so the saved schedule counts as an update
        // after it.
        var since = DateTime.UtcNow.AddMinutes(-2);
        await Portal.Call((ok, fail) => NotoficationSchedulePortal.SaveNotificationSchedulle(
            new NotificationSchedule { Cadence = 1, Time = 21 * 60 + 45, Active = true, ValidUntil = DateTime.UtcNow.AddDays(30) }, ok, null, fail));
        var saved = await Portal.Call<NotificationSchedule>((ok, fail) => NotoficationSchedulePortal.Get(ok, null, fail));
        var update = await Portal.Call<NotificationSchedule>((ok, fail) => NotoficationSchedulePortal.GetUpdates(ok, null, since, fail));
        // Asking for updates since the saved Updated stamp must return null, because nothing is
        // newer than that stamp.
        var none = await Portal.Call<NotificationSchedule>((ok, fail) => NotoficationSchedulePortal.GetUpdates(ok, null, saved.Updated, fail));
        Assert.Equal((1305, saved.Id), (saved.Time, update.Id));
        Assert.Null(none);
    }

    [Fact]
    public async Task DemographicsAreAskedUntilAnswered()
    {
        var request = await Portal.Call<UserDemRequest>((ok, fail) => DemographicsDataPortal.GetDemoRequest(ok, null, fail));
        // The age group 25–34 answers the request, after which the next request must report type
        // "-1".
        await Portal.Call<string>((ok, fail) => DemographicsDataPortal.PutDemoRequest(new UserDemographics { AgeGroupStart = 25, AgeGroupEnd = 34 }, ok, null, fail));
        var again = await Portal.Call<UserDemRequest>((ok, fail) => DemographicsDataPortal.GetDemoRequest(ok, null, fail));
        Assert.Equal(10, request.RequestData.Count);
        Assert.Equal("-1", again.TypeOfRequest);
    }

    [Fact]
    public async Task TheUsersOwnPromoCodeIsIssuedOnce()
    {
        var first = await Portal.Call<CodeRecord>((ok, fail) => CodesPortal.GetMyCode(ok, null, fail));
        var second = await Portal.Call<CodeRecord>((ok, fail) => CodesPortal.GetMyCode(ok, null, fail));
        // Both calls must return the same code, and its CreatedBy must be b.UserId.
        Assert.Equal((first.Code, b.UserId), (second.Code, second.CreatedBy));
    }

    [Fact]
    public async Task RedeemingACodeAnswersWithTheStatusesTheProfileScreenShows()
    {
        var own = (await Portal.Call<CodeRecord>((ok, fail) => CodesPortal.GetMyCode(ok, null, fail))).Code;
        // Returns only the status of a redeem attempt, for the cases that are expected to fail.
        Task<HttpStatusCode> Redeem(string code) => Portal.Status<CodeRedeemResult>((ok, fail) => CodesPortal.PutCode(code, ok, null, fail));
        Assert.Equal(HttpStatusCode.NotFound, await Redeem("NO-SUCH-CODE"));
        // Redeeming the user's own code must return 406 NotAcceptable.
        Assert.Equal(HttpStatusCode.NotAcceptable, await Redeem(own));
        Assert.True((await Portal.Call<CodeRedeemResult>((ok, fail) => CodesPortal.PutCode("OLENA2024", ok, null, fail))).RequiresAppRestart);
        // The order matters: Conflict is expected only because the same code was redeemed
        // successfully on the line above.
        Assert.Equal(HttpStatusCode.Conflict, await Redeem("OLENA2024"));
    }

    /// <summary>
    /// Posts one questionnaire answer as a map from question id to the chosen value.
    /// </summary>
    static Task<SurveyResult> Answer(long survey, Dictionary<int, int> answers) =>
        Portal.Call<SurveyResult>((ok, fail) => SurveyPortal.Process(ok, null, answers, survey, fail));

    [Fact]
    public async Task AQuestionnaireIsListedAnsweredAndScoredByArea() => await b.As(Portal.New("surveyed"), async _ =>
    {
        var list = await Portal.Call<List<Tuple<long, string, string>>>((ok, fail) => SurveyPortal.List(ok, null, fail));
        // Item1 of the first listed tuple is used as the survey id for Details.
        var survey = await Portal.Call<CompleteSurvey>((ok, fail) => SurveyPortal.Details(ok, null, list[0].Item1, fail));
        // Question 3 gets 3 and every other question gets 1, so the single area scored 3 is the
        // one question 3 counts toward.
        var result = await Answer(survey.Id, survey.Questions.ToDictionary(q => (int)q.Id, q => q.Id == 3 ? 3 : 1));
        Assert.Equal(new Dictionary<string, int> { ["Стрес"] = 1, ["Тривога"] = 3, ["Сон"] = 1 }, result.Results);
        Assert.Equal(survey.Title, result.SurveyName);
    });

    [Fact]
    public async Task TheLastAnswersAndTheirHistoryAreReported() => await b.As(Portal.New("surveyed"), async _ =>
    {
        await Answer(61, new() { [1] = 3, [3] = 0, [5] = 0 });
        // Survey 61 is answered twice; question 3 changes from 0 to 2 and question 1 from 3 to 1.
        await Answer(61, new() { [1] = 1, [3] = 2, [5] = 0 });
        var last = await Portal.Call<SurveyResult>((ok, fail) => QuestionaryResponsePortal.GetResults(ok, null, fail));
        var history = await Portal.Call<SurveyHistoryResult>((ok, fail) => QuestionaryHistory.GetResults(ok, null, fail));
        // The latest result must reflect the second answer: 2 from question 3.
        Assert.Equal(2, last.Results["Тривога"]);
        // History must hold the question-1 area scores in answer order, 3 then 1, which puts the
        // oldest entry first.
        Assert.Equal(new[] { 3, 1 }, history.History.Select(h => h.Score.First(s => s.Name == "Стрес").Score));
        Assert.All(history.History[0].Score, s => Assert.StartsWith("#", s.Color));
    });

    [Fact]
    public async Task TheOfferFollowsTheTopAreaOrTheOneTheUserPicked() => await b.As(Portal.New("surveyed"), async _ =>
    {
        // Question 3 gets the highest value, 3, so its area is the top one that List offers before
        // the user picks anything.
        await Answer(61, new() { [1] = 0, [3] = 3, [5] = 1 });
        var top = await Portal.Call<SurveyOfferResult>((ok, fail) => SurveyPersonalizedOffer.List(ok, null, fail));
        // Picking another area for survey 61 must change what List returns next: it must now
        // include a premium item of entity type 4.
        await Portal.Call<string>((ok, fail) => SurveyPersonalizedOffer.Put(ok, null, 61, "Сон", fail));
        var picked = await Portal.Call<SurveyOfferResult>((ok, fail) => SurveyPersonalizedOffer.List(ok, null, fail));
        var stress = await Portal.Call<SurveyOfferResult>((ok, fail) => SurveyPersonalizedOffer.Get(ok, null, 61, "Стрес", fail));
        Assert.Equal("Спокій замість тривоги", top.OfferHeaderText);
        Assert.Contains(picked.Results, r => r.EntityType == 4 && r.Premium == 1);
        Assert.Contains(stress.Results, r => r.EntityId == 23);
    });
}
