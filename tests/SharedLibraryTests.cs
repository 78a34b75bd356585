using System;
using Alnenix.SecureLockdown;
using Alnenix.Utilities;
using Microsoft.Win32;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>The rules of 003 AlnenixUtilities and 004 AlnenixSecureLockdown that the programs rest on.</summary>
	public class SharedLibraryTests
	{
		const string TestKey = @"Software\Alnenix\SecureLockdownTests";

		[Theory]
		[InlineData(new[] { "-e", "SecureLockdown_v2", "-h" }, "-e", true, "SecureLockdown_v2")]
		[InlineData(new[] { "-h", "-e" }, "-e", true, "")]
		[InlineData(new[] { "-h" }, "-e", false, "")]
		public void NamedArgumentsGiveTheFollowingValue(string[] args, string name, bool present, string value)
		{
			Assert.Equal(present, StringUtils.HasNamedArgument(args, name));
			Assert.Equal(value, StringUtils.GetNamedArgument(args, name));
		}

		[Fact]
		public void RegistryCopyAndRenameCarrySubKeys()
		{
			// The inner using disposes first, so the parent key is closed before the snapshot is
			// disposed.
			using (new RegistrySnapshot(Registry.CurrentUser, TestKey))
			using (RegistryKey parent = Registry.CurrentUser.CreateSubKey(TestKey))
			{
				using (RegistryKey source = parent.CreateSubKey(@"Source\Child"))
					source.SetValue("Count", 7, RegistryValueKind.DWord);
				parent.OpenSubKey("Source", true).SetValue("Name", "kiosk");

				// The copy must come before the rename, while "Source" still exists.
				RegistryUtilities.CopyKey(parent, "Source", "Copy");
				RegistryUtilities.RenameSubKey(parent, "Source", "Renamed");

				Assert.False(RegistryUtilities.SubKeyExists(parent, "Source"));
				foreach (string name in new[] { "Copy", "Renamed" })
				{
					Assert.Equal("kiosk", RegistryUtilities.GetSubKeyValue(parent, name, "Name", ""));
					Assert.Equal(7, RegistryUtilities.GetSubKeyValue(parent, name + @"\Child", "Count", 0));
				}
				// The default is returned both for a missing value and for a missing subkey.
				Assert.Equal("none", RegistryUtilities.GetSubKeyValue(parent, "Copy", "Missing", "none"));
				Assert.Equal("none", RegistryUtilities.GetSubKeyValue(parent, "Missing", "Name", "none"));
			}
		}

		[Fact]
		public void EncryptedSettingReadsBackDecrypted()
		{
			using (new RegistrySnapshot(Registry.CurrentUser, TestKey))
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestKey))
			{
				string encrypted = ConfigurationUtils.EncryptValue("s3cret pass");
				Assert.NotEqual("s3cret pass", encrypted);
				key.SetValue("Password", encrypted);

				Assert.Equal("s3cret pass", ConfigurationUtils.GetRegSetting(key, "Password", "", true));
				// Without the decrypt flag, the stored ciphertext comes back unchanged.
				Assert.Equal(encrypted, ConfigurationUtils.GetRegSetting(key, "Password"));
				Assert.Equal("", ConfigurationUtils.GetRegSetting(key, "Missing", "", true));
			}
		}

		[Fact]
		public void VersionsOrderByPartAndPrintOnlySetParts()
		{
			Assert.Equal("2.1", new Ver("App", 2, 1).ToString());
			Assert.Equal("2.1.0.5", new Ver("App", new Version(2, 1, 0, 5)).ToString());
			// A part that is not set ranks below a set one, so 2.1.3 is above 2.1.
			Assert.True(new Ver("App", 2, 1, 3).CompareTo(new Ver("App", 2, 1)) > 0);
			// Parts are compared from the left, so 2.0.9 is below 2.1.0 even though 9 is greater
			// than 0.
			Assert.True(new Ver("App", 2, 0, 9).CompareTo(new Ver("App", 2, 1, 0)) < 0);
			Assert.Equal(0, new Ver("App", 3, 0).CompareTo(new Ver("App", 3, 0)));
			Assert.True(new Ver("App", 1, 0).CompareTo(null) > 0);
			// Versions of different applications cannot be ordered and throw.
			Assert.Throws<ArgumentException>(() => new Ver("App", 1, 0).CompareTo(new Ver("Other", 1, 0)));
		}

		[Theory]
		[InlineData("securelockdown_v2", true, "AlnenixSecureLockdown_v2.exe")]
		[InlineData("SecureLockdown_v2_IE", true, "AlnenixSecureLockdown_v2_IEE.exe")]
		[InlineData("SecureLockdown_v2_MA", true, "AlnenixSecureLockdown_v2_MAE.exe")]
		[InlineData("SecureLockdown_v2_CM", true, "AlnenixSecureLockdown_v2_CME.exe")]
		[InlineData("SecureLockdown_v3", false, "")]
		public void ApplicationNamesAndUpdateFiles(string appName, bool valid, string updateFile)
		{
			Assert.Equal(valid, LockdownApplications.IsValidApplication(appName));
			Assert.Equal(updateFile, LockdownApplications.GetUpdateFileName(appName));
			// For an unknown name, the URI still ends with "/downloadfiles/" followed by an empty
			// file name.
			Assert.EndsWith("/downloadfiles/" + updateFile, LockdownApplications.GetUpdateDownloadUri(appName).ToString());
		}
	}
}
