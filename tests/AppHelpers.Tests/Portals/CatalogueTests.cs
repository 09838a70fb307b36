/*
 * Checks the catalogue that the seeded backend serves: topics, courses and lessons, meditations
 * and practices, trending and search results, promos, images, user messages, configuration, SAS
 * tokens, descriptions and the chat script. Most tests chain calls, taking ids or URLs from a list
 * call and using them as input to the next call. Results are compared with Cdn.ContainerUrl to
 * show that stored relative paths come back prefixed with the container address. The class takes
 * no constructor argument, but as part of the Backend collection its calls go out with the
 * conductor's token that the shared sign-in set.
 */
using System.Globalization;
using System.Net;
using App.Helpers.Objects;
using App.Helpers.Objects.InApp;
using App.Helpers.Portals;
using App.Helpers.Portals.InApp;
using App.Helpers.Settings;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.Worker;
using Microsoft.WindowsAzure.Storage.Blob;
using Mindfullness.Server;
using Newtonsoft.Json.Linq;
using V2 = App.Helpers.Portals.v2;
using V4 = App.Helpers.Portals.v4;

namespace AppHelpers.Tests.Portals;

/// <summary>What every user browses: topics, courses, media, search, promos, images, config, chat.</summary>
[Collection("Backend")]
public class CatalogueTests
{
    [Fact]
    public async Task TopicsAreListedAndDetailed()
    {
        // The first listed topic is used both as the id to detail and as the expected name, so the
        // list and the details must agree.
        var list = await Portal.Call<List<SearchResult>>(ok => TopicPortal.GetList(ok, null));
        var topic = await Portal.Call<Topic>(ok => TopicPortal.Details(ok, null, list[0].EntityId));
        // Topic entries in the list carry EntityType 3, the same type the search test expects
        // among its results.
        Assert.Equal((list[0].EntityName, 3), (topic.Name, list[0].EntityType));
        Assert.StartsWith(Cdn.ContainerUrl, topic.CdnThumbUrl);
    }

    [Fact]
    public async Task AFreeCourseComesWithItsLessonsOnTheCdn()
    {
        var list = await Portal.Call<List<Training>>(ok => TrainingPortal.GetList(ok, null));
        // A non-premium course is chosen because a premium one's details are refused without a
        // subscription.
        var course = await Portal.Call<Training>((ok, fail) => TrainingPortal.Details(ok, null, list.First(t => !t.IsPremium).Id, fail));
        Assert.Equal(3, course.Lessons.Count);
        Assert.All(course.Lessons, l => Assert.StartsWith(Cdn.ContainerUrl, l.MediaUrl));
    }

    [Fact]
    public async Task APremiumLessonRecordingIsReadOnlyWithTheToken()
    {
        // The first lesson marked with IsMediaPremium 1 is taken, whichever course it belongs to.
        var lesson = (await Portal.Call<List<Training>>(ok => TrainingPortal.GetList(ok, null))).SelectMany(t => t.Lessons).First(l => l.IsMediaPremium == 1);
        var token = await Portal.Call<string[]>(ok => UtilitiesPortal.RenewToken(ok, null));
        var http = new HttpClient();
        // token[0] is the SAS query that RenewToken returns; appended to the lesson URL it turns
        // the Forbidden response into OK.
        Assert.Equal(HttpStatusCode.Forbidden, (await http.GetAsync(lesson.MediaUrl)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(lesson.MediaUrl + token[0])).StatusCode);
    }

    [Fact]
    public async Task APremiumCourseIsRefusedWithoutASubscription()
    {
        var premium = (await Portal.Call<List<Training>>(ok => TrainingPortal.GetList(ok, null))).First(t => t.IsPremium);
        // The list already strips a premium course's lessons, and asking for its details fails
        // with 403.
        Assert.Empty(premium.Lessons);
        Assert.Equal(HttpStatusCode.Forbidden, await Portal.Status<Training>((ok, fail) => TrainingPortal.Details(ok, null, premium.Id, fail)));
    }

    [Fact]
    public async Task ALessonsMediaIdLeadsToItsCourse()
    {
        // 202 is a lesson's intro record id; the returned course must contain that lesson and own
        // it through TrainingId.
        var course = await Portal.Call<Training>((ok, fail) => TrainingPortal.DetailsByMediaIntrolId(ok, null, 202, fail));
        Assert.Contains(course.Lessons, l => l.IntroRecordId == 202 && l.TrainingId == course.Id);
    }

    [Fact]
    public async Task MeditationAndPracticeDetailsCarryTheirAuthorAndCdnUrls()
    {
        var v1 = await Portal.Call<Meditation>(ok => MeditationPortal.Details(ok, null, 21));
        var v2 = await Portal.Call<Meditation>((ok, fail) => V2.MeditationPortal.Details(ok, null, 21, fail));
        var practice = await Portal.Call<Practice>(ok => PracticePortal.Details(ok, null, 23));
        // The v1 and v2 detail calls for the same id must agree on name and duration.
        Assert.Equal((v1.Name, v1.Details.Duration), (v2.Name, v2.Details.Duration));
        Assert.Equal("Олена Коваль", practice.AuthorFullName);
        Assert.StartsWith(Cdn.ContainerUrl, practice.CdnMediaUrl);
    }

    [Fact]
    public async Task AnAuthorsMeditationsAndPracticesAreListedApart()
    {
        var meditations = await Portal.Call<List<Meditation>>(ok => MeditationPortal.GetListByAuthor(ok, null, 1));
        var practices = await Portal.Call<List<Practice>>(ok => PracticePortal.GetListByAuthor(ok, null, 1));
        Assert.Contains(meditations, m => m.Id == 21);
        // The author's practices must be exactly 23 and 25, in that order.
        Assert.Equal(new long[] { 23, 25 }, practices.Select(p => p.Id));
    }

    [Fact]
    public async Task TrendingListsUpToTenMedia()
    {
        var trending = await Portal.Call<List<SearchAllResult>>((ok, fail) => V2.MediaPortal.GetTrending(ok, null, fail));
        Assert.InRange(trending.Count, 1, 10);
    }

    [Fact]
    public async Task SearchRanksByMatchedWordsAndLimitsOnRequest()
    {
        // Search returns every match, and SearchLimit caps the result at five.
        var all = await Portal.Call<List<SearchAllResult>>((ok, fail) => V2.SearchPortal.Search("стрес тривога", null, ok, fail));
        var few = await Portal.Call<List<SearchAllResult>>((ok, fail) => V2.SearchPortal.SearchLimit("стрес тривога", null, ok, fail));
        var question = await Portal.Call<List<SearchAllResult>>((ok, fail) => V2.SearchPortal.SearchLimit("стрес чи тривога?", null, ok, fail));
        Assert.Equal(5, few.Count);
        // A query with an extra word and a question mark still yields between one and five
        // results.
        Assert.InRange(question.Count, 1, 5);
        Assert.True(all.Count > 5);
        // Matches span both entity types 3 and 4.
        Assert.Contains(all, r => r.EntityType == 3);
        Assert.Contains(all, r => r.EntityType == 4);
    }

    [Fact]
    public async Task MoodCriteriaFindMediaThroughTheEmotionsKeyWords()
    {
        var found = await Portal.Call<List<SearchAllResult>>((ok, fail) => MeditationFeedbackPortal.Search(ok, "хвилювання напруга", null, fail));
        // Mood words are matched against key words, and the top hit must be practice 23.
        Assert.Equal(23, found[0].EntityId);
    }

    [Fact]
    public async Task OnlyCurrentPromosAreShownAndTheirActionIsTaken()
    {
        // Assert.Single means exactly one promo is current; its callback URL is then sent back as
        // the promo action.
        var promo = Assert.Single(await Portal.Call<List<Promo>>((ok, fail) => PromoPortal.GetPromos(ok, null, fail)));
        await Portal.Call((ok, fail) => PromoPortal.PromoAction(ok, promo.PromoCallbackUrl, null, fail));
    }

    [Fact]
    public async Task TileAndBackgroundImagesAreOnTheCdn()
    {
        var pins = await Portal.Call<List<Tuple<int, string, string>>>(ok => V4.UtilitiesPortal.GetTileImages(ok, null));
        var tiles = await Portal.Call<List<string>>(ok => UtilitiesPortal.GetTileImages(ok, null));
        var all = await Portal.Call<List<string>>(ok => V4.UtilitiesPortal.GetAllImages(ok, null));
        var backgrounds = await Portal.Call<List<Tuple<int, string>>>((ok, fail) => UtilitiesPortal.GetBackground(ok, null, fail));
        // The third item of each v4 tile tuple must equal the v1 tile list, element for element
        // and in order.
        Assert.Equal(pins.Select(p => p.Item3), tiles);
        // Backgrounds and tiles together must be a subset of all images, and one background must
        // carry id 1.
        Assert.Subset(all.ToHashSet(), backgrounds.Select(x => x.Item2).Concat(tiles).ToHashSet());
        Assert.Contains(backgrounds, x => x.Item1 == 1);
    }

    [Fact]
    public async Task OnlyMessagesNewerThanTheGivenTimeAreReturned()
    {
        var all = await Portal.Call<List<UserMessage>>(ok => UtilitiesPortal.GetUserMessages(ok, new DateTime(2000, 1, 1), null));
        var newer = await Portal.Call<List<UserMessage>>(ok => UtilitiesPortal.GetUserMessages(ok, new DateTime(2025, 1, 1), null));
        // Exactly one message falls between 2000 and 1 January 2025, so the later cutoff drops one
        // result.
        Assert.Equal(all.Count - 1, newer.Count);
        CultureInfo.CurrentCulture = new CultureInfo("uk-UA"); // a phone in Ukrainian writes 13.01.2025
        var onUkrainianPhone = await Portal.Call<List<UserMessage>>(ok => UtilitiesPortal.GetUserMessages(ok, new DateTime(2025, 1, 13), null));
        // Under a day-first culture, 13 January must return the same count as 1 January, so the
        // date has to reach the server unchanged by the phone's culture; no seeded message lies
        // between those dates.
        Assert.Equal(newer.Count, onUkrainianPhone.Count);
    }

    [Fact]
    public async Task TheConfigCarriesTheEncryptedCdnUrl()
    {
        // The direct overload reports errors to View, whose HandleError rethrows, so a failure
        // surfaces from this await.
        var direct = await UtilitiesPortal.GetApplicationConfig(new View());
        var queued = await Portal.Call<ApplicationConfiguration>(ok => UtilitiesPortal.GetApplicationConfig(ok, null));
        // CdnUrl arrives encrypted and must decrypt to the container address.
        Assert.Equal(Cdn.ContainerUrl, new EncryptHelper().DecryptString(direct.CdnUrl));
        Assert.Equal(0.7, queued.PercentOfMediaAsBeingWatched);
    }

    [Fact]
    public async Task TheRenewedSasTokenLetsTheAppWriteToTheContainer()
    {
        var token = await Portal.Call<string[]>(ok => UtilitiesPortal.RenewToken(ok, null));
        // token[1] is the container URL and token[0] the SAS query; the trailing slash is trimmed
        // before the query is appended, and a unique blob name under uploads/ keeps runs apart.
        var blob = new CloudBlobContainer(new Uri(token[1].TrimEnd('/') + token[0])).GetBlockBlobReference("uploads/" + Portal.New("pick") + ".txt");
        await blob.UploadTextAsync("фото");
        // The upload is read back over plain HTTP at the container URL without the SAS query.
        Assert.Equal("фото", await new HttpClient().GetStringAsync(token[1] + blob.Name));
    }

    [Fact]
    public async Task TopicAndCourseDescriptionsAreServed()
    {
        var topic = await Portal.Call<ContentDescription>((ok, fail) => DescriptionPortal.GetTopicDescription(ok, null, fail));
        var course = await Portal.Call<ContentDescription>((ok, fail) => DescriptionPortal.GetTrainingDescription(ok, null, fail));
        Assert.NotEqual(topic.Title, course.Title);
    }

    [Fact]
    public async Task TheChatScriptHasEveryStepTypeAndItsButtonsAndConditionsParse()
    {
        // Every listed action type must occur in the script; other types may appear as well.
        var script = JArray.Parse(await Portal.Call<string>((ok, fail) => ChatPortal.GetChat(ok, null, fail)));
        Assert.Superset(new HashSet<string> { "Text", "CheckStored", "ShowButtons", "ShowTimeInput", "ShowTextInput", "ConditionText", "CheckLastLogin", "GetEmotions",
            "ShowMoods", "Survey", "SurveyDetailsPreparation", "SurveyDetails", "ProcessSurveyResults", "GetMeditationOffer", "ServerSave", "SaveNotification" },
            script.Select(s => (string)s["actiontype"]).ToHashSet());
        foreach (var step in script.Where(s => s["buttons"] != null))
        {
            var buttons = step.ToObject<ShowButtonsActionType>();
            // PopulateButtonsActions fills each button's Action from the raw JSON, and every
            // filled Action must be non-empty.
            buttons.PopulateButtonsActions(step["buttons"]);
            Assert.All(buttons.Buttons, x => Assert.NotEmpty(x.Action));
        }
        var conditional = script.First(s => (string)s["actiontype"] == "ConditionText");
        var text = conditional.ToObject<ConditionTextActionType>();
        // Each condition of the first ConditionText step must hold exactly one
        // SavedPropertyCondition.
        text.PopulateConditions(conditional["conditions"]);
        Assert.All(text.Conditions, c => Assert.IsType<SavedPropertyCondition>(Assert.Single(c.Condition)));
    }
}
