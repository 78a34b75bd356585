using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alnenix.LGP;
using Alnenix.SecureLockdown.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>
	/// The Chrome and Edge lockdown library as the Secure Lockdown application uses it: options saved under the
	/// edition's HKCU key, the policy file the edition's settings point at (a temp file here), the HKCU policy keys
	/// of the Home path and a Chrome profile folder made in a temp folder.
	/// </summary>
	public class BrowserLockdownTests : IDisposable
	{
		const string AppKey = @"Software\Alnenix\SecureLockdown_v2";
		const string ChromePol = @"Software\Policies\Google\Chrome";
		const string EdgePol = @"Software\Policies\Microsoft\Edge";
		/// <summary>
		/// Each ID is 32 letters, the form ValidateAppID accepts.
		/// </summary>
		const string IdA = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", IdB = "bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb", IdC = "cccccccccccccccccccccccccccccccc", IdD = "dddddddddddddddddddddddddddddddd";

		readonly string _Temp = Path.Combine(Path.GetTempPath(), "BrowserLockdownTests-" + Guid.NewGuid().ToString("N"));
		readonly List<RegistrySnapshot> _Saved = new List<RegistrySnapshot>();
		/// <summary>
		/// A private static field. If it is renamed, GetField returns null and the constructor
		/// throws at the GetValue call.
		/// </summary>
		readonly FieldInfo _UserDataField = typeof(ChromeFuncs).GetField("_chromeUserDataPath", BindingFlags.NonPublic | BindingFlags.Static);
		readonly object _UserDataSaved;

		string UserPol { get { return Path.Combine(_Temp, "User.pol"); } }
		string MachinePol { get { return Path.Combine(_Temp, "Machine.pol"); } }
		string UserData { get { return Path.Combine(_Temp, "User Data"); } }

		public BrowserLockdownTests()
		{
			// Each key is snapshotted before it is deleted, so every test starts with no policies
			// and the old ones can still come back in Dispose.
			foreach (string key in new[] { AppKey, @"Software\Policies\Google", EdgePol, @"Software\Policies\Microsoft\MicrosoftEdge", @"Software\Google\Chrome", @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3" })
			{
				_Saved.Add(new RegistrySnapshot(Registry.CurrentUser, key));
				Registry.CurrentUser.DeleteSubKeyTree(key, false);
			}
			// The machine-wide Google Update key is only saved, not cleared.
			_Saved.Add(new RegistrySnapshot(Registry.LocalMachine, @"SOFTWARE\Policies\Google\Update"));
			// This one call makes the temp folder, User Data and the Default profile.
			Directory.CreateDirectory(Path.Combine(UserData, "Default"));
			// The edition's settings point at the policy files.
			Save("", "lgpPath", UserPol, "lgpLMPath", MachinePol);
			// The real path is kept before the static is pointed at the temp folder, and Dispose
			// sets it back.
			_UserDataSaved = _UserDataField.GetValue(null);
			_UserDataField.SetValue(null, UserData);
		}

		public void Dispose()
		{
			_UserDataField.SetValue(null, _UserDataSaved);
			foreach (RegistrySnapshot snapshot in _Saved)
				snapshot.Dispose();
			// Removed last, after the field and the registry keys are restored.
			Directory.Delete(_Temp, true);
		}

		/// <summary>
		/// Takes name and value pairs. An odd count throws at i + 1. An empty path means the
		/// edition's key itself.
		/// </summary>
		static void Save(string path, params object[] namesAndValues)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey + (path == "" ? "" : @"\" + path)))
			{
				for (int i = 0; i < namesAndValues.Length; i += 2)
					key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
			}
		}

		static void SaveSites(string opts)
		{
			// URLCount gives how many numbered values follow, counting from "1".
			Save(opts + @"\AllowedURLs", "URLCount", 2, "1", "*.example.com", "2", "intranet.local");
		}

		static void SaveExtensions(string opts)
		{
			// One entry per category, each written as category;ID;update URL.
			Save(opts + @"\Extensions", "ExtCount", 4, "1", "<BUILT-IN>;" + IdA + ";urlA", "2", "<INSTALLED>;" + IdB + ";urlB", "3", "<IGNORE>;" + IdC + ";urlC", "4", "Custom;" + IdD + ";urlD");
		}

		static PolFile Load(string path)
		{
			PolFile file = new PolFile();
			file.LoadFile(path);
			return file;
		}

		static object Value(string path, string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
				return key == null ? null : key.GetValue(name);
		}

		static int CountValues(string path)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
				return key == null ? 0 : key.ValueCount + key.GetSubKeyNames().Sum(sub => CountValues(path + @"\" + sub));
		}

		[Fact]
		public void PolicyFileIsPRegVersion1AndKeepsWhatIsSet()
		{
			PolFile file = new PolFile();
			file.SetDWORDValue("K", "V", 1);
			file.SaveFile(UserPol);
			// "PReg", version 1, then [K;V;REG_DWORD;4;1] in UTF-16LE.
			Assert.Equal("50526567010000005B004B0000003B00560000003B00040000003B00040000003B00010000005D00", BitConverter.ToString(File.ReadAllBytes(UserPol)).Replace("-", ""));

			// Lookups ignore case: the key is found in upper case, and "k" below deletes the entry
			// saved as "K".
			file.SetStringValue(ChromePol, "HomepageLocation", "http://example.com/");
			file.SaveFile(UserPol);
			PolFile read = Load(UserPol);
			Assert.Equal(new[] { "1", "http://example.com/" }, read.Entries.Select(e => e.StringValue));
			Assert.Equal("http://example.com/", read.GetStringValue(ChromePol.ToUpper(), "HomepageLocation"));
			read.DeleteValue("k", "V");
			read.SaveFile(UserPol);

			// A value set before LoadFile keeps its value and does not get a second entry from the
			// file.
			PolFile set = new PolFile();
			set.SetStringValue(ChromePol, "HomepageLocation", "http://new.example/");
			set.LoadFile(UserPol);
			Assert.Equal("http://new.example/", Assert.Single(set.Entries).StringValue);
			// SetChromeExtensions stops at a missing value by this message.
			Assert.Equal("Specified argument was out of the range of valid values.", Assert.Throws<ArgumentOutOfRangeException>(() => set.GetStringValue(ChromePol, "Missing")).Message);
		}

		[Fact]
		public void NoPolicyFilePathWritesNothing()
		{
			// An empty lgpPath must stop both browsers from creating any file in the temp folder.
			Save("", "lgpPath", "");
			Save("ChromeLockdownOpts", "NoPrinting", 1);
			Save("EdgeLockdownOpts", "NoPrinting", 1);
			new ChromeFuncs().SetChromeLockdown("enable");
			new EdgeFuncs().SetEdgeLockdown("enable");
			Assert.Empty(Directory.GetFiles(_Temp));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ChromePolicyFileOnAndOff(bool allowedSites)
		{
			Save("ChromeLockdownOpts", "NoPrinting", 1, "NoSavePasswords", 1, "NoChromeUpdates", 1, "EnableAllowedSites", allowedSites ? 1 : 0);
			SaveSites("ChromeLockdownOpts");
			ChromeFuncs chrome = new ChromeFuncs();

			chrome.SetChromeLockdown("enable");
			PolFile file = Load(UserPol);
			Assert.Equal("0", file.GetStringValue(ChromePol, "PasswordManagerEnabled"));
			Assert.Equal("0", file.GetStringValue(ChromePol, "PrintingEnabled"));
			// The update setting goes to the machine file, not the user file.
			Assert.Equal("0", Load(MachinePol).GetStringValue(@"SOFTWARE\Policies\Google\Update", "UpdateDefault"));
			if (allowedSites)
			{
				// With allowed sites, every http page is blocked first, and the sites are let
				// through by the whitelist.
				Assert.Equal("http://*", file.GetStringValue(ChromePol + @"\URLBlacklist", "1"));
				// The sites without wildcards, the extra entry, then the allowed pages after them.
				Assert.Equal(new[] { "example.com", "intranet.local", "chrome-extension://oakcfomieebeghjpaddodebohcmkalje/", "chrome://uber-frame/" },
					Enumerable.Range(1, 4).Select(i => file.GetStringValue(ChromePol + @"\URLWhitelist", i.ToString())));
			}
			else
			{
				Assert.Equal("file:///C:/", file.GetStringValue(ChromePol + @"\URLBlacklist", "1"));
				// The blocked pages are numbered after the count of the whole file.
				Assert.Equal("chrome://print/", file.GetStringValue(ChromePol + @"\URLBlacklist", file.Entries.Count.ToString()));
			}

			chrome.SetChromeLockdown("disable");
			// Disable leaves the file in place but with no entries.
			Assert.Empty(Load(UserPol).Entries);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void EdgePolicyFileOnAndOff(bool allowedSites)
		{
			Save("EdgeLockdownOpts", "NoPrinting", 1, "NoSavePasswords", 1, "EnableAllowedSites", allowedSites ? 1 : 0);
			SaveSites("EdgeLockdownOpts");
			EdgeFuncs edge = new EdgeFuncs();

			edge.SetEdgeLockdown("enable");
			PolFile file = Load(UserPol);
			Assert.Equal("0", file.GetStringValue(EdgePol, "PasswordManagerEnabled"));
			Assert.Equal("0", file.GetStringValue(EdgePol, "PrintingEnabled"));
			if (allowedSites)
			{
				Assert.Equal("http://*", file.GetStringValue(EdgePol + @"\URLBlocklist", "1"));
				// Edge gets one extra allowed page, where Chrome gets two.
				Assert.Equal(new[] { "example.com", "intranet.local", "edge://downloads/" },
					Enumerable.Range(1, 3).Select(i => file.GetStringValue(EdgePol + @"\URLAllowlist", i.ToString())));
			}
			else
			{
				Assert.Equal("file:///C:/", file.GetStringValue(EdgePol + @"\URLBlocklist", "1"));
				Assert.Equal("edge://print/", file.GetStringValue(EdgePol + @"\URLBlocklist", file.Entries.Count.ToString()));
			}

			edge.SetEdgeLockdown("disable");
			Assert.Empty(Load(UserPol).Entries);
		}

		[Theory]
		[InlineData("disable")]
		[InlineData("clean")]
		public void ChromeHomeOnAndOff(string state)
		{
			Save("ChromeLockdownOpts", "NoSavePasswords", 1, "ResetChrome", 1, "EnableAllowedSites", 1);
			SaveSites("ChromeLockdownOpts");
			ChromeFuncs chrome = new ChromeFuncs();

			// The Home path writes the HKCU policy keys directly, not the policy file.
			chrome.SetChromeLockdownOnWinHome("enable");
			Assert.Equal(0, Value(ChromePol, "PasswordManagerEnabled"));
			Assert.Equal(1, Value(ChromePol, "ForceEphemeralProfiles"));
			Assert.Equal("http://*", Value(ChromePol + @"\URLBlacklist", "1"));
			Assert.Equal("intranet.local", Value(ChromePol + @"\URLWhitelist", "2"));
			Assert.Equal("chrome://uber-frame/", Value(ChromePol + @"\URLWhitelist", "3"));

			// Clean removes every policy whatever the options say now.
			if (state == "clean")
				Save("ChromeLockdownOpts", "NoSavePasswords", 0, "ResetChrome", 0);
			chrome.SetChromeLockdownOnWinHome(state);
			Assert.Equal(0, CountValues(ChromePol));
		}

		[Fact]
		public void EdgeHomeOnAndOff()
		{
			Save("EdgeLockdownOpts", "NoSavePasswords", 1, "NoHistory", 1);
			EdgeFuncs edge = new EdgeFuncs();

			edge.SetEdgeLockdownOnWinHome("enable");
			Assert.Equal(0, Value(EdgePol, "PasswordManagerEnabled"));
			Assert.Equal(0, Value(@"Software\Policies\Microsoft\MicrosoftEdge\Main", "AllowSavingHistory"));
			Assert.Equal("file:///C:/", Value(EdgePol + @"\URLBlocklist", "1"));
			// The last blocked page is numbered by the count of values in the key.
			Assert.Equal("edge://history/", Value(EdgePol + @"\URLBlocklist", CountValues(EdgePol + @"\URLBlocklist").ToString()));

			edge.SetEdgeLockdownOnWinHome("disable");
			// Disable has to clear both the new and the legacy Edge policy keys.
			Assert.Equal(0, CountValues(EdgePol) + CountValues(@"Software\Policies\Microsoft\MicrosoftEdge"));
		}

		[Theory]
		[InlineData(true, true, true, true, "<BUILT-IN>,<INSTALLED>,<IGNORE>,Custom")]
		[InlineData(true, false, false, false, "<BUILT-IN>")]
		[InlineData(false, true, false, false, "<INSTALLED>")]
		[InlineData(false, false, true, false, "<IGNORE>")]
		[InlineData(false, false, false, true, "Custom")]
		public void ExtensionListsPickTheirCategories(bool builtIn, bool installed, bool ignore, bool custom, string expected)
		{
			SaveExtensions("ChromeLockdownOpts");
			SaveExtensions("EdgeLockdownOpts");
			// An entry with fewer than two separators has no ID and is passed over.
			Save(@"ChromeLockdownOpts\Extensions", "ExtCount", 5, "5", "<INSTALLED>;" + IdA);
			Save(@"EdgeLockdownOpts\Extensions", "ExtCount", 5, "5", "<INSTALLED>;" + IdA);
			Assert.Equal(expected, string.Join(",", ChromeFuncs.GetChromeExtensionsListFromRegistry(builtIn, installed, ignore, custom).Select(e => e.Name)));
			Assert.Equal(expected, string.Join(",", EdgeFuncs.GetEdgeExtensionsListFromRegistry(builtIn, installed, ignore, custom).Select(e => e.Name)));
		}

		[Theory]
		[InlineData(false, IdA + IdB + IdC + IdD)]
		[InlineData(true, IdA + IdB + IdD)]
		public void ForceListFollowsSavedExtensions(bool bypassIgnore, string expected)
		{
			SaveExtensions("ChromeLockdownOpts");
			ChromeFuncs chrome = new ChromeFuncs();

			Assert.True(chrome.SetChromeExtensionsAndApps(bypassIgnore));
			List<ChromeFuncs.PolEntry> list = chrome.GetListOfChromePolicyExtensions();
			Assert.Equal(expected, string.Concat(list.Select(e => e.Extension)));
			// The update URL comes from the entry's third field.
			Assert.Equal("urlA", list[0].URL);

			chrome.RemoveUnsavedLockedChromeExtensions(new List<ChromeFuncs.PolEntry> { new ChromeFuncs.PolEntry { Extension = IdB } });
			list = chrome.GetListOfChromePolicyExtensions();
			Assert.Equal(expected.Replace(IdB, ""), string.Concat(list.Select(e => e.Extension)));
			// After a removal the remaining entries are renumbered from 1, with no gap.
			Assert.Equal(Enumerable.Range(1, list.Count).Select(i => i.ToString()), list.Select(e => e.Name));
		}

		[Fact]
		public void StartupAppFollowsTheExtensionsWithoutWaitingForAnyone()
		{
			SaveExtensions("ChromeLockdownOpts");
			Save("ChromeLockdownOpts", "StartupAppSave", 1, "StartupAppID", IdD, "StartupAppUpdateURL", "urlApp");
			ChromeFuncs chrome = new ChromeFuncs();

			// Run on a task with a 30 s limit, so a call that blocks fails the test instead of
			// hanging the run.
			Task<bool> apply = Task.Run(() => chrome.SetChromeExtensionsAndApps(true));
			Assert.True(apply.Wait(30000));
			Assert.True(apply.Result);
			// Three extensions go in with bypassIgnore, so the startup app takes number 4 with its
			// own update URL.
			Assert.Equal(IdD + ";urlApp", Value(ChromePol + @"\ExtensionInstallForcelist", "4"));
		}

		[Fact]
		public void PolicyFileForceListFollowsSavedExtensions()
		{
			Save("ChromeLockdownOpts", "NoPrinting", 1);
			SaveExtensions("ChromeLockdownOpts");
			ChromeFuncs chrome = new ChromeFuncs();

			// true lists all four saved entries, including <IGNORE>. false empties the list.
			Assert.True(chrome.SetChromeExtensions(true));
			Assert.Equal(IdA + IdB + IdC + IdD, string.Concat(chrome.GetListOfGPOExtensions().Select(e => e.Extension)));
			Assert.True(chrome.SetChromeExtensions(false));
			Assert.Empty(chrome.GetListOfGPOExtensions());
		}

		[Theory]
		[InlineData("{\"profile\":{\"last_used\":\"Profile 2\"}}", "Profile 2")]
		[InlineData("{\"profile\":{},\"app_list\":{\"profile\":\"Profile 3\"}}", "Profile 3")]
		[InlineData("{\"profile\":{\"last_active_profiles\":[\"Profile 4\"]},\"app_list\":{}}", "Profile 4")]
		[InlineData("{\"profile\":{\"last_active_profiles\":[\"Profile 5\"]}}", "Profile 5")]
		[InlineData("{\"profile\":{\"last_active_profiles\":[]},\"app_list\":{}}", "Default")]
		[InlineData("{}", "Default")]
		[InlineData(null, "Default")]
		public void CurrentProfileComesFromLocalState(string localState, string expected)
		{
			if (localState != null)
				File.WriteAllText(Path.Combine(UserData, "Local State"), localState);
			Assert.Equal(expected, ChromeFuncs.GetCurrentChromeProfileName(UserData));
		}

		[Fact]
		public void CleanChromePreferencesMendsACrash()
		{
			const string crashed = "{\"profile\":{\"exit_type\":\"Crashed\",\"exited_cleanly\":false}}";
			Directory.CreateDirectory(Path.Combine(UserData, "Profile 1"));
			// Both profiles are mended, not only the current one.
			File.WriteAllText(Path.Combine(UserData, @"Default/Preferences"), crashed);
			File.WriteAllText(Path.Combine(UserData, @"Profile 1/Preferences"), crashed);
			File.WriteAllText(Path.Combine(UserData, "lockfile"), "");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Google\Chrome\StabilityMetrics"))
				key.SetValue("user_experience_metrics.stability.exited_cleanly", 0);

			Assert.True(ChromeFuncs.CleanChromePreferences());
			// Only the two exit fields change, and the compact form is kept.
			foreach (string profile in new[] { "Default", "Profile 1" })
				Assert.Equal("{\"profile\":{\"exit_type\":\"Normal\",\"exited_cleanly\":true}}", File.ReadAllText(Path.Combine(UserData, profile + "/Preferences")));
			Assert.False(File.Exists(Path.Combine(UserData, "lockfile")));
			// The stability flag in the registry is set back to 1 as well.
			Assert.Equal(1, Value(@"Software\Google\Chrome\StabilityMetrics", "user_experience_metrics.stability.exited_cleanly"));
		}

		[Theory]
		[InlineData("{\"other\":5}")]
		[InlineData("{\"other\":5,\"session\":{\"restore_on_startup\":1,\"startup_urls\":[\"http://old.example/\"]}}")]
		[InlineData("{\"other\":5,\"session\":{\"restore_on_startup\":1}}")]
		public void ChromePreferencesGetTheHomePages(string preferences)
		{
			Save("ChromeLockdownOpts", "EnableHomepageURLs", 1);
			Save(@"ChromeLockdownOpts\HomepageURLs", "MainHomepageURL", "http://home.example/", "URLCount", 2, "1", "http://a.example/", "2", "http://b.example/");
			string path = Path.Combine(UserData, "Default/Preferences");
			File.WriteAllText(path, preferences);

			new ChromeFuncs().SetChromePreferences();
			JObject written = JObject.Parse(File.ReadAllText(path));
			Assert.Equal("http://home.example/", (string)written["homepage"]);
			Assert.False((bool)written["homepage_is_newtabpage"]);
			Assert.Equal(new[] { "http://a.example/", "http://b.example/" }, written["session"]["startup_urls"].Select(u => (string)u));
			// Keys the lockdown does not set survive the rewrite.
			Assert.Equal(5, (int)written["other"]);
		}

		[Fact]
		public void AppListReadsLocalizedManifests()
		{
			string app = Path.Combine(UserData, "Default/Extensions/" + IdA + "/1.0_0");
			string ext = Path.Combine(UserData, "Default/Extensions/" + IdB + "/2.0_0");
			Directory.CreateDirectory(Path.Combine(app, "_locales/en"));
			Directory.CreateDirectory(ext);
			// The "app" key makes this an app. Its __MSG_ names are looked up in the messages of
			// its default_locale.
			File.WriteAllText(Path.Combine(app, "manifest.json"), "{\"name\":\"__MSG_appName__\",\"description\":\"__MSG_appDesc__\",\"default_locale\":\"en\",\"version\":\"1.0\",\"app\":{\"background\":{\"scripts\":[\"main.js\"]}}}");
			File.WriteAllText(Path.Combine(app, "_locales/en/messages.json"), "{\"appName\":{\"message\":\"Kiosk App\"},\"appDesc\":{\"message\":\"Shows the kiosk\"}}");
			File.WriteAllText(Path.Combine(ext, "manifest.json"), "{\"name\":\"Plain Extension\",\"description\":\"Adds a button\",\"version\":\"2.0\"}");

			// Called without an argument, only apps are listed. true lists plain extensions
			// instead.
			ChromeFuncs.ChromeAppListInfo appInfo = Assert.Single(ChromeFuncs.GetChromeAppListInfo());
			Assert.Equal(new[] { IdA, "Kiosk App", "Shows the kiosk", "Default" }, new[] { appInfo.ExtID, appInfo.Name, appInfo.Description, appInfo.ProfileName });
			ChromeFuncs.ChromeAppListInfo extInfo = Assert.Single(ChromeFuncs.GetChromeAppListInfo(true));
			Assert.Equal(new[] { IdB, "Plain Extension", "Adds a button" }, new[] { extInfo.ExtID, extInfo.Name, extInfo.Description });
		}

		[Fact]
		public void ProfileCompressesAndUncompresses()
		{
			string profile = Path.Combine(UserData, "Default");
			Directory.CreateDirectory(Path.Combine(profile, "Sub"));
			File.WriteAllText(Path.Combine(profile, "Bookmarks"), "bookmarks");
			File.WriteAllText(Path.Combine(profile, "Sub/Data"), "data");
			string zip = Path.Combine(_Temp, "Profile.zip");

			// Callers compare these exact strings.
			Assert.Equal("Compress Succeeded", ChromeFuncs.CompressChromeCurrentProlileFolder(zip));
			ChromeFuncs.DeleteCurrentChromeProfileFolderContents();
			Assert.Empty(Directory.GetFileSystemEntries(profile));
			Assert.Equal("Uncompress Succeeded", ChromeFuncs.UncompressChromeProfileFolder(zip));
			Assert.Equal("bookmarks", File.ReadAllText(Path.Combine(profile, "Bookmarks")));
			Assert.Equal("data", File.ReadAllText(Path.Combine(profile, "Sub/Data")));
			// Extracting over files already there fails and says so.
			Assert.StartsWith("Uncompress Failed: ", ChromeFuncs.UncompressChromeProfileFolder(zip));
		}

		[Fact]
		public void ProfileSizeLeavesOutTheCache()
		{
			string profile = Path.Combine(UserData, "Default");
			// 3,000,000 bytes reports as 3, with or without the extra 2,000,000 bytes in Cache.
			File.WriteAllBytes(Path.Combine(profile, "History"), new byte[3000000]);
			// A profile Chrome has not yet made a Cache folder in.
			Assert.Equal(3, ChromeFuncs.GetChromeCurrentProlileFolderSize());
			Directory.CreateDirectory(Path.Combine(profile, "Cache"));
			File.WriteAllBytes(Path.Combine(profile, "Cache/data_1"), new byte[2000000]);
			Assert.Equal(3, ChromeFuncs.GetChromeCurrentProlileFolderSize());
		}

		[Theory]
		[InlineData(IdA, true)]
		[InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", false)]
		[InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa1", false)]
		public void AppIDsAre32Letters(string id, bool valid)
		{
			Assert.Equal(valid, ChromeFuncs.ValidateAppID(id));
		}

		[Fact]
		public void GoogleUpdateFolderIsRenamedBothWays()
		{
			// The lookup follows this variable, so it is pointed at the temp folder and restored
			// afterwards.
			string saved = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", _Temp);
			try
			{
				string update = Path.Combine(_Temp, "Google/Update");
				Directory.CreateDirectory(update);
				Assert.True(ChromeFuncs.RenameGoogleUpdateFolderName(ChromeFuncs.GoogleUpdaterState.Disable));
				// Disable renames the folder to Update.Disable, and Enable renames it back.
				Assert.True(Directory.Exists(update + ".Disable") && !Directory.Exists(update));
				Assert.True(ChromeFuncs.RenameGoogleUpdateFolderName(ChromeFuncs.GoogleUpdaterState.Enable));
				Assert.True(Directory.Exists(update) && !Directory.Exists(update + ".Disable"));
				// A folder already at the target makes the move fail.
				Directory.CreateDirectory(update + ".Disable");
				Assert.False(ChromeFuncs.RenameGoogleUpdateFolderName(ChromeFuncs.GoogleUpdaterState.Disable));
			}
			finally
			{
				Environment.SetEnvironmentVariable("ProgramFiles(x86)", saved);
			}
		}
	}
}
