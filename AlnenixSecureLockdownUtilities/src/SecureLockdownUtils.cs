using System;
using Microsoft.Win32;

namespace Alnenix.SecureLockdown.Utilities
{
    /// <summary>
    /// Helpers shared by the Secure Lockdown editions, the agent and Internet Explorer Lockdown.
    /// </summary>
    public static class SecureLockdownUtils
    {
        #region Edition

        /// <summary>
        /// The edition's application name: the first of LockdownApplications' names that has a key
        /// under HKCU\Software\Alnenix, else SecureLockdown_v2.
        /// </summary>
        public static string GetEdition()
        {
            string[] editions = { LockdownApplications.SecureLockdown_v2, LockdownApplications.SecureLockdown_v2_IE, LockdownApplications.SecureLockdown_v2_MA, LockdownApplications.SecureLockdown_v2_CM };
            foreach (string edition in editions)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + edition))
                {
                    if (key != null)
                        return edition;
                }
            }
            return LockdownApplications.SecureLockdown_v2;
        }

        #endregion

        #region Secure Lockdown agent

        /// <summary>
        /// Lockdown is enabled when the edition's key holds the DWORD EnableLockdown = 1.
        /// </summary>
        public static bool IsEnabled()
        {
            return General.GetRegVal<int>(@"Software\Alnenix\" + GetEdition(), "EnableLockdown") == 1;
        }

        /// <summary>
        /// The Secure Lockdown application runs in the current user's session.
        /// </summary>
        public static bool IsRunning()
        {
            return General.isProcessRunning("SecureLockdown.exe", true);
        }

        public static bool IsAlnenixPlayBox()
        {
            return General.IsHKCURegkeyExist(@"Software\Alnenix\" + GetEdition() + @"\PlayBoxOpts");
        }

        /// <summary>
        /// Runs the scheduled task (named after the edition) that starts Secure Lockdown, through
        /// schtasks; true when it ran.
        /// </summary>
        public static bool StartSLUsingTaskScheduler()
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("schtasks", "/run /tn \"" + GetEdition() + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            try
            {
                using (System.Diagnostics.Process schtasks = System.Diagnostics.Process.Start(info))
                {
                    schtasks.WaitForExit();
                    return schtasks.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // schtasks was not found.
                return false;
            }
        }

        #endregion

        #region Internet Explorer Lockdown

        // The allowed sites are the PICSRules entries of the ratings policy (Content Advisor).
        private const string _RatingsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings";
        private const string _PRPolicyKey = _RatingsKey + @"\PICSRules\.Default\0\PRPolicy";

        // The bits of the PICS URL parts (user is 2), as PRBUSpecified and PRBUNonWild count them.
        private const int _PRBUScheme = 1, _PRBUHost = 4, _PRBUPort = 8, _PRBUPath = 16;

        /// <summary>
        /// An http, https or ftp URL with a host, a file URL with a path, a UNC path with a server,
        /// or a bare host name.
        /// </summary>
        public static bool ValidateURL(string url)
        {
            Uri uri;
            switch (GetURLScheme(url))
            {
                case "http":
                case "https":
                case "ftp":
                    return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Host != string.Empty;
                case "file":
                    return GetURLFilePath(url) != string.Empty;
                case @"\\":
                    return GetURLHost(url) != string.Empty;
                default:
                    return Uri.CheckHostName(url) != UriHostNameType.Unknown;
            }
        }

        /// <summary>
        /// "http", "https", "ftp" or "file"; @"\\" for a UNC path; empty for anything else.
        /// </summary>
        public static string GetURLScheme(string url)
        {
            if (url.StartsWith(@"\\"))
                return @"\\";
            int i = url.IndexOf("://");
            string scheme = i > 0 ? url.Substring(0, i).ToLower() : string.Empty;
            return Array.IndexOf(new string[] { "http", "https", "ftp", "file" }, scheme) >= 0 ? scheme : string.Empty;
        }

        /// <summary>
        /// The host of a URL, the server of a UNC path.
        /// </summary>
        public static string GetURLHost(string url)
        {
            if (GetURLScheme(url) == @"\\")
                return url.Substring(2).Split('\\')[0];
            return new Uri(url).Host;
        }

        /// <summary>
        /// The port the URL gives, else its scheme's own; 445 (SMB) for a UNC path.
        /// </summary>
        public static string GetURLSchemePort(string url, string scheme)
        {
            if (scheme == @"\\")
                return "445";
            return new Uri(url).Port.ToString();
        }

        /// <summary>
        /// The path after the host, without its leading separator (for a UNC path: share and
        /// folders); empty when there is none.
        /// </summary>
        public static string GetURLPath(string url)
        {
            Uri uri;
            if (GetURLScheme(url) == @"\\")
                return url.Substring(2 + GetURLHost(url).Length).TrimStart('\\');
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return string.Empty;
            return uri.AbsolutePath.TrimStart('/');
        }

        /// <summary>
        /// The local path of a file URL: file:///c:/dir/page.htm and file://c:\dir\page.htm give
        /// c:/dir/page.htm and c:\dir\page.htm.
        /// </summary>
        public static string GetURLFilePath(string url)
        {
            string path = Uri.UnescapeDataString(url.Substring(url.IndexOf("://") + 3));
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                path = path.Substring(1);
            return path;
        }

        /// <summary>
        /// The PICS bit mask of the parts an allowed-site entry gives literally: scheme, host and
        /// port, and the path when there is one, for http, https and ftp; scheme and path for
        /// file; host and port for a UNC path or a bare host.
        /// </summary>
        public static int GetPRBUNonWildVal(string scheme, bool hasPath)
        {
            switch (scheme)
            {
                case "http":
                case "https":
                case "ftp":
                    return _PRBUScheme | _PRBUHost | _PRBUPort | (hasPath ? _PRBUPath : 0);
                case "file":
                    return _PRBUScheme | _PRBUPath;
                default:
                    return _PRBUHost | _PRBUPort;
            }
        }

        public static bool IsAllowedLinksEnabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_RatingsKey + @"\.Default"))
                return key != null && object.Equals(key.GetValue("Enabled"), 1);
        }

        /// <summary>
        /// Turns the ratings policy on so that only the allowed sites open: sites that are not
        /// listed (and not rated) are blocked.
        /// </summary>
        public static void EnableAllowedLinks()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_RatingsKey + @"\.Default"))
            {
                key.SetValue("Enabled", 1, RegistryValueKind.DWord);
                key.SetValue("Allow_Unknowns", 0, RegistryValueKind.DWord);
            }
        }

        public static void DisableAllowedLinks()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_RatingsKey + @"\.Default", true))
            {
                if (key != null)
                    key.SetValue("Enabled", 0, RegistryValueKind.DWord);
            }
        }

        public static int GetNumberOfAllowedRegURLs()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_PRPolicyKey))
                return key == null ? 0 : (int)key.GetValue("PRNumPolicy", 0);
        }

        /// <summary>
        /// The URLs of the first count allowed-site entries, in their order.
        /// </summary>
        public static string[] GetAllowedURLRegList(int count)
        {
            string[] urls = new string[count];
            for (int i = 0; i < count; i++)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_PRPolicyKey + @"\" + i + @"\PRPPolicySub\0"))
                    urls[i] = (string)key.GetValue("PRBUUrl");
            }
            return urls;
        }

        /// <summary>
        /// Starts the DisableSpecialIEKeys helper from the application's folder. DisableIELockdown
        /// ends it by that process name.
        /// </summary>
        public static void DisableSpecialIEKeys()
        {
            System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DisableSpecialIEKeys.exe"));
        }

        #endregion
    }
}
