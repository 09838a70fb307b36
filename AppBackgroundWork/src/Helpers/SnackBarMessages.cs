/*
 * Shows Material Snackbar messages on an activity's root content view
 * (Android.Resource.Id.Content). The variants are short, indefinite, with a caller action, or
 * built from error string resources. Every method is static and builds a new Snackbar on each
 * call, so calls share no state.
 */
using Android.App;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using Android.Views;
using App.Background.Work.Views;

namespace App.Background.Work.Helpers
{
    /// <summary>
    /// Holds no state; the constructor is empty and every other member is static.
    /// </summary>
    public class SnackBarMessages
    {
        public SnackBarMessages()
        {
        }

        public static void ShowInfiniteMessage(BaseActivity ctx, string description)
        {
            // LengthIndefinite keeps the bar on screen until the user taps the action or something
            // else dismisses it.
            Snackbar sb = Snackbar.Make(ctx.FindViewById(Android.Resource.Id.Content), description, Snackbar.LengthIndefinite);
            sb.SetAction("Ok", (View obj) =>
            {
                sb.Dismiss();
            });
            sb.Show();
        }
        
        public static void ShowInfiniteMessageWithAction(BaseActivity ctx, string description, System.Action act)
        {
            Snackbar sb = Snackbar.Make(ctx.FindViewById(Android.Resource.Id.Content), description, Snackbar.LengthIndefinite);
            sb.SetAction("Ok", (View obj) =>
            {
                // The null-conditional call lets a caller pass null and still get a button that
                // can be tapped.
                act?.Invoke();
            });
            sb.Show();
        }

        public static void ShowMessage(BaseActivity ctx, string description)
        {
            Snackbar sb = Snackbar.Make(ctx.FindViewById(Android.Resource.Id.Content), description, Snackbar.LengthShort);
            sb.Show();
        }

        public static void ShowGenericError(BaseActivity ctx)
        {
            // Wraps ShowInfiniteMessage with a string resource, so the error stays on screen until
            // the user acknowledges it.
            ShowInfiniteMessage(ctx, ctx.Resources.GetString(Resource.String.generic_error_message));
        }

        public static void ShowServerError(BaseActivity ctx)
        {
            ShowInfiniteMessage(ctx, ctx.Resources.GetString(Resource.String.server_error_message));
        }

        public static void ShowPermissionMessage(BaseActivity ctx, string description, System.Action act)
        {
            Snackbar sb = Snackbar.Make(ctx.FindViewById(Android.Resource.Id.Content), description, Snackbar.LengthIndefinite);
            // The button label comes from the allow_access string resource instead of a fixed
            // "Ok".
            sb.SetAction(ctx.Resources.GetString(Resource.String.allow_access), (View obj) =>
            {
               act.Invoke();
            });
            sb.Show();
        }
    }
}
