using System;
using System.IO;

namespace Helper
{
	public static class Logger
	{
		/// <summary>
		/// Appends one dated line to the file log.txt in AppData.
		/// </summary>
		public static void AppendLine(string text, string source, bool error)
		{
			File.AppendAllText(Path.Combine(Helper.AppData, "log.txt"), string.Format("{0:u} {1} {2}: {3}{4}",
				DateTime.Now, error ? "error" : "info", source, text, Environment.NewLine));
		}
	}
}
