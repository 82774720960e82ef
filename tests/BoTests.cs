/*
 * Runs Backoffice and AdditionalStats against the Python server in stubs, started per test on a
 * labels folder. AppData is emptied and IsAdmin is reset before each test. The tests check
 * loading, caching, fallback, defaults, popup scheduling and report posting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bo.Tests
{
	/// <summary>
	/// One class, as the tests share Global and AppData; each starts the stand-in server as it needs it.
	/// </summary>
	public class BoTests : IDisposable
	{
		/// <summary>
		/// Goes four folders up from the test binaries, to the folder that holds stubs.
		/// </summary>
		private static readonly string mRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
		private static readonly string mLabels = Path.Combine(mRoot, "stubs", "labels");
		private Process mStub;

		static BoTests()
		{
			// Runs once before any test. Where ApplicationData follows XDG_CONFIG_HOME, AppData
			// lands in a fresh temp folder and no real user files are touched.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
		}

		public BoTests()
		{
			// Leaves no cache, registration, mark or log from an earlier test; subfolders stay.
			foreach (var file in Directory.GetFiles(Helper.Helper.AppData))
			{
				File.Delete(file);
			}
			// IsAdmin is static, so a true value set by one test would otherwise carry into the
			// next.
			Helper.Helper.IsAdmin = false;
		}

		public void Dispose()
		{
			// Null-conditional, so Dispose works when no server was started; the wait lets the
			// process end before another starts.
			mStub?.Kill();
			mStub?.WaitForExit();
		}

		private static string InAppData(string name)
		{
			return Path.Combine(Helper.Helper.AppData, name);
		}

		/// <summary>
		/// Stops the stand-in, then starts it on the labels folder unless that is null.
		/// </summary>
		private void Serve(string labels)
		{
			// Clearing mStub keeps a later Dispose from acting on the stopped process again.
			Dispose();
			mStub = null;
			if (labels != null)
			{
				mStub = Process.Start(new ProcessStartInfo("python3", [Path.Combine(mRoot, "stubs", "server.py"), labels]) { RedirectStandardOutput = true });
				// Blocks until the server prints its serving line, so no request goes out earlier.
				Assert.StartsWith("serving", mStub.StandardOutput.ReadLine());
			}
		}

		/// <summary>
		/// The form fields of the next request that the stand-in printed, which must be to the path.
		/// </summary>
		private JObject Received(string path)
		{
			// Each request arrives as one line: the path, a space, then the form fields as JSON.
			// The 20-second wait keeps a lost request from hanging the test.
			var line = mStub.StandardOutput.ReadLineAsync();
			Assert.True(line.Wait(20000));
			Assert.StartsWith(path + " ", line.Result);
			return JObject.Parse(line.Result.Substring(path.Length + 1));
		}

		[Fact]
		public void LoadsCachesAndPublishesTheConfiguration()
		{
			File.WriteAllText(InAppData("mark"), "m7");
			// The expected links show this query appended to AboutUs and to Linkafterinstall-free
			// links only. BuyLink already has ?plan=pro, so the query joins it with & instead.
			File.WriteAllText(InAppData("vars"), "?src=mail&cmp=7");
			Serve(mLabels);
			new Backoffice("K1", true);

			// Compared as JSON tokens, so field order doesn't matter.
			var sent = JObject.FromObject(new { avr = "1", all = "1", labelid = "1001", mark = "m7", lang = Helper.Helper.MyCultureInfo(), key = "K1" });
			Assert.Equal(sent, Received("/backoffice/config"), JToken.EqualityComparer);
			Assert.Equal("https://example.com/about?src=mail&cmp=7", Global.AboutUs);
			Assert.Equal("https://example.com/buy?plan=pro&src=mail&cmp=7", Global.BuyLink);
			Assert.Equal("https://example.com/installed", Global.Linkafterinstall);
			Assert.Equal("The product", Global.MainProductPageText);
			Assert.Equal(14, Global.TrialWillLastDays);
			Assert.Equal(new DateTime(2026, 12, 20, 10, 0, 0), Global.SplashPopupTime);
			Assert.Equal("+1 555 0100", Backoffice.ReadConfigFile().PhoneNum);
		}

		[Fact]
		public void FallsBackToTheUntouchedCacheWhenTheServerRefusesOrIsDown()
		{
			Serve(mLabels);
			new Backoffice("K1", true);
			// The first run writes oconfig; both failing cases below must leave this text
			// unchanged.
			var cache = File.ReadAllText(InAppData("oconfig"));

			// A folder without the label's file makes the stand-in answer JsonSuccess false.
			foreach (var labels in new[] { Directory.CreateTempSubdirectory().FullName, null })
			{
				Serve(labels);
				// Clearing AboutUs shows the value comes back from the cache, not from before.
				Global.AboutUs = null;
				new Backoffice("K1", true);
				Assert.Equal("https://example.com/about", Global.AboutUs);
				Assert.Equal(cache, File.ReadAllText(InAppData("oconfig")));
			}
		}

		[Fact]
		public void AppliesTheDefaultsWithNeitherServerNorReadableCache()
		{
			// null means no oconfig at all, the string one that can't be decrypted. No server
			// runs, so both reach the defaults.
			foreach (var cache in new[] { null, "not a cache" })
			{
				if (cache != null)
				{
					File.WriteAllText(InAppData("oconfig"), cache);
				}
				Global.TrialWillLastDays = 0;
				Global.BuyLink = null;
				new Backoffice("K1", true);
				Assert.Equal(30, Global.TrialWillLastDays);
				Assert.Equal("", Global.BuyLink);
				// ReadConfigFile gives null for a missing or an unreadable cache alike.
				Assert.Null(Backoffice.ReadConfigFile());
			}
		}

		[Fact]
		public void SchedulesThePushPopupForNonAdminUsersOnly()
		{
			Serve(mLabels);
			Helper.Helper.IsAdmin = true;
			new Backoffice("K1", true);
			// The popup file is named popup- plus ForcePopupGuid.
			Assert.False(File.Exists(InAppData("popup-3f2b8c1e-popup")));

			Helper.Helper.IsAdmin = false;
			new Backoffice("K1", true);
			// Time in round-trip format, then image, then link, as ScheduledTasks writes them.
			Assert.Equal(["2026-12-24T09:00:00.0000000", "https://example.com/popup.png", "https://example.com/offer"],
				File.ReadAllLines(InAppData("popup-3f2b8c1e-popup")));
		}

		[Fact]
		public void GetsTheInstallLinksWithoutCacheOrGlobal()
		{
			Serve(mLabels);
			Global.AboutUs = "unchanged";
			// With false, the test expects no mark to be posted, Global untouched and no cache
			// written.
			var backoffice = new Backoffice("K1", false);

			Assert.Null(Received("/backoffice/config")["mark"]);
			Assert.Equal("https://example.com/installed", backoffice.InstallLink);
			Assert.Equal("https://example.com/uninstalled", backoffice.UninstallLink);
			Assert.Equal("unchanged", Global.AboutUs);
			Assert.False(File.Exists(InAppData("oconfig")));
		}

		[Fact]
		public void SendsStatisticsAndReportsWithOrWithoutRegistration()
		{
			Serve(mLabels);
			new AdditionalStats(AdditionalStats.WhatStats.StartupStats, false, "start", "").Send(false);
			var sent = Received("/backoffice/report");
			// Without registration, key and reghash go as unknown and registered as 0.
			Assert.Equal(("1", "unknown", "unknown", "0", "1001"), ((string)sent["startupstats"], (string)sent["key"], (string)sent["reghash"], (string)sent["registered"], (string)sent["labelid"]));

			File.WriteAllLines(InAppData("registration"), ["KEY-1", "HASH-1"]);
			new AdditionalStats(AdditionalStats.WhatStats.BugReport, true, "it's & so", "x=1&y+z 100%").Send(false);
			sent = Received("/backoffice/report");
			// The reason is MySQL-escaped, so the apostrophe gains a backslash. The log arrives as
			// written, with &, + and % intact.
			Assert.Equal(("1", "KEY-1", "HASH-1", "1", "it\\'s & so", "x=1&y+z 100%"), ((string)sent["bugreport"], (string)sent["key"], (string)sent["reghash"], (string)sent["registered"], (string)sent["reason"], (string)sent["log"]));

			new AdditionalStats(AdditionalStats.WhatStats.Email, true, "", "").Send(false);
			Assert.Equal("1", (string)Received("/backoffice/report")["email"]);
		}

		[Fact]
		public void LogsBothFailedPostsOfAReport()
		{
			// No server runs, so posting fails. The test expects two error lines from Send for one
			// report.
			new AdditionalStats(AdditionalStats.WhatStats.BugReport, false, "down", "").Send(false);
			Assert.Equal(2, File.ReadAllLines(InAppData("log.txt")).Count(line => line.Contains(" error Send: ")));
		}
	}
}
