using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Alnenix.Licensing
{
	/// <summary>
	/// Hashes the UTF-16 bytes of the input, so hashes from tools that encode the same text as
	/// UTF-8 will differ.
	/// </summary>
	public static class CryptoUtils
	{
		public static string GetMd5Hash(string input)
		{
			// Create a new instance of the MD5 object.
			using (MD5 md5Hasher = MD5.Create())
			{
				// Convert the input string to a byte array and compute the hash.
				byte[] data = md5Hasher.ComputeHash(Encoding.Unicode.GetBytes(input));

				// Create a new Stringbuilder to collect the bytes
				// and create a string.
				StringBuilder sBuilder = new StringBuilder();

				// Loop through each byte of the hashed data 
				// and format each one as a hexadecimal string.
				for (int i = 0; i < data.Length; i++)
				{
					// Two lowercase hex digits per byte, giving 32 characters for the 16-byte
					// digest.
					sBuilder.Append(data[i].ToString("x2"));
				}

				// Return the hexadecimal string.
				return sBuilder.ToString();
			}

		}

		// Verify a hash against a string.
		public static bool VerifyMd5Hash(string input, string hash)
		{
			// Hash the input.
			string hashOfInput = GetMd5Hash(input);

			// Create a StringComparer an compare the hashes.
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;

			// Ignoring case lets an uppercase hex hash match the lowercase output of GetMd5Hash.
			return comparer.Compare(hashOfInput, hash) == 0;
		}
	}
}
