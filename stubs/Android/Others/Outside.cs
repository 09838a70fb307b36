// Stand-in for the outside services the app calls: Facebook login and sharing (Xamarin.Facebook, plain: the login button signs in the device's account with a token the server replacement accepts; no Facebook app here: a share is recorded as an outside intent and reported as done), Firebase Crashlytics (Xamarin.Firebase.Crashlytics) and AppCenter Analytics (Microsoft.AppCenter.Analytics), which write log lines; Android.Animation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Facebook
{
    /// <summary>Hands the activity results of a Facebook login to the callback registered for its request code.</summary>
    public interface ICallbackManager { bool OnActivityResult(int requestCode, int resultCode, global::Android.Content.Intent data); }
    public interface IFacebookCallback { void OnCancel(); void OnError(FacebookException error); void OnSuccess(Java.Lang.Object result); }
    public class FacebookException : Java.Lang.RuntimeException { public FacebookException(string message) : base(message) { } }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId) { Token = token; UserId = userId; }
        public string Token { get; }
        public string UserId { get; }
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    internal sealed class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        internal readonly Dictionary<int, IFacebookCallback> Callbacks = new Dictionary<int, IFacebookCallback>();

        /// <summary>A login that answered with a token succeeds, a cancelled one is cancelled, any other result fails.</summary>
        public bool OnActivityResult(int requestCode, int resultCode, global::Android.Content.Intent data)
        {
            if (!Callbacks.TryGetValue(requestCode, out var callback)) return false;
            var token = data?.Get<AccessToken>(Login.Widget.LoginButton.TokenExtra, null);
            if (resultCode == (int)global::Android.App.Result.Ok && token != null) callback.OnSuccess(new Login.LoginResult(token));
            else if (resultCode == (int)global::Android.App.Result.Canceled) callback.OnCancel();
            else callback.OnError(new FacebookException("Login failed: result " + resultCode));
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        public void LogOut() => Console.WriteLine("[Facebook] log out");
    }

    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
        public AccessToken AccessToken { get; }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    /// <summary>A tap starts Facebook's login for a result (AndroidStandIn.OutsideApps answers with the device's account); the activity hands the result to the callback manager.</summary>
    public class LoginButton : global::Android.Widget.Button
    {
        internal const string LoginAction = "com.facebook.LOGIN";
        internal const string TokenExtra = "facebookAccessToken";
        const int RequestCode = 0xFACE;

        public LoginButton(global::Android.Content.Context context) : base(context) { Click += Login; }
        public LoginButton(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { Click += Login; }
        public LoginButton(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Click += Login; }
        /// <summary>What the button says while logged out: its text.</summary>
        public void SetLoginText(string loginText) => Text = loginText;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => ((CallbackManager)callbackManager).Callbacks[RequestCode] = callback;

        void Login(object sender, EventArgs e) => (Context as global::Android.App.Activity)?.StartActivityForResult(new global::Android.Content.Intent(LoginAction), RequestCode);

        /// <summary>The device's account as Facebook knows it: a user id of its own, in the server replacement's token format.</summary>
        internal static AccessToken DeviceLogin()
        {
            var account = global::Android.Gms.Auth.Api.SignIn.GoogleSignIn.DeviceAccount("facebook:");
            return new AccessToken(account.IdToken, account.Id);
        }
    }
}

namespace Xamarin.Facebook.Share.Model
{
    public sealed class ShareHashtag : Java.Lang.Object
    {
        ShareHashtag(string hashtag) { Hashtag = hashtag; }
        public string Hashtag { get; }

        public sealed class Builder : Java.Lang.Object
        {
            string _hashtag;
            public Builder SetHashtag(string hashtag) { _hashtag = hashtag; return this; }
            public Java.Lang.Object Build() => new ShareHashtag(_hashtag);
        }
    }

    public sealed class ShareLinkContent : Java.Lang.Object
    {
        ShareLinkContent(global::Android.Net.Uri contentUrl, ShareHashtag hashtag) { ContentUrl = contentUrl; ShareHashtag = hashtag; }
        public global::Android.Net.Uri ContentUrl { get; }
        public ShareHashtag ShareHashtag { get; }

        public sealed class Builder : Java.Lang.Object
        {
            global::Android.Net.Uri _url;
            ShareHashtag _hashtag;
            public Builder SetContentUrl(global::Android.Net.Uri contentUrl) { _url = contentUrl; return this; }
            public Builder SetShareHashtag(ShareHashtag shareHashtag) { _hashtag = shareHashtag; return this; }
            public ShareLinkContent Build() => new ShareLinkContent(_url, _hashtag);
        }
    }
}

namespace Xamarin.Facebook.Share.Widget
{
    public class ShareDialog : Java.Lang.Object
    {
        IFacebookCallback _callback;
        public ShareDialog(global::Android.App.Activity activity) { }
        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => _callback = callback;
        /// <summary>Without the Facebook app the link goes out as a plain share intent, which AndroidStandIn.Device.OutsideIntents records; the share is reported done.</summary>
        public void Show(Java.Lang.Object content)
        {
            var link = content as Share.Model.ShareLinkContent;
            AndroidStandIn.Device.OutsideIntents.Add(new global::Android.Content.Intent(global::Android.Content.Intent.ActionSend).SetType("text/plain")
                .PutExtra(global::Android.Content.Intent.ExtraText, $"{link?.ContentUrl} {link?.ShareHashtag?.Hashtag}".Trim()));
            _callback?.OnSuccess(content);
        }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void SetCustomKey(string key, string value) => Console.WriteLine($"[Crashlytics] key {key}={value}");
        public void Log(string message) => Console.WriteLine("[Crashlytics] " + message);
        public void RecordException(Java.Lang.Throwable throwable) => Console.WriteLine("[Crashlytics] non-fatal " + (throwable.InnerException ?? throwable).GetType().Name + ": " + throwable.Message);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine("[AppCenter] " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object { }
    public class StateListAnimator : Java.Lang.Object { }
}
