using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using App.Background.Work.Helpers;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Authentication
{
    /// <summary>
    /// Google sign-in: SignIn opens Google's account picker for a result, which the activity
    /// hands to OnResult; a picked account raises AuthenticationCompleted with its ID token, its
    /// Google user id and the provider name the server expects.
    /// </summary>
    public class GoogleAuthenticationHelper
    {
        public const int SignInRequestCode = 9001;

        public const string Provider = "Google";

        public delegate void AuthenticationCompletedHandler(string token, string userId, string provider);

        public event AuthenticationCompletedHandler AuthenticationCompleted;

        protected GoogleSignInClient Client { get; set; }

        protected DalvetraBaseActivity Activity { get; set; }

        public void Prepare(DalvetraBaseActivity activity)
        {
            var options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestIdToken(activity.GetString(Resource.String.google_server_client_id))
                .RequestEmail()
                .Build();
            Client = GoogleSignIn.GetClient(activity, options);
        }

        public void SignIn(DalvetraBaseActivity activity)
        {
            Activity = activity;
            activity.StartActivityForResult(Client.SignInIntent, SignInRequestCode);
        }

        /// <summary>
        /// A cancelled or failed pick hides the loading and leaves the sign-in screen as it was.
        /// </summary>
        public void OnResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != SignInRequestCode)
                return;
            var task = GoogleSignIn.GetSignedInAccountFromIntent(data);
            if (!task.IsSuccessful)
            {
                ErrorHandler.AddLogs("Google sign-in: " + task.Exception?.Message);
                Activity?.HideLoading();
                return;
            }
            var account = (GoogleSignInAccount)task.Result;
            AuthenticationCompleted?.Invoke(account.IdToken, account.Id, Provider);
        }

        public void SignOut()
        {
            Client?.SignOut();
        }
    }
}
