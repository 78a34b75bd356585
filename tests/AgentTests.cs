using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Alnenix.SecureLockdown;
using Alnenix.SecureLockdown.Client;
using Alnenix.SecureLockdown.Utilities;
using Alnenix.Utilities;
using Microsoft.Win32;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>
	/// The agent (002): run as a process up to the licence gate, and behind it its client side
	/// (RemoteManager, CommandHandler, SettingsManager) against the remote server stand-in.
	/// </summary>
	public class AgentTests : IDisposable
	{
		// The licence check keeps this machine's id salt under HKLM\Software\Alnenix.
		readonly RegistrySnapshot _Licensing = new RegistrySnapshot(Registry.LocalMachine, @"Software\Alnenix");

		/// <summary>
		/// Disposing the HKLM snapshot taken when the class was built is meant to leave
		/// HKLM\Software\Alnenix as the tests found it.
		/// </summary>
		public void Dispose()
		{
			_Licensing.Dispose();
		}

		/// <summary>The remote server stand-in's address, on the port that tests/App.config names.</summary>
		const string RemoteServer = "http://127.0.0.1:48002";

		/// <summary>Starts the remote server stand-in (stubs/RemoteServer) with its commands, settings and version.</summary>
		static StandInRun StartRemoteServer(string arguments)
		{
			return new StandInRun("RemoteServer.exe", "-p 48002 " + arguments, "listening on");
		}

		const string AppName = "SecureLockdown_v2";
		const string AppKey = @"Software\Alnenix\" + AppName;
		const string Token = "test-token";

		/// <summary>
		/// The rows follow the agent's order of checks: a missing -e, then an unknown name, then
		/// the licence. Even -h does not get past the licence gate.
		/// </summary>
		[Theory]
		[InlineData("", "Error: Argument -e is required.")]
		[InlineData("-e Nope", "Error: Argument -e is required to be a vailid application name. Invalid (Nope)")]
		[InlineData("-e SecureLockdown_v2", "Error: Application is not registered.")]
		[InlineData("-e SecureLockdown_v2 -h", "Error: Application is not registered.")]
		public void AgentStopsAtEachArgumentErrorAndAtTheLicenceGate(string arguments, string error)
		{
			Assert.Equal(error, TestEnv.RunProgram("AlnenixSecureLockdownAgent.exe", arguments).Output.Trim());
		}

		[Fact]
		public void RemoteManagerTalksToTheRemoteServer()
		{
			// Two queued commands. Details and heartbeat each report a count of 2, and the
			// commands come back in queue order with tracking IDs 1 and 2. The text after the
			// colon arrives as Data.
			using (StandInRun server = StartRemoteServer("-c 4 -c 7:secret"))
			{
				InstanceState state = new InstanceState(ApplicationState.NotRunning, LockdownState.Enabled);
				Assert.Equal(2, RemoteManager.SendDetails(Token, state, SettingsManager.GetInstanceInfo(AppName)).CommandCount);
				Assert.Equal(2, RemoteManager.SendHeartbeat(Token, state).CommandCount);
				RemoteCommand first = RemoteManager.GetNextCommand(Token);
				RemoteCommand second = RemoteManager.GetNextCommand(Token);
				Assert.Equal(new object[] { (byte)CommandId.GetSettings, 1 }, new object[] { first.CommandID, first.TrackingID });
				Assert.Equal(new object[] { (byte)CommandId.ChangePassword, 2, "secret" }, new object[] { second.CommandID, second.TrackingID, second.Data });
				// An empty queue gives null, not a command.
				Assert.Null(RemoteManager.GetNextCommand(Token));

				SettingsCommandResult result = new SettingsCommandResult();
				result.TrackingID = 1;
				result.Outcome = CommandOutcome.Success;
				result.Settings = "<Settings />";
				RemoteManager.SendCommandResult(Token, result);
				// The result post is the last request, so waiting for its line first means the
				// earlier lines are already in Output for the checks below.
				server.WaitFor("PostResult token=test-token tracking=1 outcome=Success message= settings=<Settings />");
				Assert.Contains("UpdateInstanceDetails token=test-token machine=" + Environment.MachineName, server.Output);
				Assert.Contains("Heartbeat token=test-token application=NotRunning lockdown=Enabled", server.Output);
			}
		}

		/// <summary>
		/// Every command is sent with tracking ID 41, and the result must carry that same ID back.
		/// </summary>
		static CommandResult Execute(CommandId id, string data = "")
		{
			CommandResult result = CommandHandler.ExecuteCommand(AppName, Token, new RemoteCommand((byte)id, 41, data));
			Assert.Equal(41, result.TrackingID);
			return result;
		}

		/// <summary>
		/// Throws NullReferenceException if the key is missing, not null.
		/// </summary>
		static object Setting(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppKey))
				return key.GetValue(name);
		}

		[Fact]
		public void EnableAndDisableFlipIsEnabled()
		{
			using (new RegistrySnapshot(Registry.CurrentUser, AppKey))
			{
				Assert.Equal(CommandOutcome.Success, Execute(CommandId.EnableLockdown).Outcome);
				Assert.True(SecureLockdownUtils.IsEnabled());
				Assert.Equal(CommandOutcome.Success, Execute(CommandId.DisableLockdown).Outcome);
				Assert.False(SecureLockdownUtils.IsEnabled());
			}
		}

		[Fact]
		public void SettingsGotComeBackWhenApplied()
		{
			using (new RegistrySnapshot(Registry.CurrentUser, AppKey))
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
			{
				key.SetValue("NoDrives", 4);
				key.SetValue("AllowDesktop", 1);
				// NoSetFolders was never written, yet the export holds it as 0, so unset settings
				// go out with a value.
				SettingsCommandResult got = (SettingsCommandResult)Execute(CommandId.GetSettings);
				Assert.Equal(CommandOutcome.Success, got.Outcome);
				Assert.Equal(4, (int)XElement.Parse(got.Settings).Element("NoDrives"));
				Assert.Equal(0, (int)XElement.Parse(got.Settings).Element("NoSetFolders"));

				// One value is changed and one deleted after the export. Applying the exported XML
				// must bring both back.
				key.SetValue("NoDrives", 0);
				key.DeleteValue("AllowDesktop");
				Assert.Equal(CommandOutcome.Success, Execute(CommandId.ApplySettings, got.Settings).Outcome);
				Assert.Equal(new object[] { 4, 1 }, new[] { Setting("NoDrives"), Setting("AllowDesktop") });
			}
		}

		[Fact]
		public void ScreenshotIsAPng()
		{
			ScreenshotCommandResult result = (ScreenshotCommandResult)Execute(CommandId.GetScreenShot);
			Assert.Equal(CommandOutcome.Success, result.Outcome);
			// The first four bytes of the PNG file signature.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new ArraySegment<byte>(result.Screenshot, 0, 4));
		}

		[Theory]
		[InlineData(CommandId.ChangePassword, AppKey)]
		[InlineData(CommandId.ChangePlayBoxPassword, AppKey + @"\PlayBoxOpts")]
		public void ChangePasswordStoresItEncrypted(CommandId id, string keyPath)
		{
			using (new RegistrySnapshot(Registry.CurrentUser, AppKey))
			{
				Assert.Equal(CommandOutcome.Success, Execute(id, "s3cret").Outcome);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
				{
					// The stored value must differ from the plain text, yet GetRegSetting with its
					// last argument true must give the plain text back.
					Assert.NotEqual("s3cret", key.GetValue("Password"));
					Assert.Equal("s3cret", ConfigurationUtils.GetRegSetting(key, "Password", "", true));
				}
			}
		}

		[Fact]
		public void ApplyLatestSettingsComesFromTheSettingsService()
		{
			using (new RegistrySnapshot(Registry.CurrentUser, AppKey))
			using (StandInRun server = StartRemoteServer("-s <Settings><NoDrives>7</NoDrives></Settings>"))
			{
				// The command's data is passed on as the source number the settings service is
				// asked for.
				Assert.Equal(CommandOutcome.Success, Execute(CommandId.ApplyLatestSettings, "3").Outcome);
				Assert.Equal(7, Setting("NoDrives"));
				Assert.Contains("GetInstanceSettings token=test-token source=3", server.Output);
			}
		}

		[Theory]
		[InlineData("0.0.0.0", false)]
		[InlineData("2.1", true)]
		public void UpdateDownloadsAndStartsOnlyANewerVersion(string latest, bool downloads)
		{
			string served = Path.Combine(TestEnv.BinDir, "AlnenixSecureLockdownAgent.exe");
			string installer = Path.Combine(Path.GetTempPath(), LockdownApplications.GetUpdateFileName(AppName));
			IWebProxy saved = WebRequest.DefaultWebProxy;
			// Deleted first so that an installer left by an earlier run cannot satisfy the
			// File.Exists check.
			File.Delete(installer);
			using (StandInRun server = StartRemoteServer("-v " + latest + " -f \"" + served + "\""))
			{
				try
				{
					// The download address names the remote host: the stand-in answers it as the proxy.
					WebRequest.DefaultWebProxy = new WebProxy(RemoteServer, true);
					CommandResult result = Execute(CommandId.Update);
					Assert.Equal(CommandOutcome.Success, result.Outcome);
					Assert.Equal(downloads ? "Updating to version 2.1." : "Version 0.0.0.0 is the latest.", result.Message);
					Assert.Equal(downloads, File.Exists(installer));
					if (downloads)
						Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(installer));
				}
				finally
				{
					WebRequest.DefaultWebProxy = saved;
					File.Delete(installer);
				}
			}
		}

		[Theory]
		[InlineData(true, CommandOutcome.Success, null)]
		[InlineData(false, CommandOutcome.Failure, "Unable to start Lockdown through the Task Scheduler.")]
		public void StartLockdownRunsTheScheduledTask(bool taskSchedulerOnPath, CommandOutcome outcome, string message)
		{
			string path = Environment.GetEnvironmentVariable("PATH");
			// The stubs folder is three levels above the bin folder.
			string taskScheduler = Path.GetFullPath(Path.Combine(TestEnv.BinDir, "..", "..", "..", "stubs", "TaskScheduler"));
			try
			{
				// Without the stub folder on PATH, the command must fail with the message in the
				// row.
				if (taskSchedulerOnPath)
					Environment.SetEnvironmentVariable("PATH", taskScheduler + Path.PathSeparator + path);
				CommandResult result = Execute(CommandId.StartLockdown);
				Assert.Equal(new object[] { outcome, message }, new object[] { result.Outcome, result.Message });
			}
			finally
			{
				// PATH is process-wide, so it is put back even when an assertion fails.
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Theory]
		[InlineData((CommandId)99, "Unknown command 99.")]
		[InlineData(CommandId.UninstallKey, "Application SecureLockdown_v2 is not registered")]
		public void CommandFailsWithItsReason(CommandId id, string message)
		{
			// An unknown ID fails with a message naming its number. UninstallKey fails because
			// this application is not registered.
			CommandResult result = Execute(id);
			Assert.Equal(new object[] { CommandOutcome.Failure, message }, new object[] { result.Outcome, result.Message });
		}

		[Fact]
		public void InstanceInfoNamesMachineOSAndProduct()
		{
			InstanceInfo info = SettingsManager.GetInstanceInfo(AppName);
			Assert.Equal(Environment.MachineName, info.MachineName);
			// Only the major part is compared.
			Assert.Equal(Environment.OSVersion.Version.Major, info.OSVersion.Major);
			Assert.Equal(AppName, info.Version.Name);
			Assert.Equal(typeof(SettingsManager).Assembly.GetName().Version.ToString(), info.Version.ToString());
		}
	}
}
