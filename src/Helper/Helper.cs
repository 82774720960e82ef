using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;

namespace Helper
{
	public static class Helper
	{
		/// <summary>
		/// Settable, so that a run with administrator rights can take the non-admin branch.
		/// </summary>
		public static bool IsAdmin { get; set; } = Environment.IsPrivilegedProcess;

		/// <summary>
		/// The program's own folder under the user's application-data folder, created when missing.
		/// </summary>
		public static string AppData => Directory.CreateDirectory(
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bo")).FullName;

		/// <summary>
		/// The MAC address of the first network interface that is up and not loopback.
		/// </summary>
		public static string ComputerId => NetworkInterface.GetAllNetworkInterfaces()
			.FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			?.GetPhysicalAddress().ToString();

		public static bool Is64BitOS => Environment.Is64BitOperatingSystem;

		public static string ApplicationVersionStr => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

		public static string GetMark()
		{
			return ReadFile("mark");
		}

		/// <summary>
		/// The query that is appended to the links, such as ?src=mail&amp;cmp=7.
		/// </summary>
		public static string ReadVarsFromFile()
		{
			return ReadFile("vars");
		}

		public static string MyCultureInfo()
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		}

		/// <summary>
		/// Backslash-escapes the characters that MySQL escapes; null stays null.
		/// </summary>
		public static string MySqlEscape(string text)
		{
			if (text == null)
			{
				return null;
			}

			var sb = new StringBuilder();
			foreach (var c in text)
			{
				switch (c)
				{
					case '\0':
						sb.Append("\\0");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					case '\x1a':
						sb.Append("\\Z");
						break;
					case '\\':
					case '\'':
					case '"':
						sb.Append('\\').Append(c);
						break;
					default:
						sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		private static string ReadFile(string name)
		{
			var path = Path.Combine(AppData, name);
			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}
	}
}
