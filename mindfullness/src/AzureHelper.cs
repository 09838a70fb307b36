using System;
using System.Threading.Tasks;
using App.Background.Work.Helpers;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace mindfullness.src
{
    /// <summary>
    /// The CDN's blob storage: keeps the SAS token the server issues (api/Utilities/RefreshToken:
    /// [SAS query string, container URL]), maps file URLs to and from their stored form, and
    /// uploads the user's pictures.
    /// </summary>
    public class AzureHelper
    {
        public static AzureHelper Instance { get; private set; }

        /// <summary>"?sv=..." of the current token; empty until the first renewal.</summary>
        public string SasToken { get; private set; } = "";

        /// <summary>The container URL, ending in "/".</summary>
        public string ContainerUrl { get; private set; } = "";

        /// <summary>
        /// Creates the process's helper; renew is called at once and gets back the method that
        /// takes the renewed token.
        /// </summary>
        public static void Instantiate(Action<Action<string[]>> renew)
        {
            Instance = new AzureHelper();
            renew?.Invoke(Instance.RenewSASToken);
        }

        public void RenewSASToken(string[] token)
        {
            if (token == null || token.Length < 2)
                return;
            SasToken = token[0];
            ContainerUrl = token[1];
        }

        /// <summary>
        /// The stored form of a CDN file: its path under the CDN, without host or token.
        /// </summary>
        public string GetStrippedUrl(string url, string cdn)
        {
            if (string.IsNullOrWhiteSpace(url))
                return url;
            url = url.Split('?')[0];
            foreach (var prefix in new[] { cdn, ContainerUrl })
                if (!string.IsNullOrWhiteSpace(prefix) && url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return url.Substring(prefix.Length).TrimStart('/');
            return url;
        }

        /// <summary>
        /// The URL a stored path is fetched from: the path under the CDN; full URLs stay as they are.
        /// </summary>
        public string GetPublicString(string url, string cdn)
        {
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("http", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(cdn))
                return url;
            return cdn.TrimEnd('/') + "/" + url.TrimStart('/');
        }

        /// <summary>
        /// Uploads a picture to users/{email}/{fileName} with the current token; ok gets its
        /// public URL. Without a token, or when the upload fails, fail is called.
        /// </summary>
        public async Task CheckPermissionsAndUploadPicture(string email, byte[] data, string fileName, Action<string> ok, Action fail, string cdn = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SasToken) || string.IsNullOrWhiteSpace(ContainerUrl) || data == null)
                {
                    fail?.Invoke();
                    return;
                }
                var path = $"users/{email}/{fileName}";
                var container = new CloudBlobContainer(new Uri(ContainerUrl), new StorageCredentials(SasToken));
                var blob = container.GetBlockBlobReference(path);
                await blob.UploadFromByteArrayAsync(data, 0, data.Length);
                ok?.Invoke(GetPublicString(path, string.IsNullOrWhiteSpace(cdn) ? ContainerUrl : cdn));
            }
            catch (Exception e)
            {
                e.HandleBaseError();
                fail?.Invoke();
            }
        }
    }
}
