using System;
using System.IO;

namespace Helper
{
	public static class UnambiguousTags
	{
		/// <summary>
		/// A GUID made on the first call and kept in AppData.
		/// </summary>
		public static string GetUid()
		{
			var path = Path.Combine(Helper.AppData, "uid");
			if (!File.Exists(path))
			{
				File.WriteAllText(path, Guid.NewGuid().ToString());
			}
			return File.ReadAllText(path);
		}
	}
}
