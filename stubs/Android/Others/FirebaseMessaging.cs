// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.Messaging): the app's FirebaseMessagingService ([Service] with [IntentFilter("com.google.firebase.MESSAGING_EVENT")]) gets OnNewToken once per install (the token is kept in the data folder) and the pushes AndroidStandIn.Device.Push delivers, on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        internal const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public FirebaseMessagingService() { }
        protected FirebaseMessagingService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }

        static Type AppService => Services.Components<FirebaseMessagingService, ServiceAttribute>(MessagingEvent).FirstOrDefault();

        /// <summary>At boot: a fresh install (no token in the data folder yet) gets its token and tells the app's service, as FCM does.</summary>
        internal static void Boot()
        {
            var type = AppService;
            var file = Path.Combine(Device.DataDir, "fcm-token");
            if (type == null || File.Exists(file)) return;
            var token = $"{Guid.NewGuid():N}:APA91b{Guid.NewGuid():N}{Guid.NewGuid():N}";
            Directory.CreateDirectory(Device.DataDir);
            File.WriteAllText(file, token);
            Services.Run<FirebaseMessagingService>(type, s => s.OnNewToken(token));
        }

        internal static void Deliver(RemoteMessage message) =>
            Services.Run<FirebaseMessagingService>(AppService ?? throw new InvalidOperationException("The app has no FirebaseMessagingService for " + MessagingEvent), s => s.OnMessageReceived(message));
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;
        internal RemoteMessage(IDictionary<string, string> data, Notification notification) { Data = data ?? new Dictionary<string, string>(); _notification = notification; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
