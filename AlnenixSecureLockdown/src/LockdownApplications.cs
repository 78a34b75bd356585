/*
 * Maps the four known application names to update file names and download locations. Every match
 * ignores case, and any other name fails IsValidApplication and maps to an empty file name.
 */
using System;

namespace Alnenix.SecureLockdown
{
    public static class LockdownApplications
    {
        public const string SecureLockdown_v2 = "SecureLockdown_v2";
        public const string SecureLockdown_v2_IE = "SecureLockdown_v2_IE";
        public const string SecureLockdown_v2_MA = "SecureLockdown_v2_MA";
        public const string SecureLockdown_v2_CM = "SecureLockdown_v2_CM";

        /// <summary>
        /// Because ignoreCase is true, "securelockdown_v2" is accepted. A null argument matches no
        /// constant, so the result is false.
        /// </summary>
        public static bool IsValidApplication(string app)
        {
            return String.Compare(app, SecureLockdown_v2, true) == 0 ||
                String.Compare(app, SecureLockdown_v2_IE, true) == 0 ||
                String.Compare(app, SecureLockdown_v2_MA, true) == 0 ||
                String.Compare(app, SecureLockdown_v2_CM, true) == 0;
        }

        public static Uri GetUpdateDownloadUri(string appName)
        {
            // The base address gets the result of GetUpdateFileName appended. For an unknown name
            // that result is empty, so the Uri points at the bare folder.
            return new Uri("http://remote.example/downloadfiles/" + GetUpdateFileName(appName));
        }

        public static string GetUpdateFileName(string appName)
        {
            if (String.Compare(appName, SecureLockdown_v2, true) == 0)
                return "AlnenixSecureLockdown_v2.exe";
            else if (String.Compare(appName, SecureLockdown_v2_IE, true) == 0)
                return "AlnenixSecureLockdown_v2_IEE.exe";
            else if (String.Compare(appName, SecureLockdown_v2_MA, true) == 0)
                return "AlnenixSecureLockdown_v2_MAE.exe";
            else if (String.Compare(appName, SecureLockdown_v2_CM, true) == 0)
                return "AlnenixSecureLockdown_v2_CME.exe";
            else
                return string.Empty;
        }
    }
}
