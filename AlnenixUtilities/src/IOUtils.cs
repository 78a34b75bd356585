/*
 * Wraps Windows native calls for the optical drive door, free disk space and removing a volume
 * mount point. Each public method forwards to one imported function. Failed disk calls become
 * IOException carrying the Win32 error code read through Marshal.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace Alnenix.Utilities
{
	public static class IOUtils
	{

		#region Unmanaged Code Accessors
		/// <summary>
		/// The ANSI entry point is bound explicitly, and the door methods ignore its return code.
		/// </summary>
		[DllImport("winmm.dll", EntryPoint = "mciSendStringA")]
		static private extern int mciSendString(string lpstrCommand, StringBuilder lpstrReturnString, int uReturnLength, IntPtr hwndCallback);

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		static private extern int GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		[DllImport("kernel32.dll", EntryPoint = "SetVolumeMountPoint", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		private static extern bool SetVolumeMountPoint(StringBuilder lpszVolumeMountPoint, StringBuilder lpszVolumeName);

		[DllImport("kernel32.dll", EntryPoint = "DeleteVolumeMountPoint", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		private static extern bool DeleteVolumeMountPoint(StringBuilder lpszVolumeMountPoint);

		[DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int GetLastError();
		#endregion


		static public void OpenOpticalTray()
		{
			mciSendString("set cdaudio door open", null, 0, IntPtr.Zero);
		}

		static public void CloseOpticalTray()
		{
			mciSendString("set cdaudio door closed", null, 0, IntPtr.Zero);
		}

		static public long GetDiskFreeSpace(string path)
		{
			ulong freeBytesAvailable;
			ulong totalNumberOfBytes;
			ulong totalNumberOfFreeBytes;

			// A zero return means failure. The available byte count is the one reported for the
			// calling user, and it is narrowed from ulong to long.
			if (GetDiskFreeSpaceEx(path, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes) == 0)
			{
				throw new IOException(string.Format("Unable to get the free space of '{0}', error {1}", path, Marshal.GetLastWin32Error()));
			}
			return (long)freeBytesAvailable;
		}

		static public bool DismountPoint(string path)
		{
			// DeleteVolumeMountPoint needs the trailing backslash, so a path such as "D:\\mnt\\"
			// is accepted and "D:\\mnt" throws.
			if (!path.EndsWith("\\"))
			{
				throw new ArgumentException("Path must end with \\");
			}

			StringBuilder str = new StringBuilder(path);
			bool success = DeleteVolumeMountPoint(str);
			if (!success)
			{
				throw new IOException(string.Format("Unable to unmount drive '{0}', error {1}", path, Marshal.GetLastWin32Error()));
			}
			// A failure has already thrown, so any value that reaches here is true.
			return success;
		}
	}
}
