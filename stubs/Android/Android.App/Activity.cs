// Stand-in for Android.App.Activity and Application (Mono.Android): the lifecycle hooks AndroidStandIn.ActivityManager drives on the main thread, content view, results and permissions.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : ContextThemeWrapper
    {
        public Activity() { Window = new Window(this); }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Window = new Window(this); }

        public Window Window { get; }
        public Intent Intent { get; set; }
        public bool IsDestroyed { get; internal set; }
        public bool IsFinishing { get; internal set; }
        public bool IsTaskRoot => AndroidStandIn.ActivityManager.Stack.FirstOrDefault() == this;
        /// <summary>The view that has the keyboard: the last one the device typed into.</summary>
        public View CurrentFocus { get; internal set; }
        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }
        internal Action<Result, Intent> ResultCallback { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// The savedInstanceState bundle is always null here, so any code that restores saved state
        /// never runs. On Android the bundle holds the saved state when an activity is recreated.
        /// </summary>
        internal void PerformCreate() { OnCreate(null); MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created); }
        internal bool Started { get; private set; }
        internal bool Resumed { get; private set; }
        internal void PerformStart() { Started = true; OnStart(); MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { Resumed = true; OnResume(); MoveTo(AndroidX.Lifecycle.Lifecycle.State.Resumed); }
        internal void PerformPause() { if (!Resumed) return; Resumed = false; MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started); OnPause(); }
        internal void PerformStop() { if (!Started) return; Started = false; MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created); OnStop(); }
        internal void PerformDestroy() { MoveTo(AndroidX.Lifecycle.Lifecycle.State.Destroyed); OnDestroy(); }
        /// <summary>Where a FragmentActivity moves its fragments along with its own lifecycle.</summary>
        internal virtual void MoveTo(AndroidX.Lifecycle.Lifecycle.State state) { }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual void Finish() => AndroidStandIn.ActivityManager.Finish(this);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidStandIn.ActivityManager.Start(this, intent, requestCode);
        public void RequestPermissions(string[] permissions, int requestCode) => Permissions.Request(this, permissions, requestCode);

        public virtual void SetContentView(int layoutResID) { Window.Content.RemoveAllViews(); Window.ContentSet = true; LayoutInflater.Inflate(layoutResID, Window.Content, true); }
        public virtual void SetContentView(View view) { Window.Content.RemoveAllViews(); Window.ContentSet = true; Window.Content.AddView(view); }
        public bool RequestWindowFeature(WindowFeatures featureId) => Window.ContentSet ? throw new Java.Lang.RuntimeException("requestFeature() must be called before adding content") : true;
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper) action();
            else Looper.MainLooper.Post(action);
        }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static Context Context => Device.Application;
        public virtual void OnCreate() { }
    }
}
