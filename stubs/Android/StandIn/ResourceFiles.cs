// Stand-in machinery behind Android.Content.Res.Resources: reads R.txt, values/*.xml and layouts of the aapt build copied to the output folder (AndroidRes/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;

namespace AndroidStandIn
{
    internal static class ResourceFiles
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<int, (string Type, string Name)> ById = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string, string), int> ByName = new Dictionary<(string, string), int>();
        static readonly Dictionary<(string, string), string> Values = new Dictionary<(string, string), string>();
        static readonly Dictionary<string, int> Framework = typeof(Android.Resource.Id).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).ToDictionary(f => "id/" + f.Name.ToLowerInvariant(), f => (int)f.GetValue(null));
        static string[] _resDirs = new string[0];

        public static string Dir { get; private set; }
        public static string PackageName { get; private set; }
        public static string VersionName { get; private set; }
        public static Resources Resources { get; } = new Resources();
        public static AssetManager Assets { get; } = new AssetManager();

        public static void Load(string dir)
        {
            Dir = dir;
            foreach (var m in File.ReadLines(System.IO.Path.Combine(dir, "R.txt")).Select(l => l.Split(' ')).Where(p => p[0] == "int"))
            {
                var id = Convert.ToInt32(m[3], 16);
                ById[id] = (m[1], m[2]);
                ByName[(m[1], m[2])] = id;
            }
            _resDirs = Directory.GetDirectories(dir, "res*").OrderBy(d => d, StringComparer.Ordinal).ToArray();
            // Only the unqualified values folder of each res* folder is read, so folders such as
            // values-night never apply; Android picks values by the device's configuration.
            foreach (var file in _resDirs.Select(d => System.IO.Path.Combine(d, "values")).Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.xml")))
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                    var key = (type, ((string)e.Attribute("name"))?.Replace('.', '_'));
                    if (!Values.ContainsKey(key)) Values[key] = e.Value;
                }
            var manifest = XDocument.Load(System.IO.Path.Combine(dir, "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
        }

        public static (string Type, string Name) Entry(int id)
        {
            if (ById.TryGetValue(id, out var e)) return e;
            var framework = Framework.FirstOrDefault(f => f.Value == id).Key ?? throw new Resources.NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
            return ("id", framework.Substring(3));
        }

        public static int Identifier(string name, string type)
        {
            if (name.Contains('/')) { var parts = name.Substring(name.IndexOf(':') + 1).Split('/'); type = parts[0]; name = parts[1]; }
            return ByName.TryGetValue((type, name), out var id) ? id : 0;
        }

        public static string Value(int id, string type)
        {
            var e = Entry(id);
            if (e.Type != type || !Values.TryGetValue(e, out var raw)) throw new Resources.NotFoundException($"{type} resource ID #0x{id:x}");
            return raw.StartsWith("@") ? Value(Reference(raw), type) : raw;
        }

        /// <summary>"@type/name", "@+id/name" or "@android:id/name" to its id; 0 when it names nothing.</summary>
        public static int Reference(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@') return 0;
            var v = value.TrimStart('@', '+');
            // Only framework ids are known here, so "@android:string/..." or any other framework
            // type gives 0, where Android resolves it.
            if (v.StartsWith("android:")) return Framework.TryGetValue(v.Substring(8).ToLowerInvariant(), out var f) ? f : 0;
            return Identifier(v, null);
        }

        /// <summary>An attribute value as shown text: @string references resolved, literals unescaped.</summary>
        public static string Resolve(string value) => value == null ? null : value.StartsWith("@string/") ? Text(Value(Reference(value), "string")) : value;

        public static string Text(string raw)
        {
            var s = raw.Length > 1 && raw[0] == '"' && raw[^1] == '"' ? raw[1..^1] : Regex.Replace(raw, @"\s+", " ").Trim();
            return Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Groups[1].Value switch
            {
                "n" => "\n", "t" => "\t", var u when u.Length == 5 => ((char)Convert.ToInt32(u.Substring(1), 16)).ToString(), var c => c
            });
        }

        /// <summary>A dimension attribute ("16dp", "@dimen/x") in pixels.</summary>
        public static float Size(string value) => value.StartsWith("@") ? Resources.GetDimension(Reference(value)) : Dimension(value, Resources.DisplayMetrics);

        public static Color ParseColor(string raw)
        {
            var hex = raw.Trim().TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = Convert.ToUInt32(hex, 16);
            return new Color((int)(hex.Length == 6 ? argb | 0xff000000 : argb));
        }

        public static float Dimension(string raw, DisplayMetrics dm)
        {
            var m = Regex.Match(raw.Trim(), @"^(-?[0-9.]+)\s*([a-z]*)$");
            var n = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return m.Groups[2].Value switch
            {
                "dp" or "dip" => n * dm.Density, "sp" => n * dm.ScaledDensity, "pt" => n * dm.Xdpi / 72f,
                "in" => n * dm.Xdpi, "mm" => n * dm.Xdpi / 25.4f, _ => n
            };
        }

        /// <summary>The file of a file-based resource (layout, drawable, font, ...) in the first resource folder that has it.</summary>
        public static string FilePath(int id)
        {
            var (type, name) = Entry(id);
            // Every folder whose name starts with the type counts, in the order the file system
            // lists them, so any variant such as layout-land or drawable-hdpi may be taken;
            // Android picks the one matching the device's configuration.
            return _resDirs.SelectMany(d => Directory.GetDirectories(d, type + "*")).SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault()
                ?? throw new Resources.NotFoundException($"File for {type}/{name} not found");
        }

        public static XDocument Layout(int id) => Entry(id).Type == "layout" ? XDocument.Load(FilePath(id)) : throw new Resources.NotFoundException($"Resource ID #0x{id:x} is not a layout");
    }
}
