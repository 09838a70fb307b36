/*
 * Tests sign-in, token renewal, user lookup, profile saving and deletion, and the conductor's
 * failure paths against the shared backend. The backend is injected as b and already holds the
 * signed-in tester's token and id. Each test turns a portal's callbacks into an awaitable task
 * through Portal.Call or Portal.Status, so a failure callback surfaces as a Failed exception
 * carrying the HTTP status. Tests that change the conductor's host or token, or act as another
 * account, restore the fixture's values in finally blocks or through b.As, because
 * HttpConductor.Instance is shared.
 */
using System.Net;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Worker.HttpHandler;
using Mindfullness.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using V2 = App.Helpers.Portals.v2;

namespace AppHelpers.Tests.Portals;

/// <summary>
/// Joining the Backend collection gives these tests the one shared Backend instance and keeps them
/// from running in parallel with the collection's other classes, which matters because they change
/// the conductor's host and token.
/// </summary>
[Collection("Backend")]
public class AccountTests(Backend b)
{
    [Fact]
    public void SignInReadsTheApiHostFromTheCdnHostFileAndIssuesTheUsersToken()
    {
        // The fixture set Host to null before signing in, so this equality shows the conductor
        // filled it in during that first call.
        Assert.Equal(LocalBackend.ApiUrl, HttpConductor.Instance.Host);
        Assert.Equal(200, b.Jwt.statusCode);
        // The exid claim starts with the prefix given to Portal.New, followed by ten hex
        // characters.
        Assert.StartsWith("tester-", Backend.Claims(b.Jwt)["exid"].Value<string>());
    }

    [Fact]
    public async Task AForeignSignInTokenIsAnsweredWithStatusCode401()
    {
        // This overload passes no failure callback, so the rejection is read from the statusCode
        // field of the body that reaches the success callback.
        var raw = await Portal.Call<string>(ok => V2.AuthenticationPortal.Authenticate("not-a-test-token", "Google", ok, null));
        Assert.Equal(401, JObject.Parse(raw)["statusCode"].Value<int>());
    }

    [Fact]
    public async Task ReSignInGivesAFreshTokenOfTheSameUser()
    {
        var raw = await Portal.Call<string>(ok => V2.AuthenticationPortal.ReSignIn(b.Jwt.value.access_token, ok, null));
        // The renewed token's id claim must equal the fixture's user id, so renewal keeps the
        // identity.
        Assert.Equal(b.UserId, Backend.Claims(JsonConvert.DeserializeObject<JWTToken>(raw))["id"].Value<long>());
    }

    [Fact]
    public async Task AUserIsFoundByIdAndByProviderId()
    {
        var byId = await Portal.Call<User>((ok, fail) => V2.AuthenticationPortal.GetUserById(b.UserId, ok, null, fail));
        // The Exid read from the first lookup feeds the second lookup, so both lookup paths must
        // resolve to the same user.
        var byExid = await Portal.Call<User>((ok, fail) => UserPortal.GetUser(byId.Exid, ok, null, fail));
        Assert.Equal(b.UserId, byExid.Id);
    }

    [Fact]
    public async Task TheSavedNameAndPictureAreKept()
    {
        var saved = await Portal.Call<User>((ok, fail) => UserPortal.SaveUser(new User { Id = b.UserId, Name = "Нове ім'я", AuthorPick = "images/me.png" }, ok, null, fail));
        var read = await Portal.Call<User>((ok, fail) => V2.AuthenticationPortal.GetUserById(b.UserId, ok, null, fail));
        // The picture is saved as a relative path and read back prefixed with the CDN container,
        // e.g. "images/me.png" becomes Cdn.ContainerUrl + "images/me.png".
        Assert.Equal(("Нове ім'я", Cdn.ContainerUrl + "images/me.png"), (read.Name, read.AuthorPick));
        Assert.Equal(saved.Name, read.Name);
    }

    [Fact]
    public async Task ThePublicProfileIsSaved() =>
        await Portal.Call((ok, fail) => V2.UserPortal.SavePublicUser(new PublicUser { PublicName = "Тестер", PublicSex = 1 }, ok, null, fail));

    [Fact]
    public async Task ADeletedProfileIsGone()
    {
        long id = 0;
        // The profile is deleted as a fresh account so the fixture's user survives; its id is
        // captured for the lookup after b.As restores the tester's token.
        await b.As(Portal.New("leaver"), async me =>
        {
            id = me;
            await Portal.Call((ok, fail) => V2.UserPortal.DeleteLinkProfile(ok, null, fail));
        });
        // A deleted user comes back as null through the success callback rather than as a failure.
        Assert.Null(await Portal.Call<User>((ok, fail) => V2.AuthenticationPortal.GetUserById(id, ok, null, fail)));
    }

    [Fact]
    public async Task ACallToAnUnreachableHostFailsAfterItsRetries()
    {
        var host = HttpConductor.Instance.Host;
        HttpConductor.Instance.Host = "http://127.0.0.1:9/"; // nothing listens there
        // Portal.Status asserts that the call fails and returns the code of that failure, here
        // RequestTimeout for a host that never answers.
        try { Assert.Equal(HttpStatusCode.RequestTimeout, await Portal.Status<List<SearchAllResult>>((ok, fail) => V2.MediaPortal.GetTrending(ok, null, fail))); }
        finally { HttpConductor.Instance.Host = host; }
    }

    [Fact]
    public async Task ACallWithABadTokenReachesHandleErrorAsUnauthorized()
    {
        HttpConductor.Instance.SetAuthenticationToken("bad");
        try
        {
            // NextError replaces the completion source, so it must be armed before the call
            // starts, otherwise the error would complete the old source; it gives up after 20
            // seconds.
            var error = b.NextError();
            // No failure callback is passed, so the rejected token's error goes to HandleError,
            // which the fixture routes into the task awaited below.
            StatsPortal.Details(_ => { }, null, b.UserId, null);
            Assert.IsType<UnauthorizedAccessException>(await error);
        }
        finally { HttpConductor.Instance.SetAuthenticationToken(b.Jwt.value.access_token); }
    }
}
