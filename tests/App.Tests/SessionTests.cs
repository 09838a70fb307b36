/*
 * Checks that a stored session the server refuses ends on the sign-in screen. The test gets a real
 * token by signing in directly through the authentication portal, alters it, and saves it with the
 * user on the main thread. It then starts the app, answers the unauthorized dialog with its
 * positive button, and waits until the login token and the external provider id are cleared and
 * the sign-in screen is alone.
 */
using AndroidStandIn;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using mindfullness.src.Activity;
using mindfullness.src.Helpers;
using Auth = Mindfullness.Server.Auth;
using Newtonsoft.Json;
using R = mindfullness.Resource;

namespace App.Tests;

/// <summary>Log out (issue 6): a session the server no longer accepts ends on the sign-in screen.</summary>
public class SessionTests
{
    [Fact]
    public void RefusedSessionAsksToSignInAgainAndLogsOut()
    {
        AppPhone.SignOut();
        var done = new TaskCompletionSource<string>();
        App.Helpers.Portals.v2.AuthenticationPortal.Authenticate(Auth.SignInToken("refused-1", "refused@device.test", "Refused"), "Google", done.SetResult, null);
        // Waits at most 20000 ms for the server's answer.
        Assert.True(done.Task.Wait(20000), "no answer from the server");
        var jwt = JsonConvert.DeserializeObject<JWTToken>(done.Task.Result);
        var user = AuthenticationTokenHelper.GetUserFromToken(jwt, "refused-1");
        // Replaces the token's last four characters with BBBB if they were AAAA and with AAAA
        // otherwise, so the saved token always differs from the one issued.
        jwt.value.access_token = jwt.value.access_token[..^4] + (jwt.value.access_token.EndsWith("AAAA") ? "BBBB" : "AAAA");
        Device.RunOnMain(() =>
        {
            // Token and user are saved with the application context before the app starts, as a
            // stored session.
            AuthenticationHelper.SaveToken(JsonConvert.SerializeObject(jwt), Device.Application);
            AuthenticationTokenHelper.SaveUser(Device.Application, user);
        });

        AppPhone.Start();

        var unauthorized = AppPhone.Text(R.String.message_unauthorized);
        AppPhone.Until(() => Device.Dialogs.Any(d => d.IsShowing && Device.RunOnMain(() => d.FindViewById<Android.Widget.TextView>(Android.Resource.Id.Message)?.Text) == unauthorized), 30, "the unauthorized dialog");
        Device.RunOnMain(() => Device.Dialogs.Last(d => d.IsShowing).FindViewById(Android.Resource.Id.Button1).PerformClick());
        AppPhone.Until(() => string.IsNullOrEmpty(AppPhone.Pref(PreferencesHelper.LoginToken)) && Device.BackStack.Count == 1 && Device.TopActivity is AuthenticateActivity, 10, "the sign-in screen");
        Assert.True(string.IsNullOrEmpty(AppPhone.Pref(PreferencesHelper.ExternalProviderId)));
    }
}
