using System;
using System.Security.Cryptography;
using System.Text;

namespace Helper
{
	/// <summary>
	/// AES with the key fixed here and a random IV ahead of the cipher text, all as Base64.
	/// </summary>
	public class Crypto
	{
		private static readonly byte[] mKey = SHA256.HashData(Encoding.UTF8.GetBytes("Bo online configuration cache"));

		public string EncryptStringAes(string text)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = mKey;
				return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
			}
		}

		/// <summary>
		/// Throws on text that EncryptStringAes didn't make.
		/// </summary>
		public string DecryptStringAes(string text)
		{
			var data = Convert.FromBase64String(text);
			using (var aes = Aes.Create())
			{
				aes.Key = mKey;
				return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
			}
		}
	}
}
