// Stand-in for Android.Provider (Mono.Android): MediaStore content URIs and DocumentsContract document ids.
using Android.Content;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public sealed class Images : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Uri ExternalContentUri => Uri.Parse("content://media/external/images/media");
                public static class InterfaceConsts { public const string Data = "_data"; }
            }
        }

        public sealed class Audio : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Uri ExternalContentUri => GetContentUri("external");
                public static Uri GetContentUri(string volumeName) => Uri.Parse($"content://media/{volumeName}/audio/media");
            }
        }

        public sealed class Video : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Uri ExternalContentUri => Uri.Parse("content://media/external/video/media");
            }
        }
    }

    public static class DocumentsContract
    {
        /// <summary>
        /// Context is ignored, and the authority is not checked against a documents provider as
        /// Android does, so any content URI whose second-to-last segment is "document" passes.
        /// </summary>
        public static bool IsDocumentUri(Context context, Uri uri) => uri?.Scheme == "content" && uri.PathSegments.Count >= 2 && uri.PathSegments[uri.PathSegments.Count - 2] == "document";
        public static string GetDocumentId(Uri documentUri) =>
            IsDocumentUri(null, documentUri) ? documentUri.PathSegments[documentUri.PathSegments.Count - 1] : throw new System.ArgumentException("Invalid URI: " + documentUri);
    }
}
