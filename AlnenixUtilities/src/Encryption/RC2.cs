/*
 * Encrypts a string with RC2 using the caller's key and IV, and decrypts it back, with Base64
 * wrappers for text storage. Text is turned into UTF-16 bytes, so only a pair that uses the same
 * key and IV round-trips: EncryptBase64 with DecryptBase64, or Encrypt with Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Alnenix.Utilities.Encryption
{
	public class RC2
	{
		public static byte[] Encrypt(string what, byte[] key, byte[] IV)
		{
			using (var rc2 = new RC2CryptoServiceProvider())
			using (var encryptor = rc2.CreateEncryptor(key, IV))
			using (var ms = new MemoryStream())
			using (var cryptStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
			{
				var original = Encoding.Unicode.GetBytes(what);

				cryptStream.Write(original, 0, original.Length);
				// Writes the padded last block into the memory stream. Without it, ms.ToArray
				// would miss the tail. Example: "abc" is 6 UTF-16 bytes and pads to one 8-byte
				// block, which is 12 Base64 characters.
				cryptStream.FlushFinalBlock();

				var encrypted = ms.ToArray();

				return encrypted;
			}
		}

		public static string Decrypt(byte[] what, byte[] key, byte[] IV)
		{
			using (var rc2 = new RC2CryptoServiceProvider())
			using (var decryptor = rc2.CreateDecryptor(key, IV))
			using (var originalStream = new MemoryStream(what))
			using (var cryptStream = new CryptoStream(originalStream, decryptor, CryptoStreamMode.Read))
			{
				List<byte> bytes = new List<byte>();

				int b = 0;
				// Reads byte by byte until ReadByte returns -1. At that point the stream has
				// stripped the padding, so only the original UTF-16 bytes are decoded.
				do
				{
					b = cryptStream.ReadByte();
					if (b != -1)
					{
						bytes.Add((byte)b);
					}
				} while (b != -1);

				var decrypted = Encoding.Unicode.GetString(bytes.ToArray());

				return decrypted;
			}
		}

		public static string EncryptBase64(string what, byte[] key, byte[] IV)
		{
			var encrypted = Encrypt(what, key, IV);
			return Convert.ToBase64String(encrypted);
		}

		public static string DecryptBase64(string what, byte[] key, byte[] IV)
		{
			var original = Convert.FromBase64String(what);
			return Decrypt(original, key, IV);
		}
	}
}
