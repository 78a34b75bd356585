using System;
using System.Diagnostics;
using Microsoft.Win32;

/*Now where ever needed you could call the below codes
allow: AppInstGrd.exe allow
disallow: AppInstGrd.exe disallow
0 exit code for security policy refreshed so that it takes effect immediately
1 exit code for security policy change being denied
2 exit code for already disallowed
3 exit code for already allowed
4 exit code for some exception
5 exit code for invalid argument
*/
namespace AppInstGrd
{
    class Program
    {
        static void Main(string[] args)
        {
            string requestedChange = string.Empty;
            if (args.Length != 0)
                requestedChange = args[0];
            int status = getDisableMSIVal();
            // Both 1 and 2 count as already disallowed, so "disallow" on a value of 1 leaves it
            // unchanged and exits with 2.
            if ((status == 2 || status == 1) && (requestedChange.ToLower() == "disallow"))
            {
                EventLog appLog1 = new EventLog("Application");
                appLog1.Source = "Secure Lockdown";
                // The event ID matches the exit code. If the "Secure Lockdown" source is not yet
                // registered, WriteEntry tries to create it, which needs administrative rights.
                appLog1.WriteEntry("AppInstallGuard: App installations already disallowed", EventLogEntryType.Warning, 2);
                Environment.Exit(2);
            }
            else if ((status == 0) && (requestedChange.ToLower() == "allow" || requestedChange == string.Empty))
            {
                EventLog appLog2 = new EventLog("Application");
                appLog2.Source = "Secure Lockdown";
                appLog2.WriteEntry("AppInstallGuard: App installations already allowed", EventLogEntryType.Warning, 3);
                Environment.Exit(3);
            }
            else if ((status == 2 || status == 1) && (requestedChange.ToLower() == "allow"))
            {
                if (setDisableMSIVal(0))
                    Environment.Exit(0);
                else
                    Environment.Exit(4);
            }
            else if ((status == 0) && (requestedChange.ToLower() == "disallow"))
            {
                if (setDisableMSIVal(2))
                    Environment.Exit(0);
                else
                    Environment.Exit(4);
            }
            else if (requestedChange.ToLower() != "disallow" && requestedChange.ToLower() != "allow" && requestedChange.ToLower() != string.Empty)
            {
                EventLog appLog3 = new EventLog("Application");
                appLog3.Source = "Secure Lockdown";
                appLog3.WriteEntry("AppInstallGuard: Invalid argument specified", EventLogEntryType.Warning, 5);
                Environment.Exit(5);
            }

        }

        /*
     DisableMSI     Behavior
     0              MSI is always allowed. (Default)
     1              The MSI is disabled for non-managed applications.
                    An application is managed if it is being installed with elevated privileges or if it is already installed.
                    Applications that are installed without administrative privileges and are not already installed are considered not managed.
     2              MSI is always disabled, except when running in the SYSTEM context.

    This function only needs to be called when we explicitly need to read and set reg value otherwise we can directly call setDisableMSIVal
    */
    static int getDisableMSIVal()
        {
            RegistryKey installerPolicy = Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\Windows\Installer");
            // A missing key reads as 0, the default.
            if (installerPolicy == null)
                return 0; //default value
            // The cast throws if DisableMSI exists but is not a DWORD. The callers do not catch
            // it.
            int disableMSI = (int)installerPolicy.GetValue("DisableMSI", 0);
            installerPolicy.Close();
            return disableMSI;
        }

        static bool setDisableMSIVal(int setVal)
        {
            try
            {
                // CreateSubKey opens the key or creates it. It needs write access to HKLM, and any
                // failure lands in the catch.
                RegistryKey installerPolicy = Registry.LocalMachine.CreateSubKey(@"Software\Policies\Microsoft\Windows\Installer");
                installerPolicy.SetValue("DisableMSI", setVal);
                installerPolicy.Close();
                return true;
            }
            catch
            {
                EventLog appLog2 = new EventLog("Application");
                appLog2.Source = "Secure Lockdown";
                appLog2.WriteEntry("AppInstallGuard: Could not open Windows Registry key for writing.", EventLogEntryType.Error, 4);
                return false;
            }
        }
    }
}
