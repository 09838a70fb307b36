// Stand-in for Android.App's notifications (Mono.Android): NotificationManager keeps what is posted (id → Notification with title, text, content intent and actions); PendingIntent fires its intent as an activity start, a service start or a broadcast.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Media;
using AndroidStandIn;

namespace Android.App
{
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum PendingIntentFlags { Mutable = 0x2000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000 }

    public class Notification : Java.Lang.Object
    {
        internal Notification() { }
        internal string ChannelId { get; set; }
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal bool Ongoing { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Action[] Actions { get; set; } = new Action[0];

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            readonly List<Action> _actions = new List<Action>();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            /// <summary>
            /// The icon is discarded, and a notification without one is still accepted here.
            /// Android rejects a notification posted without a valid small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public Builder AddAction(Action action) { _actions.Add(action); return this; }
            public Notification Build() => new Notification { ChannelId = _n.ChannelId, Title = _n.Title, Text = _n.Text, Ongoing = _n.Ongoing, ContentIntent = _n.ContentIntent, Actions = _actions.ToArray() };
        }

        public class Action : Java.Lang.Object
        {
            Action(string title, PendingIntent intent) { Title = title; ActionIntent = intent; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }

            public class Builder : Java.Lang.Object
            {
                readonly string _title;
                readonly PendingIntent _intent;
                public Builder(int icon, string title, PendingIntent intent) { _title = title; _intent = intent; }
                public Action Build() => new Action(_title, _intent);
            }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes) { }
    }

    /// <summary>The device's notification shade: AndroidStandIn.Device.Notifications lists it.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly List<KeyValuePair<int, Notification>> _shown = new List<KeyValuePair<int, Notification>>();
        NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }
        /// <summary>
        /// ChannelId is never checked against the created channels, so every notification is kept.
        /// On Android 8 and later, a notification posted to a channel that was never created is not
        /// shown.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_shown)
            {
                var at = _shown.FindIndex(n => n.Key == id);
                if (at >= 0) _shown[at] = new KeyValuePair<int, Notification>(id, notification); else _shown.Add(new KeyValuePair<int, Notification>(id, notification));
            }
        }
        public void Cancel(int id) { lock (_shown) _shown.RemoveAll(n => n.Key == id); }
        internal IReadOnlyList<KeyValuePair<int, Notification>> Shown { get { lock (_shown) return _shown.ToList(); } }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Service, Broadcast }
        readonly Kind _kind;
        PendingIntent(Kind kind, Intent intent) { _kind = kind; Intent = intent; }
        internal Intent Intent { get; }

        /// <summary>
        /// The requestCode and flags are ignored, and each call returns a new PendingIntent. On
        /// Android, a matching request code and intent yield the same PendingIntent, which
        /// UpdateCurrent, CancelCurrent and NoCreate act on.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, intent);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Service, intent);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, intent);

        /// <summary>What a tap does: from outside the app's activities, so an activity starts in a new task.</summary>
        public void Send()
        {
            switch (_kind)
            {
                case Kind.Activity: Device.Application.StartActivity(Intent.AddFlags(ActivityFlags.NewTask)); break;
                case Kind.Service: Services.Start(Intent); break;
                default: Services.Send(Intent); break;
            }
        }
    }
}
