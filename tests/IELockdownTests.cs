using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Alnenix.Licensing;
using Alnenix.Licensing.Client;
using Alnenix.SecureLockdown.Utilities;
using InternetExplorerLockdown;
using Microsoft.Win32;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>
	/// Internet Explorer Lockdown (005) through its own forms' handlers, behind the licence gate: the
	/// forms are made and their handlers called directly, the modal boxes they show answered by Answer.
	/// </summary>
	public class IELockdownTests : IClassFixture<LicenceServerFixture>, IDisposable
	{
		const string Settings = @"Software\Alnenix\InternetExplorerLockdown";
		const string Policies = @"Software\Policies\Microsoft\Internet Explorer";
		const string PRPolicy = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy";
		/// <summary>
		/// Each snapshot is taken when the test instance is made and restored in Dispose, last to
		/// first, so Software\Microsoft\Internet Explorer is restored after its Main\ subkey.
		/// </summary>
		readonly RegistrySnapshot[] _Keys =
		{
			new RegistrySnapshot(Registry.CurrentUser, Settings),
			new RegistrySnapshot(Registry.CurrentUser, Policies),
			new RegistrySnapshot(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer"),
			new RegistrySnapshot(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings"),
			new RegistrySnapshot(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer"),
			// As the program names it: Mono keeps the key opened with a trailing backslash apart.
			new RegistrySnapshot(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\Main\"),
			new RegistrySnapshot(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings"),
			new RegistrySnapshot(Registry.LocalMachine, @"Software\Alnenix"),
		};
		/// <summary>
		/// Only paths that did not exist before the test are added. Dispose deletes directories
		/// with their contents and anything else as a file.
		/// </summary>
		readonly List<string> _Files = new List<string>();

		public IELockdownTests(LicenceServerFixture server)
		{
		}

		public void Dispose()
		{
			// Lockdown starts this helper process, so it is killed first, before the files and
			// registry it ran against are put back.
			General.KillCurrentUserProcess("DisableSpecialIEKeys");
			foreach (string file in _Files)
				if (Directory.Exists(file))
					Directory.Delete(file, true);
				else
					File.Delete(file);
			foreach (RegistrySnapshot key in _Keys.Reverse())
				key.Dispose();
		}

		/// <summary>
		/// Walks up the base types because the control and dialog fields live on framework base
		/// classes. A name found on no type ends in a NullReferenceException once the walk runs
		/// past object.
		/// </summary>
		static object Field(object o, string name)
		{
			Type type = o.GetType();
			while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
				type = type.BaseType;
			return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// Looks methods up by name alone, so handlers must be unique by name. The inner exception
		/// is rethrown with its own stack, so Assert.Throws sees the method's own exception type
		/// rather than TargetInvocationException.
		/// </summary>
		static object Call(object o, string method, params object[] args)
		{
			try
			{
				return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				// Never reached, but the compiler needs every catch path to end in a throw or
				// return.
				throw;
			}
		}

		static void Click(object form, string handler)
		{
			// Handlers are called with a null sender, so a handler that reads sender is not
			// exercised.
			Call(form, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// A CheckBox takes a bool and any other control takes its Text as a string. The wrong
		/// value type throws InvalidCastException.
		/// </summary>
		static void Set(object form, string control, object value)
		{
			object c = Field(form, control);
			if (c is CheckBox)
				((CheckBox)c).Checked = (bool)value;
			else
				((Control)c).Text = (string)value;
		}

		static ListBox Sites(frmMainWindow form)
		{
			return (ListBox)Field(form, "lstNonRestrictedURLs");
		}

		/// <summary>
		/// Gives null both for a missing key and for a missing value, so Assert.Null on it covers
		/// either.
		/// </summary>
		static object Reg(RegistryKey root, string path, string name)
		{
			using (RegistryKey key = root.OpenSubKey(path))
				return key == null ? null : key.GetValue(name);
		}

		static bool HelperRuns()
		{
			return Process.GetProcessesByName("DisableSpecialIEKeys").Length > 0;
		}

		/// <summary>
		/// Runs act and answers the modal boxes it shows, in turn: a DialogResult answers a message box,
		/// a string is the file a file dialog opens or saves, an action acts on one of the product's
		/// dialogs. Gives the message boxes' texts.
		/// </summary>
		static List<string> Answer(Action act, params object[] answers)
		{
			// Answers are used in the order the boxes appear. Once the queue is empty, every
			// further box gets Cancel.
			Queue<object> queue = new Queue<object>(answers);
			List<string> texts = new List<string>();
			// Keeps one box from being answered twice while it closes. The same form instance
			// shown twice in a row is therefore never answered the second time.
			Form last = null;
			// A Forms timer ticks on this thread only while messages are pumped, which a modal
			// box's own loop does. Every tick thus runs while act is blocked inside a ShowDialog.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
				if (top == null || top == last)
					return;
				last = top;
				object answer = queue.Count > 0 ? queue.Dequeue() : DialogResult.Cancel;
				// Mono's message box form keeps its text in a private field, which is read before
				// the box is answered.
				if (top.GetType().Name == "MessageBoxForm")
					texts.Add((string)Field(top, "msgbox_text"));
				if (answer is DialogResult)
					top.DialogResult = (DialogResult)answer;
				else if (answer is string)
				{
					// The visible form is the file dialog's window. Its owner field is the
					// FileDialog that holds the name box and button.
					object dialog = Field(top, "owner");
					((ComboBox)Field(dialog, "fileNameComboBox")).Text = (string)answer;
					// Clicked after the tick returns, so the dialog closes from its own message
					// loop and not from inside the handler.
					top.BeginInvoke(new Action(((Button)Field(dialog, "openSaveButton")).PerformClick));
				}
				else
					top.BeginInvoke((Action<Form>)answer, top);
			};
			timer.Start();
			try
			{
				act();
			}
			finally
			{
				// Disposed even when act throws, so this timer cannot answer a box shown by a
				// later test.
				timer.Dispose();
			}
			// Every answer must have been used, which checks that at least as many boxes were
			// shown as answers were given.
			Assert.Empty(queue);
			return texts;
		}

		[Fact]
		public void ActivationDialogTellsBadKeysSavesRequestsAndRefusesActivations()
		{
			frmSplash splash = new frmSplash();
			// GetTempFileName creates both files. The request file is deleted so that 170 and 174
			// can tell whether a request was written.
			string request = Path.GetTempFileName(), activation = Path.GetTempFileName();
			// The user's way to the folder: Mono's dialogs otherwise open on a Desktop a fresh machine lacks.
			((FileDialog)Field(splash, "dlgSaveRequest")).InitialDirectory = ((FileDialog)Field(splash, "dlgLoadActivation")).InitialDirectory = Path.GetTempPath();
			_Files.AddRange(new[] { request, activation });
			File.Delete(request);
			// An activation made for another machine id, which the loader must refuse by its
			// machine check.
			File.WriteAllText(activation, new ActivationResponse(new ActivationRequest(Guid.NewGuid(), "another-machine-id")).ToEcryptedBase64String());

			Assert.Equal(new[] { "Please enter your product key." }, Answer(() => Click(splash, "btnActivate_Click"), DialogResult.OK));
			Set(splash, "txtProductKey", "not-a-key");
			Assert.Equal(new[] { "\"not-a-key\" is not a valid product key." }, Answer(() => Click(splash, "btnSaveRequest_Click"), DialogResult.OK));
			Assert.False(File.Exists(request));

			Set(splash, "txtProductKey", Guid.NewGuid().ToString());
			// The path answers the save dialog and OK answers the confirmation box that follows.
			Assert.StartsWith("The activation request has been saved to '" + request + "'", Answer(() => Click(splash, "btnSaveRequest_Click"), request, DialogResult.OK).Single());
			Assert.True(File.Exists(request));
			Assert.Equal(new[] { "Error processing the product key: Registration file was prepared for a different machine." },
				Answer(() => Click(splash, "btnLoadActivation_Click"), activation, DialogResult.OK));
			Assert.Contains("Unable to register. Licence server stand-in refuses Register", Answer(() => Click(splash, "btnActivate_Click"), DialogResult.OK).Single());
			Assert.False(RegistrationManager.GetCurrentRegistration("InternetExplorerLockdown").IsRegistered());
			splash.Dispose();
		}

		[Fact]
		public void ApplyWritesOptionsPoliciesAndStartPageAndUncheckingClearsThePolicies()
		{
			// The handlers are called without showing the form, so Load, the licence gate, never
			// runs.
			frmMainWindow form = new frmMainWindow(null);
			Set(form, "txtHomepageURL", "http://kiosk.example/");
			Set(form, "chkEnableIELockdown", true);
			Set(form, "chkNoPrinting", true);
			Set(form, "chkNoNavigation", true);
			Click(form, "btnApply_Click");

			Assert.Equal(1, Reg(Registry.CurrentUser, Settings, "EnableIELockdown"));
			Assert.Equal(1, Reg(Registry.CurrentUser, Settings, "NoPrint"));
			// An unchecked option is written as 0 in the program's settings, yet its policy value
			// stays absent (198).
			Assert.Equal(0, Reg(Registry.CurrentUser, Settings, "NoDownload"));
			Assert.Equal("http://kiosk.example/", Reg(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\Main", "Start Page"));
			Assert.Equal(1, Reg(Registry.CurrentUser, Policies + @"\Restrictions", "NoPrinting"));
			Assert.Equal(1, Reg(Registry.CurrentUser, Policies + @"\ToolBars\Restrictions", "NoAddressBar"));
			Assert.Null(Reg(Registry.CurrentUser, Policies + @"\Restrictions", "NoSelectDownloadDir"));
			Assert.True(HelperRuns());

			Set(form, "chkEnableIELockdown", false);
			Click(form, "btnApply_Click");
			Assert.Equal(0, Reg(Registry.CurrentUser, Settings, "EnableIELockdown"));
			// Unchecking lockdown and applying deletes the policy Restrictions keys outright, not
			// just their values.
			Assert.Null(Registry.CurrentUser.OpenSubKey(Policies + @"\Restrictions"));
			Assert.Null(Registry.CurrentUser.OpenSubKey(Policies + @"\ToolBars\Restrictions"));
			Assert.False(HelperRuns());
			form.Dispose();
		}

		[Fact]
		public void AllowedSitesGoIntoThePolicyAndComeBackInANewWindow()
		{
			string[] sites = { "http://www.example.com/dir/page.htm", "https://secure.example.com:8443", "ftp://ftp.example.com", "file:///C:/Users/Public/Documents/AllowedSites.htm", @"\\server\share", "intranet.example" };
			frmMainWindow form = new frmMainWindow(null);
			Set(form, "chkEnableIELockdown", true);
			Set(form, "chkAllowedLinks", true);
			foreach (string site in sites)
			{
				Set(form, "txtAddURL", site);
				Click(form, "btnAddURL_Click");
			}
			Click(form, "btnApply_Click");
			form.Dispose();

			// One policy entry per site, so the count equals the number of sites added.
			Assert.Equal(sites.Length, Reg(Registry.LocalMachine, PRPolicy, "PRNumPolicy"));
			Assert.True(SecureLockdownUtils.IsAllowedLinksEnabled());
			form = new frmMainWindow(null);
			Call(form, "restoreSettings");
			// A fresh window reads the sites back from the policy in the order they were added.
			Assert.Equal(sites, Sites(form).Items.Cast<string>());
			Assert.True(((CheckBox)Field(form, "chkAllowedLinks")).Checked);
			form.Dispose();
		}

		[Fact]
		public void AddRefusesAnInvalidURLAndEditAndRemoveWork()
		{
			frmMainWindow form = new frmMainWindow(null);
			ListBox list = Sites(form);
			Set(form, "txtAddURL", "not a url");
			Assert.Equal(new[] { "\"not a url\" is not a valid URL." }, Answer(() => Click(form, "btnAddURL_Click"), DialogResult.OK));
			Assert.Empty(list.Items);
			foreach (string site in new[] { "http://a.example/", "http://b.example/" })
			{
				Set(form, "txtAddURL", site);
				Click(form, "btnAddURL_Click");
			}

			list.SelectedIndex = 0;
			// Editing takes the entry out of the list into the text box. Adding appends, so [a, b]
			// becomes [b] after the edit, [b, c] after the add, and [c] after removing index 0.
			Click(form, "btnEditURL_Click");
			Assert.Equal("http://a.example/", ((TextBox)Field(form, "txtAddURL")).Text);
			Set(form, "txtAddURL", "http://c.example/");
			Click(form, "btnAddURL_Click");
			list.SelectedIndex = 0;
			Click(form, "btnRemoveURL_Click");
			Assert.Equal(new[] { "http://c.example/" }, list.Items.Cast<string>());
			form.Dispose();
		}

		[Fact]
		public void CreatePageWritesAllowedSitesListingTheSites()
		{
			frmMainWindow form = new frmMainWindow(null);
			Sites(form).Items.Add("http://www.example.com/");
			string folder = (string)Call(Field(form, "funcs"), "GetCommonDocumentsFolder");
			string page = Path.Combine(folder, "AllowedSites.htm");
			// Registered for deletion only when this test creates the page, so a page that was
			// already there stays.
			if (!File.Exists(page))
				_Files.Add(page);

			Assert.Contains("'AllowedSites.htm' has been saved under the '" + folder + "'", Answer(() => Click(form, "btnGenerateWebpage_Click"), DialogResult.No).Single());
			string html = File.ReadAllText(page);
			Assert.Contains("<a href=\"http://www.example.com/\">http://www.example.com/</a>", html);
			Assert.Contains("<a href=\"" + ("file://" + folder + @"\AllowedSites.htm").ToLower() + "\">", html);
			form.Dispose();
		}

		[Fact]
		public void KioskShortcutIsWrittenAndAnEmptyHomepageIsTold()
		{
			frmMainWindow form = new frmMainWindow(null);
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			string shortcut = Path.Combine(desktop, "Internet Explorer Kiosk Mode.lnk");
			// The desktop may be missing on a fresh machine; the shortcut creates it, and it is
			// removed only then.
			if (!Directory.Exists(desktop))
				_Files.Add(desktop);
			if (!File.Exists(shortcut))
				_Files.Add(shortcut);

			Assert.Equal(new[] { "Please enter a Homepage URL before continuing." }, Answer(() => Click(form, "btnCreateKioskShortcut_Click"), DialogResult.OK));
			Set(form, "txtHomepageURL", "http://kiosk.example/");
			Assert.StartsWith("A Windows shortcut to Internet Explorer Kiosk Mode has been saved", Answer(() => Click(form, "btnCreateKioskShortcut_Click"), DialogResult.OK).Single());
			// The shortcut is read as key=value text lines.
			string[] lines = File.ReadAllLines(shortcut);
			Assert.Contains("Arguments= -k \"http://kiosk.example/\"", lines);
			Assert.Contains("Description=Internet Explorer Kiosk Mode", lines);
			// The target path is checked with its trailing space.
			Assert.Contains(lines, l => l.StartsWith("TargetPath=") && l.EndsWith(@"\Internet Explorer\iexplore.exe "));
			form.Dispose();
		}

		[Fact]
		public void SetPasswordThenANewStartAsksForIt()
		{
			frmPasswordConfig config = new frmPasswordConfig();
			Set(config, "txtNewPassword", "kiosk-pw");
			Set(config, "txtConfirmPassword", "kiosk");
			Assert.Equal(new[] { "The passwords do not match." }, Answer(() => Click(config, "btnOK_Click"), DialogResult.OK));
			Set(config, "txtConfirmPassword", "kiosk-pw");
			Click(config, "btnOK_Click");
			// The password is not stored as the plain text typed.
			Assert.NotEqual("kiosk-pw", Reg(Registry.CurrentUser, Settings, "Password"));

			// Makes an answer that fills the password dialog and presses its OK button.
			Func<string, Action<Form>> type = password => f =>
			{
				Set(f, "txtPassword", password);
				((Button)Field(f, "btnOK")).PerformClick();
			};
			// A new start behind the licence gate: the main window without its Load (the gate).
			frmMainWindow form = new frmMainWindow(null);
			// CreateDelegate builds a delegate equal to the one the form attached (same target and
			// method), so -= removes it.
			form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "frmMainWindow_Load");
			// DoEvents lets the form's showing run inside act. The answers are, in order: a wrong
			// password, OK to its error box, then the right password.
			Assert.Equal(new[] { "The password is not correct." }, Answer(() => { form.Show(); Application.DoEvents(); }, type("wrong"), DialogResult.OK, type("kiosk-pw")));
			Assert.True(form.Visible);
			form.Dispose();
		}

		[Fact]
		public void ClosingWithUnappliedChangesAsksAndApplies()
		{
			frmMainWindow form = new frmMainWindow(null);
			Set(form, "chkNoDownloads", true);
			// Answering Yes applies the pending change before the form closes.
			Assert.StartsWith("You have made one or more changes to the settings.", Answer(() => Call(form, "frmMainWindow_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false)), DialogResult.Yes).Single());
			Assert.Equal(1, Reg(Registry.CurrentUser, Settings, "NoDownload"));
			form.Dispose();
		}

		[Theory]
		[InlineData("http://www.example.com/path/page.htm", true)]
		[InlineData("https://example.com:8443", true)]
		[InlineData("ftp://ftp.example.com", true)]
		[InlineData("file:///C:/Users/Public/Documents/AllowedSites.htm", true)]
		[InlineData(@"\\server\share", true)]
		[InlineData("www.example.com", true)]
		[InlineData("not a url", false)]
		[InlineData("http://", false)]
		[InlineData("file://", false)]
		[InlineData(@"\\", false)]
		[InlineData("mailto:someone@example.com", false)]
		[InlineData("", false)]
		public void ValidateURL(string url, bool valid)
		{
			Assert.Equal(valid, SecureLockdownUtils.ValidateURL(url));
		}

		[Theory]
		[InlineData("http://www.example.com/dir/page.htm", "http", "www.example.com", "80", "dir/page.htm", 29)]
		[InlineData("https://example.com:8443", "https", "example.com", "8443", null, 13)]
		[InlineData("ftp://ftp.example.com/pub", "ftp", "ftp.example.com", "21", "pub", 29)]
		[InlineData("file:///C:/Users/Public/Documents/AllowedSites.htm", "file", null, null, "C:/Users/Public/Documents/AllowedSites.htm", 17)]
		[InlineData(@"\\server\share\dir", null, "server", "445", null, 12)]
		[InlineData("intranet.example", null, "intranet.example", "80", null, 12)]
		public void AllowedSiteEntryHoldsTheURLParts(string url, string scheme, string host, string port, string path, int nonWild)
		{
			frmMainWindow form = new frmMainWindow(null);
			Sites(form).Items.Add(url);
			// Saves only the single listed site, so its entry is the first one under the first
			// policy.
			Assert.True((bool)Call(form, "saveAllowedURLs"));
			string entry = PRPolicy + @"\0\PRPPolicySub\0";
			// Ports not given default to 80 for http and a bare host, 21 for ftp and 445 for a UNC
			// path. A file URL has no host or port, and a path is held without its leading slash.
			Assert.Equal(new object[] { url, scheme, host, port, path, nonWild, 31 },
				new[] { "PRBUUrl", "PRBUScheme", "PRBUHost", "PRBUPort", "PRBUPath", "PRBUNonWild", "PRBUSpecified" }.Select(name => Reg(Registry.LocalMachine, entry, name)));
			form.Dispose();
		}

		[Fact]
		public void AllowedSitesPageIsWellFormedWithHeadBeforeBody()
		{
			frmMainWindow form = new frmMainWindow(null);
			Sites(form).Items.AddRange(new object[] { "http://a.example/?x=1", @"\\server\share" });
			// XElement.Parse fails on any unclosed or misnested tag, so the page must be
			// well-formed XML.
			XElement html = XElement.Parse((string)Call(form, "getHTML"));
			Assert.Equal(new[] { "head", "body" }, html.Elements().Select(e => e.Name.LocalName));
			Assert.Equal("Allowed Sites", html.Element("head").Element("title").Value.Trim());
			Assert.Equal(new[] { "http://a.example/?x=1", @"\\server\share" }, html.Element("body").Descendants("a").Select(a => a.Attribute("href").Value));
			form.Dispose();
		}

		[Theory]
		[InlineData("11.0.9600.16384", 1)]
		[InlineData("8.0.6001.18702", null)]
		public void EnableAndDisableIELockdownSetAndClearThePolicyKeys(string ieVersion, object noBandCustomize)
		{
			// Only LockedBarsMenus and NoDownload are on, so printing restrictions must stay
			// absent (396).
			using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(Settings))
				foreach (string option in new[] { "NoPrivateBrowsing", "NoClose", "NoOpenDialog", "NoRightClick", "LockedBarsMenus", "NoNewWindow", "NoCommandBar", "NoTabs", "NoFavoritesBar", "NoDownload", "NoPrint", "NoNavigation", "NoMenuBar", "NoStatusBar", "NoSearchBar" })
					settings.SetValue(option, option == "LockedBarsMenus" || option == "NoDownload" ? 1 : 0);
			frmMainWindow form = new frmMainWindow(null);
			object funcs = Field(form, "funcs");
			// A static value, left set for any later test in the same process.
			frmMainWindow.IE_VersionNumber = ieVersion;

			Call(funcs, "EnableIELockdown");
			Assert.Equal(1, Reg(Registry.CurrentUser, Policies + @"\Restrictions", "NoBrowserOptions"));
			Assert.Equal(1, Reg(Registry.CurrentUser, Policies + @"\ToolBar", "Locked"));
			// NoBandCustomize is written only for the version 11 row; the version 8 row leaves it
			// absent.
			Assert.Equal(noBandCustomize, Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", "NoBandCustomize"));
			Assert.Equal(3, Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3", "1803"));
			Assert.Null(Reg(Registry.CurrentUser, Policies + @"\Restrictions", "NoPrinting"));
			Assert.True(HelperRuns());

			Call(funcs, "DisableIELockdown");
			Assert.Null(Registry.CurrentUser.OpenSubKey(Policies + @"\Restrictions"));
			Assert.Null(Registry.CurrentUser.OpenSubKey(Policies + @"\ToolBar"));
			Assert.Equal(0, Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3", "1803"));
			Assert.Equal(1, Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3", "1001"));
			foreach (string explorerPolicy in new[] { "NoWindowsUpdate", "NoToolbarCustomize", "NoBandCustomize" })
				Assert.Null(Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", explorerPolicy));
			Assert.Equal(0, Reg(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\IEDevTools", "Disabled"));
			Assert.False(HelperRuns());
			form.Dispose();
		}

		[Fact]
		public void RegistrationRequestFileNeedsAWellFormedKeyAndReadsBack()
		{
			object funcs = Field(new frmSplash(), "funcs");
			string file = Path.GetTempFileName();
			_Files.Add(file);
			File.Delete(file);
			// A malformed key throws before any file is written.
			Assert.Throws<FormatException>(() => Call(funcs, "GenerateRegistrationRequestFile", "XXXX-1234", file));
			Assert.False(File.Exists(file));

			Guid key = Guid.NewGuid();
			Call(funcs, "GenerateRegistrationRequestFile", key.ToString(), file);
			ActivationRequest request = ActivationRequest.FromEncryptedBase64String(File.ReadAllText(file));
			Assert.Equal(key, request.LicenseKey);
			Assert.Equal(RegistrationManager.GetCurrentMachineId(), request.MachineId);
		}

		/// <summary>
		/// The program started as its user starts it shows the activation dialog on this unregistered
		/// machine; closing that window (as its title bar's close button does) ends the program.
		/// </summary>
		[Fact]
		public void StartShowsTheActivationDialogAndClosingItEndsTheProgram()
		{
			// Run as its own process under mono, as a user starts it, so the real startup and the
			// licence gate run.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.BinDir, "InternetExplorerLockdown.exe") + "\"");
			info.UseShellExecute = false;
			using (Process program = Process.Start(info))
			{
				try
				{
					IntPtr window = IntPtr.Zero;
					// Polls up to 300 × 100 ms = 30 s for the window to appear.
					for (int i = 0; i < 300 && window == IntPtr.Zero; i++, Thread.Sleep(100))
						window = X11.FindWindow("Activate Internet Explorer Lockdown");
					Assert.NotEqual(IntPtr.Zero, window);
					Assert.False(program.HasExited);
					X11.Close(window);
					Assert.True(program.WaitForExit(30000));
					Assert.Equal(0, program.ExitCode);
				}
				finally
				{
					// Kills the program if any assert failed, so it does not outlive the test.
					if (!program.HasExited)
						program.Kill();
				}
			}
		}

		/// <summary>Finds a top window of the display by its title and asks it to close (WM_DELETE_WINDOW).</summary>
		static class X11
		{
			[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
			[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
			[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
			[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
			[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
			[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
			[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, ref ClientMessage e);
			[DllImport("libX11.so.6")] static extern int XFree(IntPtr data);

			/// <summary>
			/// 192 bytes is the size of Xlib's XEvent union of 24 longs on a 64-bit system;
			/// XSendEvent copies a whole XEvent.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 192)]
			struct ClientMessage
			{
				public int Type;
				public IntPtr Serial;
				public int SendEvent;
				public IntPtr Display, Window, MessageType;
				public int Format;
				public IntPtr Data0, Data1, Data2, Data3, Data4;
			}

			public static IntPtr FindWindow(string title)
			{
				IntPtr display = XOpenDisplay(null), root, parent, children, name;
				int count;
				try
				{
					// Only direct children of the root window are searched, not their descendants.
					XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
					for (int i = 0; i < count; i++)
					{
						IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size);
						if (XFetchName(display, w, out name) != 0 && name != IntPtr.Zero)
						{
							bool found = Marshal.PtrToStringAnsi(name) == title;
							XFree(name);
							if (found)
								return w;
						}
					}
					return IntPtr.Zero;
				}
				finally
				{
					XCloseDisplay(display);
				}
			}

			public static void Close(IntPtr window)
			{
				IntPtr display = XOpenDisplay(null);
				// Type 33 is ClientMessage, and format 32 makes the data five longs.
				ClientMessage e = new ClientMessage { Type = 33, SendEvent = 1, Display = display, Window = window, Format = 32 };
				e.MessageType = XInternAtom(display, "WM_PROTOCOLS", false);
				e.Data0 = XInternAtom(display, "WM_DELETE_WINDOW", false);
				XSendEvent(display, window, false, IntPtr.Zero, ref e);
				// XCloseDisplay flushes the output buffer, which is what actually sends the event.
				XCloseDisplay(display);
			}
		}
	}
}
