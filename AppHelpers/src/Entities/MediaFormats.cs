/*
 * Lists known media and image file extensions and maps between extensions and MIME types. The two
 * mappings cover different sets, so a value mapped one way may not map back.
 */
using System;
using System.Collections.Generic;

namespace App.Helpers.Entities
{
    public class MediaFormats
    {
        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list affects no
        /// one else.
        /// </summary>
        public static List<string> MediaFormatsExt
        {
            get
            {
                return new List<string> { "3gp", "wav", "mp4", "mov", "m4v", "mkv", "flv", "m2ts", "avi", "webm", "mp3" };
            }
        }

        public static List<string> ImageFormats
        {
            get
            {
                return new List<string> { "jpg", "jpeg", "gif", "png", "bmp", "webp", "tiff", "hdr" };
            }
        }

        public static string GetFileExtension(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return string.Empty;

            // LastIndexOf gives -1 when there is no dot, and +1 turns that into 0, so the whole
            // name comes back. Examples: "clip.mp4" gives 4+1=5, so "mp4"; "a.tar.gz" gives "gz";
            // "name." gives an empty string.
            int endIndex = fileName.LastIndexOf(".", StringComparison.Ordinal) + 1;
            return fileName.Substring(endIndex, fileName.Length - endIndex);
        }

        public static string GetMimeTypeForExtension(string ext)
        {
            // A null ext throws NullReferenceException. ToLower makes the match case-insensitive,
            // so "PNG" maps like "png". Any extension not listed, including several from
            // MediaFormatsExt and ImageFormats such as "mp3" or "webp", falls to
            // "application/octet-stream".
            switch (ext.ToLower())
            {
                case "png":
                    return "image/png";
                case "jpg":
                    return "image/jpeg";
                case "jpeg":
                    return "image/jpeg";
                case "gif":
                    return "image/gif";
                case "avi":
                    return "video/avi";
                case "mov":
                    return "video/quicktime";
                case "qt":
                    return "video/quicktime";
                case "wav":
                    return "audio/x-wave";
                case "mp2":
                    return "video/mpeg";
                case "mp4":
                    return "video/mp4";
                case "mpg":
                    return "video/mpeg";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Not the inverse of GetMimeTypeForExtension. For example, video/mpeg maps back to "mpg"
        /// even for mp2. Unknown types give an empty string.
        /// </summary>
        public static string GetExtensionForString(string mimetype)
        {
            // A null mimetype throws NullReferenceException, and matching ignores case because of
            // ToLower.
            switch (mimetype.ToLower())
            {
                case "image/png":
                    return "png";
                case "image/jpeg":
                    return "jpg";
                case "image/gif":
                    return "gif";
                case "video/avi":
                    return "avi";
                case "video/quicktime":
                    return "mov";
                case "video/mpeg":
                    return "mpg";
                case "audio/mpeg":
                    return "mp3";
                case "video/mp4":
                    return "mp4";
                case "video/webm":
                    return "webm";
                case "audio/webm":
                    return "webm";
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// Carries no message, inner exception or data beyond what the base Exception gives.
    /// </summary>
    public class UnsupportedMediaFormatException : System.Exception
    {
        public UnsupportedMediaFormatException() : base()
        {

        }
    }
}
