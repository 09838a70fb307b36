// Stands in for the app's REST server: every route that the portals of AppHelpers and the direct calls
// of the app use, answered from the in-memory state (Db) with the status codes the app's handlers
// expect. Routes need a valid Bearer token (else 401) unless they are mapped as anonymous.
using System.Globalization;
using App.Helpers.Objects;
using App.Helpers.Objects.Organization;
using App.Helpers.Objects.Survey;
using App.Helpers.Objects.UserDemographics;
using App.Helpers.Settings;
using App.Helpers.Worker;
using Newtonsoft.Json;

namespace Mindfullness.Server;

/// <summary>One request: the signed-in user, the route values and the body.</summary>
sealed class Ctx
{
    public HttpContext H;
    public Person U;
    public string Body;

    /// <summary>A route value (its escaped slashes, which ASP.NET leaves as %2F, restored) or a query value.</summary>
    public string S(string k) => H.Request.RouteValues.TryGetValue(k, out var v) ? v?.ToString().Replace("%2F", "/", StringComparison.OrdinalIgnoreCase) : H.Request.Query[k].ToString();
    public long L(string k) => long.Parse(S(k));
    public T B<T>() => JsonConvert.DeserializeObject<T>(Body);
    /// <summary>A body the portals quote by hand: "\"text\"".</summary>
    public string Quoted => Body.Trim().Trim('"');
}

/// <summary>A reply of a bare status code.</summary>
sealed record Code(int Status);

/// <summary>Leaves Ctrl+C and SIGTERM to the process that hosts the server, so that they end it
/// (and LocalBackend's clean-up runs) instead of only stopping the web host.</summary>
sealed class HostedInProcess : IHostLifetime
{
    /// <summary>
    /// Both methods return completed tasks and register no handlers, unlike the default
    /// ConsoleLifetime of .NET hosting, whose WaitForStartAsync hooks Ctrl+C and SIGTERM to stop
    /// the application.
    /// </summary>
    public Task WaitForStartAsync(CancellationToken c) => Task.CompletedTask;
    public Task StopAsync(CancellationToken c) => Task.CompletedTask;
}

public static class Api
{
    static readonly Code NotFound = new(404), Forbidden = new(403);

    static DateTime Now => DateTime.UtcNow;

    /// <summary>Seeds the blob storage, then serves the API on 127.0.0.1:port.</summary>
    public static async Task<WebApplication> Start(int port)
    {
        var db = Db.Load();
        await Cdn.Seed(db, port);
        var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.Logging.ClearProviders();
        b.Services.AddSingleton<IHostLifetime, HostedInProcess>();
        b.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = b.Build();
        Map(app, db);
        await app.StartAsync();
        return app;
    }

    static T Add<T>(List<T> list, T item)
    {
        list.Add(item);
        return item;
    }

    static void Map(WebApplication app, Db d)
    {
        // A handler returns a Code (status, no body), a string (sent as it is) or an object
        // (sent as JSON; null becomes "null", which the app reads as "nothing").
        void On(string verb, string route, Func<Ctx, object> f, bool anon) => app.MapMethods(route, [verb], async (HttpContext h) =>
        {
            var c = new Ctx { H = h, Body = await new StreamReader(h.Request.Body).ReadToEndAsync() };
            object r;
            lock (d)
            {
                d.Pump();
                c.U = d.Bearer(h.Request.Headers.Authorization);
                r = anon || c.U != null ? f(c) : new Code(401);
            }
            if (r is Code k) { h.Response.StatusCode = k.Status; return; }
            h.Response.ContentType = "application/json; charset=utf-8";
            await h.Response.WriteAsync(r as string ?? JsonConvert.SerializeObject(r));
        });
        void Get(string r, Func<Ctx, object> f, bool anon = false) => On("GET", r, f, anon);
        void Put(string r, Func<Ctx, object> f) => On("PUT", r, f, false);
        void Post(string r, Func<Ctx, object> f, bool anon = false) => On("POST", r, f, anon);
        void Delete(string r, Func<Ctx, object> f) => On("DELETE", r, f, false);

        #region Account and users
        Post("api/v2/Account/signin", c =>
        {
            var p = c.Quoted.Split(">>>", 2);
            var claims = p.Length == 2 && (p[0] == "Google" || p[0] == "Facebook") ? Auth.ReadSignIn(p[1]) : null;
            return claims == null ? "{\"statusCode\":401}" : Auth.Reply(d.SignIn(claims));
        }, true);
        Post("api/v2/Account/Reauthenticate", c => d.Bearer("Bearer " + c.Quoted) is { } u ? Auth.Reply(u) : new Code(401), true);
        Get("api/v2/Account/{id:long}", c => d.Picture(d.UserById(c.L("id"))));
        Get("api/Account/{exid}", c => d.Picture(d.Users.FirstOrDefault(u => u.Exid == c.S("exid"))));
        Post("api/users", c =>
        {
            var u = c.B<User>();
            if (u.Id != c.U.Id) return Forbidden;
            (c.U.Name, c.U.AuthorPick, c.U.Email) = (u.Name ?? c.U.Name, u.AuthorPick ?? c.U.AuthorPick, u.Email ?? c.U.Email);
            return d.Picture(c.U);
        });
        Put("api/users/PublicUser", c =>
        {
            var p = c.B<PublicUser>();
            (c.U.PublicName, c.U.PublicSex) = (p.PublicName, p.PublicSex);
            return true;
        });
        Delete("api/users", c =>
        {
            d.Users.Remove(c.U);
            d.Deleted.Add(c.U.Exid);
            return true;
        });
        Get("api/users/fullhistory/{id:long}", c => d.Watched.Where(w => w.UserId == c.L("id")).OrderByDescending(w => w.Created).Select(d.Ext).ToList());
        Get("api/v2/Users/historical/{id:long}", c => d.Watched.Where(w => w.UserId == c.L("id")).OrderByDescending(w => w.Created)
            .Select(w => (w, m: d.Find(w.MediaId))).Where(x => x.m != null).DistinctBy(x => x.m.Id).Select(x => d.Bm(x.m, x.w.Created)).ToList());
        Put("api/author", c =>
        {
            var a = c.B<Author>();
            var o = d.Authors.FirstOrDefault(x => x.UserId == c.U.Id) ?? Add(d.Authors, new Author { Id = d.Next(), UserId = c.U.Id, Created = Now });
            (o.Active, o.Description, o.IntroVideoUrl, o.Promo) = (true, a.Description, a.IntroVideoUrl, a.Promo);
            return o.Id;
        });
        #endregion

        #region Media: details, authoring, counts, bookmarks, views, reactions, comments, shares
        object Create(Ctx c, Meditation m, int type)
        {
            (m.Id, m.MediaId, m.TypeId, m.AuthorId, m.AuthorFullName, m.Created, m.Active) = (d.Next(), d.Next(), type, c.U.Id, c.U.Name, Now, true);
            m.Details ??= new MediaDetails();
            m.Details.MediaId = m.MediaId;
            d.Media.Add(m);
            return m.Id;
        }
        object Edit(Ctx c, Meditation m)
        {
            var o = d.Media.FirstOrDefault(x => x.Id == m.Id);
            if (o == null) return NotFound;
            if (o.AuthorId != c.U.Id) return Forbidden;
            (o.Name, o.Description, o.KeyWords, o.Premium) = (m.Name, m.Description, m.KeyWords ?? o.KeyWords, m.Premium);
            (o.CdnMediaUrl, o.CdnThumbUrl) = (m.CdnMediaUrl ?? o.CdnMediaUrl, m.CdnThumbUrl ?? o.CdnThumbUrl);
            if (m.Details?.Duration > 0) o.Details = m.Details;
            return o.Id;
        }
        Put("api/Meditation", c => Create(c, c.B<Meditation>(), 1));
        Post("api/Meditation", c => Edit(c, c.B<Meditation>()));
        Put("api/Practice", c => Create(c, c.B<Meditation>(), 2));
        Post("api/Practice", c => Edit(c, c.B<Meditation>()));
        Get("api/Meditation/details/{id:long}", c => d.Find(c.L("id")) is { } m ? d.Out<Meditation>(m) : null);
        Get("api/v2/Meditation/{id:long}", c => d.Find(c.L("id")) is { } m ? d.Out<Meditation>(m) : null);
        Get("api/Practice/details/{id:long}", c => d.Find(c.L("id")) is { } m ? d.Out<Practice>(m) : null);
        Get("api/Meditation/User/{id:long}", c => d.Media.Where(m => m.AuthorId == c.L("id") && m.TypeId != 2).Select(d.Out<Meditation>).ToList());
        Get("api/Practice/User/{id:long}", c => d.Media.Where(m => m.AuthorId == c.L("id") && m.TypeId == 2).Select(d.Out<Practice>).ToList());
        Delete("api/Media/{id:long}", c => d.Find(c.L("id")) is not { } m ? NotFound : m.AuthorId != c.U.Id ? Forbidden : d.Media.Remove(m));
        Get("api/v2/Media", c => d.Media.Where(m => m.Active)
            .OrderByDescending(m => d.Watched.Count(w => w.MediaId == m.MediaId && w.Created > Now.AddDays(-30)))
            .ThenByDescending(m => d.Rating(m.MediaId)).ThenByDescending(m => m.Created).Take(10).Select(d.Sr).ToList());

        object AddBookmark(Ctx c)
        {
            var key = d.Key(c.B<Bookmarks>().MediaId);
            if (!d.Bookmarks.Any(b => b.MediaId == key && b.UserId == c.U.Id))
                d.Bookmarks.Add(new Bookmarks { Id = d.Next(), MediaId = key, UserId = c.U.Id, Created = Now });
            return d.Bookmarks.Count(b => b.MediaId == key);
        }
        object Bookmarked(long user) => d.Bookmarks.Where(b => b.UserId == user).OrderByDescending(b => b.Created)
            .Select(b => (b, m: d.Find(b.MediaId))).Where(x => x.m != null).Select(x => d.Bm(x.m, x.b.Created)).ToList();
        Put("api/Bookmarks", AddBookmark);
        Put("api/v2/Bookmarks", AddBookmark);
        Get("api/Bookmarks/{id:long}", c => d.Bookmarks.Count(b => b.MediaId == d.Key(c.L("id"))));
        Get("api/Bookmarks/Media/{id:long}", c => d.Bookmarks.Any(b => b.MediaId == d.Key(c.L("id")) && b.UserId == c.U.Id));
        Get("api/users/bookmarks/{id:long}", c => Bookmarked(c.L("id")));
        Get("api/v2/Bookmarks/{id:long}", c => Bookmarked(c.L("id")));

        Put("api/WatchedMedia", c =>
        {
            var w = c.B<WatchedMedia>();
            (w.Id, w.MediaId, w.UserId, w.Created) = (d.Next(), d.Key(w.MediaId), c.U.Id, Now);
            d.Watched.Add(w);
            return w.Id;
        });
        Get("api/WatchedMedia/{id:long}", c => d.Watched.Count(w => w.MediaId == d.Key(c.L("id"))));
        Get("api/Stats/{id:long}", c => d.Stats(c.L("id")));

        // A reaction is the user's rating (ReactionId) of a medium; the reply is the new average.
        object React(Ctx c)
        {
            var r = c.B<MeditationReactionExtended>();
            var key = d.Key(r.MediaId);
            d.Reactions.RemoveAll(x => x.MediaId == key && x.UserId == c.U.Id);
            d.Reactions.Add(new MeditationReaction { Id = d.Next(), MediaId = key, UserId = c.U.Id, ReactionId = r.ReactionId, Created = Now });
            if (!string.IsNullOrWhiteSpace(r.Comment?.comment))
                d.Comments.Add(new MeditationComments { Id = d.Next(), MediaId = key, UserId = c.U.Id, Text = r.Comment.comment, Active = true, Created = Now });
            return d.Rating(key);
        }
        Put("api/MeditationReaction", React);
        Put("api/MeditationReaction/Comment", React);
        Get("api/MeditationReaction/ReactionLeft/{id:long}", c => d.Reactions.Any(x => x.MediaId == d.Key(c.L("id")) && x.UserId == c.U.Id));

        MeditationComments Comment(MeditationComments x)
        {
            var o = Db.Copy<MeditationComments>(x);
            var u = d.UserById(x.UserId);
            (o.AuthorFullName, o.AuthorPick) = (u?.Name, Cdn.Url(u?.AuthorPick));
            return o;
        }
        object OwnComment(Ctx c, long id) => d.Comments.FirstOrDefault(x => x.Id == id && x.Active) is not { } o ? NotFound : o.UserId != c.U.Id ? Forbidden : o;
        Get("api/Comments/{id:long}", c => d.Comments.Count(x => x.MediaId == d.Key(c.L("id")) && x.Active));
        Get("api/Comments/{id:long}/{page:int}", c => d.Comments.Where(x => x.MediaId == d.Key(c.L("id")) && x.Active).OrderByDescending(x => x.Created)
            .Skip(10 * (int)c.L("page")).Take(10).Select(Comment).ToList());
        Put("api/Comments", c =>
        {
            var x = c.B<MeditationComments>();
            (x.Id, x.MediaId, x.UserId, x.Active, x.Created) = (d.Next(), d.Key(x.MediaId), c.U.Id, true, Now);
            d.Comments.Add(x);
            return x.Id;
        });
        Post("api/Comments", c =>
        {
            var x = c.B<MeditationComments>();
            if (OwnComment(c, x.Id) is not MeditationComments o) return OwnComment(c, x.Id);
            o.Text = x.Text;
            return o.Id;
        });
        Delete("api/Comments/{id:long}", c =>
        {
            if (OwnComment(c, c.L("id")) is not MeditationComments o) return OwnComment(c, c.L("id"));
            o.Active = false;
            return true;
        });

        Put("api/MediaShares", c =>
        {
            var s = c.B<MeditationShares>();
            (s.Id, s.MediaId, s.UserId, s.Created) = (d.Next(), d.Key(s.MediaId), c.U.Id, Now);
            d.Shares.Add(s);
            return d.Shares.Count(x => x.MediaId == s.MediaId);
        });
        Get("api/MediaShares/{id:long}", c => d.Shares.Count(x => x.MediaId == d.Key(c.L("id"))));

        Put("api/OfflineMedia", c =>
        {
            var o = c.B<OfflineMedia>();
            // One record a user and media: saving again answers the kept one.
            if (d.Offline.FirstOrDefault(x => x.UserId == c.U.Id && x.MediaId == d.Key(o.MediaId)) is { } kept) return kept.Id;
            (o.Id, o.MediaId, o.UserId, o.Created) = (d.Next(), d.Key(o.MediaId), c.U.Id, Now);
            d.Offline.Add(o);
            return o.Id;
        });
        Delete("api/OfflineMedia", c =>
        {
            var o = c.B<OfflineMedia>();
            return o != null && d.Offline.RemoveAll(x => x.UserId == c.U.Id && (o.Id != 0 ? x.Id == o.Id : x.MediaId == d.Key(o.MediaId))) > 0;
        });
        Get("api/OfflineMedia/{id:long}", c => d.Offline.Where(x => x.UserId == c.L("id")).ToList());
        #endregion

        #region Catalogue: topics, courses, search, promos, images, config, chat
        Get("api/Topic", c => d.Topics.Select(d.Sr).ToList());
        Get("api/Topic/{id:long}", c =>
        {
            var t = d.Topics.FirstOrDefault(x => x.Id == c.L("id"));
            if (t == null) return null;
            var o = Db.Copy<Topic>(t);
            o.CdnThumbUrl = Cdn.Url(t.CdnThumbUrl);
            return o;
        });
        Put("api/Topic", c =>
        {
            var t = c.B<Topic>();
            (t.Id, t.AuthorId, t.AuthorFullName, t.Created, t.Active) = (d.Next(), c.U.Id, c.U.Name, Now, true);
            d.Topics.Add(t);
            return t.Id;
        });

        // A premium course is served only to a user with a valid subscription (403 otherwise).
        object Course(Ctx c, Course t) => t == null ? null : t.IsPremium && !d.Subscribed(c.U.Id) ? Forbidden : d.Out(t);
        Get("api/Trainings", c => d.Trainings.Select(t => t.IsPremium && !d.Subscribed(c.U.Id) ? d.Out(new Course { Id = t.Id, Name = t.Name, Img = t.Img, IsPremium = true, Created = t.Created, Lessons = new() }) : d.Out(t)).ToList());
        Get("api/Trainings/{id:long}", c => Course(c, d.Trainings.FirstOrDefault(t => t.Id == c.L("id"))));
        Get("api/Trainings/Lessons/{id:long}", c => Course(c, d.LessonOf(c.L("id")).Course));
        Get("api/Description/{kind}", c => d.Descriptions.GetValueOrDefault(c.S("kind")), true);

        Get("api/v2/Search/{phrase}", c => d.Search(c.S("phrase"), 50));
        Get("api/v2/Search/{phrase}/lmt", c => d.Search(c.S("phrase"), 5));
        Get("api/MoodFeedbackOffering/{criteria}", c => d.MoodSearch(c.S("criteria")));

        Get("api/Promo", c => d.Promos.Where(p => p.StartDate <= Now && p.EndDate >= Now).OrderBy(p => p.PromoOrderNumber).Select(p =>
        {
            var o = Db.Copy<Promo>(p);
            o.PromoImageUrl = Cdn.Url(p.PromoImageUrl);
            return o;
        }).ToList());
        Put("api/Promo/{id:long}", c =>
        {
            var p = d.Promos.FirstOrDefault(x => x.Id == c.L("id"));
            if (p == null) return NotFound;
            if (!d.PromoActions.Contains((p.Id, c.U.Id))) d.PromoActions.Add((p.Id, c.U.Id));
            return p.PostActionMessage;
        });

        // RefreshToken layout: [0] the SAS query string ("?sv=...", read/write/create/list on the
        // blobs of both containers), [1] the public container URL ("http://127.0.0.1:{blob port}/devstoreaccount1/cdn/").
        Get("api/Utilities/RefreshToken", c => new[] { Cdn.Sas(), Cdn.ContainerUrl });
        Get("api/Utilities/Config", c =>
        {
            var o = Db.Copy<ApplicationConfiguration>(d.Config);
            o.CdnUrl = new EncryptHelper().EncryptString(Cdn.ContainerUrl);
            return o;
        }, true);
        Get("api/Utilities/Images", c => d.Tiles.OrderBy(t => t.Item1).Select(t => Cdn.Url(t.Item3)).ToList(), true);
        Get("api/Utilities/Background", c => d.Backgrounds.Select(b => Tuple.Create(b.Item1, Cdn.Url(b.Item2))).ToList(), true);
        Get("api/v4/Utilities/PinMenuData", c => d.Tiles.OrderBy(t => t.Item1).Select(t => Tuple.Create(t.Item1, t.Item2, Cdn.Url(t.Item3))).ToList());
        Get("api/v4/Utilities/Images", c => d.Images().Select(p => Cdn.Url(p)).ToList(), true);
        // The app sends DateTime.ToString() in the invariant culture with '/' turned into '-'.
        Get("api/Utilities/Messages/{since}", c =>
        {
            var s = c.S("since").Replace('-', '/');
            var since = DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var t) || DateTime.TryParse(s, out t) ? t : DateTime.MinValue;
            return d.Messages.Where(m => m.Created > since).OrderBy(m => m.Created).ToList();
        });
        Get("api/Chat", c => d.Chat.ToString(Formatting.None));
        #endregion

        #region Personal: moods, feedback, schedule, demographics, codes
        Get("api/MoodReactions", c => d.Emotions);
        Put("api/MoodReactions", c =>
        {
            var m = c.B<MoodResponse>();
            (m.Id, m.UserId, m.Created) = (d.Next(), c.U.Id, Now);
            d.Moods.Add(m);
            return m.Id;
        });
        // The player asks for feedback at the end of a medium: the request is kept (Feedback 0)
        // until the user answers with PUT.
        Get("api/MeditationFeedback/{id:long}", c => Add(d.Feedback, new MeditationFeedback { Id = d.Next(), UserId = c.U.Id, MediaId = d.Key(c.L("id")), Created = Now }).Id);
        Put("api/MeditationFeedback", c =>
        {
            var f = c.B<MeditationFeedback>();
            (f.Id, f.UserId, f.MediaId, f.Created) = (d.Next(), c.U.Id, d.Key(f.MediaId), Now);
            d.Feedback.RemoveAll(x => x.UserId == c.U.Id && x.MediaId == f.MediaId && x.Feedback == 0);
            d.Feedback.Add(f);
            return f.Id;
        });

        Put("api/NotificationSchedule", c =>
        {
            var s = c.B<NotificationSchedule>();
            var old = d.Schedules.GetValueOrDefault(c.U.Id);
            (s.Id, s.Created, s.Updated) = (old?.Id ?? d.Next(), old?.Created ?? Now, Now);
            d.Schedules[c.U.Id] = s;
            return s.Id;
        });
        Get("api/NotificationSchedule", c => d.Schedules.GetValueOrDefault(c.U.Id));
        Get("api/NotificationSchedule/{since}", c => d.Schedules.TryGetValue(c.U.Id, out var s)
            && s.Updated > DateTime.Parse(c.S("since"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) ? s : null);

        // "1" tells the app that the user has already answered.
        Get("api/DemograficsData", c => d.Demography.ContainsKey(c.U.Id) ? "1" : d.Demographics);
        Put("api/DemograficsData", c =>
        {
            var x = c.B<UserDemographics>();
            x.UserId = c.U.Id;
            d.Demography[c.U.Id] = x;
            return true;
        });

        // 404: no such code; 406: the user's own code; 409: already redeemed by this user.
        Put("api/Codes", c =>
        {
            var code = d.Codes.FirstOrDefault(x => string.Equals(x.Code, c.Quoted, StringComparison.OrdinalIgnoreCase));
            if (code == null) return NotFound;
            if (code.CreatedBy == c.U.Id) return new Code(406);
            if (d.Redeemed.Contains((code.Id, c.U.Id))) return new Code(409);
            d.Redeemed.Add((code.Id, c.U.Id));
            return new CodeRedeemResult { Message = $"Промокод {code.Code} активовано", RequiresAppRestart = true };
        });
        Get("api/Codes", c => d.Codes.FirstOrDefault(x => x.CreatedBy == c.U.Id)
            ?? Add(d.Codes, new CodeRecord { Id = d.Next(), Code = "MF" + c.U.Id, Action = 1, CreatedBy = c.U.Id, Created = Now }));
        #endregion

        #region Questionnaires and offers
        SeedSurvey Survey(long id) => d.Surveys.FirstOrDefault(s => s.Id == id);
        SurveyResponse Last(Ctx c) => d.Responses.LastOrDefault(r => r.UserId == c.U.Id);
        Get("api/Questionaries", c => d.Surveys.OrderBy(s => s.Priority).Select(s => Tuple.Create(s.Id, s.Title, s.Description)).ToList());
        Get("api/Questionaries/{id:long}", c => Survey(c.L("id")));
        // The answers are question id to score; each area sums the scores of its questions.
        Post("api/Questionaries/{id:long}", c =>
        {
            var s = Survey(c.L("id"));
            if (s == null) return NotFound;
            var res = s.Areas.Values.Distinct().ToDictionary(a => a, a => 0);
            foreach (var (q, score) in c.B<Dictionary<int, int>>())
                if (s.Areas.TryGetValue(q, out var a)) res[a] += score;
            d.Responses.Add(new SurveyResponse { UserId = c.U.Id, SurveyId = s.Id, Time = Now, Results = res });
            d.OfferAreas.Remove(c.U.Id);
            return new SurveyResult { SurveyId = s.Id, SurveyName = s.Title, Results = res };
        });
        Get("api/QuestionaryResponse", c => Last(c) is { } r ? new SurveyResult { SurveyId = r.SurveyId, SurveyName = Survey(r.SurveyId).Title, Results = r.Results } : null);
        Get("api/QuestionaryHistory", c =>
        {
            if (Last(c) is not { } last) return null;
            var s = Survey(last.SurveyId);
            return new SurveyHistoryResult
            {
                SurveyId = s.Id, SurveyType = s.SurveyType,
                History = d.Responses.Where(r => r.UserId == c.U.Id && r.SurveyId == s.Id).OrderBy(r => r.Time).Select(r => new SurveyHistoryResult.PastHistory
                {
                    PassingTime = r.Time,
                    Score = r.Results.Select(kv => new SurveyHistoryResult.ScoreSet { Name = kv.Key, Score = kv.Value, Color = s.Colors.GetValueOrDefault(kv.Key, "#9E9E9E") }).ToList()
                }).ToList()
            };
        });
        // The offer follows the area the user picked, else the highest-scoring area of the last answers.
        Get("api/SurveyPersonalizedOffer", c => Last(c) is { } r
            ? d.Offer(Survey(r.SurveyId), d.OfferAreas.GetValueOrDefault(c.U.Id) ?? r.Results.MaxBy(kv => kv.Value).Key) : null);
        Get("api/SurveyPersonalizedOffer/{id:long}/{area}", c => Survey(c.L("id")) is { } s ? d.Offer(s, c.S("area")) : null);
        Put("api/SurveyPersonalizedOffer/{id:long}/{area}", c =>
        {
            if (Survey(c.L("id")) == null) return NotFound;
            d.OfferAreas[c.U.Id] = c.S("area");
            return true;
        });
        #endregion

        #region Devices and queued work
        // Registration keeps the device's current user; a device of another user is re-linked
        // through api/UserDevice (PUT), which the app starts on 206.
        long SaveDevice(DeviceRegistrationInfo i)
        {
            var x = d.Devices.FirstOrDefault(v => v.ProviderToken == i.ProviderToken) ?? Add(d.Devices, new Device { Id = d.Next(), ProviderToken = i.ProviderToken, UserId = i.UserId });
            (x.UserTag, x.DeviceOs, x.DeviceManufacturer, x.DeviceModel) = (i.UserTag, i.DeviceOs, i.DeviceManufacturer, i.DeviceModel);
            return x.Id;
        }
        DeviceRegistrationInfo Registration(Ctx c)
        {
            var i = c.B<DeviceRegistrationInfo>();
            i.UserId = c.U.Id;
            return i;
        }
        Device Dev(Ctx c) => d.Devices.FirstOrDefault(v => v.ProviderToken == c.Quoted);
        Post("api/RegisteredDevice", c => SaveDevice(Registration(c)));
        Post("api/v2/RegisteredDevice", c =>
        {
            var i = Registration(c);
            return d.Enqueue(() => SaveDevice(i));
        });
        Get("api/RegisteredDevice", c => d.Devices.LastOrDefault(v => v.UserId == c.U.Id) is { } x ? Db.Copy<DeviceRegistrationInfo>(x) : null);
        Post("api/RegisteredDevice/DeviceToken", c => Dev(c) is { } x ? Db.Copy<DeviceRegistrationInfo>(x) : null);
        Post("api/UserDevice", c => Dev(c) is not { } x ? NotFound : x.UserId != c.U.Id ? new Code(206) : x.AuthToken ??= Guid.NewGuid().ToString("N"));
        Put("api/UserDevice", c =>
        {
            if (Dev(c) is not { } x) return NotFound;
            var u = c.U;
            return d.Enqueue(() =>
            {
                (x.UserId, x.AuthToken, x.LinkCode) = (u.Id, null, Random.Shared.Next(10000000, 100000000).ToString());
                return x.Id;
            });
        });
        // The code exists once the queued link is done; until then the answer is empty.
        Post("api/UserDevice/Link", c => Dev(c) is not { } x ? NotFound : x.UserId == c.U.Id && x.LinkCode != null ? x.LinkCode : "");
        Get("api/QueueProcess", c =>
        {
            var id = c.S("messageId");
            return !d.Jobs.TryGetValue(id, out var j) ? new QueueProcessingObject { ProcessId = id, Status = "EntityNotFound" }
                : new QueueProcessingObject { ProcessId = id, EngityID = j.EntityId ?? 0, Status = j.EntityId == null ? "Processing" : "Completed" };
        }, true);
        #endregion

        #region Subscriptions
        // A purchase token belongs to the first user who saves it: 410 for anyone else.
        object Subscribe(Ctx c)
        {
            var i = c.B<SubscriptionInfo>();
            if (string.IsNullOrWhiteSpace(i.PurchaseToken)) return new Code(422);
            if (d.Subscriptions.Any(s => s.PurchaseToken == i.PurchaseToken && s.UserId != c.U.Id)) return new Code(410);
            var from = i.PurchasedDate > 0 ? DateTimeOffset.FromUnixTimeMilliseconds((long)i.PurchasedDate).UtcDateTime : Now;
            var o = d.Subscriptions.FirstOrDefault(s => s.PurchaseToken == i.PurchaseToken)
                ?? Add(d.Subscriptions, new SubscriptionInfo { Id = d.Next(), UserId = c.U.Id, PurchaseToken = i.PurchaseToken, Created = Now, ValidUntil = from.AddMonths(1) });
            (o.OrderId, o.SkuType, o.PackageName, o.SubscriptionDetails, o.PurchasedDate, o.ContentToken, o.Updated) =
                (i.OrderId, i.SkuType, i.PackageName, i.SubscriptionDetails, i.PurchasedDate, i.ContentToken, Now);
            return o;
        }
        Post("api/v2/Subscription", Subscribe);
        Post("api/v2/Subscription/Receipt", Subscribe);
        Post("api/Subscription/Receipt", Subscribe);
        Get("api/v2/Subscription", c => d.Subscriptions.Where(s => s.UserId == c.U.Id).MaxBy(s => s.ValidUntil));
        Get("api/Subscription/{id:long}", c => d.Subscriptions.Where(s => s.UserId == c.L("id")).MaxBy(s => s.ValidUntil));
        Delete("api/Subscription/{id:long}", c => d.Subscriptions.RemoveAll(s => s.Id == c.L("id") && s.UserId == c.U.Id) > 0 ? true : NotFound);
        #endregion

        #region Organizations
        Org OrgById(long id) => d.Organizations.FirstOrDefault(o => o.Id == id);
        Organization Public(Org o) => o == null ? null : new Organization { Id = o.Id, Name = o.Name, OwnerId = o.OwnerId, Created = o.Created };
        Org Owned(Ctx c) => d.Organizations.FirstOrDefault(o => o.OwnerId == c.U.Id && o.Id == c.L("organizationId"));
        OrganizationMember Member(OrganizationMember m)
        {
            var u = d.UserById(m.UserId);
            return new OrganizationMember { LinkId = m.LinkId, UserId = m.UserId, InheritBenefits = m.InheritBenefits, Name = u?.Name, Email = u?.Email };
        }
        // Benefits go to at most Seats members (409 past that); only the owner manages them.
        object Benefit(Ctx c, bool on)
        {
            var id = c.L("organizationUserLinkId");
            var o = d.Organizations.FirstOrDefault(x => x.OwnerId == c.U.Id && x.Members.Any(m => m.LinkId == id));
            if (o == null) return NotFound;
            var m = o.Members.First(x => x.LinkId == id);
            if (on && !m.InheritBenefits && o.Members.Count(x => x.InheritBenefits) >= o.Seats) return new Code(409);
            m.InheritBenefits = on;
            return m.LinkId;
        }
        Get("api/Organizations/count/{id:long}", c => OrgById(c.L("id"))?.Members.Count ?? (object)NotFound);
        Get("api/Organizations/anonymous/{id:long}", c => Public(OrgById(c.L("id"))), true);
        Get("api/Organizations/connection", c => Public(d.Organizations.FirstOrDefault(o => o.Members.Any(m => m.UserId == c.U.Id))));
        Get("api/Organizations/user", c => Public(d.Organizations.FirstOrDefault(o => o.OwnerId == c.U.Id)));
        Post("api/Organizations", c =>
        {
            var x = c.B<Organization>();
            var o = d.Organizations.FirstOrDefault(o => o.OwnerId == c.U.Id) ?? Add(d.Organizations, new Org { Id = d.Next(), OwnerId = c.U.Id, Created = Now });
            o.Name = x.Name;
            return o.Id;
        });
        Put("api/Organizations/connection", c =>
        {
            var x = c.B<OrganizationConnection>();
            if (OrgById(x.OrganizationId) is not { } o) return NotFound;
            foreach (var other in d.Organizations) other.Members.RemoveAll(m => m.UserId == c.U.Id);
            var benefits = x.InheritBenefits && o.Members.Count(m => m.InheritBenefits) < o.Seats;
            return Add(o.Members, new OrganizationMember { LinkId = d.Next(), UserId = c.U.Id, InheritBenefits = benefits }).LinkId;
        });
        Delete("api/Organizations/connection", c => d.Organizations.Sum(o => o.Members.RemoveAll(m => m.UserId == c.U.Id)) > 0);
        Get("api/OrganizationUserManagment/availableSubscriptions", c => Owned(c) is { } o ? o.Seats : Forbidden);
        Get("api/OrganizationUserManagment", c => Owned(c) is { } o
            ? new Dictionary<bool, List<OrganizationMember>> { [o.Seats > 0] = o.Members.Select(Member).ToList() } : Forbidden);
        Put("api/OrganizationUserManagment", c => Benefit(c, true));
        Delete("api/OrganizationUserManagment", c => Benefit(c, false));
        #endregion
    }
}
