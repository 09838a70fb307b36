// Stand-in for Android.Net (Mono.Android): Uri, connectivity that follows AndroidStandIn.Device.Online (connected by default), and Wi-Fi locks.
using System;
using System.Linq;
using AndroidStandIn;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        public string Authority => _text.Contains("://") ? _text.Substring(_text.IndexOf("://") + 3).Split('/', '?', '#')[0] : null;
        public string Path
        {
            get
            {
                // For an opaque URI, whose part after the colon does not start with a slash,
                // Android gives a null Path, but this stub returns that part up to any query or
                // fragment.
                var rest = Authority != null ? _text.Substring(_text.IndexOf("://") + 3 + Authority.Length) : Scheme != null ? _text.Substring(Scheme.Length + 1) : _text;
                return System.Uri.UnescapeDataString(rest.Split('?', '#')[0]);
            }
        }
        public System.Collections.Generic.IList<string> PathSegments => Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();
        public override string ToString() => _text;

        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);
        public static Uri Empty { get; } = Parse("");
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => Parse(baseUri._text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));

        sealed class StringUri : Uri { public StringUri(string text) : base(text) { } }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
        public Network ActiveNetwork => Device.Online ? new Network() : null;
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();
    }

    public class NetworkInfo : Java.Lang.Object { public bool IsConnected => Device.Online; }
    public sealed class Network : Java.Lang.Object { }
    public enum NetCapability { Internet = 12, Validated = 16 }
    public enum WifiMode { Full = 1, ScanOnly = 2, FullHighPerf = 3 }

    public sealed class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasCapability(NetCapability capability) => Device.Online;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager() { }
        /// <summary>
        /// Both arguments are ignored and every lock is reference-counted, whereas Android keeps
        /// the mode and tag on the lock.
        /// </summary>
        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();

        /// <summary>Reference-counted, as by default on a phone: held while acquired more often than released.</summary>
        public class WifiLock : Java.Lang.Object
        {
            int _count;
            public bool IsHeld { get { lock (this) return _count > 0; } }
            public void Acquire() { lock (this) _count++; }
            public void Release() { lock (this) { if (_count == 0) throw new Java.Lang.RuntimeException("WifiLock under-locked"); _count--; } }
        }
    }
}
