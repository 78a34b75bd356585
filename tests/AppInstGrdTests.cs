using System.Diagnostics;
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
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallerKey))
			{
				if (disableMSI == null)
					key.DeleteValue("DisableMSI", false);
				else
					key.SetValue("DisableMSI", disableMSI);
			}
			return TestEnv.RunProgram("AppInstGrd.exe", argument).ExitCode;
		}

		static object DisableMSI()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallerKey))
				return key.GetValue("DisableMSI");
		}

		[Theory]
		[InlineData("disallow", 0, 0, 2)]
		[InlineData("disallow", 1, 2, 1)]
		[InlineData("disallow", 2, 2, 2)]
		[InlineData("allow", 2, 0, 0)]
		[InlineData("allow", 1, 0, 0)]
		[InlineData("allow", 0, 3, 0)]
		[InlineData("", 0, 3, 0)]
		[InlineData("remove", 2, 5, 2)]
		public void ExitCodeAndPolicyFollowTheHeader(string argument, int before, int exitCode, int after)
		{
			using (new RegistrySnapshot(Registry.LocalMachine, InstallerKey))
			{
				Assert.Equal(exitCode, Run(before, argument));
				Assert.Equal(after, DisableMSI());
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
