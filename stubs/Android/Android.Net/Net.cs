// Stand-in for Android.Net (Mono.Android): Uri, and connectivity that follows AndroidStandIn.Device.Online (connected by default).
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
                var rest = Authority != null ? _text.Substring(_text.IndexOf("://") + 3 + Authority.Length) : Scheme != null ? _text.Substring(Scheme.Length + 1) : _text;
                return System.Uri.UnescapeDataString(rest.Split('?', '#')[0]);
            }
        }
        public System.Collections.Generic.IList<string> PathSegments => Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        public override string ToString() => _text;

        public static Uri Parse(string uriString) => new StringUri(uriString);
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

    public sealed class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasCapability(NetCapability capability) => Device.Online;
    }
}
