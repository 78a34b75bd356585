using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Alnenix.LGP;
using Alnenix.SecureLockdown.Utilities;
using Microsoft.Win32;

namespace BrowserLockdownExample
{
    /// <summary>
    /// Example caller of the browser lockdown library, doing the part the Secure Lockdown
    /// application does: it saves a few Chrome and Edge lockdown options for the current edition
    /// under HKCU, turns the lockdown on through the policy file and through the Home path (HKCU
    /// policy keys), prints what was written and turns it off again.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string userPol = Path.Combine(folder, ConfigurationManager.AppSettings["UserPolicyFile"]);
            string machinePol = Path.Combine(folder, ConfigurationManager.AppSettings["MachinePolicyFile"]);
            string appKey = @"Software\Alnenix\" + SecureLockdownUtils.GetEdition();
            bool appKeyExisted = General.IsHKCURegkeyExist(appKey);
            Console.WriteLine("Edition: " + SecureLockdownUtils.GetEdition());

            // The options as the application saves them: the policy file paths, two restrictions
            // and two allowed sites for each browser.
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(appKey))
            {
                app.SetValue("lgpPath", userPol);
                app.SetValue("lgpLMPath", machinePol);
            }
            foreach (string opts in new[] { "ChromeLockdownOpts", "EdgeLockdownOpts" })
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appKey + @"\" + opts))
                {
                    key.SetValue("NoPrinting", 1, RegistryValueKind.DWord);
                    key.SetValue("NoSavePasswords", 1, RegistryValueKind.DWord);
                    key.SetValue("EnableAllowedSites", 1, RegistryValueKind.DWord);
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appKey + @"\" + opts + @"\AllowedURLs"))
                {
                    key.SetValue("URLCount", 2, RegistryValueKind.DWord);
                    key.SetValue("1", "*.example.com");
                    key.SetValue("2", "intranet.local");
                }
            }

            ChromeFuncs chrome = new ChromeFuncs();
            EdgeFuncs edge = new EdgeFuncs();

            Console.WriteLine("== Policy file " + userPol);
            chrome.SetChromeLockdown("enable");
            Console.WriteLine("-- Chrome lockdown on:");
            printPolicyFile(userPol, @"Software\Policies\Google");
            edge.SetEdgeLockdown("enable");
            Console.WriteLine("-- Edge lockdown on:");
            printPolicyFile(userPol, @"Software\Policies\Microsoft");
            chrome.SetChromeLockdown("disable");
            edge.SetEdgeLockdown("disable");
            Console.WriteLine("-- Both off: the policy file holds " + loadPolicyFile(userPol).Entries.Count + " entries");

            Console.WriteLine(@"== Home path (HKCU\Software\Policies)");
            chrome.SetChromeLockdownOnWinHome("enable");
            Console.WriteLine("-- Chrome lockdown on:");
            printKey(@"Software\Policies\Google\Chrome");
            edge.SetEdgeLockdownOnWinHome("enable");
            Console.WriteLine("-- Edge lockdown on:");
            printKey(@"Software\Policies\Microsoft\Edge");
            printKey(@"Software\Policies\Microsoft\MicrosoftEdge");
            chrome.SetChromeLockdownOnWinHome("disable");
            edge.SetEdgeLockdownOnWinHome("disable");
            Console.WriteLine("-- Both off: values left under the policy keys:");
            int left = printKey(@"Software\Policies\Google\Chrome") + printKey(@"Software\Policies\Microsoft\Edge") + printKey(@"Software\Policies\Microsoft\MicrosoftEdge");
            Console.WriteLine("  " + left);

            // The options the example saved go again.
            if (!appKeyExisted)
            {
                Registry.CurrentUser.DeleteSubKeyTree(appKey, false);
                return;
            }
            Registry.CurrentUser.DeleteSubKeyTree(appKey + @"\ChromeLockdownOpts", false);
            Registry.CurrentUser.DeleteSubKeyTree(appKey + @"\EdgeLockdownOpts", false);
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(appKey))
            {
                app.DeleteValue("lgpPath", false);
                app.DeleteValue("lgpLMPath", false);
            }
        }

        static PolFile loadPolicyFile(string path)
        {
            PolFile file = new PolFile();
            file.LoadFile(path);
            return file;
        }

        static void printPolicyFile(string path, string keyPrefix)
        {
            foreach (PolEntry entry in loadPolicyFile(path).Entries.Where(e => e.KeyName.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase)))
                Console.WriteLine("  " + entry.KeyName + " | " + entry.ValueName + " = " + entry.StringValue);
        }

        // Prints the key's values and its subkeys' values; returns how many there were.
        static int printKey(string path)
        {
            int count = 0;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key == null)
                    return 0;
                foreach (string name in key.GetValueNames().OrderBy(n => n.Length).ThenBy(n => n))
                {
                    Console.WriteLine("  " + path + " | " + name + " = " + key.GetValue(name));
                    count++;
                }
                foreach (string sub in key.GetSubKeyNames())
                    count += printKey(path + @"\" + sub);
            }
            return count;
        }
    }
}
