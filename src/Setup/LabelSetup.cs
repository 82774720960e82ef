using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Setup
{
	/// <summary>
	/// The label's settings, from the file label.json beside the library.
	/// </summary>
	public static class LabelSetup
	{
		private static readonly JObject mLabel = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "label.json")));

		public static string LabelId => (string)mLabel["LabelId"];

		public static string BackofficeLink => (string)mLabel["BackofficeLink"];

		public static string BugReportLink => (string)mLabel["BugReportLink"];

		public static string GetCustom1Key()
		{
			return (string)mLabel["Custom1Key"];
		}
	}
}
