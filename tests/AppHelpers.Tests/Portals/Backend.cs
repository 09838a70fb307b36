using System.Net;
using System.Text;
using App.Helpers.Entities;
using App.Helpers.Portals.v2;
using App.Helpers.Settings;
using App.Helpers.Worker.HttpHandler;
using Mindfullness.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppHelpers.Tests.Portals;

[CollectionDefinition("Backend")]
public class BackendCollection : ICollectionFixture<Backend> { }

/// <summary>
/// Starts Azurite and the server replacement, leaves the API host to be read from the CDN host
/// file as the app does, and signs one new user in through AuthenticationPortal.
/// </summary>
public class Backend
{
    TaskCompletionSource<Exception> _error = new();

    public JWTToken Jwt { get; }
    public long UserId { get; }

    public Backend()
    {
        LocalBackend.EnsureStarted();
        HttpConductor.Instance.Host = null;
        HttpConductor.Instance.HandleError = e => _error.TrySetResult(e);
        (Jwt, UserId) = SignIn(Portal.New("tester")).GetAwaiter().GetResult();
    }

    /// <summary>Signs a Google account in and makes its token the conductor's.</summary>
    public static async Task<(JWTToken Jwt, long Id)> SignIn(string sub)
    {
        var raw = await Portal.Call<string>(ok => AuthenticationPortal.Authenticate(Auth.SignInToken(sub, sub + "@example.com", "Тест " + sub), "Google", ok, null));
        var jwt = JsonConvert.DeserializeObject<JWTToken>(raw);
        HttpConductor.Instance.SetAuthenticationToken(jwt.value.access_token);
        return (jwt, Claims(jwt)["id"].Value<long>());
    }

    public static JObject Claims(JWTToken jwt)
    {
        var p = jwt.value.access_token.Split('.')[1].Replace('-', '+').Replace('_', '/');
        return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '='))));
    }

    /// <summary>Makes the calls as another account (its id is passed in), then switches back.</summary>
    public async Task As(string sub, Func<long, Task> calls)
    {
        var (_, id) = await SignIn(sub);
        try { await calls(id); }
        finally { HttpConductor.Instance.SetAuthenticationToken(Jwt.value.access_token); }
    }

    /// <summary>The next exception that reaches HttpConductor.HandleError.</summary>
    public Task<Exception> NextError()
    {
        _error = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        return _error.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }
}

/// <summary>Turns a portal's callbacks into a Task.</summary>
static class Portal
{
    public static string New(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..10];

    public static Task<T> Call<T>(Action<Action<T>, Action<HttpStatusCode, string>> start, int seconds = 30)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        start(r => tcs.TrySetResult(r), (code, _) => tcs.TrySetException(new Failed(code)));
        return tcs.Task.WaitAsync(TimeSpan.FromSeconds(seconds));
    }

    public static Task<T> Call<T>(Action<Action<T>> start) => Call<T>((ok, _) => start(ok));

    public static Task Call(Action<Action, Action<HttpStatusCode, string>> start) => Call<bool>((ok, fail) => start(() => ok(true), fail));

    /// <summary>The status a call fails with.</summary>
    public static async Task<HttpStatusCode> Status<T>(Action<Action<T>, Action<HttpStatusCode, string>> start) =>
        (await Assert.ThrowsAsync<Failed>(() => Call(start))).Code;
}

class Failed(HttpStatusCode code) : Exception("HTTP " + (int)code)
{
    public HttpStatusCode Code { get; } = code;
}

/// <summary>The view a direct portal call reports its errors to.</summary>
class View : IBaseView
{
    public void ShowLoading() { }
    public void HideLoading() { }
    public void ExecuteOnUIThread(Action action) => action();
    public Task<ApplicationConfiguration> GetConfig() => Task.FromResult<ApplicationConfiguration>(null);
    public void HandleError(Exception ex) => throw ex;
}
