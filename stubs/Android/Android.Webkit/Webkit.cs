// Stand-in for Android.Webkit.MimeTypeMap (Mono.Android): the extension of a URL's file name.
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        MimeTypeMap() { }
        /// <summary>As Android does it: the query and fragment dropped, the text after the last dot of the last path segment, or "" when it has other characters.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            var file = url.Split('#')[0].Split('?')[0];
            file = file.Substring(file.LastIndexOf('/') + 1);
            var dot = file.LastIndexOf('.');
            return dot >= 0 && Regex.IsMatch(file, @"^[a-zA-Z_0-9.\-()%]+$") ? file.Substring(dot + 1) : "";
        }
    }
}
