/*
 * Fetches the label's online configuration by posting the label id, an optional mark, the language
 * and a key to the back-office address. It keeps the last good copy AES-encrypted as JSON on disk
 * and can copy the values into Helper.Global. The constructor must build PostData before
 * RemoteConfig runs, because Request posts that field. When applyConfig is set, a fresh remote
 * config overwrites the cache, and a failed fetch falls back to the cached file. When both are
 * missing, Global gets fixed defaults.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Helper;
using Setup;
using Newtonsoft.Json;



namespace Bo
{
	public class Backoffice
	{
		#region Configuration

		private string mPostData;

		private string PostData
		{
			get { return mPostData; }
			set { mPostData = value; }
		}

		private static string PostString
		{
			get
			{
                var mark = Helper.Helper.GetMark();

                // The mark is appended only when present, so for label id 5 with no mark the
                // string is "avr=1&all=1&labelid=5".
                return mark != null
                    ? string.Format("avr=1&all=1&labelid={0}&mark={1}", LabelSetup.LabelId, mark)
                    : string.Format("avr=1&all=1&labelid={0}", LabelSetup.LabelId);
			}
		}

		#endregion

		public Backoffice(string key, bool applyConfig)
		{
			var lang = Helper.Helper.MyCultureInfo();
			PostData = PostString;
			// The brace-less if governs only the next statement, so lang is appended only when
			// non-null. The key is always appended and is not URL-encoded.
			if (lang != null)

				PostData += string.Format("&lang={0}", lang);

			PostData += string.Format("&key={0}", key);

			// The fetch runs even when applyConfig is false, which keeps InstallLink and
			// UninstallLink usable. In that mode there is no file fallback, so both are null after
			// a failed fetch.
			OnlineConfig = RemoteConfig();
			string vars = Helper.Helper.ReadVarsFromFile();

			if (applyConfig)
			{
                LabelSetup.GetCustom1Key();

				// Only a successful fetch rewrites the cache, so an offline start keeps the last
				// good file.
				if (OnlineConfig != null)
				{
					WriteConfigFile();
				}
				else
				{
					OnlineConfig = ReadConfigFile();
				}

				// With neither remote nor cached config, fixed defaults are set, and the return
				// also skips popup scheduling.
				if (OnlineConfig == null)
				{
					Helper.Global.AboutUs = "";
                    Helper.Global.DelayTrialPopup = true;
                    Helper.Global.DelayTrialPopupByDays = 7;

					Helper.Global.TrialWillLastDays = 30;
					Helper.Global.Trialenabled = true;
					Helper.Global.BuyLink = "";
					Helper.Global.Support = "";
					Helper.Global.MainProductPage = "";
					Helper.Global.MainProductPageText = "";
					Helper.Global.Linkafterinstall = "";
					Helper.Global.Linkafteruninstall = "";
					Helper.Global.RenewLink = "";
                    Helper.Global.SplashPopupTime = DateTime.MinValue;
                    Helper.Global.ForceUpdate = false;
                    Helper.Global.PushUpdate = false;
                    Helper.Global.PhoneNum = "";
                    Helper.Global.WillExpireDays = "";
					return;
				}



				// Only AboutUs, BuyLink, Support, MainProductPage and RenewLink get the vars read
				// from file; the other fields are copied unchanged.
				Helper.Global.AboutUs = AppendVars(OnlineConfig.AboutUs, vars);
                Helper.Global.DelayTrialPopup = OnlineConfig.DelayTrialPopup;
                Helper.Global.DelayTrialPopupByDays = OnlineConfig.DelayTrialPopupByDays;

                Helper.Global.TrialWillLastDays = OnlineConfig.TrialWillLastDays;
				Helper.Global.Trialenabled = OnlineConfig.Trialenabled;
				Helper.Global.BuyLink = AppendVars(OnlineConfig.BuyLink, vars);
				Helper.Global.Support = AppendVars(OnlineConfig.Support, vars);
				Helper.Global.MainProductPage = AppendVars(OnlineConfig.MainProductPage, vars);
				Helper.Global.MainProductPageText = OnlineConfig.MainProductPageText;
				Helper.Global.Linkafterinstall = OnlineConfig.Linkafterinstall;
				Helper.Global.Linkafteruninstall = OnlineConfig.Linkafteruninstall;
				Helper.Global.RenewLink = AppendVars(OnlineConfig.RenewLink, vars);
                Helper.Global.SplashPopupTime = !OnlineConfig.SplashPopupTime.HasValue ? DateTime.MinValue : OnlineConfig.SplashPopupTime.Value;
                Helper.Global.ForceUpdate = OnlineConfig.ForceUpdate;
                Helper.Global.PushUpdate = OnlineConfig.PushUpdate;
                Helper.Global.PhoneNum = OnlineConfig.PhoneNum;
                Helper.Global.WillExpireDays = OnlineConfig.WillExpireDays;

			    // A push popup is scheduled only for non-admin users, and only when the GUID,
			    // image and time are all present; the link may still be null.
			    if (!Helper.Helper.IsAdmin)
			    {
			        if (OnlineConfig.ForcePopupGuid != null && OnlineConfig.ForcePopupImage != null && OnlineConfig.ForcePopupTime.HasValue)
			        {
			            ScheduledTasks.CreatePushPopupTask(OnlineConfig.ForcePopupTime.Value, OnlineConfig.ForcePopupGuid,
			                OnlineConfig.ForcePopupImage, OnlineConfig.ForcePopupLink);
			        }
					
			    }
			}
		}

		/// <summary>
		/// Adds the file vars to a link, swapping each "?" in vars for "&amp;" when the link
		/// already has a query. For example, link "buy?a=1" with vars "?u=2" gives
		/// "buy?a=1&amp;u=2", and link "buy" gives "buy?u=2". A null or empty link comes back
		/// unchanged.
		/// </summary>
		private string AppendVars(string link, string vars)
		{
			if (string.IsNullOrEmpty(link))
			{
				return link;
			}
			if (!string.IsNullOrEmpty(vars))
			{
                return string.Format("{0}{1}", link, link.Contains("?") ? vars.Replace("?", "&") : vars);
			}

		    return link;
		}

		public string UninstallLink => OnlineConfig?.Linkafteruninstall;

		public string InstallLink => OnlineConfig?.Linkafterinstall;

		/// <summary>
		/// Returns null when the file is missing or when decryption or JSON parsing fails; the
		/// error is logged, not thrown.
		/// </summary>
		public static OnlineConfiguration ReadConfigFile()
		{
			if (!File.Exists(ConfigPath))
			{
				return null;
			}

			try
			{
				using (var sr = new StreamReader(ConfigPath))
				{
                    return JsonConvert.DeserializeObject<OnlineConfiguration>(new Crypto().DecryptStringAes(sr.ReadToEnd()));
				}
			}
			catch (Exception ex)
			{
				Logger.AppendLine(ex.Message, "Backoffice.ReadConfigFile", true);
				return null;
			}
		}

		/// <summary>
		/// Replaces the whole file with the encrypted JSON of OnlineConfig, and a write error is
		/// only logged.
		/// </summary>
		private void WriteConfigFile()
		{
			try
			{
				string json = JsonConvert.SerializeObject(OnlineConfig);
				Crypto crypto = new Crypto();
				using (var sw = new StreamWriter(ConfigPath, false))
				{
					sw.Write(crypto.EncryptStringAes(json));
				}
			}
			catch (Exception ex)
			{
				Logger.AppendLine(ex.Message, "Backoffice.WriteConfigFile", true);
			}
		}

		public OnlineConfiguration OnlineConfig { get; private set; }

		/// <summary>
		/// Request(false) is called twice, and each call retries once itself, so up to four posts
		/// are made. The result is null when both return null, when parsing throws, or when the
		/// server reports JsonSuccess false.
		/// </summary>
		private OnlineConfiguration RemoteConfig()
		{
			OnlineConfiguration conf;
			try
			{
				var sConf = Request(false);
				if (sConf == null)
				{
					sConf = Request(false);
					if (sConf == null)
					{
						return null;
					}
				}
				conf = JsonConvert.DeserializeObject<OnlineConfiguration>(sConf);
			}
			catch (Exception ex)
			{
				Logger.AppendLine(ex.Message, "Backoffice.RemoteConfig", true);
				return null;
			}

			if ((conf != null) && !conf.JsonSuccess)
			{
				return null;
			}
			return conf;
		}

		/// <summary>
		/// retry marks the second attempt. The first failure retries once, and the second logs and returns null.
		/// </summary>
		private string Request(bool retry)
		{
			var req = WebRequest.Create(LabelSetup.BackofficeLink);
			var sData = Encoding.UTF8.GetBytes(PostData);

			req.Method = "POST";
			// The timeout is 5000 ms, half of the bug-report timeout.
			req.Timeout = 5000;
			req.ContentType = "application/x-www-form-urlencoded";
			req.ContentLength = sData.Length;

			try
			{
				// Write the Request
				using (Stream strm = req.GetRequestStream())
				{
					strm.Write(sData, 0, sData.Length);
				}
				using (WebResponse webResponse = req.GetResponse())
				{
					using (var responseStream = webResponse.GetResponseStream())
					{
						using (var sr = new StreamReader(responseStream))
						{
							return sr.ReadToEnd();
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (retry)
				{
					Logger.AppendLine(ex.Message, "Request", true);
					return null;
				}

				//retry
				return Request(true);
			}
		}

 

		/// <summary>
		/// The cache file is named "oconfig" in the application data folder, shared by the static
		/// reader and the writer.
		/// </summary>
		private static readonly string ConfigPath = Path.Combine(Helper.Helper.AppData, "oconfig");
	}
}
