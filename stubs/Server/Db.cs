// Stands in for the data layer of the app's server: the in-memory state, seeded from seed.json,
// and the rules the routes share (who is signed in, media look-up, aggregates, search, stats,
// queued work).
using App.Helpers.Objects;
using App.Helpers.Objects.InApp;
using App.Helpers.Objects.Organization;
using App.Helpers.Objects.Survey;
using App.Helpers.Objects.UserDemographics;
using App.Helpers.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mindfullness.Server;

/// <summary>A user with the public profile the chat saves.</summary>
public class Person : User
{
    public string PublicName { get; set; }
    public int? PublicSex { get; set; }
}

/// <summary>A course with the key words the search and the survey offers match.</summary>
public class Course : Training
{
    public string[] KeyWords { get; set; }
}

/// <summary>A questionnaire with what the server needs to score it and to offer content.</summary>
public class SeedSurvey : CompleteSurvey
{
    public string Description { get; set; }
    public int SurveyType { get; set; }
    /// <summary>Question id to the area its answer scores.</summary>
    public Dictionary<long, string> Areas { get; set; }
    public Dictionary<string, string> Colors { get; set; }
    /// <summary>Area to the header of the personalised offer (the area is also the key word).</summary>
    public Dictionary<string, string> Offers { get; set; }
}

public class Org : Organization
{
    public int Seats { get; set; }
    public List<OrganizationMember> Members { get; set; } = new();
}

public class Device : DeviceRegistrationInfo
{
    public long Id { get; set; }
    public string AuthToken { get; set; }
    public string LinkCode { get; set; }
}

/// <summary>Work the server queues; it reports "Processing" until Ready and then runs once.</summary>
public class Job
{
    public DateTime Ready;
    public Func<long> Work;
    public long? EntityId;
}

public class SurveyResponse
{
    public long UserId, SurveyId;
    public DateTime Time;
    public Dictionary<string, int> Results;
}

public sealed class Db
{
    // Seeded
    public List<Person> Users = new();
    public List<Author> Authors = new();
    public List<Meditation> Media = new();
    public List<Topic> Topics = new();
    public List<Course> Trainings = new();
    public List<Promo> Promos = new();
    public List<Tuple<int, string, string>> Tiles = new();
    public List<Tuple<int, string>> Backgrounds = new();
    public List<UserMessage> Messages = new();
    public JArray Chat = new();
    public List<SeedSurvey> Surveys = new();
    public EmotionRequestResult Emotions = new();
    public List<CodeRecord> Codes = new();
    public List<Org> Organizations = new();
    public UserDemRequest Demographics;
    public Dictionary<string, ContentDescription> Descriptions = new();
    public ApplicationConfiguration Config = new();

    // Saved by the app
    public List<WatchedMedia> Watched = new();
    public List<Bookmarks> Bookmarks = new();
    public List<MeditationComments> Comments = new();
    public List<MeditationReaction> Reactions = new();
    public List<MeditationShares> Shares = new();
    public List<OfflineMedia> Offline = new();
    public Dictionary<long, NotificationSchedule> Schedules = new();
    public List<MoodResponse> Moods = new();
    public List<MeditationFeedback> Feedback = new();
    public List<Device> Devices = new();
    public Dictionary<string, Job> Jobs = new();
    public List<SubscriptionInfo> Subscriptions = new();
    public List<(long Code, long User)> Redeemed = new();
    public Dictionary<long, UserDemographics> Demography = new();
    public List<SurveyResponse> Responses = new();
    public Dictionary<long, string> OfferAreas = new();
    public List<(long Promo, long User)> PromoActions = new();
    public HashSet<string> Deleted = new();

    long _id = 10000;

    public long Next() => ++_id;

    public static Db Load()
    {
        using var s = typeof(Db).Assembly.GetManifestResourceStream("seed.json");
        return JsonConvert.DeserializeObject<Db>(new StreamReader(s).ReadToEnd());
    }

    public static T Copy<T>(object o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));

    #region Users

    /// <summary>The user of a valid Bearer header. A user known to the token but not to this
    /// state (the server was restarted) is taken back from the token's claims.</summary>
    public Person Bearer(string header)
    {
        var c = header != null && header.StartsWith("Bearer ") ? Auth.Check(header.Substring(7)) : null;
        var exid = (string)c?["exid"];
        if (exid == null || Deleted.Contains(exid)) return null;
        var id = (long)c["id"];
        return Users.FirstOrDefault(u => u.Exid == exid) ?? Add(new Person
        {
            Id = Users.Any(u => u.Id == id) ? Next() : id, Exid = exid, Name = (string)c["name"], Email = (string)c["email"],
            AuthorPick = (string)c["pick"], Created = DateTime.Parse((string)c["created"], null, System.Globalization.DateTimeStyles.RoundtripKind)
        });
    }

    /// <summary>Finds the user of a provider account, or creates it at its first sign-in.</summary>
    public Person SignIn(JObject claims)
    {
        var exid = (string)claims["sub"];
        Deleted.Remove(exid);
        return Users.FirstOrDefault(u => u.Exid == exid)
            ?? Add(new Person { Id = Next(), Exid = exid, Name = (string)claims["name"], Email = (string)claims["email"], Created = DateTime.UtcNow });
    }

    Person Add(Person p)
    {
        Users.Add(p);
        return p;
    }

    public Person UserById(long id) => Users.FirstOrDefault(u => u.Id == id);

    /// <summary>A copy of the user as the app reads it: the picture at its CDN address.</summary>
    public Person Picture(Person u)
    {
        if (u == null) return null;
        var o = Copy<Person>(u);
        o.AuthorPick = Cdn.Url(u.AuthorPick);
        return o;
    }

    public bool Subscribed(long userId) => Subscriptions.Any(s => s.UserId == userId && s.ValidUntil > DateTime.UtcNow);

    #endregion

    #region Media

    /// <summary>A meditation or practice by its media id or its own id (one id space).</summary>
    public Meditation Find(long id) => Media.FirstOrDefault(m => m.MediaId == id || m.Id == id);

    /// <summary>The media id records are kept under.</summary>
    public long Key(long id) => Find(id)?.MediaId ?? id;

    /// <summary>The course and lesson whose intro or main record has this media id.</summary>
    public (Course Course, Lesson Lesson) LessonOf(long mediaId)
    {
        foreach (var t in Trainings)
            foreach (var l in t.Lessons)
                if (l.IntroRecordId == mediaId || l.MediaRecordId == mediaId) return (t, l);
        return (null, null);
    }

    public int Duration(long mediaId)
    {
        var (_, l) = LessonOf(mediaId);
        return Find(mediaId)?.Details?.Duration ?? (l == null ? 0 : l.IntroRecordId == mediaId ? l.IntroDuration : l.MediaDuration);
    }

    public double Rating(long mediaId)
    {
        var r = Reactions.Where(x => x.MediaId == mediaId).ToList();
        return r.Count == 0 ? 0 : Math.Round(r.Average(x => x.ReactionId), 2);
    }

    /// <summary>A medium as the app gets it: URLs on the CDN, author and aggregates filled.</summary>
    public T Out<T>(Meditation m) where T : BaseMediaDetailedModel
    {
        var o = Copy<Meditation>(m);
        o.CdnMediaUrl = Cdn.Url(m.CdnMediaUrl);
        o.CdnThumbUrl = Cdn.Url(m.CdnThumbUrl);
        o.AuthorFullName = UserById(m.AuthorId)?.Name ?? m.AuthorFullName;
        o.AgregatedValues = new AgregatedInformation
        {
            Comments = Comments.Count(c => c.MediaId == m.MediaId && c.Active),
            Rating = Rating(m.MediaId),
            Views = Watched.Count(w => w.MediaId == m.MediaId),
            Bookmarks = Bookmarks.Count(b => b.MediaId == m.MediaId)
        };
        return Copy<T>(o);
    }

    public SearchAllResult Sr(Meditation m) => new()
    {
        EntityId = m.Id, MediaId = m.MediaId, EntityName = m.Name, EntityAuthor = UserById(m.AuthorId)?.Name ?? m.AuthorFullName,
        EntityThumbnail = Cdn.Url(m.CdnThumbUrl), EntityType = m.TypeId, EntityRating = Rating(m.MediaId),
        EntityAverageColor = m.Details?.ThumbnailAverageColor, Duration = m.Details?.Duration ?? 0, Premium = m.Premium
    };

    public SearchAllResult Sr(Course t) => new()
    {
        EntityId = t.Id, EntityName = t.Name, EntityThumbnail = Cdn.Url(t.Img), EntityType = 4, EntityAverageColor = "#ffffff",
        Duration = t.Lessons.Sum(l => l.MediaDuration), Premium = t.IsPremium ? 1 : 0
    };

    public SearchResult Sr(Topic t) => new()
    {
        EntityId = t.Id, EntityName = t.Name, EntityThumbnail = Cdn.Url(t.CdnThumbUrl), EntityType = 3, EntityAverageColor = t.Details?.ThumbnailAverageColor
    };

    public BookmarkedMedia Bm(Meditation m, DateTime at)
    {
        var o = Out<Meditation>(m);
        return new BookmarkedMedia
        {
            Id = m.Id, Created = at, DetaildId = m.Details?.id ?? 0, Duration = o.Details?.Duration ?? 0, Type = o.Details?.Type,
            ThumbnailAverageColor = o.Details?.ThumbnailAverageColor, Rating = o.AgregatedValues.Rating, CdnMediaUrl = o.CdnMediaUrl,
            CdnThumbUrl = o.CdnThumbUrl, Name = m.Name, Description = m.Description, KeyWords = m.KeyWords, AuthorId = m.AuthorId,
            AuthorFullName = o.AuthorFullName, Active = m.Active, MediaId = m.MediaId, TypeId = m.TypeId, Premium = m.Premium
        };
    }

    public Course Out(Course t)
    {
        var o = Copy<Course>(t);
        o.Img = Cdn.Url(t.Img);
        foreach (var l in o.Lessons)
        {
            l.TrainingId = t.Id;
            l.IntroUrl = Cdn.Url(l.IntroUrl, l.IsIntroPremium == 1);
            l.MediaUrl = Cdn.Url(l.MediaUrl, l.IsMediaPremium == 1);
        }
        return o;
    }

    public WatchedMediaExt Ext(WatchedMedia w)
    {
        var e = new WatchedMediaExt { Id = w.Id, MediaId = w.MediaId, UserId = w.UserId, Created = w.Created };
        var m = Find(w.MediaId);
        var (t, l) = LessonOf(w.MediaId);
        if (m != null)
        {
            (e.EntityId, e.EntityName, e.EntityThumbnail, e.EntityType, e.Premium) = (m.Id, m.Name, Cdn.Url(m.CdnThumbUrl), m.TypeId, m.Premium);
            e.EntityAverageColor = m.Details?.ThumbnailAverageColor;
        }
        else if (t != null)
            (e.EntityId, e.EntityName, e.EntityThumbnail, e.EntityType, e.Premium, e.EntityAverageColor) = (t.Id, t.Name + ": " + l.Name, Cdn.Url(t.Img), 4, t.IsPremium ? 1 : 0, "#ffffff");
        return e;
    }

    /// <summary>Every path on the CDN the seed names: images (0 s) and audio with its length.</summary>
    public IEnumerable<(string Path, int Seconds, bool Premium)> Files()
    {
        var audio = Media.Select(m => (m.CdnMediaUrl, m.Details.Duration, false))
            .Concat(Trainings.SelectMany(t => t.Lessons).SelectMany(l => new[] { (l.IntroUrl, l.IntroDuration, l.IsIntroPremium == 1), (l.MediaUrl, l.MediaDuration, l.IsMediaPremium == 1) }));
        return Images().Select(p => (p, 0, false)).Concat(audio).Where(f => !string.IsNullOrEmpty(f.Item1) && !f.Item1.StartsWith("http")).DistinctBy(f => (f.Item1, f.Item3));
    }

    public IEnumerable<string> Images() => Users.Select(u => u.AuthorPick).Concat(Media.Select(m => m.CdnThumbUrl)).Concat(Topics.Select(t => t.CdnThumbUrl))
        .Concat(Trainings.Select(t => t.Img)).Concat(Promos.Select(p => p.PromoImageUrl)).Concat(Tiles.Select(t => t.Item3))
        .Concat(Backgrounds.Select(b => b.Item2)).Where(p => !string.IsNullOrEmpty(p)).Distinct();

    #endregion

    #region Search and statistics

    /// <summary>Media, topics and courses whose name, description, author or key words contain
    /// words of the phrase; most matched words first, then rating.</summary>
    public List<SearchAllResult> Search(string phrase, int take)
    {
        var terms = Words(phrase);
        int Hits(IEnumerable<string> fields) => terms.Count(t => fields.Any(f => f != null && f.ToLowerInvariant().Contains(t)));
        return Media.Where(m => m.Active).Select(m => (Hits(new[] { m.Name, m.Description, UserById(m.AuthorId)?.Name }.Concat(m.KeyWords ?? [])), Sr(m)))
            .Concat(Topics.Select(t => (Hits(new[] { t.Name, t.Description }.Concat(t.KeyWords ?? [])), new SearchAllResult(Sr(t)))))
            .Concat(Trainings.Select(t => (Hits(new[] { t.Name }.Concat(t.KeyWords ?? []).Concat(t.Lessons.Select(l => l.Name))), Sr(t))))
            .Where(x => x.Item1 > 0).OrderByDescending(x => x.Item1).ThenByDescending(x => x.Item2.EntityRating)
            .Select(x => x.Item2).Take(take).ToList();
    }

    /// <summary>Media for a mood: the emotion names are turned into their key words, and media
    /// sharing the most key words come first.</summary>
    public List<SearchAllResult> MoodSearch(string criteria)
    {
        var words = Words(criteria);
        var keys = words.Concat(Emotions.Reactions.SelectMany(r => r.Emotions).Where(e => words.Contains(e.EmotionName.ToLowerInvariant()))
            .Select(e => e.KeyWord.ToLowerInvariant())).ToHashSet();
        return Media.Where(m => m.Active).Select(m => (n: (m.KeyWords ?? []).Count(k => keys.Contains(k.ToLowerInvariant())), m)).Where(x => x.n > 0)
            .OrderByDescending(x => x.n).ThenByDescending(x => Rating(x.m.MediaId)).Select(x => Sr(x.m)).ToList();
    }

    static List<string> Words(string s) => (s ?? "").ToLowerInvariant().Split(new[] { ' ', ',', '+', '?', '!', '.', ';', ':', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();

    /// <summary>Sessions, seconds and the streak: days in a row, up to today or yesterday,
    /// with at least one watched medium.</summary>
    public WatchStats Stats(long userId)
    {
        var mine = Watched.Where(w => w.UserId == userId).ToList();
        var days = mine.Select(w => w.Created.Date).ToHashSet();
        var day = DateTime.UtcNow.Date;
        if (!days.Contains(day)) day = day.AddDays(-1);
        int row = 0;
        for (; days.Contains(day); day = day.AddDays(-1)) row++;
        return new WatchStats { TotalMeditation = mine.Count, TotalSeconds = mine.Sum(w => Duration(w.MediaId)), RowNum = row };
    }

    /// <summary>Media and courses for a survey area, with the survey's header for it.</summary>
    public SurveyOfferResult Offer(SeedSurvey s, string area)
    {
        var key = area.ToLowerInvariant();
        bool Has(string[] k) => (k ?? []).Any(w => w.ToLowerInvariant() == key);
        return new SurveyOfferResult
        {
            SurveyId = s.Id,
            OfferHeaderText = s.Offers.TryGetValue(area, out var h) ? h : area,
            Results = Media.Where(m => m.Active && Has(m.KeyWords)).Select(Sr).Concat(Trainings.Where(t => Has(t.KeyWords)).Select(Sr)).ToList()
        };
    }

    #endregion

    #region Queued work

    public string Enqueue(Func<long> work)
    {
        var id = Guid.NewGuid().ToString("N");
        Jobs[id] = new Job { Ready = DateTime.UtcNow.AddSeconds(1), Work = work };
        return id;
    }

    /// <summary>Runs the queued work whose time has come; called before every request.</summary>
    public void Pump()
    {
        foreach (var j in Jobs.Values.Where(j => j.EntityId == null && j.Ready <= DateTime.UtcNow))
            j.EntityId = j.Work();
    }

    #endregion
}
