using System;
using System.IO;

namespace Helper
{
	public static class ScheduledTasks
	{
		/// <summary>
		/// Records the task in AppData, in a file named by its guid, so that the same guid replaces it.
		/// </summary>
		public static void CreatePushPopupTask(DateTime time, string guid, string image, string link)
		{
			File.WriteAllLines(Path.Combine(Helper.AppData, "popup-" + guid), [time.ToString("o"), image, link]);
		}
	}
}
