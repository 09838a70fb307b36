// Stand-in for Google Play services (Xamarin.GooglePlayServices.Auth/Base/Tasks/Ads): Google sign-in with the device's one account (a token in the server replacement's "gtest." format), completed tasks, and ads that load nothing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;
using Newtonsoft.Json.Linq;

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode, string message) : base(statusCode + ": " + message) { StatusCode = statusCode; }
        public int StatusCode { get; }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>Always complete here: a result or an exception.</summary>
    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object _result;
        internal Task(Java.Lang.Object result, Java.Lang.Exception exception) { _result = result; Exception = exception; }
        public bool IsComplete => true;
        public bool IsSuccessful => Exception == null;
        /// <summary>
        /// A failed task throws a plain RuntimeException here. Play services throws
        /// RuntimeExecutionException, a subclass, so code catching that type misses this one.
        /// </summary>
        public Java.Lang.Object Result => Exception == null ? _result : throw new Java.Lang.RuntimeException("Task failed", Exception);
        public Java.Lang.Exception Exception { get; }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        GoogleSignInOptions() { }
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions googleSignInOptions) { }
            /// <summary>
            /// Both requests are ignored. Every account the stub returns carries an IdToken and an
            /// Email whether or not they were asked for, while Play services fills them only when
            /// requested.
            /// </summary>
            public Builder RequestIdToken(string serverClientId) => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string id, string idToken, string email, string displayName) { Id = id; IdToken = idToken; Email = email; DisplayName = displayName; }
        public string Id { get; }
        public string IdToken { get; }
        public string Email { get; }
        public string DisplayName { get; }
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        internal GoogleSignInClient() { }
        /// <summary>Started for a result, Google's account picker answers at once with the device's account (AndroidStandIn.OutsideApps).</summary>
        public Intent SignInIntent => new Intent(SignInAction);
        public Gms.Tasks.Task SignOut() { GoogleSignIn.Forget(); return new Gms.Tasks.Task(null, null); }
        public System.Threading.Tasks.Task SignOutAsync() { GoogleSignIn.Forget(); return System.Threading.Tasks.Task.CompletedTask; }
    }

    /// <summary>The device has one Google account: $MINDFULLNESS_DEVICE_ACCOUNT or the data folder's device-account.txt ("email|Display Name"), else user@device.test. Signing in remembers it until SignOut.</summary>
    public class GoogleSignIn : Java.Lang.Object
    {
        internal const string AccountExtra = "googleSignInAccount";
        GoogleSignIn() { }
        static string SignedInFile => Path.Combine(Device.DataDir, "google-signed-in");

        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient();
        public static GoogleSignInClient GetClient(Context context, GoogleSignInOptions options) => new GoogleSignInClient();
        public static GoogleSignInAccount GetLastSignedInAccount(Context context) => File.Exists(SignedInFile) ? DeviceAccount() : null;

        public static Gms.Tasks.Task GetSignedInAccountFromIntent(Intent data)
        {
            var account = data?.Get<GoogleSignInAccount>(AccountExtra, null);
            return account != null ? new Gms.Tasks.Task(account, null) : new Gms.Tasks.Task(null, new Common.Apis.ApiException(12501, "Sign in cancelled"));
        }
        public static System.Threading.Tasks.Task<GoogleSignInAccount> GetSignedInAccountFromIntentAsync(Intent data)
        {
            var task = GetSignedInAccountFromIntent(data);
            return task.IsSuccessful ? System.Threading.Tasks.Task.FromResult((GoogleSignInAccount)task.Result) : System.Threading.Tasks.Task.FromException<GoogleSignInAccount>(task.Exception);
        }

        internal static void Forget() => File.Delete(SignedInFile);

        /// <summary>provider: what the account's user id is made for ("" Google, "facebook:" Facebook's stand-in).</summary>
        internal static GoogleSignInAccount DeviceAccount(string provider = "")
        {
            var file = Path.Combine(Device.DataDir, "device-account.txt");
            var setting = System.Environment.GetEnvironmentVariable("MINDFULLNESS_DEVICE_ACCOUNT") ?? (File.Exists(file) ? File.ReadAllText(file).Trim() : null) ?? "user@device.test|Device User";
            var parts = setting.Split('|', 2);
            var (email, name) = (parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : parts[0].Trim());
            var sub = "1" + (BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(provider + email.ToLowerInvariant()))) % 10000000000000000000UL).ToString("D20");
            var json = new JObject { ["sub"] = sub, ["email"] = email, ["name"] = name }.ToString(Newtonsoft.Json.Formatting.None);
            var token = "gtest." + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return new GoogleSignInAccount(sub, token, email, name);
        }

        internal static GoogleSignInAccount SignIn()
        {
            Directory.CreateDirectory(Device.DataDir);
            File.WriteAllText(SignedInFile, "");
            return DeviceAccount();
        }
    }
}

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        /// <summary>
        /// Only logs a line; no ads SDK is started here.
        /// </summary>
        public static void Initialize(Context context) => Console.WriteLine("[Ads] initialized");
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest() { }
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdError : Java.Lang.Object
    {
        internal AdError(int code, string message) { Code = code; Message = message; }
        public int Code { get; }
        public string Message { get; }
    }

    public sealed class LoadAdError : AdError { internal LoadAdError(int code, string message) : base(code, message) { } }

    public sealed class AdSize : Java.Lang.Object
    {
        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public static AdSize Banner { get; } = new AdSize(320, 50);
    }

    /// <summary>A banner slot that stays empty: no ad network on this device.</summary>
    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }
        public AdView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }
        public void LoadAd(AdRequest adRequest) => Console.WriteLine($"[Ads] banner {AdUnitId}: no fill");
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public abstract class InterstitialAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(InterstitialAd interstitialAd) { }
        public virtual void OnAdFailedToLoad(LoadAdError loadAdError) { }
    }

    /// <summary>Never loads: the callback hears "No fill" (code 3) on the main thread.</summary>
    public abstract class InterstitialAd : Java.Lang.Object
    {
        public static void Load(Context context, string adUnitId, AdRequest adRequest, InterstitialAdLoadCallback loadCallback) =>
            Looper.MainLooper.Post(() => loadCallback.OnAdFailedToLoad(new LoadAdError(3, "No fill.")));
        public abstract void Show(Activity activity);
    }
}
