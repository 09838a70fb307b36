/*
 * Builds absolute local paths under the user's Documents folder for cached media and stored
 * images.
 */
using System;

namespace App.Helpers.Helper
{
    public class FilePathsCollection
    {
        public const string MediaCache = "/data/";
        public const string LocalImageStorage = "/images/";
        public const string CryptPrefix = "crypt://";
        public static string MeditationCacheFolder(string meditationUrl, Int64 userid)
        {
            // The query part from "?sv=" on is cut, so the same file with a different query maps
            // to one cache path. Example: for user 42, ".../a.mp3?sv=x" becomes ".../a.mp3", then
            // Documents + "/data/42/" + the name taken from it.
            if (meditationUrl.Contains("?sv="))
            {
                int indexOfSas = meditationUrl.IndexOf("?sv=", StringComparison.InvariantCultureIgnoreCase);
                meditationUrl = meditationUrl.Remove(indexOfSas);
            }

            return FileLocalPath(MediaCache + userid.ToString() + "/" + Worker.StringHelper.GetFileNameFromPath(meditationUrl));
        }

        public static string FileLocalPath(string fileName)
        {
            // This is plain concatenation, so fileName must start with a slash.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + fileName;
        }

        public static string PathToLocalImageStorage(string fileName)
        {
            return FileLocalPath(LocalImageStorage + fileName);
        }
    }
}
