/*
 * Tests what a signed-in user does with media: creating and editing meditations, practices, topics
 * and an author profile, and recording watches, bookmarks, comments, ratings, shares and offline
 * copies. Counter tests read the count first and expect it plus one, so they hold whatever the
 * seeded media already carry. Tests that need a second user go through b.As, which signs in a new
 * account for the inner calls and then restores the fixture's token.
 */
using System.Globalization;
using System.Net;
using App.Helpers.Objects;
using App.Helpers.Portals;
using V2 = App.Helpers.Portals.v2;

namespace AppHelpers.Tests.Portals;

/// <summary>What a user does with media: authoring, watching, bookmarks, comments, ratings, shares, offline copies.</summary>
[Collection("Backend")]
public class MediaUseTests(Backend b)
{
    /// <summary>
    /// Creates a meditation authored by the user whose token is current and returns its id.
    /// </summary>
    static Task<long> NewMeditation(string name) =>
        Portal.Call<long>((ok, fail) => MeditationPortal.Save(ok, new Meditation { Name = name, KeyWords = ["тиша"], CdnMediaUrl = "media/morning.wav" }, null, fail));

    [Fact]
    public async Task AUsersMeditationIsSavedEditedAndDeleted()
    {
        var id = await NewMeditation("Моя");
        await Portal.Call<long>((ok, fail) => MeditationPortal.Edit(ok, new Meditation { Id = id, Name = "Моя тиша" }, null, fail));
        // The edited name must show in the author's list, read with the fixture's user id.
        Assert.Equal("Моя тиша", Assert.Single(await Portal.Call<List<Meditation>>(ok => MeditationPortal.GetListByAuthor(ok, null, b.UserId))).Name);
        // MediaPortal.Delete calls back with no value, so the callback is wrapped to complete the
        // task with true.
        await Portal.Call<bool>(ok => MediaPortal.Delete(() => ok(true), null, id));
        // Details of a deleted meditation come back as null through the success callback.
        Assert.Null(await Portal.Call<Meditation>(ok => MeditationPortal.Details(ok, null, id)));
    }

    [Fact]
    public async Task AnotherAuthorsMediumCannotBeEdited() =>
        Assert.Equal(HttpStatusCode.Forbidden, await Portal.Status<long>((ok, fail) => MeditationPortal.Edit(ok, new Meditation { Id = 21, Name = "Чуже" }, null, fail)));

    [Fact]
    public async Task AUsersPracticeIsSavedAndEdited()
    {
        var id = await Portal.Call<long>((ok, fail) => PracticePortal.Save(ok, new Practice { Name = "Крок" }, null, fail));
        await Portal.Call<long>((ok, fail) => PracticePortal.Edit(ok, new Practice { Id = id, Name = "Два кроки" }, null, fail));
        var practice = await Portal.Call<Practice>(ok => PracticePortal.Details(ok, null, id));
        // The practice comes back with TypeId 2, although none was sent.
        Assert.Equal(("Два кроки", 2), (practice.Name, practice.TypeId));
    }

    [Fact]
    public async Task ATopicAndAnAuthorProfileAreSaved()
    {
        var topic = await Portal.Call<long>((ok, fail) => TopicPortal.Save(ok, new Topic { Name = "Тиша" }, null, fail));
        var author = await Portal.Call<long>((ok, fail) => AuthorPortal.SaveAuthor(new Author { Description = "Пишу медитації" }, ok, null, fail));
        Assert.Equal("Тиша", (await Portal.Call<Topic>(ok => TopicPortal.Details(ok, null, topic))).Name);
        Assert.True(author > 0);
    }

    [Fact]
    public async Task WatchingCountsAViewAndFeedsStatsAndHistory()
    {
        var views = await Portal.Call<long>(ok => MeditationPortal.GetViews(ok, null, 101));
        // The watches are made by a fresh account, so its stats and history hold only these two
        // items.
        await b.As(Portal.New("watcher"), async id =>
        {
            await Portal.Call<string>(ok => MeditationPortal.AddWatch(ok, null, new WatchedMedia { MediaId = 101, UserId = id }));
            await Portal.Call<string>(ok => MeditationPortal.AddWatch(ok, null, new WatchedMedia { MediaId = 302, UserId = id }));
            var stats = await Portal.Call<WatchStats>((ok, fail) => StatsPortal.Details(ok, null, id, fail));
            var history = await Portal.Call<List<WatchedMediaExt>>(ok => UserPortal.GetFullHistory(id, ok, null));
            var recent = await Portal.Call<List<BookmarkedMedia>>(ok => V2.UserPortal.GetHistory(id, ok, null));
            // Two meditations were watched, TotalSeconds must be 13 (written as 8 + 5), and RowNum
            // must be 1.
            Assert.Equal((2, 8 + 5, 1), (stats.TotalMeditation, stats.TotalSeconds, stats.RowNum));
            // The history lists entity types and entity ids rather than the watched media ids, and
            // it must list them in this order.
            Assert.Equal(new[] { (4, 11L), (1, 21L) }, history.Select(h => (h.EntityType, h.EntityId)));
            Assert.Equal(21, Assert.Single(recent).Id);
        });
        // Media 101's view count rises by one for the watcher's watch.
        Assert.Equal(views + 1, await Portal.Call<long>(ok => MeditationPortal.GetViews(ok, null, 101)));
    }

    [Fact]
    public async Task BookmarksAreCountedCheckedAndListed()
    {
        var count = await Portal.Call<long>(ok => MeditationPortal.GetBookmarks(ok, null, 106));
        // One bookmark goes through v1 and one through v2, and both list calls must return both,
        // sorted 103 then 106.
        await Portal.Call<string>((ok, fail) => MeditationPortal.AddBookMark(ok, null, new Bookmarks { MediaId = 106 }, fail));
        await Portal.Call<string>((ok, fail) => V2.BookMarksPortal.AddBookMark(ok, null, new Bookmarks { MediaId = 103 }, fail));
        var v1 = await Portal.Call<List<BookmarkedMedia>>(ok => UserPortal.GetBookmarks(b.UserId, ok, null));
        var v2 = await Portal.Call<List<BookmarkedMedia>>((ok, fail) => V2.BookMarksPortal.GetBookmarks(ok, null, b.UserId, fail));
        Assert.Equal(count + 1, await Portal.Call<long>(ok => MeditationPortal.GetBookmarks(ok, null, 106)));
        Assert.True(await Portal.Call<bool>((ok, fail) => V2.BookMarksPortal.IsMediaBookmarked(ok, null, 106, fail)));
        Assert.Equal(new long[] { 103, 106 }, v1.Select(x => x.MediaId));
        Assert.Equal(v1.Select(x => x.MediaId), v2.Select(x => x.MediaId));
    }

    [Fact]
    public async Task CommentsAreAddedEditedPagedAndDeleted()
    {
        var count = await Portal.Call<long>(ok => MeditationPortal.GetCommentsCount(ok, null, 102));
        // AddComment returns the new comment's id as a string.
        var id = long.Parse(await Portal.Call<string>((ok, fail) => MeditationPortal.AddComment(ok, null, new MeditationComments { MediaId = 102, Text = "Дякую" }, fail)));
        await Portal.Call<string>((ok, fail) => MeditationPortal.EditComment(ok, null, new MeditationComments { Id = id, MediaId = 102, Text = "Дуже дякую" }, fail));
        var page = await Portal.Call<List<MeditationComments>>(ok => MeditationPortal.GetCommentsList(ok, null, 102, 0));
        // Page 0 must start with the edited text, and the count must rise by one.
        Assert.Equal(("Дуже дякую", count + 1), (page[0].Text, await Portal.Call<long>(ok => MeditationPortal.GetCommentsCount(ok, null, 102))));
        await Portal.Call<string>((ok, fail) => MeditationPortal.DeleteComment(ok, null, id, fail));
        // Deleting the comment brings the count back to its starting value.
        Assert.Equal(count, await Portal.Call<long>(ok => MeditationPortal.GetCommentsCount(ok, null, 102)));
    }

    [Fact]
    public async Task RatingsAverageOverUsersAndAReactionCanCarryAComment()
    {
        var media = await NewMeditation("Оцінки");
        // A second user rates the new medium 2 before the tester reacts with 5.
        await b.As(Portal.New("rater"), _ => Portal.Call<string>((ok, fail) => MeditationPortal.AddRating(ok, null, new MeditationReaction { MediaId = media, ReactionId = 2 }, fail)));
        var average = await Portal.Call<string>((ok, fail) => MeditationPortal.AddReactionWithComments(ok, null,
            new MeditationReactionExtended { MediaId = media, ReactionId = 5, Comment = new ReactionComment { comment = "Чудово" } }, fail));
        // The reaction call returns the average over both users, (2 + 5) / 2 = 3.5, as a string
        // parsed with the invariant culture.
        Assert.Equal(3.5, double.Parse(average, CultureInfo.InvariantCulture));
        Assert.True(await Portal.Call<bool>(ok => UserPortal.HasReactionbeenSet(media, ok)));
        // The reaction's comment is counted as the medium's only comment.
        Assert.Equal(1, await Portal.Call<long>(ok => MeditationPortal.GetCommentsCount(ok, null, media)));
    }

    [Fact]
    public async Task SharesAreCounted()
    {
        var before = int.Parse(await Portal.Call<string>(ok => MediaPortal.GetSharesCount(ok, 101, null)));
        // AddShare answers with the new share count as a string.
        Assert.Equal(before + 1, int.Parse(await Portal.Call<string>(ok => MediaPortal.AddShare(ok, null, new MeditationShares { MediaId = 101 }))));
    }

    [Fact]
    public async Task AnOfflineCopyIsListedOnceAndDeletedWithTheItemInTheDeleteBody()
    {
        var saved = await Portal.Call<long>((ok, fail) => OfflineMediaPortal.Save(ok, new OfflineMedia { MediaId = 102 }, null, fail));
        // Saving the same medium offline a second time returns the first id instead of creating a
        // copy.
        Assert.Equal(saved, await Portal.Call<long>((ok, fail) => OfflineMediaPortal.Save(ok, new OfflineMedia { MediaId = 102 }, null, fail)));
        var item = Assert.Single(await Portal.Call<List<OfflineMedia>>(ok => OfflineMediaPortal.GetList(ok, null, b.UserId)));
        // Delete takes the listed item itself, sent in the request body, and reports success as
        // true.
        Assert.True(await Portal.Call<bool>((ok, fail) => OfflineMediaPortal.Delete(ok, item, null, fail)));
        Assert.Empty(await Portal.Call<List<OfflineMedia>>(ok => OfflineMediaPortal.GetList(ok, null, b.UserId)));
    }
}
