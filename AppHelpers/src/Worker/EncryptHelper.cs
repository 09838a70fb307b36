using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Helpers.Worker
{
    /// <summary>
    /// Encrypts the values the server hands out hidden (the host file, the CDN address): AES-CBC
    /// with a key derived from the app's passphrase, the random IV in front of the cipher text,
    /// all in Base64.
    /// </summary>
    public class EncryptHelper
    {
        private const string Passphrase = "com.full.mind.mindfullness";

        private static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes(Passphrase));

        public string EncryptString(string plain)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
                var all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        public string DecryptString(string encrypted)
        {
            var all = Convert.FromBase64String(encrypted);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = all.AsSpan(0, 16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), iv));
            }
        }
    }
}
