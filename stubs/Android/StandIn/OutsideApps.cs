// Stand-in machinery for the other apps on the device: the image picker, Google's account picker and Facebook's login answer an activity started for a result at once, as a user who confirms; nothing else is installed, so every other intent is recorded in AndroidStandIn.Device.OutsideIntents.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidStandIn
{
    internal static class OutsideApps
    {
        /// <summary>On the main thread. Like any activity over the caller, a picker pauses and stops it, and the result comes before it resumes.</summary>
        public static void Start(Activity caller, Intent intent, int requestCode, Action<Result, Intent> onResult)
        {
            var answer = caller != null && (requestCode >= 0 || onResult != null) ? Answer(intent) : null;
            if (answer == null) { Device.OutsideIntents.Add(intent); return; }
            var resumed = caller.Resumed;
            caller.PerformPause();
            caller.PerformStop();
            if (onResult != null) onResult(Result.Ok, answer); else caller.PerformActivityResult(requestCode, Result.Ok, answer);
            if (!resumed || caller.IsFinishing) return;
            caller.PerformRestart();
            caller.PerformStart();
            caller.PerformResume();
        }

        static Intent Answer(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser) intent = intent.Get<Intent>(Intent.ExtraIntent, null) ?? intent;
            if ((intent.Action == Intent.ActionPick || intent.Action == Intent.ActionGetContent) && (intent.Type?.StartsWith("image/") ?? false))
                return new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(PickedImage())));
            if (intent.Action == Android.Gms.Auth.Api.SignIn.GoogleSignInClient.SignInAction)
                return new Intent().Put(Android.Gms.Auth.Api.SignIn.GoogleSignIn.AccountExtra, Android.Gms.Auth.Api.SignIn.GoogleSignIn.SignIn());
            if (intent.Action == Xamarin.Facebook.Login.Widget.LoginButton.LoginAction)
                return new Intent().Put(Xamarin.Facebook.Login.Widget.LoginButton.TokenExtra, Xamarin.Facebook.Login.Widget.LoginButton.DeviceLogin());
            return null;
        }

        /// <summary>The one photo in the device's gallery: a small PNG made once under the data folder.</summary>
        static string PickedImage()
        {
            var path = System.IO.Path.Combine(Device.Folder("gallery").Path, "photo.png");
            if (File.Exists(path)) return path;
            var bitmap = Bitmap.CreateBitmap(64, 64, Bitmap.Config.Argb8888);
            new Canvas(bitmap).DrawARGB(255, 90, 140, 200);
            using (var file = File.Create(path)) bitmap.Compress(Bitmap.CompressFormat.Png, 100, file);
            return path;
        }
    }
}
