/*
 * Reads system facts and reboots the machine. Queries go through WMI and environment variables.
 * The architecture check needs both the PROCESSOR_ARCHITECTURE variable and the OS bitness to
 * agree.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace Alnenix.Utilities
{
	public class SystemUtils
	{
		[DllImport("user32.dll")]
		private static extern int ExitWindowsEx(int uFlags, int dwReason);

		/// <summary>
		/// Reference: http://stackoverflow.com/questions/281734/get-hardware-id-of-the-physical-drive-in-c-sharp
		/// </summary>
		/// <returns></returns>
		static public string GetSystemSerialNo()
		{
			//http://social.msdn.microsoft.com/Forums/vstudio/en-US/fa81284d-e325-4cbc-8526-51bc41b1a9a5/get-serial-number-from-motherboard?forum=csharpgeneral
			//http://msdn2.microsoft.com/en-us/library/aa394077(VS.85).aspx
			ManagementClass mc = new ManagementClass("Win32_BIOS");
			// Uses the first BIOS instance only. Returns an empty string when no instance is
			// returned.
			ManagementObjectCollection moc = mc.GetInstances();

			string serialNo = string.Empty;

			foreach (ManagementObject mo in moc)
			{
				serialNo = mo["SerialNumber"].ToString();
				mo.Dispose();
				break;
			}

			return serialNo;
		}

		/// <summary>
		/// Determine whether we are running in 64bit or not.
		/// https://aspalliance.com/543_Detect_Whether_the_OS_Arch_is_32bit_or_64bit.2
		/// </summary>
		/// <returns></returns>
		static public bool Is32bitOS()
		{
			// Example: a 64-bit process on 64-bit Windows sees AMD64 and returns false. Only x86
			// on an OS that is not 64-bit returns true.
			string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			// A 32-bit process on 64-bit Windows (WOW64) also sees x86 and 4-byte pointers, so the
			// operating system itself is asked.
			return (String.Compare(arch, "x86", true) == 0 && !Environment.Is64BitOperatingSystem);
		}

		static public string GetProgramFilesDirFor32bitOS()
		{
			// ProgramFiles(x86) exists only on 64-bit Windows, so the plain variable is the
			// fallback. A missing or nonexistent directory yields "".
			string path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			if (path == null)
			{
				path = Environment.GetEnvironmentVariable("ProgramFiles");
			}
			if (path == null || !Directory.Exists(path))
			{
				return "";
			}
			return path;
		}

		//http://stackoverflow.com/questions/400138/reboot-a-windows-machine-in-c-sharp
		static public void RebootComputer()
		{
			// EnablePrivileges must be set before the method is invoked. Win32Shutdown is then
			// called on every instance returned.
			ManagementClass win32Shutdown = new ManagementClass("Win32_OperatingSystem");
			win32Shutdown.Get();
			win32Shutdown.Scope.Options.EnablePrivileges = true;
			ManagementBaseObject paramsWin32ShutDown = win32Shutdown.GetMethodParameters("Win32Shutdown");
			paramsWin32ShutDown["Flags"] = "2";
			paramsWin32ShutDown["Reserved"] = "0";
			foreach (ManagementObject manObj in win32Shutdown.GetInstances())
			{
				manObj.InvokeMethod("Win32Shutdown", paramsWin32ShutDown, null);
			}
		}

	}
}
