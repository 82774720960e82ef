using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Helper
{
	/// <summary>
	/// What the program's registration stored in the file registration in AppData: the key on the
	/// first line, the hash on the second. Both are null when it isn't registered.
	/// </summary>
	public static class Registration
	{
		public static string RegisteredKey => ReadLine(0);

		public static string RegisteredHash => ReadLine(1);

		public static byte[] CreateHash(string key, string id)
		{
			return SHA256.HashData(Encoding.UTF8.GetBytes(key + id));
		}

		/// <summary>
		/// The bytes' decimal values, one after another.
		/// </summary>
		public static string ByteArrToString(byte[] bytes)
		{
			return string.Concat(bytes);
		}

		private static string ReadLine(int index)
		{
			var path = Path.Combine(Helper.AppData, "registration");
			var lines = File.Exists(path) ? File.ReadAllLines(path) : [];
			return index < lines.Length ? lines[index] : null;
		}
	}
}
