/*
 * Holds the online configuration as process-wide static properties. The example prints each one
 * through reflection, and the tests set and read them directly, so any value stays for the whole
 * process and is shared by every test.
 */
using System;

namespace Helper
{
	/// <summary>
	/// The online configuration as the program uses it, set by Backoffice.
	/// </summary>
	public static class Global
	{
		public static string AboutUs { get; set; }
		public static bool DelayTrialPopup { get; set; }
		public static int DelayTrialPopupByDays { get; set; }
		public static int TrialWillLastDays { get; set; }
		public static bool Trialenabled { get; set; }
		public static string BuyLink { get; set; }
		public static string Support { get; set; }
		public static string MainProductPage { get; set; }
		public static string MainProductPageText { get; set; }
		public static string Linkafterinstall { get; set; }
		public static string Linkafteruninstall { get; set; }
		public static string RenewLink { get; set; }
		/// <summary>
		/// A plain DateTime, so until it is set it reads as DateTime.MinValue.
		/// </summary>
		public static DateTime SplashPopupTime { get; set; }
		public static bool ForceUpdate { get; set; }
		public static bool PushUpdate { get; set; }
		public static string PhoneNum { get; set; }
		public static string WillExpireDays { get; set; }
	}
}
