using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>AppInstGrd run as its user runs it: a process under mono, reading and writing HKLM's DisableMSI.</summary>
	public class AppInstGrdTests
	{
		const string InstallerKey = @"Software\Policies\Microsoft\Windows\Installer";

		static int Run(object disableMSI, string argument)
		{
			string ignored;
			return Run(disableMSI, argument, out ignored);
		}

		/// <param name="logged">The entries written to the Application event log, as Mono's local log keeps them.</param>
		static int Run(object disableMSI, string argument, out string logged)
		{
			// Mono now and then deadlocks in Environment.Exit while the timer thread that its registry
			// starts on a write is starting up: such a run never ends, so it is made once more from the
			// same registry value.
			try
			{
				return RunOnce(disableMSI, argument, out logged);
			}
			catch (TimeoutException)
			{
				return RunOnce(disableMSI, argument, out logged);
			}
		}

		static int RunOnce(object disableMSI, string argument, out string logged)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallerKey))
			{
				if (disableMSI == null)
					key.DeleteValue("DisableMSI", false);
				else
					key.SetValue("DisableMSI", disableMSI);
			}
			string eventLogDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				int exitCode = TestEnv.RunProgram("AppInstGrd.exe", argument, 15000, eventLogDir).ExitCode;
				string application = Path.Combine(eventLogDir, "Application");
				logged = Directory.Exists(application) ? string.Concat(Directory.GetFiles(application).Select(File.ReadAllText)) : "";
				return exitCode;
			}
			finally
			{
				if (Directory.Exists(eventLogDir))
					Directory.Delete(eventLogDir, true);
			}
		}

		static object DisableMSI()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallerKey))
				return key.GetValue("DisableMSI");
		}

		[Theory]
		[InlineData("disallow", 0, 0, 2, "")]
		[InlineData("disallow", 1, 2, 1, "App installations already disallowed")]
		[InlineData("disallow", 2, 2, 2, "App installations already disallowed")]
		[InlineData("allow", 2, 0, 0, "")]
		[InlineData("allow", 1, 0, 0, "")]
		[InlineData("allow", 0, 3, 0, "App installations already allowed")]
		[InlineData("", 0, 3, 0, "App installations already allowed")]
		[InlineData("remove", 2, 5, 2, "Invalid argument specified")]
		public void ExitCodeAndPolicyFollowTheHeader(string argument, int before, int exitCode, int after, string warning)
		{
			using (new RegistrySnapshot(Registry.LocalMachine, InstallerKey))
			{
				string logged;
				Assert.Equal(exitCode, Run(before, argument, out logged));
				Assert.Equal(after, DisableMSI());
				if (warning == "")
					Assert.Equal("", logged);
				else
				{
					Assert.Contains("InstanceID: " + exitCode, logged);
					Assert.Contains("Source: Secure Lockdown", logged);
					Assert.Contains("AppInstallGuard: " + warning, logged);
				}
			}
		}

		[Fact]
		public void MissingPolicyCountsAsAllowed()
		{
			using (new RegistrySnapshot(Registry.LocalMachine, InstallerKey))
			{
				Assert.Equal(0, Run(null, "disallow"));
				Assert.Equal(2, DisableMSI());
			}
		}
	}
}
