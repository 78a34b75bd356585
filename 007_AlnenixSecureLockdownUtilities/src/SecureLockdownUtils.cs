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

        #endregion
    }
}
