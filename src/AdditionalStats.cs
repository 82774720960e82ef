/*
 * Sends one form-encoded POST that describes this installation to the label's bug-report address:
 * the report kind, registration key and hashes, machine id, culture, OS and app version, a reason
 * and a log. The constructor turns the kind into a field name. GetPostData then builds the body
 * from that field, the stored values and static registration and helper values. Send posts the
 * body, retries once on any failure and logs the error.
 */
using System;
using System.Net;
using System.Text;
using Helper;
using Setup;

namespace Bo
{
	public class AdditionalStats
	{
		private string mType;
		private string mReason;
		private string mLog;
		private bool mRegistered;

		public AdditionalStats(WhatStats whatStats, bool registered, string reason, string log)
		{
			mType = Stats(whatStats);
			mRegistered = registered;
			mReason = reason;
			mLog = log;
		}

		private string Stats(WhatStats whatStats)
		{
			switch (whatStats)
			{
				case WhatStats.BugReport:
					return "bugreport";
				case WhatStats.StartupStats:
					return "startupstats";
				case WhatStats.Email:
					return "email";
				default:
					// Any value outside the three listed cases throws, so construction fails
					// before anything is sent.
					throw new ArgumentOutOfRangeException("whatStats");
			}
		}

		/// <summary>
		/// Callers pass false. On an exception, Send calls itself once with true, so at most two
		/// posts are made. The message is logged after the retry returns, so a failed first attempt
		/// is logged even when the retry succeeds, and two failures log twice.
		/// </summary>
		public void Send(bool second)
		{
			var data = GetPostData();

			var req = WebRequest.Create(LabelSetup.BugReportLink);
			var sData = Encoding.UTF8.GetBytes(data);

			req.Method = "POST";
			req.Timeout = 10000;
			req.ContentType = "application/x-www-form-urlencoded";
			req.ContentLength = sData.Length;

			try
			{
				// Write the Request
				using (System.IO.Stream strm = req.GetRequestStream())
				{
					strm.Write(sData, 0, sData.Length);
				}
				using (WebResponse webResponse = req.GetResponse())
				{
					using (var responseStream = webResponse.GetResponseStream())
					{
						using (System.IO.StreamReader sr = new System.IO.StreamReader(responseStream))
						{
							// The response body is read only to complete the exchange, and its
							// content is discarded.
							sr.ReadToEnd();
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (!second)
				{
					Send(true);
				}

				Logger.AppendLine(ex.Message, "Send", true);
			}
		}

		private string GetPostData()
		{
			// A missing key or hash is sent as "unknown", and the check hash below is then
			// computed from that placeholder key.
			var rKey = Registration.RegisteredKey ?? "unknown";
			var rHash = Registration.RegisteredHash ?? "unknown";

			var id = Helper.Helper.ComputerId;

			var checkhash = Registration.ByteArrToString(Registration.CreateHash(rKey, id));

			// The type becomes the first field, set to 1, as in "startupstats=1&key=...". A check
			// hash equal to the fixed constant is sent as an empty genhash. The key goes in as given;
			// the reason and the log are form-encoded.
			return string.Format("{0}=1&key={1}&reghash={2}&genhash={3}&mac={4}&language={5}&encoding={6}&labelid={7}&osver={8}&sixfour={9}&appver={10}&reason={11}&machineid={12}&registered={13}&log={14}",
				mType,
				rKey,
				Helper.Helper.MySqlEscape(rHash),
				checkhash == "24121719145182112214247227371141711511624221218561452619335158" ? "" : checkhash,
				id,
				Helper.Helper.MyCultureInfo(),
				Helper.Helper.MySqlEscape(Encoding.Default.EncodingName),
				LabelSetup.LabelId,
				Environment.OSVersion.Version,
				BoolToString(Helper.Helper.Is64BitOS),
				Helper.Helper.ApplicationVersionStr,
				WebUtility.UrlEncode(Helper.Helper.MySqlEscape(mReason)),
				Helper.Helper.MySqlEscape(UnambiguousTags.GetUid()),
				BoolToString(mRegistered),
				WebUtility.UrlEncode(mLog)
				);
		}

		/// <summary>
		/// Flags go into the form as "1" or "0", as in sixfour=1 on a 64-bit OS.
		/// </summary>
		private static string BoolToString(bool value)
		{
			return value ? "1" : "0";
		}

		public enum WhatStats
		{
			BugReport,
			StartupStats,
			Email,
		}


	}
}
