/*
 * Carries the back-office server's answer and the cached copy of it. It has every Global property
 * plus JsonSuccess and four ForcePopup properties, which the tests expect to turn into a
 * push-popup file.
 */
using System;

namespace Bo
{
	/// <summary>
	/// The back-office server's answer, and the cache's content.
	/// </summary>
	public class OnlineConfiguration
	{
		/// <summary>
		/// The tests expect an answer with this false to leave Global and the cache untouched.
		/// </summary>
		public bool JsonSuccess { get; set; }
		public string AboutUs { get; set; }
		public bool DelayTrialPopup { get; set; }
		public int DelayTrialPopupByDays { get; set; }
		public int TrialWillLastDays { get; set; }
		public bool Trialenabled { get; set; }
		public string BuyLink { get; set; }
		public string Support { get; set; }
		public string MainProductPage { get; set; }
		public string MainProductPageText { get; set; }
		public string Linkafterinstall { get; set; }
		public string Linkafteruninstall { get; set; }
		public string RenewLink { get; set; }
		/// <summary>
		/// Nullable here, unlike Global.SplashPopupTime, so an absent time can stay unset.
		/// </summary>
		public DateTime? SplashPopupTime { get; set; }
		public bool ForceUpdate { get; set; }
		public bool PushUpdate { get; set; }
		public string PhoneNum { get; set; }
		public string WillExpireDays { get; set; }
		public string ForcePopupGuid { get; set; }
		public string ForcePopupImage { get; set; }
		public DateTime? ForcePopupTime { get; set; }
		public string ForcePopupLink { get; set; }
	}
}
