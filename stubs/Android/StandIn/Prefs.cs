// Stand-in machinery behind ISharedPreferences: one JSON file per preferences name under the device's data folder.
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Newtonsoft.Json;

namespace AndroidStandIn
{
    internal sealed class Prefs : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, Prefs> Open = new Dictionary<string, Prefs>();
        readonly string _file;
        readonly Dictionary<string, object> _values;

        /// <summary>Stored text comes back as text, also when it reads as a date.</summary>
        Prefs(string file)
        {
            _file = file;
            _values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Dictionary<string, object>();
        }

        public static Prefs Get(string name)
        {
            lock (Open)
            {
                if (!Open.TryGetValue(name, out var prefs)) Open[name] = prefs = new Prefs(Path.Combine(Device.Folder("shared_prefs").Path, name + ".json"));
                return prefs;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);
        public string GetString(string key, string defValue) => Read(key, defValue, v => (string)v);
        /// <summary>
        /// Integers read back from the JSON file come out as long, so this converts between int and
        /// long; Android throws ClassCastException for a value stored as the other type.
        /// </summary>
        public int GetInt(string key, int defValue) => Read(key, defValue, v => System.Convert.ToInt32(v));
        public long GetLong(string key, long defValue) => Read(key, defValue, v => System.Convert.ToInt64(v));
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue, v => (bool)v);
        T Read<T>(string key, T defValue, System.Func<object, T> convert) { lock (_values) return _values.TryGetValue(key, out var v) ? convert(v) : defValue; }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            static readonly object Removed = new object();
            readonly Prefs _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            public Editor(Prefs prefs) { _prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value ?? Removed);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, Removed);
            ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }

            public bool Commit()
            {
                lock (_prefs._values)
                {
                    foreach (var c in _changes)
                        if (c.Value == Removed) _prefs._values.Remove(c.Key); else _prefs._values[c.Key] = c.Value;
                    _changes.Clear();
                    File.WriteAllText(_prefs._file, JsonConvert.SerializeObject(_prefs._values, Formatting.Indented));
                }
                // Always true: a failed write throws here, where Android's commit gives false.
                return true;
            }
        }
    }
}
