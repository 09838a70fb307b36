// Stand-in for Android.Content.Intent (Mono.Android): action, data, type, flags, the target class and the extras in a dictionary.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ReorderToFront = 0x20000, ResetTaskIfNeeded = 0x200000, BroughtToFront = 0x400000, ClearTop = 0x4000000, ClearTask = 0x8000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER", ActionGetContent = "android.intent.action.GET_CONTENT", ActionPick = "android.intent.action.PICK";
        public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND";
        public const string CategoryOpenable = "android.intent.category.OPENABLE", CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT", ExtraMimeTypes = "android.intent.extra.MIME_TYPES", ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        readonly List<string> _categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Target = type; }

        public Type Target { get; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories => _categories;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }
        /// <summary>
        /// Data is kept here, unlike Android, where setting a type clears the data.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtras(Android.OS.Bundle extras) { foreach (var e in extras.Values) _extras[e.Key] = e.Value; return this; }
        internal Intent Put(string name, object value) { _extras[name] = value; return this; }

        public string GetStringExtra(string name) => Get<string>(name, null);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        internal T Get<T>(string name, T fallback) => _extras.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put("android.intent.extra.TITLE", title);
    }
}
