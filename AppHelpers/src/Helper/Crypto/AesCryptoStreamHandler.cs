/*
 * Wraps a stream in AES encryption or decryption under a caller-supplied key, with a random IV
 * stored as the first bytes of the cipher text. The write and read sides must get the same key
 * bytes from their generators. GenerateKey derives such a key with PBKDF2 from user fields and a
 * file name.
 */
using App.Helpers.Objects;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Helpers.Helper.Crypto
{
	public class AesCryptoStreamHandler
	{
        public AesCryptoStreamHandler()
        {

        }

		public static Stream CreateCryptoStreamAESWrite(Func<int, byte[]> generator, Stream stream)
		{
			var alg = new RijndaelManaged();

			// KeySize is in bits and the generator is asked for bytes. With the default 256-bit
			// key, that is 32 bytes.
			alg.Key = generator(alg.KeySize / 8);
			alg.GenerateIV();
			// The IV leads the cipher text, so the read side can take it back.
			stream.Write(alg.IV, 0, alg.IV.Length);

			var enc = alg.CreateEncryptor(alg.Key, alg.IV);
			return new CryptoStream(stream, enc, CryptoStreamMode.Write);
		}

		public static Stream CreateCryptoStreamAESRead(Func<int, byte[]> generator, Stream stream)
		{
			var alg = new RijndaelManaged();

			alg.Key = generator(alg.KeySize / 8);
			// A 128-bit block gives a 16-byte IV, the same length the write side emitted.
			// ReadExactly throws if the stream ends sooner.
			var iv = new byte[alg.BlockSize / 8];
			stream.ReadExactly(iv);
			alg.IV = iv;

			var enc = alg.CreateDecryptor(alg.Key, alg.IV);
			return new CryptoStream(stream, enc, CryptoStreamMode.Read);
		}

		public static byte[] GenerateKey(User user, string fileName, int keySize)
		{
            // The product of creation ticks, id and key size becomes part of the password text.
            // Any change to these fields or to the file name yields a different key, and earlier
            // files then no longer decrypt.
            decimal helper = (decimal)user.Created.Ticks * user.Id * keySize;
			var helper2 = new Rfc2898DeriveBytes(fileName + helper.ToString(), Encoding.UTF8.GetBytes(user.Exid));
			return helper2.GetBytes(keySize);
		}
	}
}
