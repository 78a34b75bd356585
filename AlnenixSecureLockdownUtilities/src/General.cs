using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace Alnenix.SecureLockdown.Utilities
{
    /// <summary>
    /// General helpers of the lockdown library: HKCU settings, processes of the current user,
    /// the policy file paths and a few system facts.
    /// </summary>
    public class General
    {
        /// <summary>
        /// Windows version number: 7, 8 (also 8.1, and 10 when the program has no manifest) or 10.
        /// </summary>
        public static int _OSVer = Environment.OSVersion.Version.Major >= 10 ? 10 : (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2 ? 8 : 7);

        /// <summary>
        /// Reads an HKCU value. A missing key or value gives "" for a string and the default
        /// otherwise; a DWORD read as bool is true when not 0.
        /// </summary>
        public static T GetRegVal<T>(string hkcuPath, string name)
        {
            object value = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(hkcuPath))
            {
                if (key != null)
                    value = key.GetValue(name);
            }

            if (typeof(T) == typeof(string))
                return (T)(object)(value == null ? "" : value.ToString());
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(bool))
                return (T)(object)(Convert.ToInt32(value) != 0);
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static bool IsHKCURegkeyExist(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The path of the user policy file, stored as "lgpPath" in the edition's settings key;
        /// empty when it is not set.
        /// </summary>
        public static string GetLGPFilesPath()
        {
            return GetLGPFilesPath("lgpPath");
        }

        /// <summary>
        /// The policy file path stored under valueName ("lgpLMPath" for the machine one) in the
        /// edition's settings key; empty when it is not set.
        /// </summary>
        public static string GetLGPFilesPath(string valueName)
        {
            return GetRegVal<string>(@"Software\Alnenix\" + SecureLockdownUtils.GetEdition(), valueName);
        }

        // The processes of that name; with currentUserOnly, only those in the current user's session.
        private static Process[] getProcesses(string name, bool currentUserOnly)
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).Where(p => !currentUserOnly || p.SessionId == sessionId).ToArray();
        }

        public static void KillCurrentUserProcess(string name)
        {
            foreach (Process p in getProcesses(name, true))
            {
                try
                {
                    p.Kill();
                }
                catch (InvalidOperationException)
                {
                    // It has already ended.
                }
            }
        }

        /// <summary>
        /// Asks the current user's processes of that exe to close their main windows.
        /// </summary>
        public static void CloseUserUIProcess(string exeName)
        {
            foreach (Process p in getProcesses(exeName, true))
                p.CloseMainWindow();
        }

        public static bool isProcessRunning(string exeName, bool currentUserOnly)
        {
            return getProcesses(exeName, currentUserOnly).Length > 0;
        }

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Denies (or allows again) the current user writing and deleting in the folder.
        /// </summary>
        public static void DenyFolderModify(string path, bool deny)
        {
            DirectorySecurity security = Directory.GetAccessControl(path);
            FileSystemAccessRule rule = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.Write | FileSystemRights.Delete | FileSystemRights.DeleteSubdirectoriesAndFiles,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Deny);
            if (deny)
                security.AddAccessRule(rule);
            else
                security.RemoveAccessRule(rule);
            Directory.SetAccessControl(path, security);
        }

        public static string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        public static void DirectoryCopy(string src, string dst, bool recursive)
        {
            DirectoryInfo dir = new DirectoryInfo(src);
            Directory.CreateDirectory(dst);
            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(dst, file.Name), true);
            if (recursive)
            {
                foreach (DirectoryInfo sub in dir.GetDirectories())
                    DirectoryCopy(sub.FullName, Path.Combine(dst, sub.Name), true);
            }
        }
    }
}
