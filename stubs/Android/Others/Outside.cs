// Stand-in for the outside services the app calls: Facebook login and sharing (Xamarin.Facebook; no Facebook app here: a share is recorded as an outside intent), Firebase Crashlytics (Xamarin.Firebase.Crashlytics) and AppCenter Analytics (Microsoft.AppCenter.Analytics), which write log lines; Android.Animation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Facebook
{
    public interface ICallbackManager { }
    public interface IFacebookCallback { void OnCancel(); void OnError(FacebookException error); void OnSuccess(Java.Lang.Object result); }
    public class FacebookException : Java.Lang.RuntimeException { public FacebookException(string message) : base(message) { } }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
        sealed class CallbackManager : Java.Lang.Object, ICallbackManager { }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        public void LogOut() => Console.WriteLine("[Facebook] log out");
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    public class LoginButton : global::Android.Widget.Button
    {
        public LoginButton(global::Android.Content.Context context) : base(context) { }
        public LoginButton(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public LoginButton(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        /// <summary>What the button says while logged out: its text.</summary>
        public void SetLoginText(string loginText) => Text = loginText;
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
        public ShareDialog(global::Android.App.Activity activity) { }
        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) { }
        /// <summary>Without the Facebook app the link goes out as a plain share intent, which AndroidStandIn.Device.OutsideIntents records.</summary>
        public void Show(Java.Lang.Object content)
        {
            var link = content as Share.Model.ShareLinkContent;
            AndroidStandIn.Device.OutsideIntents.Add(new global::Android.Content.Intent(global::Android.Content.Intent.ActionSend).SetType("text/plain")
                .PutExtra(global::Android.Content.Intent.ExtraText, $"{link?.ContentUrl} {link?.ShareHashtag?.Hashtag}".Trim()));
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
