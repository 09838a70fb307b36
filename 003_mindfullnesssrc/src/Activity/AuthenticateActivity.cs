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

namespace mindfullness.src.Activity
{
    /// <summary>
    /// The app's start and sign-in screen. It loads the pictures list and the subscription plans,
    /// restores a saved session or signs in with Google (AuthenticationUIFlow), and is where
    /// links into the app arrive (kept until signed in, see DeepLinkNavigationHelper).
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/icon", MainLauncher = true, Exported = true, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = DeepLinkNavigationHelper.AppScheme, AutoVerify = true)]
    [IntentFilter(new[] { "com.full.mind.mindfullness.DeepLink" }, Categories = new[] { Intent.CategoryDefault })]
    public class AuthenticateActivity : DalvetraBaseActivity
    {
        protected ActivityExecutionContext<DalvetraBaseActivity> ExecutionContext { get; set; }

        protected GoogleAuthenticationDataLoad GoogleSignIn { get; set; }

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
            ExecutionContext.RegisterUiFlow(new AuthenticationUIFlow(this));
            ExecutionContext.Execute();
        }

        /// <summary>
        /// Google's account picker answers here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            GoogleSignIn?.OnResult(requestCode, resultCode, data);
        }
    }
}
