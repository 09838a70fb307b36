using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad;
using mindfullness.src.DataLoad.Authentication;
using mindfullness.src.DataLoad.GoogleBilling;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;

namespace mindfullness.src.Activity
{
    /// <summary>
    /// The app's start and sign-in screen. It loads the pictures list and the subscription plans,
    /// restores a saved session or signs in with Google or Facebook (AuthenticationUIFlow), and is where
    /// links into the app arrive (kept until signed in, see DeepLinkNavigationHelper).
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/icon", MainLauncher = true, Exported = true, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = DeepLinkNavigationHelper.AppScheme, AutoVerify = true)]
    [IntentFilter(new[] { "com.full.mind.mindfullness.DeepLink" }, Categories = new[] { Intent.CategoryDefault })]
    public class AuthenticateActivity : DalvetraBaseActivity, IFacebookCallback
    {
        protected ActivityExecutionContext<DalvetraBaseActivity> ExecutionContext { get; set; }

        protected GoogleAuthenticationDataLoad GoogleSignIn { get; set; }

        protected AuthenticationUIFlow UiFlow { get; set; }

        protected ICallbackManager FacebookCallbacks { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login);
            // No session is required here: this is where one is made.
            Initialize(false);
            DeepLinkNavigationHelper.SaveDeepUrl(this);

            GoogleSignIn = new GoogleAuthenticationDataLoad(this, this);
            ExecutionContext = new ActivityExecutionContext<DalvetraBaseActivity>(this, this);
            ExecutionContext.RegisterDataLoad(new GetAllImagesDataLoad(this, this));
            ExecutionContext.RegisterDataLoad(new GetProductsDataLoad(this, this, this));
            ExecutionContext.RegisterDataLoad(GoogleSignIn);
            UiFlow = new AuthenticationUIFlow(this);
            ExecutionContext.RegisterUiFlow(UiFlow);
            FacebookCallbacks = CallbackManagerFactory.Create();
            FindViewById<LoginButton>(Resource.Id.login_fb).RegisterCallback(FacebookCallbacks, this);
            ExecutionContext.Execute();
        }

        /// <summary>
        /// Google's account picker and Facebook's login answer here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            GoogleSignIn?.OnResult(requestCode, resultCode, data);
            FacebookCallbacks?.OnActivityResult(requestCode, (int)resultCode, data);
        }

        /// <summary>
        /// A Facebook login is handed on as Google's is: its token is exchanged for the app's JWT.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            var token = (result as LoginResult).AccessToken;
            UiFlow.Authentication(new DataLoadResult { Value = new RawAuthenticationObject { Token = token.Token, UserId = token.UserId, Provider = "Facebook" } });
        }

        /// <summary>
        /// A cancelled or failed login leaves the sign-in screen as it was.
        /// </summary>
        public void OnCancel()
        {
            HideLoading();
        }

        public void OnError(FacebookException error)
        {
            App.Background.Work.Helpers.ErrorHandler.AddLogs("Facebook sign-in: " + error.Message);
            HideLoading();
        }
    }
}
