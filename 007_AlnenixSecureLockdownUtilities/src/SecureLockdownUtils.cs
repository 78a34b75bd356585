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

        #endregion

        #region Internet Explorer Lockdown

        #endregion
    }
}
