/*
 * Turns an Android content or file Uri into a path-like string. GetPath first checks whether the
 * Uri is a document Uri and branches on its authority (external storage, downloads, media, Drive);
 * otherwise it branches on the Uri scheme. Most branches end in a content-resolver query through
 * GetDataColumn. GetDataColumn reads the "_data" column through GetDataColumnWithDataColumn, and
 * if that throws it repeats the query and reads "_display_name" instead, so a caller may get a
 * bare file name rather than a full path. Null comes back when no branch matches or a query finds
 * no row.
 */
using System;
using Android.Net;
using Android.Provider;
using Android.Content;
using Android.OS;
using Java.Util;
using Android.Database;
using Java.Lang;
using Android.Telephony;
using Java.Interop;
using Android.Graphics;
using Java.Nio;
using Java.IO;
using System.IO;
using Android.App;
using Android.Runtime;
using Android.Webkit;
using Uri = Android.Net.Uri;

namespace App.Background.Work.Helpers
{    
    public class AndroidContentHelper
    {
        /// <summary>
        /// Returns null for document Uris of an unrecognised authority, for external-storage ids
        /// whose volume is not "primary", and for schemes other than content or file.
        /// </summary>
        public static string GetPath(Context context, Uri uri)
        {
            if (DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);
                    // Document ids have the form volume:relative path, e.g. "primary:Music/a.mp3"
                    // splits into "primary" and "Music/a.mp3", and the result is the storage root
                    // plus "/Music/a.mp3".
                    var split = docId.Split(":");
                    var type = split[0];

                    if ("primary".Equals(type, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The relative path is under the root of the shared storage.
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }

					
				} else if (IsDownloadsDocument(uri)) {
					var path = string.Empty;
                    try
                    {

                        var documentId = DocumentsContract.GetDocumentId(uri);
                        // The downloads document id is parsed as a number and appended to the
                        // public downloads content Uri; a non-numeric id throws and lands in the
                        // catch block below.
                        var contentUri = ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), Java.Lang.Long.ParseLong(documentId));
                        path = GetDataColumn(context, contentUri, null, null);

                        // A value that already contains the public Downloads directory is returned
                        // as is; any other value, such as a display name from the fallback column,
                        // is appended to that directory.
                        if (path != null)
                        {
                            var publicDownloads = Uri.Parse(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath);
                            // Check if the path already containes the download directory
                            if (path.Contains(publicDownloads.ToString(), System.StringComparison.OrdinalIgnoreCase))
                                return path;
                            else {
                                // Convert to download uri
                                path = Uri.WithAppendedPath(publicDownloads, path).ToString();
                            }
                        }
                    } catch (System.Exception ex) {
                        // Fallback: query the original Uri itself and append whatever comes back,
                        // path or display name, to the Downloads directory.
                        var realpath = GetDataColumn(context, uri, null, null);

                        path = 
                            Uri.WithAppendedPath(Uri.Parse(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath), realpath).ToString();
                    }
                    // Null here when the first query found no row.
                    return path;
				} else if (IsMediaDocument(uri)) {
					var docId = DocumentsContract.GetDocumentId(uri);
					var split = docId.Split(":");
					var type = split[0];

					Uri contentUri = null;
					// Picks the MediaStore collection from the type prefix of the id, e.g.
					// "image:42" queries the images collection for row 42.
					if ("image".Equals(type, System.StringComparison.OrdinalIgnoreCase))
					{
						contentUri = MediaStore.Images.Media.ExternalContentUri;
					}
					else if ("video".Equals(type, System.StringComparison.OrdinalIgnoreCase))
					{
						contentUri = MediaStore.Video.Media.ExternalContentUri;
					}
					else if( "audio".Equals( type, System.StringComparison.OrdinalIgnoreCase)) {
						// From API 29 the audio collection is requested by the volume name
						// "external"; earlier versions use the ExternalContentUri constant.
						if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
						{
							contentUri = MediaStore.Audio.Media.GetContentUri("external");
						}
						else {
							contentUri = MediaStore.Audio.Media.ExternalContentUri;
						}
					}

					// The numeric part of the id selects the single row by its _id.
					var selection = "_id=?";
					string[] selectionArgs = { split[1] };

					return GetDataColumn(context, contentUri, selection, selectionArgs);
				} else if (IsGoogleDriveDocument(uri)) { 
					// These documents have no local file path, so the Uri string itself is
					// returned.
					return uri.ToString();
				}
			} else {
				// Non-document Uris: content Uris are queried directly, and file Uris already
				// carry their path.
				if ("content".Equals(uri.Scheme, System.StringComparison.OrdinalIgnoreCase)) {
					return GetDataColumn(context, uri, null, null);
				} else if ("file".Equals(uri.Scheme, System.StringComparison.OrdinalIgnoreCase))
				{
					return uri.Path;
				}
			}

			return null;
        }

        /// <summary>
        /// Get the value of the data column for this Uri. This is useful for
        /// MediaStore Uris, and other file-based ContentProviders.
        /// </summary>
        /// <returns>The data column.</returns>
        /// <param name="context">The context.</param>
        /// <param name="uri">The Uri to query.</param>
        /// <param name="selection">The where Clause</param>
        /// <param name="selectionArgs">The where arguments.</param>
        public static string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            try
            {

                // Any exception from the "_data" lookup, including the one GetColumnIndexOrThrow
                // raises when the column is absent, switches to the display-name fallback.
                return GetDataColumnWithDataColumn(context, uri, selection, selectionArgs);
            }
            catch (System.Exception ex)
            {
                ICursor cursor = null;
                string column2 = "_display_name";

                try
                {
                    // Same query as the first attempt; only the column that is read differs.
                    cursor = context.ContentResolver.Query(uri, null, selection, selectionArgs, null);

                    if (cursor != null && cursor.MoveToFirst())
                    {
                        var columnIndex = cursor.GetColumnIndexOrThrow(column2);

                        return cursor.GetString(columnIndex);
                    }
                }
                finally
                {
                    // Closed in finally so the cursor is released even when GetColumnIndexOrThrow
                    // throws.
                    if (cursor != null)
                        cursor.Close();
                }
            }

            

            return null;
        }

        /// <summary>
        /// Reads only the first row. Exceptions propagate to the caller, and GetDataColumn relies
        /// on that to choose its fallback.
        /// </summary>
        public static string GetDataColumnWithDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            string column = "_data";

            try
            {
                cursor = context.ContentResolver.Query(uri, null, selection, selectionArgs, null);

                if (cursor != null && cursor.MoveToFirst())
                {
                    var index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }

            // Reached when the resolver returns no cursor or the cursor has no rows.
            return null;
        }
        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is ExternalStorageProvider.
         */
        public static bool IsExternalStorageDocument(Uri uri)
        {
            // Authority checks here and below are exact, case-sensitive string comparisons.
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is DownloadsProvider.
         */
        public static bool IsDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is MediaProvider.
         */
        public static bool IsMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is Google Drive.
         */
        public static bool IsGoogleDriveDocument(Uri uri)
        {
            return "com.google.android.apps.docs.storage".Equals(uri.Authority);
        }
    }
}
