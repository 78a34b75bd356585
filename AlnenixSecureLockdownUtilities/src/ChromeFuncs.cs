/*
 * Applies and removes a Chrome lockdown for the current Windows user, driven by option flags
 * stored under the application's ChromeLockdownOpts registry key in HKCU. On Home editions the
 * Chrome policy values go straight into HKCU registry keys. On other editions they go into a local
 * group policy file through PolFile, at the paths the constructor loads. Both routes build
 * numbered URL block or allow lists, where each list method returns a count that the next one uses
 * as its starting value name. Other members manage the force-installed extension list, Chrome's
 * Preferences and Local State JSON files, the Google Update folder and policy, and zip backup and
 * restore of the current profile. Static helpers share _AppName and _chromeUserDataPath, which are
 * set once when the type is first used.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Collections;
using Alnenix.LGP;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.ComponentModel;
using System.Reflection;

namespace Alnenix.SecureLockdown.Utilities
{
    // For the Chrome browser setting
    public class ChromeFuncs
    {
        /// <summary>
        /// Path of the user-level policy file that the PolFile methods load and save. The
        /// constructor fills it from General.GetLGPFilesPath(). The group policy methods return
        /// early when it equals string.Empty, so on a system without such a path they write
        /// nothing.
        /// </summary>
        private string _lgpPath;
        /// <summary>
        /// Machine-level policy file path, read only by setLocalMachineSettings for the Google
        /// Update values.
        /// </summary>
        private string _lgpLMPath;
        /// <summary>
        /// Computed once in the constructor from IsChromeKioskMode and IsNoChromeMenus, so it keeps
        /// the value those options had when this instance was created and does not follow later
        /// changes.
        /// </summary>
        private bool _isNoChromeMenus;
        /// <summary>
        /// Application event log for the instance methods. Each write sets Source just before
        /// WriteEntry. Static methods that need the instance helpers create a ChromeFuncs, so this
        /// field is set through the constructor.
        /// </summary>
        private EventLog eventLog;

        /// <summary>
        /// Edition name resolved once at type initialisation. Every options path in this class is
        /// built from it, and it is not re-read afterwards.
        /// </summary>
        private static string _AppName = SecureLockdownUtils.GetEdition();
        /// <summary>
        /// Chrome's User Data root for the user running this process, taken from
        /// LocalApplicationData at type initialisation. Profile names read from Local State are
        /// combined under it.
        /// </summary>
        private static string _chromeUserDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data";

        /// <summary>
        /// Writes only the BackgroundModeEnabled = 0 policy under HKCU. It does not check the
        /// lockdown options, so it also works before the options key exists.
        /// </summary>
        public void SetChromeLockdownBrief()
        {
            var keyTemp = @"SOFTWARE\Policies\Google\Chrome";
            RegistryKey key3;
            // CreateSubKey opens the policy key, or creates it when absent, so the first write on
            // a machine without Chrome policies does not fail.
            key3 = Registry.CurrentUser.CreateSubKey(keyTemp);
            key3.SetValue("BackgroundModeEnabled", 0, RegistryValueKind.DWord);
            key3.Close();
        }

        // This is called to set the Chome policies ONLY on Windows Home edition
        public void SetChromeLockdownOnWinHome(string state)
        {
            // All option flags below are read from this key. Without it nothing is applied, and an
            // error with event ID 1189 is logged.
            var keyTemp = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            if (!General.IsHKCURegkeyExist(keyTemp))
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not find 'ChromeLockdownOpts' registry key. Path: " + keyTemp, EventLogEntryType.Error, 1189);
                return;
            }

            string keyTemp2 = @"SOFTWARE\Policies\Google\Chrome";
            RegistryKey key3;
            // Policies go straight into the HKCU Chrome policy key here, instead of the policy
            // file used by SetChromeLockdown. The key stays open for all three branches and is
            // closed once at the end, so a state other than enable, disable or clean only opens
            // and closes it.
            key3 = Registry.CurrentUser.CreateSubKey(keyTemp2);

            if (state == "enable")
            {
                // launch_mode is written only when General._OSVer reports 8 or later.
                if (General._OSVer >= 8)
                {
                    setChromeDesktopMode();
                }
                // These eight values are written on every enable, whatever the option flags say.
                // Both disable and clean remove them.
                key3.SetValue("DeveloperToolsDisabled", 1, RegistryValueKind.DWord);
                key3.SetValue("AllowOutdatedPlugins", 0, RegistryValueKind.DWord);
                key3.SetValue("PasswordManagerEnabled", 0, RegistryValueKind.DWord);
                key3.SetValue("SupervisedUserCreationEnabled", 0, RegistryValueKind.DWord);
                key3.SetValue("DisableScreenshots", 0, RegistryValueKind.DWord);
                key3.SetValue("BackgroundModeEnabled", 0, RegistryValueKind.DWord);
                key3.SetValue("BrowserAddPersonEnabled", 0, RegistryValueKind.DWord);
                key3.SetValue("BrowserGuestModeEnabled", 0, RegistryValueKind.DWord);


                // Each GetRegVal<bool> call reads one option flag. A true flag adds the matching
                // policy. A false flag leaves any value already present untouched rather than
                // deleting it.
                if (General.GetRegVal<bool>(keyTemp, "NoOpenDialog"))
                    key3.SetValue("AllowFileSelectionDialogs", 0, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoPrinting"))
                {
                    key3.SetValue("DisablePrintPreview", 1, RegistryValueKind.DWord);
                    key3.SetValue("PrintingEnabled", 0, RegistryValueKind.DWord);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoDownloads"))
                {
                    // The downloads folder under the user's roaming AppData is created if needed.
                    // General.DenyFolderModify is applied to it before DownloadDirectory points
                    // Chrome at it, so the folder exists by the time the policy names it.
                    string chromeDownloadsPath = setChromeDownloadsPath("create");
                    General.DenyFolderModify(chromeDownloadsPath, true);
                    key3.SetValue("DownloadDirectory", chromeDownloadsPath, RegistryValueKind.String);

                    RegistryKey key4;
                    // Internet zone 3 values 1806, 1807 and 1808 are all set to 3 here. Disable
                    // and clean write them back as 1, 0 and 0 rather than deleting them.
                    key4 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                    key4.SetValue("1806", 3);
                    key4.SetValue("1807", 3);
                    key4.SetValue("1808", 3);
                    key4.Close();

                }
                if (General.GetRegVal<bool>(keyTemp, "NoIncognitoMode"))
                {
                    key3.SetValue("IncognitoModeAvailability", 1, RegistryValueKind.DWord);
                    key3.SetValue("IncognitoEnabled", 0, RegistryValueKind.DWord);
                }
                if (General.GetRegVal<bool>(keyTemp, "SafeBrowsing"))
                {
                    key3.SetValue("SafeBrowsingEnabled", 1, RegistryValueKind.DWord);
                    key3.SetValue("ForceSafeSearch", 1, RegistryValueKind.DWord);
                    key3.SetValue("DisableSafeBrowsingProceedAnyway", 1, RegistryValueKind.DWord);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoSavePasswords"))
                    key3.SetValue("PasswordManagerEnabled", 0, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoChromeLogin"))
                    key3.SetValue("SigninAllowed", 0, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoAutoFill"))
                    key3.SetValue("AutoFillEnabled", 0, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoWebStore"))
                    key3.SetValue("HideWebStoreIcon", 1, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoHistory"))
                    key3.SetValue("SavingBrowserHistoryDisabled", 1, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "ResetChrome"))
                    key3.SetValue("ForceEphemeralProfiles", 1, RegistryValueKind.DWord);
                if (General.GetRegVal<bool>(keyTemp, "NoAddressBarSearch"))
                    key3.SetValue("DefaultSearchProviderEnabled", 0, RegistryValueKind.DWord);

                // In kiosk mode the fullscreen, bookmark bar, bookmark editing and home button
                // options are skipped. The disable branch applies the same test, so those four
                // values are neither written nor removed while kiosk mode is on.
                if (!IsChromeKioskMode())
                {
                    if (General.GetRegVal<bool>(keyTemp, "NoFullscreen"))
                        key3.SetValue("FullscreenAllowed", 0, RegistryValueKind.DWord);
                    if (General.GetRegVal<bool>(keyTemp, "NoBookmarkBar"))
                        key3.SetValue("BookmarkBarEnabled", 0, RegistryValueKind.DWord);
                    if (General.GetRegVal<bool>(keyTemp, "NoEditBookmark"))
                        key3.SetValue("EditBookmarksEnabled", 0, RegistryValueKind.DWord);
                    if (General.GetRegVal<bool>(keyTemp, "NoHomeButton"))
                        key3.SetValue("ShowHomeButton", 0, RegistryValueKind.DWord);
                }


                // An empty MainHomepageURL, or a missing HomepageURLs key, means no homepage
                // values are written. HomepageIsNewTabPage is only set together with a location.
                string homepageString = getChromeMainHomepageURL();
                if (homepageString != string.Empty)
                {
                    key3.SetValue("HomepageLocation", homepageString, RegistryValueKind.String);
                    key3.SetValue("HomepageIsNewTabPage", 0, RegistryValueKind.DWord);
                }

                // Machine-wide Google Update policy under HKLM is handled after the per-user
                // Chrome values.
                setLocalMachineSettingsOnWinHome("enable");

                // With EnableAllowedSites, the allowed-URL method fills URLBlacklist 1 to 5 and
                // URLWhitelist 1 to URLCount, then returns URLCount, so further whitelist entries
                // continue after it. Otherwise the fixed block list takes values 1 to 85, and the
                // option-driven blocks start at 86.
                if (General.GetRegVal<bool>(keyTemp, "EnableAllowedSites"))
                    setBlockedChromeURLsOnWinHome(setChromeAllowedURLsOnWinHome(), "enable", "whitelist");
                else
                    setBlockedChromeURLsOnWinHome(setAlwaysBlockedChromeURLsOnWinHome("enable"), "enable", "blacklist");
            }
            else if (state == "disable")
            {
                // Disable removes the eight unconditional values, then removes each optional value
                // only if its flag is still set now. A flag cleared between enable and disable
                // leaves its policy value in place. The clean branch covers that case by deleting
                // every value.
                key3.DeleteValue("DeveloperToolsDisabled", false);
                key3.DeleteValue("AllowOutdatedPlugins", false);
                key3.DeleteValue("PasswordManagerEnabled", false);
                key3.DeleteValue("SupervisedUserCreationEnabled", false);
                key3.DeleteValue("DisableScreenshots", false);
                key3.DeleteValue("BackgroundModeEnabled", false);
                key3.DeleteValue("BrowserAddPersonEnabled", false);
                key3.DeleteValue("BrowserGuestModeEnabled", false);


                if (General.GetRegVal<bool>(keyTemp, "NoOpenDialog"))
                    key3.DeleteValue("AllowFileSelectionDialogs", false);
                if (General.GetRegVal<bool>(keyTemp, "NoPrinting"))
                {
                    key3.DeleteValue("DisablePrintPreview", false);
                    key3.DeleteValue("PrintingEnabled", false);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoDownloads"))
                {
                    RegistryKey key4;
                    // Zone 3 values are reset to 1, 0, 0, then DownloadDirectory is removed and
                    // the downloads folder is deleted with its contents.
                    key4 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                    key4.SetValue("1806", 1);
                    key4.SetValue("1807", 0);
                    key4.SetValue("1808", 0);
                    key4.Close();

                    key3.DeleteValue("DownloadDirectory", false);
                    setChromeDownloadsPath("delete");
                }
                if (General.GetRegVal<bool>(keyTemp, "NoIncognitoMode"))
                {
                    key3.DeleteValue("IncognitoModeAvailability", false);
                    key3.DeleteValue("IncognitoEnabled", false);
                }
                if (General.GetRegVal<bool>(keyTemp, "SafeBrowsing"))
                {
                    key3.DeleteValue("SafeBrowsingEnabled", false);
                    key3.DeleteValue("ForceSafeSearch", false);
                    key3.DeleteValue("DisableSafeBrowsingProceedAnyway", false);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoChromeLogin"))
                    key3.DeleteValue("SigninAllowed", false);
                if (General.GetRegVal<bool>(keyTemp, "NoAutoFill"))
                    key3.DeleteValue("AutoFillEnabled", false);
                if (General.GetRegVal<bool>(keyTemp, "NoWebStore"))
                    key3.DeleteValue("HideWebStoreIcon", false);
                if (General.GetRegVal<bool>(keyTemp, "NoHistory"))
                    key3.DeleteValue("SavingBrowserHistoryDisabled", false);
                if (General.GetRegVal<bool>(keyTemp, "ResetChrome"))
                    key3.DeleteValue("ForceEphemeralProfiles", false);
                if (General.GetRegVal<bool>(keyTemp, "NoAddressBarSearch"))
                    key3.DeleteValue("DefaultSearchProviderEnabled", false);

                if (!IsChromeKioskMode())
                {
                    if (General.GetRegVal<bool>(keyTemp, "NoFullscreen"))
                        key3.DeleteValue("FullscreenAllowed", false);
                    if (General.GetRegVal<bool>(keyTemp, "NoBookmarkBar"))
                        key3.DeleteValue("BookmarkBarEnabled", false);
                    if (General.GetRegVal<bool>(keyTemp, "NoEditBookmark"))
                        key3.DeleteValue("EditBookmarksEnabled", false);
                    if (General.GetRegVal<bool>(keyTemp, "NoHomeButton"))
                        key3.DeleteValue("ShowHomeButton", false);
                }

                // Homepage values are removed only while a main homepage is still configured in
                // the options.
                if (getChromeMainHomepageURL() != string.Empty)
                {
                    key3.DeleteValue("HomepageLocation", false);
                    key3.DeleteValue("HomepageIsNewTabPage", false);
                }

                setLocalMachineSettingsOnWinHome("disable");

                // Disable mirrors the list choice of enable. EnableAllowedSites must therefore
                // hold the same value it had when the lock was applied, or a different set of
                // numbered values is removed.
                if (General.GetRegVal<bool>(keyTemp, "EnableAllowedSites"))
                    setBlockedChromeURLsOnWinHome(disableChromeAllowedURLsOnWinHome(), "disable", "whitelist");
                else
                    setBlockedChromeURLsOnWinHome(setAlwaysBlockedChromeURLsOnWinHome("disable"), "disable", "blacklist");
            }
            else if (state == "clean")
            {
                // Clean deletes every value this method can write under the Chrome policy key,
                // without consulting any option flag. DeleteValue with false ignores names that
                // are not present.
                key3.DeleteValue("DeveloperToolsDisabled", false);
                key3.DeleteValue("AllowOutdatedPlugins", false);
                key3.DeleteValue("PasswordManagerEnabled", false);
                key3.DeleteValue("SupervisedUserCreationEnabled", false);
                key3.DeleteValue("DisableScreenshots", false);
                key3.DeleteValue("BackgroundModeEnabled", false);
                key3.DeleteValue("BrowserAddPersonEnabled", false);
                key3.DeleteValue("BrowserGuestModeEnabled", false);


                key3.DeleteValue("AllowFileSelectionDialogs", false);
                key3.DeleteValue("DisablePrintPreview", false);
                key3.DeleteValue("PrintingEnabled", false);


                RegistryKey key4;
                // Same zone 3 reset as disable, done unconditionally.
                key4 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                key4.SetValue("1806", 1);
                key4.SetValue("1807", 0);
                key4.SetValue("1808", 0);
                key4.Close();

                key3.DeleteValue("DownloadDirectory", false);
                // The downloads folder is deleted even if NoDownloads was never set. Nothing
                // happens when the folder does not exist.
                setChromeDownloadsPath("delete");

                key3.DeleteValue("IncognitoModeAvailability", false);
                key3.DeleteValue("IncognitoEnabled", false);

                key3.DeleteValue("SafeBrowsingEnabled", false);
                key3.DeleteValue("ForceSafeSearch", false);
                key3.DeleteValue("DisableSafeBrowsingProceedAnyway", false);

                key3.DeleteValue("SigninAllowed", false);
                key3.DeleteValue("AutoFillEnabled", false);
                key3.DeleteValue("HideWebStoreIcon", false);
                key3.DeleteValue("SavingBrowserHistoryDisabled", false);
                key3.DeleteValue("ForceEphemeralProfiles", false);
                key3.DeleteValue("DefaultSearchProviderEnabled", false);


                key3.DeleteValue("FullscreenAllowed", false);
                key3.DeleteValue("BookmarkBarEnabled", false);
                key3.DeleteValue("EditBookmarksEnabled", false);
                key3.DeleteValue("ShowHomeButton", false);

                key3.DeleteValue("HomepageLocation", false);
                key3.DeleteValue("HomepageIsNewTabPage", false);

                // Both the whitelist and the blacklist removals run, so clean works whichever list
                // mode was used before.
                setLocalMachineSettingsOnWinHome("disable");
                setBlockedChromeURLsOnWinHome(disableChromeAllowedURLsOnWinHome(), "disable", "whitelist");
                setBlockedChromeURLsOnWinHome(setAlwaysBlockedChromeURLsOnWinHome("disable"), "disable", "blacklist");
            }

            key3.Close();
        }

        // This is called to set the Chome policies on all other windows editions (pro, ent, edu)
        public void SetChromeLockdown(string state)
        {
            // Without a policy file path the method returns before the options check, so nothing
            // is written and nothing is logged.
            if (_lgpPath == string.Empty)
                return;

            var keyTemp = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            if (!General.IsHKCURegkeyExist(keyTemp))
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not find 'ChromeLockdownOpts' registry key. Path: " + keyTemp, EventLogEntryType.Error, 1189);
                return;
            }

            string keyTemp2 = @"SOFTWARE\Policies\Google\Chrome";
            // Values are collected on a new PolFile and reach disk only through the LoadFile and
            // SaveFile pair after all of them are set.
            PolFile file = new PolFile();

            if (state == "enable")
            {
                if (General._OSVer >= 8)
                {
                    setChromeDesktopMode();
                }
                file.SetDWORDValue(keyTemp2, "DeveloperToolsDisabled", 1);
                file.SetDWORDValue(keyTemp2, "AllowOutdatedPlugins", 0);
                file.SetDWORDValue(keyTemp2, "PasswordManagerEnabled", 0);
                file.SetDWORDValue(keyTemp2, "SupervisedUserCreationEnabled", 0);
                file.SetDWORDValue(keyTemp2, "DisableScreenshots", 0);
                file.SetDWORDValue(keyTemp2, "BackgroundModeEnabled", 0);
                file.SetDWORDValue(keyTemp2, "BrowserAddPersonEnabled", 0);
                file.SetDWORDValue(keyTemp2, "BrowserGuestModeEnabled", 0);


                // Same flag-to-policy mapping as the Home edition branch, through SetDWORDValue
                // and SetStringValue on the policy file instead of registry writes.
                if (General.GetRegVal<bool>(keyTemp, "NoOpenDialog"))
                    file.SetDWORDValue(keyTemp2, "AllowFileSelectionDialogs", 0);
                if (General.GetRegVal<bool>(keyTemp, "NoPrinting"))
                {
                    file.SetDWORDValue(keyTemp2, "DisablePrintPreview", 1);
                    file.SetDWORDValue(keyTemp2, "PrintingEnabled", 0);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoDownloads"))
                {
                    // The downloads folder is created and restricted before its path is stored as
                    // a string policy. The zone 3 values still go directly to HKCU, as on Home
                    // editions.
                    string chromeDownloadsPath = setChromeDownloadsPath("create");
                    General.DenyFolderModify(chromeDownloadsPath, true);
                    file.SetStringValue(keyTemp2, "DownloadDirectory", chromeDownloadsPath);

                    RegistryKey key4;
                    key4 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                    key4.SetValue("1806", 3);
                    key4.SetValue("1807", 3);
                    key4.SetValue("1808", 3);
                    key4.Close();
                }
                if (General.GetRegVal<bool>(keyTemp, "NoIncognitoMode"))
                {
                    file.SetDWORDValue(keyTemp2, "IncognitoModeAvailability", 1);
                    file.SetDWORDValue(keyTemp2, "IncognitoEnabled", 0);
                }
                if (General.GetRegVal<bool>(keyTemp, "SafeBrowsing"))
                {
                    file.SetDWORDValue(keyTemp2, "SafeBrowsingEnabled", 1);
                    file.SetDWORDValue(keyTemp2, "ForceSafeSearch", 1);
                    file.SetDWORDValue(keyTemp2, "DisableSafeBrowsingProceedAnyway", 1);
                }
                if (General.GetRegVal<bool>(keyTemp, "NoSavePasswords"))
                    file.SetDWORDValue(keyTemp2, "PasswordManagerEnabled", 0);
                if (General.GetRegVal<bool>(keyTemp, "NoChromeLogin"))
                    file.SetDWORDValue(keyTemp2, "SigninAllowed", 0);
                if (General.GetRegVal<bool>(keyTemp, "NoAutoFill"))
                    file.SetDWORDValue(keyTemp2, "AutoFillEnabled", 0);
                if (General.GetRegVal<bool>(keyTemp, "NoWebStore"))
                    file.SetDWORDValue(keyTemp2, "HideWebStoreIcon", 1);
                if (General.GetRegVal<bool>(keyTemp, "NoHistory"))
                    file.SetDWORDValue(keyTemp2, "SavingBrowserHistoryDisabled", 1);
                if (General.GetRegVal<bool>(keyTemp, "ResetChrome"))
                    file.SetDWORDValue(keyTemp2, "ForceEphemeralProfiles", 1);
                if (General.GetRegVal<bool>(keyTemp, "NoAddressBarSearch"))
                    file.SetDWORDValue(keyTemp2, "DefaultSearchProviderEnabled", 0);

                // Kiosk mode skips the same four options as in SetChromeLockdownOnWinHome.
                if (!IsChromeKioskMode())
                {
                    if (General.GetRegVal<bool>(keyTemp, "NoFullscreen"))
                        file.SetDWORDValue(keyTemp2, "FullscreenAllowed", 0);
                    if (General.GetRegVal<bool>(keyTemp, "NoBookmarkBar"))
                        file.SetDWORDValue(keyTemp2, "BookmarkBarEnabled", 0);
                    if (General.GetRegVal<bool>(keyTemp, "NoEditBookmark"))
                        file.SetDWORDValue(keyTemp2, "EditBookmarksEnabled", 0);
                    if (General.GetRegVal<bool>(keyTemp, "NoHomeButton"))
                        file.SetDWORDValue(keyTemp2, "ShowHomeButton", 0);
                }
                string homepageString = getChromeMainHomepageURL();
                if (homepageString != string.Empty)
                {
                    file.SetStringValue(keyTemp2, "HomepageLocation", homepageString);
                    file.SetDWORDValue(keyTemp2, "HomepageIsNewTabPage", 0);
                }

                // LoadFile on _lgpPath runs after the values above are set, followed by SaveFile
                // to the same path. The list methods called below open and save the file again on
                // their own.
                file.LoadFile(_lgpPath);
                file.SaveFile(_lgpPath);

                // Edits the machine-level policy file, independently of the user file just saved.
                setLocalMachineSettings();

                // Startup pages are only managed here. SetChromeLockdownOnWinHome has no matching
                // call.
                if (General.GetRegVal<bool>(keyTemp, "EnableHomepageURLs"))
                    setChromeHomePages();

                // The value returned by setAlwaysBlockedChromeURLs is the number of entries in the
                // whole loaded file, not only the 85 block list values. It becomes the start
                // number of the option-driven entries.
                if (General.GetRegVal<bool>(keyTemp, "EnableAllowedSites"))
                    setBlockedChromeURLs(setChromeAllowedURLs(), "whitelist");
                else
                    setBlockedChromeURLs(setAlwaysBlockedChromeURLs(), "blacklist");
            }
            else if (state == "disable")
            {
                // Disable clears every entry of the user policy file through DeleteGPEntries,
                // including entries under keys other than Chrome's.
                DeleteGPEntries();
            }
        }

        /// <summary>
        /// Writes or deletes URLBlacklist values "1" to "85" in HKCU, one per fixed entry. It
        /// returns 85 in both cases, so the caller numbers further entries after them.
        /// </summary>
        private int setAlwaysBlockedChromeURLsOnWinHome(string state)
        {
            string keyTemp2 = @"Software\Policies\Google\Chrome\URLBlacklist";
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp2);

            int i = 0;

            string[] blockedURLs = {
            "file:///C:/","file:///A:/","file:///B:/","file:///D:/","file:///E:/","file:///F:/","file:///G:/",
            "file:///H:/","file:///I:/","file:///J:/","file:///K:/","file:///L:/","file:///M:/","file:///N:/",
            "file:///O:/","file:///P:/","file:///Q:/","file:///R:/","file:///S:/","file:///T:/","file:///U:/",
            "file:///V:/","file:///W:/","file:///X:/","file:///Y:/","file:///Z:/",
            "chrome://policy/",
            "chrome://flags/",
            "chrome://settings/",
            "chrome://settings-frame/",
            "chrome://help-frame/",
            "chrome://version/",
            "chrome://accessibility/",
            "chrome://appcache-internals/",
            "chrome://apps/",
            "chrome://blob-internals/",
            "chrome://cache/",
            "chrome://chrome-urls/",
            "chrome://components/",
            "chrome://conflicts/",
            "chrome://crashes/",
            "chrome://credits/",
            "chrome://dns/",
            "chrome://flash/",
            "chrome://gcm-internals/",
            "chrome://gpu/",
            "chrome://help/",
            "chrome://histograms/",
            "chrome://indexeddb-internals/",
            "chrome://inspect/",
            "chrome://invalidations/",
            "chrome://ipc/",
            "chrome://media-internals/",
            "chrome://memory/",
            "chrome://memory-internals/",
            "chrome://nacl/",
            "chrome://net-internals/",
            "chrome://plugins/",
            "chrome://predictors/",
            "chrome://profiler/",
            "chrome://profiler/",
            "chrome://quota-internals/",
            "chrome://serviceworker-internals/",
            "chrome://signin-internals/",
            "chrome://stats/",
            "chrome://sync-internals/",
            "chrome://system/",
            "chrome://terms/",
            "chrome://tracing/",
            "chrome://translate-internals/",
            "chrome://user-actions/",
            "chrome://view-http-cache/",
            "chrome://webrtc-internals/",
            "chrome://webrtc-logs/",
            // The below items are not available on V45 and beyond
            "chrome://crash/",
            "chrome://kill/",
            "chrome://hang/",
            "chrome://shorthang/",
            "chrome://gpuclean/",
            "chrome://gpucrash/",
            "chrome://gpuhang/",
            "chrome://ppapiflashcrash/",
            "chrome://ppapiflashhang/",
            "chrome://quit/",
            "chrome://restart/"};

            // Any state other than enable deletes. DeleteValue with false ignores names that are
            // not present, so deleting twice is harmless.
            if (state == "enable")
            {
                while (i < blockedURLs.Length)
                {
                    regKey.SetValue((i + 1).ToString(), blockedURLs[i], RegistryValueKind.String);
                    i++;
                }
            }
            else
            {
                while (i < blockedURLs.Length)
                {
                    regKey.DeleteValue((i + 1).ToString(), false);
                    i++;
                }
            }
            regKey.Close();
            // Returns the array length, not the number of values actually written or deleted.
            return blockedURLs.Length;
        }

        /// <summary>
        /// Group policy form of the fixed block list. It loads the user policy file, adds the same
        /// 85 numbered values, saves, and returns the file's total entry count.
        /// </summary>
        private int setAlwaysBlockedChromeURLs()
        {
            var keyTemp = @"Software\Policies\Google\Chrome\URLBlacklist";
            PolFile file = new PolFile();
            // Loaded before any value is set, so the count returned below includes entries that
            // were already in the file.
            file.LoadFile(_lgpPath);

            int i = 0;

            string[] blockedURLs = {
            "file:///C:/","file:///A:/","file:///B:/","file:///D:/","file:///E:/","file:///F:/","file:///G:/",
            "file:///H:/","file:///I:/","file:///J:/","file:///K:/","file:///L:/","file:///M:/","file:///N:/",
            "file:///O:/","file:///P:/","file:///Q:/","file:///R:/","file:///S:/","file:///T:/","file:///U:/",
            "file:///V:/","file:///W:/","file:///X:/","file:///Y:/","file:///Z:/",
            "chrome://policy/",
            "chrome://flags/",
            "chrome://settings/",
            "chrome://settings-frame/",
            "chrome://help-frame/",
            "chrome://version/",
            "chrome://accessibility/",
            "chrome://appcache-internals/",
            "chrome://apps/",
            "chrome://blob-internals/",
            "chrome://cache/",
            "chrome://chrome-urls/",
            "chrome://components/",
            "chrome://conflicts/",
            "chrome://crashes/",
            "chrome://credits/",
            "chrome://dns/",
            "chrome://flash/",
            "chrome://gcm-internals/",
            "chrome://gpu/",
            "chrome://help/",
            "chrome://histograms/",
            "chrome://indexeddb-internals/",
            "chrome://inspect/",
            "chrome://invalidations/",
            "chrome://ipc/",
            "chrome://media-internals/",
            "chrome://memory/",
            "chrome://memory-internals/",
            "chrome://nacl/",
            "chrome://net-internals/",
            "chrome://plugins/",
            "chrome://predictors/",
            "chrome://profiler/",
            "chrome://profiler/",
            "chrome://quota-internals/",
            "chrome://serviceworker-internals/",
            "chrome://signin-internals/",
            "chrome://stats/",
            "chrome://sync-internals/",
            "chrome://system/",
            "chrome://terms/",
            "chrome://tracing/",
            "chrome://translate-internals/",
            "chrome://user-actions/",
            "chrome://view-http-cache/",
            "chrome://webrtc-internals/",
            "chrome://webrtc-logs/",
            // The below items are not available on V45 and beyond
            "chrome://crash/",
            "chrome://kill/",
            "chrome://hang/",
            "chrome://shorthang/",
            "chrome://gpuclean/",
            "chrome://gpucrash/",
            "chrome://gpuhang/",
            "chrome://ppapiflashcrash/",
            "chrome://ppapiflashhang/",
            "chrome://quit/",
            "chrome://restart/"};

            // Add them all
            while (i < blockedURLs.Length)
            {
                // Same numbering as the Home version: array index i becomes value name i + 1.
                file.SetStringValue(keyTemp, (i + 1).ToString(), blockedURLs[i]);
                i++;
            }
            file.SaveFile(_lgpPath);

            // Example: a file holding 20 other entries, none of them using these 85 names, returns
            // 105, so setBlockedChromeURLs starts its list at "106".
            return file.Entries.Count;
        }

        /// <summary>
        /// Builds the option-driven URL list and writes it to HKCU, or deletes the same value
        /// names, starting after uRLCountStartingPoint. chromeFilterType chooses URLWhitelist,
        /// where a page is added when its option is off, or URLBlacklist, where it is added when
        /// its option is on.
        /// </summary>
        private void setBlockedChromeURLsOnWinHome(int uRLCountStartingPoint, string enableDisableState, string chromeFilterType)
        {
            // The order of the Add calls below fixes the value name each URL receives, so enable
            // and disable must build the same list.
            ArrayList urlArray = new ArrayList();
            string keyTemp2 = @"Software\Policies\Google\Chrome\URLBlacklist";
            // Opened before the mode check. In whitelist mode it is closed and reopened on
            // URLWhitelist, so only that key is written.
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp2);

            if (chromeFilterType == "whitelist")
            {
                keyTemp2 = @"Software\Policies\Google\Chrome\URLWhitelist";
                regKey.Close();
                regKey = Registry.CurrentUser.CreateSubKey(keyTemp2);
                // Whitelist mode always starts with these two entries, followed by every extension
                // from GetChromeExtensionsListFromRegistry. With 3 allowed URLs and 2 listed
                // extensions, values "4" to "7" hold these four items.
                urlArray.Add("chrome://uber-frame/");
                urlArray.Add("chrome-extension://oakcfomieebeghjpaddodebohcmkalje/");

                // Add custom plugins IDs extensions
                List<PolEntry> extsList = GetChromeExtensionsListFromRegistry();
                int extsCount = extsList.Count;
                if (extsCount > 0)
                {
                    for (int i = 0; i < extsCount; i++)
                    {
                        urlArray.Add("chrome-extension://" + extsList[i].Extension + "/");
                    }
                }
            }


            string lockdownOptionsPathRoot = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            // Without the options key the method stops here. In whitelist mode the fixed entries
            // and extensions gathered above are then not written either.
            if (!General.IsHKCURegkeyExist(lockdownOptionsPathRoot))
            {
                regKey.Close();
                return;
            }

            // Add items that need to be blocked or whitelisted.
            if (chromeFilterType == "whitelist")
            {
                // The logic is inverted in whitelist mode: a page is allowed when its No* option
                // is off, because everything else is blocked by the catch-all entries from
                // setChromeAllowedURLsOnWinHome.
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoDownloads"))
                    urlArray.Add("chrome://downloads/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoHistory"))
                {
                    urlArray.Add("chrome://chrome/history/");
                    urlArray.Add("chrome://history/");
                    urlArray.Add("chrome://history-frame/");
                }
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoPrinting"))
                    urlArray.Add("chrome://print/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoAddressBarSearch"))
                    urlArray.Add("chrome://omnibox/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoExtensions"))
                {
                    urlArray.Add("chrome://chrome/extensions/");
                    urlArray.Add("chrome://extensions/");
                    urlArray.Add("chrome://extensions-frame/");
                }
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoEditBookmark"))
                {
                    urlArray.Add("chrome://bookmarks/");
                    urlArray.Add("chrome-extension://eemcgdkfndhakfknompkggombfjjjeno/");
                }
            }
            else
            {
                // In blacklist mode a page is added only when its option is on. For example,
                // NoHistory adds the three history URLs.
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoDownloads"))
                    urlArray.Add("chrome://downloads/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoHistory"))
                {
                    urlArray.Add("chrome://chrome/history/");
                    urlArray.Add("chrome://history/");
                    urlArray.Add("chrome://history-frame/");
                }
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoPrinting"))
                    urlArray.Add("chrome://print/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoAddressBarSearch"))
                    urlArray.Add("chrome://omnibox/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoExtensions"))
                {
                    urlArray.Add("chrome://chrome/extensions/");
                    urlArray.Add("chrome://extensions/");
                    urlArray.Add("chrome://extensions-frame/");
                }
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoEditBookmark"))
                {
                    urlArray.Add("chrome://bookmarks/");
                    urlArray.Add("chrome-extension://eemcgdkfndhakfknompkggombfjjjeno/");
                }
            }

            if (enableDisableState == "enable")
            {
                for (int i = 0; i < urlArray.Count; i++)
                {
                    // uRLCountStartingPoint is a value parameter, so incrementing it does not
                    // change the caller's count.
                    regKey.SetValue((uRLCountStartingPoint + 1).ToString(), urlArray[i].ToString(), RegistryValueKind.String);
                    uRLCountStartingPoint++;
                }
            }
            else
            {
                for (int i = 0; i < urlArray.Count; i++)
                {
                    regKey.DeleteValue((uRLCountStartingPoint + 1).ToString(), false);
                    uRLCountStartingPoint++;
                }
            }
            regKey.Close();
        }

        /// <summary>
        /// Group policy form of setBlockedChromeURLsOnWinHome. It builds the same URLs in the same
        /// order, writes them into the user policy file, and only ever adds.
        /// </summary>
        private void setBlockedChromeURLs(int uRLCountStartingPoint, string chromeFilterType)
        {
            ArrayList urlArray = new ArrayList();
            string keyTemp2 = @"Software\Policies\Google\Chrome\URLBlacklist";
            if (chromeFilterType == "whitelist")
            {
                keyTemp2 = @"Software\Policies\Google\Chrome\URLWhitelist";
                urlArray.Add("chrome://uber-frame/");
                urlArray.Add("chrome-extension://oakcfomieebeghjpaddodebohcmkalje/");

                // Add custom plugins IDs extensions
                List<PolEntry> extsList = GetChromeExtensionsListFromRegistry();
                int extsCount = extsList.Count;
                if (extsCount > 0)
                {
                    for (int i = 0; i < extsCount; i++)
                    {
                        urlArray.Add("chrome-extension://" + extsList[i].Extension + "/");
                    }
                }
            }

            string lockdownOptionsPathRoot = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            // Returns before the policy file is touched when the options key is missing.
            if (!General.IsHKCURegkeyExist(lockdownOptionsPathRoot))
                return;

            // Add items that need to be blocked or whitelisted.
            if (chromeFilterType == "whitelist")
            {
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoDownloads"))
                    urlArray.Add("chrome://downloads/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoHistory"))
                {
                    urlArray.Add("chrome://chrome/history/");
                    urlArray.Add("chrome://history/");
                    urlArray.Add("chrome://history-frame/");
                }
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoPrinting"))
                    urlArray.Add("chrome://print/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoAddressBarSearch"))
                    urlArray.Add("chrome://omnibox/");
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoExtensions"))
                {
                    urlArray.Add("chrome://chrome/extensions/");
                    urlArray.Add("chrome://extensions/");
                    urlArray.Add("chrome://extensions-frame/");
                }
                if (!General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoEditBookmark"))
                {
                    urlArray.Add("chrome://bookmarks/");
                    urlArray.Add("chrome-extension://eemcgdkfndhakfknompkggombfjjjeno/");
                }
            }
            else
            {
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoDownloads"))
                    urlArray.Add("chrome://downloads/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoHistory"))
                {
                    urlArray.Add("chrome://chrome/history/");
                    urlArray.Add("chrome://history/");
                    urlArray.Add("chrome://history-frame/");
                }
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoPrinting"))
                    urlArray.Add("chrome://print/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoAddressBarSearch"))
                    urlArray.Add("chrome://omnibox/");
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoExtensions"))
                {
                    urlArray.Add("chrome://chrome/extensions/");
                    urlArray.Add("chrome://extensions/");
                    urlArray.Add("chrome://extensions-frame/");
                }
                if (General.GetRegVal<bool>(lockdownOptionsPathRoot, "NoEditBookmark"))
                {
                    urlArray.Add("chrome://bookmarks/");
                    urlArray.Add("chrome-extension://eemcgdkfndhakfknompkggombfjjjeno/");
                }
            }

            PolFile file = new PolFile();
            // Reloaded from _lgpPath, so this write starts from what the earlier list method
            // saved.
            file.LoadFile(_lgpPath);

            for (int i = 0; i < urlArray.Count; i++)
            {
                // Value names continue from uRLCountStartingPoint + 1, in list order.
                file.SetStringValue(keyTemp2, (uRLCountStartingPoint + 1).ToString(), urlArray[i].ToString());
                uRLCountStartingPoint++;
            }

            file.SaveFile(_lgpPath);
        }

        // To delete GP entries required to change Chrome options
        private void DeleteGPEntries()
        {
            // Loads the user policy file, deletes the key and value pair of each loaded entry, and
            // saves, so none of the earlier entries remain.
            PolFile file = new PolFile();
            file.LoadFile(_lgpPath);

            foreach (Alnenix.LGP.PolEntry e in file.Entries)
            {
                file.DeleteValue(e.KeyName, e.ValueName);
            }
            file.SaveFile(_lgpPath);
        }

        // To find all Chrome Profile folders under the 'User Data' folder to apply restrictions to.
        private ArrayList getChromeProfileFolders()
        {
            // Returns folder names relative to User Data, not full paths: "Profile" if it exists,
            // and any of "Profile 0" to "Profile 20". A folder such as "Profile 21" is not found.
            ArrayList RetArray = new ArrayList();
            int i = 0;
            string ProfileText = "Profile ";

            if (Directory.Exists(Path.Combine(_chromeUserDataPath, "Profile")))
                RetArray.Add("Profile");

            // Fixed scan of 21 numbers. Gaps are fine because each number is tested on its own.
            while (true)
            {
                if (Directory.Exists(Path.Combine(_chromeUserDataPath, ProfileText + i.ToString())))
                    RetArray.Add("Profile " + i.ToString());
                i++;
                if (i > 20)
                    break;
            }
            return RetArray;
        }

        // Delete the current user's Chrome profile Default folder
        public static bool ResetChromeToDefault()
        {
            // Restores User Data from a sibling template folder named "User Data Default". It
            // returns false without changing anything unless the Chrome root, User Data and that
            // template all exist.
            string chromeRootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome";
            string chromeUserDataFolder = chromeRootFolder + @"\User Data";
            string chromeTempDefaultFolder = chromeRootFolder + @"\User Data Default";

            if (!(Directory.Exists(chromeRootFolder) && Directory.Exists(chromeUserDataFolder)) || !(Directory.Exists(chromeTempDefaultFolder)))
                return false;

            try
            {
                // This process is stopped first so that it does not hold files open inside User
                // Data during the recursive delete.
                General.KillCurrentUserProcess("Software_Reporter_Tool");
                // Delete, recreate and copy run in that order. An exception at any step returns
                // false, and User Data stays in whatever state that step reached.
                Directory.Delete(chromeUserDataFolder, true);
                Directory.CreateDirectory(chromeUserDataFolder);
                General.DirectoryCopy(chromeTempDefaultFolder, chromeUserDataFolder, true);
            }
            catch 
            {
                return false;
            }
            return true;

        }

        public static bool CleanChromePreferences()
        {
            // Only the profile named in Local State, or "Default", decides whether anything is
            // cleaned. If that folder is missing the method returns true at once, before the
            // stability or lockfile steps.
            string chromeProfileName = GetCurrentChromeProfileName(_chromeUserDataPath);
            string chromeProfilePath = Path.Combine(_chromeUserDataPath, chromeProfileName);

            // A local EventLog is needed because this method is static and cannot use the instance
            // field.
            EventLog eventLog = new EventLog("Application");
            eventLog.Source = "Secure Lockdown";
            if (!Directory.Exists(chromeProfilePath))
                return true;

            // Fix potential mistakes that may cause a Chrome startup error
            string stabilityMetricsPath = @"SOFTWARE\Google\Chrome\StabilityMetrics";
            if (General.IsHKCURegkeyExist(stabilityMetricsPath))
            {
                RegistryKey stabilityMetricsKey = Registry.CurrentUser.CreateSubKey(stabilityMetricsPath);
                // Marks the last run as clean in the stability metrics, but only when that key
                // already exists.
                stabilityMetricsKey.SetValue("user_experience_metrics.stability.exited_cleanly", 1, RegistryValueKind.DWord);
                stabilityMetricsKey.Close();
            }

            // 
            // Sometimes the lockfile remains after chrome is terminated. Chrome will not start with a lockfile present
            //
            for (int i = 0; i <= 50; i++)
            {
                // Up to 51 passes, each waiting 100 ms before trying to delete the lockfile, give
                // Chrome about five seconds to release it. A delete that throws is ignored and
                // retried on the next pass.
                if (File.Exists(Path.Combine(_chromeUserDataPath, "lockfile")))
                {
                    Thread.Sleep(100);
                    try
                    {
                        File.Delete(Path.Combine(_chromeUserDataPath, "lockfile"));
                    }
                    catch { }
                }
                else
                    break;

                // After the last pass the lockfile counts as held by a running Chrome. Event 1195
                // is logged, and false tells the caller the Preferences files were left alone.
                if (i == 50)
                {
                    eventLog.WriteEntry("Could not clean Chrome Preferences file. 'lockfile' locked - Chrome is running.", EventLogEntryType.Error, 1195);
                    return false;
                }
            }

            // A new instance supplies the eventLog and the non-static helpers.
            ChromeFuncs chromeFuncs = new ChromeFuncs();
            string chromeProfilePrefsPath = Path.Combine(chromeProfilePath, "Preferences");
            // The current profile's Preferences is cleaned first. The loop below then cleans each
            // "Profile" and "Profile N" folder, which may reach the current profile a second time.
            // "Default" is only cleaned when it is the current profile.
            chromeFuncs.cleanChromePreferenceFile(chromeProfilePrefsPath);

            ArrayList chromeArray = chromeFuncs.getChromeProfileFolders();
            int count = chromeArray.Count;
            string chromeStoredProfileName = string.Empty;
            string chromeProfileStoredPath = string.Empty;

            for (int i = 0; i < count; i++)
            {
                chromeStoredProfileName = chromeArray[i].ToString();
                // Nested Combine gives, for example, User Data\Profile 2\Preferences.
                chromeProfileStoredPath = Path.Combine(_chromeUserDataPath, Path.Combine(chromeStoredProfileName, "Preferences"));
                chromeFuncs.cleanChromePreferenceFile(chromeProfileStoredPath);
            }

            return true;
        }

        /// <summary>
        /// Rewrites two crash markers in one Preferences file by plain text replacement, not JSON
        /// parsing. The matches need Chrome's compact form, with no whitespace around the colon. A
        /// missing file is skipped without logging.
        /// </summary>
        private void cleanChromePreferenceFile(string preferenceFilePath)
        {
            eventLog.Source = "Secure Lockdown";
            string contents;
            if (File.Exists(preferenceFilePath))
            {
                try
                {
                    // The whole file is read and the reader closed before any write reopens the
                    // same path.
                    using (var streamReader = new StreamReader(preferenceFilePath))
                    {
                        contents = streamReader.ReadToEnd();
                    }
                }
                catch
                {
                    eventLog.WriteEntry("Could not open the Chrome preference file to clean.", EventLogEntryType.Warning, 1195);
                    return;
                }

                // We are modifying the shutdown state (and Chrome could shutdown fine) to get around the crash problem for not available profile folder
                // This is to ensure that Chrome startup restore actual pages won't be loaded.
                if (contents.Contains(@"""exit_type"":""Crashed"""))
                {
                    // Example: "exit_type":"Crashed" becomes "exit_type":"Normal". The file is
                    // rewritten at once with the full contents, and the exited_cleanly pass below
                    // works on this already changed text.
                    contents = contents.Replace(@"""exit_type"":""Crashed""", @"""exit_type"":""Normal""");

                    try
                    {
                        // StreamWriter on a path replaces the file's contents. A failure is logged
                        // with 1197, and the method returns without attempting the second marker.
                        using (var streamWriter = new StreamWriter(preferenceFilePath))
                        {
                            streamWriter.Write(contents);
                            eventLog.WriteEntry("Chrome was shut down improperly. The Preference file was cleaned.", EventLogEntryType.Warning, 1196);
                        }
                    }
                    catch
                    {
                        eventLog.WriteEntry("Chrome was shut down improperly. Could not open the Chrome preference file to clean.", EventLogEntryType.Warning, 1197);
                        return;
                    }
                }

                // Checked independently of the first marker, so one call may write the file twice.
                if (contents.Contains(@"""exited_cleanly"":false"))
                {
                    contents = contents.Replace(@"""exited_cleanly"":false", @"""exited_cleanly"":true");

                    try
                    {
                        using (var streamWriter = new StreamWriter(preferenceFilePath))
                        {
                            streamWriter.Write(contents);
                            eventLog.WriteEntry("Chrome was shut down improperly. The Preference file was cleaned.", EventLogEntryType.Warning, 1198);
                        }
                    }
                    catch
                    {
                        eventLog.WriteEntry("Chrome was shut down improperly. Could not open the Chrome preference file to clean.", EventLogEntryType.Warning, 1199);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Home edition allowed-site mode. It reads URLCount and values "1" to URLCount from the
        /// AllowedURLs option key, writes five catch-all block entries and the cleaned URLs into
        /// HKCU, and returns URLCount. A missing key, a zero count or any failure returns 0.
        /// </summary>
        private int setChromeAllowedURLsOnWinHome()
        {
            string allowedURLRegPath = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\AllowedURLs";
            if (!General.IsHKCURegkeyExist(allowedURLRegPath))
                return 0;
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(allowedURLRegPath);
            // The (int) cast needs a DWORD. A value of another registry type throws here, outside
            // the try block.
            int urlCount = (int)RegkeyHKCUSettings.GetValue("URLCount", 0);

            if (urlCount == 0)
            {
                RegkeyHKCUSettings.Close();
                return 0;
            }
            // Block everything, then allow the listed URLs
            var keyTemp = @"Software\Policies\Google\Chrome\URLBlacklist";
            try
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp);
                // These five catch-all patterns take block values "1" to "5". The block list then
                // lets through only what URLWhitelist names.
                regKey.SetValue("1", "http://*", RegistryValueKind.String);
                regKey.SetValue("2", "https://*", RegistryValueKind.String);
                regKey.SetValue("3", "ftp://*", RegistryValueKind.String);
                regKey.SetValue("4", "chrome://*", RegistryValueKind.String);
                regKey.SetValue("5", "file://*", RegistryValueKind.String);

                var whitelistKey = @"Software\Policies\Google\Chrome\URLWhitelist";
                string url = string.Empty;

                RegistryKey whitelistRegKey = Registry.CurrentUser.CreateSubKey(whitelistKey);

                for (int i = 0; i < urlCount; i++)
                {
                    // Values "1".."URLCount" must all exist. A missing one throws, and the catch
                    // returns 0.
                    url = RegkeyHKCUSettings.GetValue((i + 1).ToString()).ToString();
                    url = url.Replace("*.", string.Empty);
                    url = url.Replace("*", string.Empty);
                    whitelistRegKey.SetValue((i + 1).ToString(), url, RegistryValueKind.String);
                }
                regKey.Close();
                whitelistRegKey.Close();
            }
            catch
            {
                return 0;
            }
            finally
            {
                // The options key is closed on every exit from the try, including the return 0 in
                // catch.
                RegkeyHKCUSettings.Close();
            }

            // Returned so that the caller continues whitelist numbering at URLCount + 1.
            return urlCount;
        }

        /// <summary>
        /// Group policy form of the allowed-URL setup. It writes the same catch-all block entries
        /// and cleaned URLs into the user policy file, plus one extension entry after the URLs.
        /// </summary>
        private int setChromeAllowedURLs()
        {
            string allowedURLRegPath = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\AllowedURLs";
            if (!General.IsHKCURegkeyExist(allowedURLRegPath))
                return 0;
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(allowedURLRegPath);
            int urlCount = (int)RegkeyHKCUSettings.GetValue("URLCount", 0);

            if (urlCount == 0)
            {
                RegkeyHKCUSettings.Close();
                return 0;
            }
            // Block everything, then allow the listed URLs
            try
            {
                // An empty policy path returns 0 from inside the try, and the finally block still
                // closes the options key.
                if (_lgpPath == string.Empty)
                    return 0;

                var keyTemp = @"Software\Policies\Google\Chrome\URLBlacklist";

                PolFile file = new PolFile();
                file.SetStringValue(keyTemp, "1", "http://*");
                file.SetStringValue(keyTemp, "2", "https://*");
                file.SetStringValue(keyTemp, "3", "ftp://*");
                file.SetStringValue(keyTemp, "4", "chrome://*");
                file.SetStringValue(keyTemp, "5", "file://*");

                var whitelistKey = @"Software\Policies\Google\Chrome\URLWhitelist";
                string url = string.Empty;

                for (int i = 0; i < urlCount; i++)
                {
                    url = RegkeyHKCUSettings.GetValue((i + 1).ToString()).ToString();
                    url = url.Replace("*.", string.Empty);
                    url = url.Replace("*", string.Empty);
                    file.SetStringValue(whitelistKey, (i + 1).ToString(), url);
                }

                // Example: with 3 allowed URLs, whitelist values "1" to "3" hold them, the
                // extension goes to "4", and 4 is returned, so setBlockedChromeURLs starts at "5".
                urlCount++;
                file.SetStringValue(whitelistKey, urlCount.ToString(), "chrome-extension://oakcfomieebeghjpaddodebohcmkalje/");

                // Values are set on the fresh PolFile first, then LoadFile and SaveFile run on
                // _lgpPath.
                file.LoadFile(_lgpPath);
                file.SaveFile(_lgpPath);
            }
            catch
            {
                return 0;
            }
            finally
            {
                RegkeyHKCUSettings.Close();
            }

            return urlCount;
        }

        /// <summary>
        /// Reverse of setChromeAllowedURLsOnWinHome. It deletes block values "1" to "5" and
        /// whitelist values "1" to URLCount + 1, then returns URLCount + 1. A missing key or a zero
        /// count returns 0 and deletes nothing.
        /// </summary>
        private int disableChromeAllowedURLsOnWinHome()
        {
            string allowedURLRegPath = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\AllowedURLs";
            if (!General.IsHKCURegkeyExist(allowedURLRegPath))
                return 0;
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(allowedURLRegPath);
            int urlCount = (int)RegkeyHKCUSettings.GetValue("URLCount", 0);

            if (urlCount == 0)
            {
                RegkeyHKCUSettings.Close();
                return 0;
            }

            // Clear out Chrome Blacklisrt's entries
            try
            {
                var keyTemp = @"Software\Policies\Google\Chrome\URLBlacklist";
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp);
                regKey.DeleteValue("1", false);
                regKey.DeleteValue("2", false);
                regKey.DeleteValue("3", false);
                regKey.DeleteValue("4", false);
                regKey.DeleteValue("5", false);

                var whitelistKey = @"Software\Policies\Google\Chrome\URLWhitelist";
                RegistryKey whitelistRegKey = Registry.CurrentUser.CreateSubKey(whitelistKey);
                // The count is raised by one before the loop. With URLCount 3, the names "1" to
                // "4" are deleted and 4 is returned, so the removal in
                // setBlockedChromeURLsOnWinHome starts at "5".
                urlCount++;
                for (int i = 0; i < urlCount; i++)
                    whitelistRegKey.DeleteValue((i + 1).ToString(), false);

                regKey.Close();
                whitelistRegKey.Close();
            }
            catch
            {
                return 0;
            }
            finally
            {
                RegkeyHKCUSettings.Close();
            }

            return urlCount;
        }

        /// <summary>
        /// Reads the live HKCU ExtensionInstallForcelist, not the application's option list. Each
        /// "id;url" value becomes a PolEntry whose Name is its value name.
        /// </summary>
        public List<PolEntry> GetListOfChromePolicyExtensions()
        {
            List<PolEntry> retList = new List<PolEntry>();

            var keyTemp2 = @"Software\Policies\Google\Chrome\ExtensionInstallForcelist";
            if (General.IsHKCURegkeyExist(keyTemp2))
            {
                // Reads at most 200 values and stops at the first one equal to string.Empty, so
                // entries after a gap in the numbering are not returned.
                int maxRetrieveCount = 200;
                int extensionCount = 0;
                string extensionNameString = string.Empty;
                string extensionName = string.Empty;
                string extensionID = string.Empty;
                string extensionURL = string.Empty;
                int j = 0;

                for (int i = 0; i < maxRetrieveCount; i++)
                {
                    extensionNameString = General.GetRegVal<string>(keyTemp2, (i + 1).ToString());
                    if (extensionNameString != string.Empty)
                    {
                        j = extensionNameString.IndexOf(";", 0);
                        extensionName = (i + 1).ToString();
                        extensionID = j > 0 ? extensionNameString.Substring(0, j) : "";
                        extensionURL = j > 0 ? extensionNameString.Substring(extensionNameString.IndexOf(";", j) + 1) : "";
                        if (extensionID != "")
                        {
                            retList.Add(new PolEntry { Name = extensionName, Extension = extensionID, URL = extensionURL });
                            extensionCount++;
                        }
                    }
                    else
                        break;
                }
            }

            return retList;
        }

        /// <summary>
        /// Lists ExtensionInstallForcelist entries stored in the user policy file, matching the key
        /// name without regard to case. Extension and URL come back lower-cased, and an empty path
        /// gives an empty list.
        /// </summary>
        public List<PolEntry> GetListOfGPOExtensions()
        {
            List<PolEntry> retList = new List<PolEntry>();

            var keyTemp = @"Software\Policies\Google\Chrome\ExtensionInstallForcelist".ToLower();

            if (_lgpPath == string.Empty)
                return retList;

            PolFile file = new PolFile();
            file.LoadFile(_lgpPath);

            string entriesStr = string.Empty;

            for (int i = 0; i < file.Entries.Count; i++)
            {
                if (file.Entries[i].KeyName.ToLower() != keyTemp)
                    continue;

                // Lower-casing happens before the split, so the URL loses its original letter case
                // too.
                entriesStr = file.Entries[i].StringValue.ToLower();

                // Values that are empty or only whitespace are skipped.
                if (Regex.Replace(entriesStr, @"\s+", "") == string.Empty)
                    continue;

                // An entry without a semicolon makes IndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException. Nothing in this method catches it.
                retList.Add(new PolEntry { Name = file.Entries[i].ValueName, Extension = entriesStr.Substring(0, entriesStr.IndexOf(";")), URL = entriesStr.Substring(entriesStr.IndexOf(";") + 1) });
            }

            return retList;
        }

        //
        // Verify if an extension ID exists in the Chrome GPO list
        //
        public bool IsExtensionExistInChromePoliciesList(string idToTest)
        {
            // Checks the live HKCU force-install list by exact, case-sensitive ID comparison.
            List<PolEntry> retList = GetListOfChromePolicyExtensions();

            if (retList.Count == 0)
                return false;

            for (int i = 0; i < retList.Count; i++)
            {
                if (retList[i].Extension == idToTest)
                    return true;
            }
            return false;
        }

        //
        // Make sure that we are just removing the apps and extensions that were intentionally removed by the admin.
        //
        public void RemoveUnsavedLockedChromeExtensions(List<PolEntry> removeList)
        {
            // Rewrites the HKCU force-install list without the IDs in removeList. Every value read
            // is deleted, and the survivors are written back numbered from "1". For example, 1=A,
            // 2=B, 3=C with B removed becomes 1=A, 2=C, and value "3" no longer exists.
            var keyTemp2 = @"Software\Policies\Google\Chrome\ExtensionInstallForcelist";
            bool skipFlag = false;
            string extensionID = string.Empty;

            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp2);

            // Values after the first empty one are not read by GetListOfChromePolicyExtensions, so
            // they are neither deleted nor rewritten.
            List<PolEntry> currList = GetListOfChromePolicyExtensions();
            List<PolEntry> alistToRewrite = new List<PolEntry>();

            for (int i = 0; i < currList.Count; i++)
            {
                regKey.DeleteValue(currList[i].Name, false);
                for (int j = 0; j < removeList.Count; j++)
                {
                    if (currList[i].Extension == removeList[j].Extension)
                    {
                        skipFlag = true;
                        break;
                    }
                }

                if (!skipFlag)
                {
                    alistToRewrite.Add(new PolEntry { Extension = currList[i].Extension, URL = currList[i].URL });
                }
                skipFlag = false;
            }

            if (alistToRewrite.Count > 0)
            {
                // Entries are rewritten as "id;url", the same form GetListOfChromePolicyExtensions
                // splits.
                for (int i = 0; i < alistToRewrite.Count; i++)
                    regKey.SetValue((i + 1).ToString(), alistToRewrite[i].Extension + ";" + alistToRewrite[i].URL, RegistryValueKind.String);
            }

            regKey.Close();
        }

        /// <summary>
        /// Overload that passes bypassIgnore = false.
        /// </summary>
        public bool SetChromeExtensionsAndApps()
        {
            return SetChromeExtensionsAndApps(false);
        }

        /// <summary>
        /// Rebuilds the HKCU force-install list from the application's Extensions option list.
        /// Returns true when at least one value was written.
        /// </summary>
        public bool SetChromeExtensionsAndApps(bool bypassIgnore)
        {
            var keyTemp2 = @"Software\Policies\Google\Chrome\ExtensionInstallForcelist";
            var keyTemp = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            var keyTemp3 = @"Software\Alnenix\" + _AppName + @"\PlayBoxOpts";
            bool theFlagForLocal = false;

            // Clear all Chrome Policy applications
            Registry.CurrentUser.DeleteSubKeyTree(keyTemp2, false);
            // The whole key is deleted just before this line, with false suppressing the error
            // when it is absent, so no stale numbered values remain. It is recreated empty here.
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyTemp2);

            List<PolEntry> extEntryList = GetChromeExtensionsListFromRegistry();
            string extEntryValue = string.Empty;
            int indx = 0;

            for (int i = 0; i < extEntryList.Count; i++)
            {
                // Entries named <IGNORE> are skipped only when bypassIgnore is true. With the
                // default false they are written like any other.
                if (extEntryList[i].Name.ToUpper() == "<IGNORE>" & bypassIgnore)
                    continue;
                extEntryValue = extEntryList[i].Extension + ";" + extEntryList[i].URL;
                // indx counts only written entries, so skipped ones leave no gap. The values stay
                // contiguous from "1", which matters because GetListOfChromePolicyExtensions stops
                // at the first empty name.
                regKey.SetValue((indx + 1).ToString(), extEntryValue, RegistryValueKind.String);
                indx = indx + 1;
                theFlagForLocal = true;

            }

            // With StartupAppSave set, the startup app's "id;updateurl" string is appended as the
            // next number after the extensions.
            if(General.GetRegVal<bool>(keyTemp, "StartupAppSave"))
            {
            string gpoString = getChromeStartupAppGPOString();
                if(gpoString != string.Empty)
                {
                    Debug.WriteLine(gpoString);
                    regKey.SetValue((indx + 1).ToString(), gpoString, RegistryValueKind.String);
                    theFlagForLocal = true;
                }
            }

            regKey.Close();

            return theFlagForLocal;
        }

        /// <summary>
        /// Edits ExtensionInstallForcelist in the user policy file. With clearAll false it deletes
        /// values "1" to N, N being the number of entries under that key, and returns. With
        /// clearAll true it deletes only values containing no option-list ID, then writes the
        /// option list and startup app back. Returns true when anything was deleted or written.
        /// </summary>
        public bool SetChromeExtensions(bool clearAll)
        {
            var keyTemp2 = @"Software\Policies\Google\Chrome\ExtensionInstallForcelist";
            bool theFlag = false;

            // Clear all Chrome Policy applications
            try
            {
                if (_lgpPath == string.Empty)
                    return theFlag;

                PolFile file = new PolFile();
                file.LoadFile(_lgpPath);

                // getGPListCount loads the file again by itself. N counts entries, so the deletes
                // reach every entry only when the values are numbered contiguously from "1".
                int gpListCount = getGPListCount(keyTemp2);

                if (gpListCount > 0)
                {
                    for (int i = 0; i < gpListCount; i++)
                    {
                        if (!clearAll)
                        {
                            try
                            {
                                file.DeleteValue(keyTemp2, (i + 1).ToString());
                                theFlag = true;
                            }
                            catch (Exception e)
                            {
                                eventLog.Source = "Secure Lockdown";
                                eventLog.WriteEntry("Could not delete Chrome extension from Reistry.pol file: " + e.Message, EventLogEntryType.Error, 1903);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Matching is by substring: a value stays when any option-list ID
                                // appears anywhere in its "id;url" text.
                                if (!extensionExistsInRegistry(file.GetStringValue(keyTemp2, (i + 1).ToString())))
                                {
                                    file.DeleteValue(keyTemp2, (i + 1).ToString());
                                    theFlag = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // An out-of-range error, recognised by its message text, ends the
                                // loop. Other errors are logged with 1902, and the loop moves on
                                // to the next number.
                                if (e.Message == "Specified argument was out of the range of valid values.")
                                {
                                    break;
                                }
                                eventLog.Source = "Secure Lockdown";
                                eventLog.WriteEntry("Could not delete all Chrome extensions from Reistry.pol file: " + e.Message, EventLogEntryType.Error, 1902);
                            }
                        }
                    }
                    // The file is saved only when at least one delete succeeded.
                    if (theFlag)
                        file.SaveFile(_lgpPath);
                }
            }
            catch (Exception e)
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not delete Chrome extensions from Reistry.pol file: " + e.Message, EventLogEntryType.Error, 1900);
                return theFlag;
            }

            // The clearAll false path adds nothing back.
            if (!clearAll)
                return theFlag;

            List<PolEntry> extEntryList = GetChromeExtensionsListFromRegistry();

            if (extEntryList.Count == 0)
                return theFlag;

            try
            {
                // A fresh PolFile collects the option-list entries numbered from "1", with the
                // startup app at the next number, j + 1. It is then loaded from and saved to
                // _lgpPath only when something was set.
                PolFile file2 = new PolFile();

                string extEntryValue = string.Empty;
                int j = 0;
                for (j = 0; j < extEntryList.Count; j++)
                {
                    extEntryValue = extEntryList[j].Extension + ";" + extEntryList[j].URL;
                    file2.SetStringValue(keyTemp2, (j + 1).ToString(), extEntryValue);
                    theFlag = true;
                }

                string gpoString = getChromeStartupAppGPOString();
                if (gpoString != string.Empty)
                {
                    file2.SetStringValue(keyTemp2, (j + 1).ToString(), gpoString);
                    theFlag = true;
                }

                if (theFlag)
                {
                    file2.LoadFile(_lgpPath);
                    file2.SaveFile(_lgpPath);
                }
            }
            catch (Exception e)
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not add extension to Registry POL file: " + e.Message, EventLogEntryType.Error, 1904);
            }
            return theFlag;
        }

        /// <summary>
        /// Builds "appid;updateurl" from StartupAppID and StartupAppUpdateURL. It returns
        /// string.Empty when the options key is missing or StartupAppID is empty.
        /// </summary>
        private string getChromeStartupAppGPOString()
        {
            string retVal = string.Empty;
            var keyTemp = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";

            if(General.IsHKCURegkeyExist(keyTemp))
            {
                string appID = General.GetRegVal<string>(keyTemp, "StartupAppID");
                if(appID != string.Empty)
                    retVal = appID + ";" + General.GetRegVal<string>(keyTemp, "StartupAppUpdateURL");
            }

            return retVal;
        }

        /// <summary>
        /// True when val contains any Extension from the full option list. Option entries with an
        /// empty ID are not in that list, so an empty ID cannot match every value.
        /// </summary>
        private bool extensionExistsInRegistry(string val)
        {
            List<PolEntry> extEntryList = GetChromeExtensionsListFromRegistry();

            if (extEntryList != null)
            {
                int countV = extEntryList.Count;

                if (countV > 0)
                {
                    for (int i = 0; i < countV; i++)
                    {
                        if (val.Contains(extEntryList[i].Extension))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the Google Update policy under HKLM on Home editions. Enable sets four values
        /// only when NoChromeUpdates is on. Any other state deletes all four, whatever the flag
        /// says.
        /// </summary>
        private void setLocalMachineSettingsOnWinHome(string state)
        {
            var appLockdownOptionsPathRoot = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            var keyTemp2 = @"SOFTWARE\Policies\Google\Update";
            // Opened or created once and closed at the end for both branches.
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(keyTemp2);
            if (state == "enable")
            {
                if (General.GetRegVal<bool>(appLockdownOptionsPathRoot, "NoChromeUpdates"))
                {
                    regKey.SetValue("UpdateDefault", 0, RegistryValueKind.DWord);
                    regKey.SetValue("Update{8A69D345-D564-463C-AFF1-A69D9E530F96}", 0, RegistryValueKind.DWord);
                    regKey.SetValue("AutoUpdateCheckPeriodMinutes", 0, RegistryValueKind.DWord);
                    regKey.SetValue("DisableAutoUpdateChecksCheckboxValue", 1, RegistryValueKind.DWord);
                }
            }
            else
            {
                regKey.DeleteValue("UpdateDefault", false);
                regKey.DeleteValue("Update{8A69D345-D564-463C-AFF1-A69D9E530F96}", false);
                regKey.DeleteValue("AutoUpdateCheckPeriodMinutes", false);
                regKey.DeleteValue("DisableAutoUpdateChecksCheckboxValue", false);
            }
            regKey.Close();

        }

        /// <summary>
        /// Group policy form for the machine policy file. It adds values only when NoChromeUpdates
        /// is on, has no removal branch, and saves the file in every case.
        /// </summary>
        private void setLocalMachineSettings()
        {
            var appLockdownOptionsPathRoot = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts";
            var keyTemp2 = @"SOFTWARE\Policies\Google\Update";
            PolFile file = new PolFile();
            // Loaded from _lgpLMPath before values are set, then saved back to the same path.
            file.LoadFile(_lgpLMPath);
            if (General.GetRegVal<bool>(appLockdownOptionsPathRoot, "NoChromeUpdates"))
            {
                file.SetDWORDValue(keyTemp2, "UpdateDefault", 0);
                file.SetDWORDValue(keyTemp2, "Update{8A69D345-D564-463C-AFF1-A69D9E530F96}", 0);
                file.SetDWORDValue(keyTemp2, "AutoUpdateCheckPeriodMinutes", 0);
                file.SetDWORDValue(keyTemp2, "DisableAutoUpdateChecksCheckboxValue", 1);
            }


            file.SaveFile(_lgpLMPath);
        }

        /// <summary>
        /// Works in two phases on the user policy file. First it removes every RestoreOnStartupURLs
        /// value and RestoreOnStartup. Then it writes the HomepageURLs option list as
        /// RestoreOnStartupURLs "1" to URLCount, with RestoreOnStartup 4. An error in the first
        /// phase is logged with 1911, and the second phase still runs.
        /// </summary>
        private void setChromeHomePages()
        {
            var chromePoliciesKey = @"Software\Policies\Google\Chrome";
            var startupURLsKey = @"Software\Policies\Google\Chrome\RestoreOnStartupURLs";

            // Delete all values
            try
            {
                // An empty policy path returns from the whole method here, before either phase.
                if (_lgpPath == string.Empty)
                    return;

                PolFile file = new PolFile();
                file.LoadFile(_lgpPath);
                int gpListCount = getGPListCount(startupURLsKey);

                if (gpListCount > 0)
                {
                    for (int i = 0; i < gpListCount; i++)
                        file.DeleteValue(startupURLsKey, (i + 1).ToString());
                }

                // RestoreOnStartup is deleted even when the option list turns out to be empty
                // below, so an empty list leaves no startup page policy.
                file.DeleteValue(chromePoliciesKey, "RestoreOnStartup");
                file.SaveFile(_lgpPath);
            }
            catch (Exception e)
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not delete Chrome Homepages from Reistry.pol file: " + e.Message, EventLogEntryType.Error, 1911);
            }

            var appLockdownOptionsPathRoot = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\HomepageURLs";
            if (!General.IsHKCURegkeyExist(appLockdownOptionsPathRoot))
                return;

            // Apply new Homepages to GP
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(appLockdownOptionsPathRoot);
            // A missing URLCount reads as 0 and ends the method after the removal phase.
            int urlCount = (int)RegkeyHKCUSettings.GetValue("URLCount", 0);

            if (urlCount == 0)
            {
                RegkeyHKCUSettings.Close();
                return;
            }

            try
            {
                if (_lgpPath == string.Empty)
                    return;

                PolFile file = new PolFile();
                string extEntryValue = string.Empty;
                string urlString = string.Empty;

                for (int i = 0; i < urlCount; i++)
                {
                    // Each value "1" to URLCount must exist. A missing one makes ToString throw,
                    // which skips the remaining writes and the save, and is logged with 1912.
                    urlString = RegkeyHKCUSettings.GetValue((i + 1).ToString()).ToString();
                    extEntryValue = urlString;
                    file.SetStringValue(startupURLsKey, (i + 1).ToString(), extEntryValue);
                 }
                 urlCount++;

                 file.SetDWORDValue(chromePoliciesKey, "RestoreOnStartup", 4);

                // Set first, then LoadFile and SaveFile on _lgpPath, the same order
                // SetChromeLockdown uses.
                file.LoadFile(_lgpPath);
                file.SaveFile(_lgpPath);
            }
            catch (Exception e)
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not apply Chrome Homepages to the Reistry.pol file: " + e.Message, EventLogEntryType.Error, 1912);
            }

            RegkeyHKCUSettings.Close();
        }

        /// <summary>
        /// Counts the entries under regKeyPath in the user policy file, ignoring case. Callers use
        /// the count as the highest value name of a list numbered from "1".
        /// </summary>
        private int getGPListCount(string regKeyPath)
        {
            PolFile file = new PolFile();
            file.LoadFile(_lgpPath);
            regKeyPath = regKeyPath.ToLower();
            return file.Entries.Count(n => n.KeyName.ToLower() == regKeyPath);
        }

        /// <summary>
        /// Sets Chrome's Metro launch_mode to 0 in HKCU. Both lockdown methods call it only when
        /// the OS version is 8 or later.
        /// </summary>
        private void setChromeDesktopMode()
        {
            var metroKey = @"Software\Google\Chrome\Metro";

            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(metroKey);
            regKey.SetValue("launch_mode", 0, RegistryValueKind.DWord);
            regKey.Close();
        }

        /// <summary>
        /// Renames the Google Update folder under the 32-bit Program Files to Update.Disable for
        /// GoogleUpdaterState.Disable, and back for Enable. Returns false only when the move
        /// throws, for example when the destination already exists. A missing source folder or any
        /// other state returns true with nothing done.
        /// </summary>
        public static bool RenameGoogleUpdateFolderName(string state)
        {
            string googleFolder = ProgramFilesx86() + @"\Google\";
            string updateFolder = googleFolder + @"\Update\";
            string disableUpdateFolder = googleFolder + @"\Update.Disable\";

            if (state == GoogleUpdaterState.Disable)
            {
                if (Directory.Exists(updateFolder))
                {
                    try
                    {
                        Directory.Move(updateFolder, disableUpdateFolder);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            if (state == GoogleUpdaterState.Enable)
            {
                if (Directory.Exists(disableUpdateFolder))
                {
                    try
                    {
                        Directory.Move(disableUpdateFolder, updateFolder);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static string ProgramFilesx86()
        {
            // A 64-bit process (IntPtr.Size 8), or a 32-bit process under WOW64 where
            // PROCESSOR_ARCHITEW6432 is set, gets ProgramFiles(x86). A 32-bit process on 32-bit
            // Windows gets ProgramFiles.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// String constants compared with the state passed to RenameGoogleUpdateFolderName. They
        /// match the "enable" and "disable" strings used elsewhere in this class.
        /// </summary>
        public class GoogleUpdaterState
        {
            public const string Enable = "enable";

            public const string Disable = "disable";
        }

        /// <summary>
        /// Overload that creates the folder.
        /// </summary>
        private string setChromeDownloadsPath()
        {
            return setChromeDownloadsPath("create");
        }

        /// <summary>
        /// Returns the ChromeDownloads folder under the application's folder in the user's roaming
        /// AppData. Any state except "delete", including null, creates the folder if needed.
        /// "delete" removes it recursively when present.
        /// </summary>
        private string setChromeDownloadsPath(string state)
        {
            string downLoadsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            downLoadsFolder = Path.Combine(downLoadsFolder, @"Alnenix\" + _AppName + @"\ChromeDownloads");

            if (state == "create" || state != "delete")
            {
                if (!Directory.Exists(downLoadsFolder))
                    Directory.CreateDirectory(downLoadsFolder);
            }

            if (state == "delete")
            {
                if (Directory.Exists(downLoadsFolder))
                {
                    Directory.Delete(downLoadsFolder, true);
                    // After a delete the returned path is the deleted folder with "Alnenix\<app>"
                    // appended under it, not its parent.
                    downLoadsFolder = Path.Combine(downLoadsFolder, @"Alnenix\" + _AppName);
                }
            }

            return downLoadsFolder;
        }

        /// <summary>
        /// True only when the KioskMode option is the DWORD 1. A missing key or value gives false,
        /// and a value of another registry type makes the cast throw.
        /// </summary>
        public static bool IsChromeKioskMode()
        {
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", false);

            if (RegkeyHKCUSettings == null)
                return false;

            bool keyPresent = RegkeyHKCUSettings.GetValue("KioskMode") != null;
            int kioskMode = 0;
            if (keyPresent)
                kioskMode = (int)RegkeyHKCUSettings.GetValue("KioskMode");
            RegkeyHKCUSettings.Close();

            if (kioskMode == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Same pattern as IsChromeKioskMode, reading the NoCustomize DWORD.
        /// </summary>
        public static bool IsNoChromeMenus()
        {
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", false);

            if (RegkeyHKCUSettings == null)
                return false;

            bool keyPresent = RegkeyHKCUSettings.GetValue("NoCustomize") != null;
            int noChromeMenus = 0;
            if (keyPresent)
                noChromeMenus = (int)RegkeyHKCUSettings.GetValue("NoCustomize");
            RegkeyHKCUSettings.Close();

            if (noChromeMenus == 1)
                return true;

            return false;
        }

        /// <summary>
        /// True only when Chrome lockdown is enabled, ResetDelay is above 0 and RestartChrome is 1.
        /// For example, ResetDelay 30 with RestartChrome 0 gives false.
        /// </summary>
        public static bool IsChromeBrowserResetClose()
        {
            if (!IsChromeLockdownEnabled())
                return false;

            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", false);

            if (RegkeyHKCUSettings == null)
                return false;

            bool keyPresent = RegkeyHKCUSettings.GetValue("ResetDelay") != null;
            bool keyPresent2 = RegkeyHKCUSettings.GetValue("RestartChrome") != null;

            int resetDelaySeconds = 0;
            int resetChromeFlag = 0;

            if (keyPresent)
                resetDelaySeconds = (int)RegkeyHKCUSettings.GetValue("ResetDelay");

            if (keyPresent2)
                resetChromeFlag = (int)RegkeyHKCUSettings.GetValue("RestartChrome");

            RegkeyHKCUSettings.Close();

            if (resetDelaySeconds > 0 && resetChromeFlag == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Chrome lockdown counts as enabled when SelectedBrowser is 1 or EnableCrmLockdown is
        /// true. Both are read from the edition's root key, not from ChromeLockdownOpts.
        /// </summary>
        public static bool IsChromeLockdownEnabled()
        {
            if (General.GetRegVal<int>(@"Software\Alnenix\" + _AppName, "SelectedBrowser") == 1)
                return true;
            else if (General.GetRegVal<bool>(@"Software\Alnenix\" + _AppName, "EnableCrmLockdown"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same pattern, reading the DeleteCache DWORD.
        /// </summary>
        public static bool IsChromeDeleteCache()
        {
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", false);

            if (RegkeyHKCUSettings == null)
                return false;

            bool keyPresent = RegkeyHKCUSettings.GetValue("DeleteCache") != null;
            int deleteCache = 0;
            if (keyPresent)
                deleteCache = (int)RegkeyHKCUSettings.GetValue("DeleteCache");
            RegkeyHKCUSettings.Close();

            if (deleteCache == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Same pattern, reading EnableHomepageURLs. SetChromePreferences uses it to decide whether
        /// startup URLs go into Preferences.
        /// </summary>
        private bool isStartupHomepagesEnabled()
        {
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", false);

            if (RegkeyHKCUSettings == null)
                return false;

            bool keyPresent = RegkeyHKCUSettings.GetValue("EnableHomepageURLs") != null;
            int startupHomepages = 0;
            if (keyPresent)
                startupHomepages = (int)RegkeyHKCUSettings.GetValue("EnableHomepageURLs");
            RegkeyHKCUSettings.Close();

            if (startupHomepages == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Returns MainHomepageURL from the HomepageURLs option key. It returns string.Empty when
        /// the key or value is missing, or when the value is not a string and the cast throws.
        /// </summary>
        private string getChromeMainHomepageURL()
        {
            RegistryKey RegkeyHKCUSettings = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\HomepageURLs", false);

            if (RegkeyHKCUSettings == null)
                return string.Empty;

            string mainHomepageURL = string.Empty;
            try
            {
                mainHomepageURL = (string)RegkeyHKCUSettings.GetValue("MainHomepageURL", String.Empty);
            }
            catch
            {
                return string.Empty;
            }
            RegkeyHKCUSettings.Close();

            return mainHomepageURL;
        }

        /// <summary>
        /// Overload that fills in the edition name.
        /// </summary>
        public static List<string> GetChromeURLsList(string regPath)
        {
            return GetChromeURLsList(_AppName, regPath);
        }

        /// <summary>
        /// Returns the non-empty string values "1" to URLCount under regPath. It returns null, not
        /// an empty list, when the key is missing or URLCount is 0 or less, so callers must check
        /// for null.
        /// </summary>
        public static List<string> GetChromeURLsList(string appName, string regPath)
        {
            List<string> theRetList = null;

            if (!General.IsHKCURegkeyExist(regPath))
                return theRetList;

            int maxRetrieveCount = General.GetRegVal<int>(regPath, @"URLCount");
            int URLCount = 0;

            if (maxRetrieveCount > 0)
            {
                theRetList = new List<string>();
                string urlString = string.Empty;

                for (int i = 0; i < maxRetrieveCount; i++)
                {
                    // Missing, null or empty values are skipped, so a list with gaps comes back
                    // shorter than URLCount.
                    urlString = General.GetRegVal<string>(regPath, (i + 1).ToString());
                    if (urlString != null)
                    {
                        if (urlString != "")
                        {
                            theRetList.Add(urlString);
                            URLCount++;
                        }
                    }
                }
            }
            return theRetList;
        }

        /// <summary>
        /// Picks the active profile folder name from Chrome's Local State JSON under rootFolder. It
        /// tries profile.last_used, then app_list.profile, then the first item of
        /// profile.last_active_profiles. It falls back to "Default" when the file is missing, none
        /// of these is set, or reading fails.
        /// </summary>
        public static string GetCurrentChromeProfileName(string rootFolder)
        {
            string defaultChromeProfileName = "Default";
            string localStateFilePath = Path.Combine(rootFolder, "Local State");
            if (File.Exists(localStateFilePath))
            {
                EventLog eventLog = new EventLog("Application");
                eventLog.Source = "Secure Lockdown";

                try
                {
                    AppListRoot localState;
                    Profile profile;

                    // Deserialised into the small AppListRoot model. Json.NET skips the other
                    // Local State sections, which have no matching properties.
                    localState = JsonConvert.DeserializeObject<AppListRoot>(File.ReadAllText(localStateFilePath));
                    profile = localState.profile;

                    // A missing section or list is passed over.
                    if (!String.IsNullOrEmpty(profile?.last_used))
                        return defaultChromeProfileName = profile.last_used;
                    
                    if (!String.IsNullOrEmpty(localState.app_list?.profile))
                        return defaultChromeProfileName = localState.app_list.profile;
                    
                    // An empty last_active_profiles list makes [0] throw
                    // ArgumentOutOfRangeException. That exception is caught without logging and
                    // the method returns "Default".
                    if (!String.IsNullOrEmpty(profile?.last_active_profiles?[0]))
                        return defaultChromeProfileName = profile.last_active_profiles[0];
                }
                catch (NullReferenceException)
                {
                    // A Local State holding no JSON object yields "NoProfileNameFound". Paths built
                    // from it do not exist, so callers take their not-found branches.
                    return defaultChromeProfileName = "NoProfileNameFound";
                }
                catch (ArgumentOutOfRangeException)
                { }
                catch (System.Exception ex)
                {
                    // Other errors, such as unreadable or malformed JSON, are logged with event
                    // 1186 and also give "Default".
                    eventLog.WriteEntry("Problem reading Chrome 'Local State' file: " + ex.Message, EventLogEntryType.Error, 1186);
                }
            }
            return defaultChromeProfileName;
        }

        /// <summary>
        /// Returns the direct subfolders of the Extensions folder that themselves contain a
        /// subfolder, meaning an ID folder with at least one version folder. The Where filter only
        /// runs when ToList is called, so its errors surface there.
        /// </summary>
        private static List<string> getChromeAppFolders(string extensionsRootFolder)
        {
            IEnumerable<string> subdirectories = Enumerable.Empty<string>();

            if (Directory.Exists(extensionsRootFolder))
            {
                subdirectories = Directory
                .GetDirectories(extensionsRootFolder, "*", SearchOption.TopDirectoryOnly)
                .Where(subdirectory => Directory.GetDirectories(subdirectory).Any());
            }
            return subdirectories.ToList();
        }

        /// <summary>
        /// For each extension folder of the current profile, finds every manifest.json below it and
        /// keeps the one with the newest creation time. When several version folders exist, the
        /// most recently created one wins.
        /// </summary>
        private static List<ChromeAppManifestFiles> getChromeAppManifestFilesList()
        {
            EventLog eventLog = new EventLog("Application");
            eventLog.Source = "Secure Lockdown";

            List<ChromeAppManifestFiles> retValueList = new List<ChromeAppManifestFiles>();
            string chromeCurrentProfileName = GetCurrentChromeProfileName(_chromeUserDataPath);
            string chromeExtensionsPath = Path.Combine(_chromeUserDataPath, chromeCurrentProfileName + @"\Extensions");

            if (Directory.Exists(chromeExtensionsPath))
            {
                try
                {
                    List<string> extFolders = getChromeAppFolders(chromeExtensionsPath);

                    if (extFolders.Count > 0)
                    {
                        for (int i = 0; i < extFolders.Count; i++)
                        {
                            var files = new DirectoryInfo(extFolders[i]).GetFiles("manifest.json", SearchOption.AllDirectories);
                            List<ChromeAppManifestFiles> appManifestFilesTempList = new List<ChromeAppManifestFiles>();
                            for (int j = 0; j < files.Count(); j++)
                            {
                                // ExtID is the name of the extension's ID folder, shared by all
                                // its version manifests.
                                appManifestFilesTempList.Add(new ChromeAppManifestFiles { ExtID = new DirectoryInfo(extFolders[i]).Name, ProfileName = chromeCurrentProfileName, FolderPath = files[j].FullName, CreatedDate = files[j].CreationTime });
                            }
                            // Most recent manifest file
                            if (files.Count() > 0)
                                retValueList.Add(appManifestFilesTempList.OrderByDescending(t => t.CreatedDate).First());
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any error discards the partial results and returns an empty list.
                    eventLog.WriteEntry("Could not get Chrome App Manifest Files list with error: " + e.Message, EventLogEntryType.Error, 1128);
                    retValueList = new List<ChromeAppManifestFiles>();
                }
            }
            else
            {
                // A missing Extensions folder is logged with 1127 and gives an empty list.
                eventLog.WriteEntry("Chrome '" + chromeExtensionsPath + "' path not found. Could not build Chrome App Manifest Files list.", EventLogEntryType.Error, 1127);
            }
            return retValueList;
        }

        /// <summary>
        /// Overload that returns apps rather than extensions.
        /// </summary>
        public static List<ChromeAppListInfo> GetChromeAppListInfo()
        {
            return GetChromeAppListInfo(false);
        }

        /// <summary>
        /// Builds display info from each newest manifest. isExt false returns only manifests with
        /// an "app" section, and isExt true only those without one. Both share the same name,
        /// description and icon resolution.
        /// </summary>
        public static List<ChromeAppListInfo> GetChromeAppListInfo(bool isExt)
        {
            List<ChromeAppListInfo> retList = new List<ChromeAppListInfo>();
            List<ChromeAppManifestFiles> appPaths = getChromeAppManifestFilesList();

            if (appPaths.Count > 0)
            {
                EventLog eventLog = new EventLog("Application");
                eventLog.Source = "Secure Lockdown";

                try
                {
                    for (int i = 0; i < appPaths.Count; i++)
                    {
                        ChromeAppListInfo appInfoTemp;
                        string lastFolderInPath = string.Empty;
                        bool defaultLocaleExist;
                        try
                        {
                            // Issue with not properly processing Google's Chrome 45 version
                            appInfoTemp = JsonConvert.DeserializeObject<ChromeAppListInfo>(File.ReadAllText(appPaths[i].FolderPath).Replace("\"128\":", "\"_128\":"));
                            lastFolderInPath = Path.GetDirectoryName(appPaths[i].FolderPath);
                            defaultLocaleExist = appInfoTemp.Default_locale != null;
                        }
                        catch (Exception e)
                        {
                            eventLog.WriteEntry("Manifest file doesn't physically exist yet. Chrome probably hasn't loaded the new extensions yet: " + e.Message, EventLogEntryType.Error, 1190);
                            // A failure to read or parse a manifest ends the whole loop with
                            // break, so later manifests are not processed either.
                            break;
                        }

                        string name = string.Empty;
                        string desc = string.Empty;

                        try
                        {
                            if (defaultLocaleExist)
                            {

                                // A localised name such as "__MSG_appName__" becomes the key
                                // "appname" once the markers are removed and the text lower-cased.
                                string appNameCleaned = appInfoTemp.Name.Replace("__MSG_", string.Empty).Replace("__", string.Empty).ToLower();
                                string appDescCleaned = appInfoTemp.Description.Replace("__MSG_", string.Empty).Replace("__", string.Empty).ToLower();
                                string fileContents;
                                JObject manifestContents;
                                try
                                {
                                    fileContents = System.IO.File.ReadAllText(lastFolderInPath + "\\_locales\\" + appInfoTemp.Default_locale + "\\messages.json");
                                    // The replacement equals the pattern, but with IgnoreCase
                                    // every case variant of the key in messages.json is rewritten
                                    // in lower case, so "appName" becomes "appname" and the
                                    // lower-case lookup below finds it. The key is used as a regex
                                    // pattern unchanged.
                                    fileContents = Regex.Replace(fileContents, appNameCleaned, appNameCleaned, RegexOptions.IgnoreCase);
                                    fileContents = Regex.Replace(fileContents, appDescCleaned, appDescCleaned, RegexOptions.IgnoreCase);
                                    manifestContents = JObject.Parse(fileContents);

                                }
                                catch
                                {
                                    // A missing or unparsable messages.json also breaks out of the
                                    // loop for all remaining manifests.
                                    break;
                                }

                                try
                                {
                                    // The parent of the message value is its JProperty, whose only
                                    // child is that value, so element 0 is the message string. On
                                    // failure the name falls back to the cleaned key with its
                                    // first letter upper-cased, and the description to the cleaned
                                    // key.
                                    IList<JToken> nameChildren = manifestContents[appNameCleaned]["message"].Parent.ToList();
                                    name = nameChildren[0].Value<string>();
                                }
                                catch
                                { name = General.UppercaseFirst(appNameCleaned); }

                                try
                                {
                                    IList<JToken> descChildren = manifestContents[appDescCleaned]["message"].Parent.ToList();
                                    desc = descChildren[0].Value<string>();
                                }
                                catch
                                { desc = appDescCleaned; }

                                // An empty localised name switches back to the manifest's raw Name
                                // and Description.
                                if (name == string.Empty)
                                    defaultLocaleExist = false;
                            }
                        }
                        catch (Exception e)
                        {
                            eventLog.WriteEntry("Problem reading manifest file: " + e.Message, EventLogEntryType.Error, 1191);
                        }

                        string iconPath = string.Empty;

                        try
                        {
                            // Icons._128 is a relative path with forward slashes, resolved against
                            // the manifest's folder. A missing file, a missing icons section or
                            // any other error leaves IconPath empty.
                            iconPath = Path.Combine(lastFolderInPath, appInfoTemp.Icons._128.Replace("/", @"\"));
                            if (!File.Exists(iconPath))
                                iconPath = string.Empty;
                        }
                        catch
                        {
                            iconPath = string.Empty;
                        }

                        try
                        {
                            if (!isExt)
                            {
                                // Skip Google Play Movies in Chrome
                                if (appInfoTemp.App != null)
                                {
                                    // continue moves on to the next manifest, skipping the
                                    // extension block below, which adds only manifests without an
                                    // app section.
                                    if(appPaths[i].ExtID == "nmmhkkegccagdldgiimedpiccmgmieda")
                                        continue;
                                    retList.Add(new ChromeAppListInfo
                                    {
                                        ExtID = appPaths[i].ExtID,
                                        Default_locale = appInfoTemp.Default_locale,
                                        Name = defaultLocaleExist ? name : appInfoTemp.Name,
                                        Description = defaultLocaleExist ? desc : appInfoTemp.Description,
                                        ProfileName = appPaths[i].ProfileName,
                                        Update_url = appInfoTemp.Update_url,
                                        IconPath = iconPath,
                                        Kiosk_enabled = appInfoTemp.Kiosk_enabled,
                                        Manifest_version = appInfoTemp.Manifest_version,
                                        Offline_enabled = appInfoTemp.Offline_enabled,
                                        Version = appInfoTemp.Version
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            eventLog.WriteEntry("Could not add app at location (" + lastFolderInPath + "): " + e.Message, EventLogEntryType.Error, 1195);
                        }

                        try
                        {
                            // For Extensions only
                            if (isExt)
                            {
                                if (appInfoTemp.App == null)
                                {
                                    retList.Add(new ChromeAppListInfo
                                    {
                                        ExtID = appPaths[i].ExtID,
                                        Default_locale = appInfoTemp.Default_locale,
                                        Name = defaultLocaleExist ? name : appInfoTemp.Name,
                                        Description = defaultLocaleExist ? desc : appInfoTemp.Description,
                                        ProfileName = appPaths[i].ProfileName,
                                        Update_url = appInfoTemp.Update_url,
                                        IconPath = iconPath,
                                        Kiosk_enabled = appInfoTemp.Kiosk_enabled,
                                        Manifest_version = appInfoTemp.Manifest_version,
                                        Offline_enabled = appInfoTemp.Offline_enabled,
                                        Version = appInfoTemp.Version
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            eventLog.WriteEntry("Could not add extension at location (" + lastFolderInPath + "): " + e.Message, EventLogEntryType.Error, 1196);
                        }
                    }
                }
                catch (Exception e)
                {
                    eventLog.WriteEntry("Could not add extension with error: " + e.Message, EventLogEntryType.Error, 1197);
                }
            }
            return retList;
        }

        /// <summary>
        /// Overload returning all four categories.
        /// </summary>
        public static List<PolEntry> GetChromeExtensionsListFromRegistry()
        {
            return GetChromeExtensionsListFromRegistry(true, true, true, true);
        }

        /// <summary>
        /// Parses the application's Extensions option list, values "1" to ExtCount, each in the
        /// form "name;id;url". Names &lt;BUILT-IN&gt;, &lt;INSTALLED&gt; and &lt;IGNORE&gt; are
        /// categories, any other name counts as custom, and each flag decides whether its category
        /// is returned.
        /// </summary>
        public static List<PolEntry> GetChromeExtensionsListFromRegistry(bool getBuiltIn, bool getInstalled, bool getIgnore, bool getCustom)
        {
            List<PolEntry> extEntryList = new List<PolEntry>();

            string extensionsKey = @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\Extensions";


            if (General.IsHKCURegkeyExist(extensionsKey))
            {
                int maxRetrieveCount = General.GetRegVal<int>(extensionsKey, @"ExtCount");
                int extensionCount = 0;
                if (maxRetrieveCount > 0)
                {
                    string extEntryVal = String.Empty;
                    string extName = string.Empty;
                    string extExtension = string.Empty;
                    string extUrl = string.Empty;
                    int indx1 = 0, indx2 = 0;

                    for (int i = 0; i < maxRetrieveCount; i++)
                    {
                        extEntryVal = General.GetRegVal<string>(extensionsKey, (i + 1).ToString());
                        if (extEntryVal != null)
                        {
                            indx1 = extEntryVal.IndexOf(";", 0);
                            indx2 = extEntryVal.IndexOf(";", indx1 + 1);
                            // A leading semicolon gives an empty name, which falls into the custom
                            // category.
                            extName = indx1 > 0 ? extEntryVal.Substring(0, indx1) : "";
                            extExtension = indx2 > 0 ? extEntryVal.Substring(indx1 + 1, indx2 - (indx1 + 1)) : "";
                            extUrl = indx2 > 0 ? extEntryVal.Substring(extEntryVal.IndexOf(";", indx2) + 1) : "";

                            if (extExtension != "")
                            {
                                if (extName == "<BUILT-IN>" & getBuiltIn)
                                {
                                    extEntryList.Add(new PolEntry { Name = extName, Extension = extExtension, URL = extUrl });
                                }

                                if (extName == "<INSTALLED>" & getInstalled)
                                {
                                    extEntryList.Add(new PolEntry { Name = extName, Extension = extExtension, URL = extUrl });
                                }

                                if (extName == "<IGNORE>" & getIgnore)
                                {
                                    extEntryList.Add(new PolEntry { Name = extName, Extension = extExtension, URL = extUrl });
                                }

                                // & evaluates both operands, but on bools it gives the same result
                                // as &&.
                                if ((extName != "<BUILT-IN>" && extName != "<INSTALLED>" && extName != "<IGNORE>") & getCustom)
                                {
                                    extEntryList.Add(new PolEntry { Name = extName, Extension = extExtension, URL = extUrl });
                                }

                                extensionCount++;
                            }
                        }
                    }
                }
            }

            return extEntryList;
        }

        public static bool ValidateAppID(string value)
        {
            /* extension/app id in a chrome policy key must be 32 characters, contain only letters */
            if (value.Length != 32)
                return false;
            // Length is read first, so null throws NullReferenceException. For example, 32 letters
            // pass, while 31 letters or any digit fail.
            if (!Regex.IsMatch(value, "^[a-zA-Z]+$"))
                return false;
            return true;
        }

        public static string GetChromeInfo()
        {
            return GetChromeInfo("version");
        }

        /// <summary>
        /// Looks up chrome.exe in the App Paths default value under HKLM, using Wow6432Node when
        /// General.Is64Bit() is true. Returns "not installed" when no path is registered or the
        /// file is missing. Otherwise it returns the path for "exepath", the file version for
        /// "version" (either in any letter case), and "invalid parameter" for anything else.
        /// </summary>
        public static string GetChromeInfo(string infoType)
        {
            object exepath;
            if (General.Is64Bit())
                exepath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\chrome.exe", "", null);
            else
                exepath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\chrome.exe", "", null);

            if (exepath == null)
                return "not installed";
            else
            {
                if (System.IO.File.Exists(exepath.ToString()))
                {
                    if (infoType.ToLower() == "exepath")
                        return exepath.ToString();
                    if (infoType.ToLower() == "version")
                        return System.Diagnostics.FileVersionInfo.GetVersionInfo(exepath.ToString()).FileVersion;
                }
                else
                    return "not installed";
            }
            return "invalid parameter";
        }

        /// <summary>
        /// Asks the user's Chrome to close and waits 500 ms. Only if chrome.exe is still running
        /// does it kill it, wait 200 ms, and run CleanChromePreferences to repair the crash markers
        /// and lockfile a forced end can leave.
        /// </summary>
        public static void CloseChromeGracefully()
        {
            General.CloseUserUIProcess("chrome.exe");
            Thread.Sleep(500);

            if (General.isProcessRunning("chrome.exe", true))
            {
                General.KillCurrentUserProcess("chrome");
                Thread.Sleep(200);
                CleanChromePreferences();
            }
        }

        /// <summary>
        /// Fixed list of ten entries, named "1" to "10", all sharing one update URL. A new list is
        /// built on each call, so callers may change it.
        /// </summary>
        public static List<PolEntry> GetAppsDefaultList()
        {
            List<PolEntry> defaultAppsFromGooglePlay = new List<PolEntry>();
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "1", Extension = "nloplhgjobaomjdppnbcdjfgbefifbdo", URL = "https://clients2.google.com/service/update2/crx" });  //Skype for Chrome
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "2", Extension = "dicbmffoeojggnfnnnibkndfhjckgebn", URL = "https://clients2.google.com/service/update2/crx" });  //Drive Preview
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "3", Extension = "cgpppfbmlkiajbldalahojmaibgicope", URL = "https://clients2.google.com/service/update2/crx" });  //Youtube
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "4", Extension = "dpmakngbhbmdlihlhoipbafeninmgonj", URL = "https://clients2.google.com/service/update2/crx" });  //Google Play Books
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "5", Extension = "dhlagiopomidlaidbbfinboojeedbbng", URL = "https://clients2.google.com/service/update2/crx" });  //Google Play Music
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "6", Extension = "ilcmohdkjfcfekfmpdppgoaaemgdmhaa", URL = "https://clients2.google.com/service/update2/crx" });  //Google Translator
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "7", Extension = "jhakaggbplnmbjcchakoncckailahjhj", URL = "https://clients2.google.com/service/update2/crx" });  //Google Sheets
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "8", Extension = "obgbgecgadcagmhnanalmklenjajimld", URL = "https://clients2.google.com/service/update2/crx" });  //Google Slides
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "9", Extension = "gmdgbdlpbnhiogedlhmdiceocbgcbpgi", URL = "https://clients2.google.com/service/update2/crx" });  //Google Word
            defaultAppsFromGooglePlay.Add(new PolEntry { Name = "10", Extension = "efdahhfldoeikfglgolhibmdidbnpneo", URL = "https://clients2.google.com/service/update2/crx" }); //Embed Code Generator

            return defaultAppsFromGooglePlay;


        }

        //
        //Classes used for JSON
        //

        private class AppListRoot
        {
            /// <summary>
            /// Json.NET binds these properties to the "app_list" and "profile" sections of Local
            /// State. Its name matching ignores case, so only the spelling has to agree.
            /// </summary>
            public AppList app_list { get; set; }
            public Profile profile { get; set; }
        }

        private class Profile
        {
            /// <summary>
            /// last_used and last_active_profiles are the two profile-name sources read by
            /// GetCurrentChromeProfileName.
            /// </summary>
            public string last_used { get; set; }

            public IList<string> last_active_profiles { get; set; }
        }

        public class AppList
        {
            public string profile { get; set; }
        }

        /// <summary>
        /// Per-extension result of getChromeAppManifestFilesList. CreatedDate is the manifest's
        /// creation time, used to pick the newest version.
        /// </summary>
        private class ChromeAppManifestFiles
        {
            public string ExtID { get; set; }
            public string FolderPath { get; set; }
            public string ProfileName { get; set; }
            public DateTime CreatedDate { get; set; }
        }

        public class ChromeAppTitle
        {
            public AppDesc appDesc { get; set; }

            public AppName appName { get; set; }
        }
        public class AppDesc
        {
            public string description { get; set; }

            public string message { get; set; }
        }

        public class AppName
        {
            public string description { get; set; }

            public string message { get; set; }
        }

        public class Icons
        {
            /// <summary>
            /// Receives the manifest's "128" icon key after GetChromeAppListInfo renames it in the
            /// text.
            /// </summary>
            public string _128 { get; set; }
        }

        /// <summary>
        /// Whether a manifest has this "app" section is what GetChromeAppListInfo uses to tell apps
        /// from extensions.
        /// </summary>
        public class App
        {
            public Background background { get; set; }
        }

        public class Background
        {
            // List is required for the DeserializeObject function so that it converts the {"aray":[{"key":"value"}]} data
            public IList<string> scripts { get; set; }
        }

        /// <summary>
        /// Serves as both manifest model and display item. Json.NET fills the manifest fields by
        /// name without regard to case, for example Default_locale from "default_locale" and
        /// Update_url from "update_url". GetChromeAppListInfo adds ExtID, ProfileName and IconPath.
        /// Only Saved_app raises PropertyChanged, so changes to other properties are not announced
        /// to bound views.
        /// </summary>
        public class ChromeAppListInfo : INotifyPropertyChanged
        {
            private bool _savedApp;
            public bool Saved_app
            {
                get { return _savedApp; }
                set
                {
                    _savedApp = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Saved_app"));
                }
            }

            public App App { get; set; }
            public string ExtID { get; set; }
            public string Description { get; set; }
            public string ProfileName { get; set; }
            public Icons Icons { get; set; }
            public string IconPath { get; set; }
            public string Default_locale { get; set; }
            public bool Kiosk_enabled { get; set; }
            public int Manifest_version { get; set; }
            public string Minimum_chrome_version { get; set; }
            public string Name { get; set; }
            public bool Offline_enabled { get; set; }
            public string Update_url { get; set; }
            public string Version { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // The null check skips raising when nothing is subscribed.
                if (PropertyChanged != null)
                    PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// One extension or policy list item. Name is a value name or category, Extension the ID
        /// and URL the update URL; they are joined as "id;url" when written to a force-install
        /// list.
        /// </summary>
        public class PolEntry
        {
            public string Name { get; set; }
            public string Extension { get; set; }
            public string URL { get; set; }
        }

        public class ChromePreferencesRoot
        {
            /// <summary>
            /// Typed model of the homepage and session fields of a Preferences file.
            /// </summary>
            public bool homepage_is_newtabpage { get; set; }
            public string homepage { get; set; }

            public Session session { get; set; }
        }

        public class Session
        {
            public string restore_on_startup { get; set; }

            // List is required for the DeserializeObject function so that it converts the {"aray":[{"key":"value"}]} data
            public IList<string> startup_urls { get; set; }
        }

        /// <summary>
        /// Updates the current profile's Preferences JSON in place. It sets the homepage when
        /// MainHomepageURL is non-empty. When EnableHomepageURLs is 1 and the HomepageURLs list has
        /// entries, it also sets session startup_urls. The file is rewritten whenever it exists,
        /// even if nothing changed.
        /// </summary>
        public void SetChromePreferences()
        {
            string chromeHomepageString = getChromeMainHomepageURL();
            bool chromeHomepageStatus = isStartupHomepagesEnabled();
            IList<string> allHompageEntries = GetChromeURLsList(_AppName, @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\HomepageURLs");

            string chromePreferenceFilePath = Path.Combine(Path.Combine(_chromeUserDataPath, GetCurrentChromeProfileName(_chromeUserDataPath)), "Preferences");

            if (File.Exists(chromePreferenceFilePath))
            {
                // dynamic access over the parsed JObject keeps all other Preferences content
                // through the read and write round trip.
                dynamic preferences = JsonConvert.DeserializeObject(File.ReadAllText(chromePreferenceFilePath));

                if (chromeHomepageString != string.Empty)
                {
                    preferences["homepage_is_newtabpage"] = false;
                    preferences["homepage"] = chromeHomepageString;
                }

                if (chromeHomepageStatus)
                {
                    if (allHompageEntries != null && allHompageEntries.Count > 0)
                    {
                        // The string array is passed as object items, so each URL becomes one JSON
                        // string element.
                        JArray startupUrls = new JArray(allHompageEntries.ToArray());

                        if (preferences["session"] == null)
                        {
                            // A missing session section is created with restore_on_startup 4 and
                            // the URL list. An existing section keeps its own restore_on_startup
                            // value.
                            preferences["session"] = new JObject(new JProperty("restore_on_startup", 4), new JProperty("startup_urls", new JArray(startupUrls)));
                        }
                        else if (preferences["session"]["startup_urls"] == null)
                        {
                            // A session section without startup_urls gets the start pages as its
                            // list.
                            preferences["session"]["startup_urls"] = startupUrls;
                        }
                        else
                        {
                            // Replace swaps the whole startup_urls array instead of appending.
                            preferences["session"]["startup_urls"].Merge(startupUrls, new JsonMergeSettings
                            {
                                MergeArrayHandling = MergeArrayHandling.Replace
                            });
                        }
                    }
                }
                // SerializeObject without formatting writes compact JSON, the form that the text
                // matches in cleanChromePreferenceFile rely on.
                var text = JsonConvert.SerializeObject(preferences);
                File.WriteAllText(chromePreferenceFilePath, text);
            }
        }

        /// <summary>
        /// Empties the current profile folder but keeps the folder itself. Files go first, then
        /// each subfolder recursively. A missing folder or a locked file throws to the caller.
        /// </summary>
        public static void DeleteCurrentChromeProfileFolderContents()
        {
            string chromeCurrentProfilePath = Path.Combine(_chromeUserDataPath, GetCurrentChromeProfileName(_chromeUserDataPath));

            var profileDir = new DirectoryInfo(chromeCurrentProfilePath);

            try
            {
                foreach (FileInfo file in profileDir.GetFiles()) file.Delete();
                foreach (DirectoryInfo subDirectory in profileDir.GetDirectories()) subDirectory.Delete(true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Size of the current profile without its Cache folder, or -1 when the profile folder does
        /// not exist.
        /// </summary>
        public static long GetChromeCurrentProlileFolderSize()
        {
            string chromeCurrentProfilePath = Path.Combine(_chromeUserDataPath, GetCurrentChromeProfileName(_chromeUserDataPath));
            if (Directory.Exists(chromeCurrentProfilePath))
            {
                var d = new DirectoryInfo(chromeCurrentProfilePath);
                var dCache = new DirectoryInfo(Path.Combine(chromeCurrentProfilePath, "Cache"));
                // Sizes are in decimal megabytes, truncated per total. Example: 12,500,000 bytes
                // total and 2,100,000 in Cache gives 12 - 2 = 10. A missing Cache folder counts 0.
                long dSize = d.EnumerateFiles("*", SearchOption.AllDirectories)
                         .Sum(fi => fi.Length) / 1000000;

                long dCacheSize = !dCache.Exists ? 0 : dCache.EnumerateFiles("*", SearchOption.AllDirectories)
                         .Sum(fi => fi.Length) / 1000000;

                // Both totals are truncated separately before subtracting, so the result can
                // differ by one from truncating the exact difference.
                return dSize - dCacheSize;
            }
            else
                return -1;
        }

        public static string UncompressChromeProfileFolder()
        {
            // Default archive is ChromeProfileFolder.zip beside the executing assembly, the same
            // path CompressChromeCurrentProlileFolder writes by default.
            string zipPathTemp = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ChromeProfileFolder.zip");
            return UncompressChromeProfileFolder(zipPathTemp);
        }

        /// <summary>
        /// Extracts sourcePath into the current profile folder and returns a status text instead of
        /// throwing. Only the archive's folder is checked first. A missing archive, or an entry
        /// whose file already exists in the profile, makes ExtractToDirectory throw, and the
        /// message comes back as "Uncompress Failed: ...".
        /// </summary>
        public static string UncompressChromeProfileFolder(string sourcePath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(sourcePath)))
                return "Uncompress Failed: Source file not found: " + Path.GetDirectoryName(sourcePath);

            string chromeCurrentProfilePath = Path.Combine(_chromeUserDataPath, GetCurrentChromeProfileName(_chromeUserDataPath));

            if (Directory.Exists(chromeCurrentProfilePath))
            {
                try
                {
                    ZipFile.ExtractToDirectory(sourcePath, chromeCurrentProfilePath);
                }
                catch (Exception e)
                {
                    return "Uncompress Failed: " + e.Message;
                }
            }
            else
                return "Uncompress Failed: Chrome profile folder not found: " + chromeCurrentProfilePath;

            return "Uncompress Succeeded";
        }

        public static string CompressChromeCurrentProlileFolder()
        {
            string zipPathTemp = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ChromeProfileFolder.zip");
            return CompressChromeCurrentProlileFolder(zipPathTemp);
        }

        /// <summary>
        /// Zips the current profile into destinationPath and returns a status text. Files whose
        /// path contains \Cache\ are left out, and entry names are relative to the profile folder.
        /// </summary>
        public static string CompressChromeCurrentProlileFolder(string destinationPath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                return "Compress Failed: Destination folder not found: " + destinationPath;

            string chromeCurrentProfilePath = Path.Combine(_chromeUserDataPath, GetCurrentChromeProfileName(_chromeUserDataPath));

            if (Directory.Exists(chromeCurrentProfilePath))
            {
                try
                {
                    // includeBaseDirectory false keeps the profile folder's own name out of the
                    // entry names, so extraction into a profile folder recreates its contents
                    // directly.
                    ZipHelper.CreateFromDirectory(chromeCurrentProfilePath, destinationPath, CompressionLevel.Optimal, false, Encoding.UTF8, fileName => !fileName.Contains(@"\Cache\"));
                }
                catch (Exception e)
                {
                    return "Compress Failed: " + e.Message;
                }
            }
            else
                return "Compress Failed: Chrome profile folder not found: " + chromeCurrentProfilePath;

            return "Compress Succeeded";

        }

        public static class ZipHelper
        {
            /// <summary>
            /// Like ZipFile.CreateFromDirectory, but with a per-file filter: only paths for which
            /// filter returns true are added.
            /// </summary>
            public static void CreateFromDirectory(
                string sourceDirectoryName,
                string destinationArchiveFileName,
                CompressionLevel compressionLevel,
                bool includeBaseDirectory,
                Encoding entryNameEncoding,
                Predicate<string> filter)
            {
                // A null or empty path throws ArgumentNullException before any file is touched.
                if (string.IsNullOrEmpty(sourceDirectoryName)) throw new ArgumentNullException("sourceDirectoryName");
                if (string.IsNullOrEmpty(destinationArchiveFileName)) throw new ArgumentNullException("destinationArchiveFileName");

                // Entry names are computed for every file before filtering, so files[i] and
                // entryNames[i] stay aligned by index.
                string[] files = Directory.GetFiles(sourceDirectoryName, "*", SearchOption.AllDirectories);
                string[] entryNames = GetEntryNames(files, sourceDirectoryName, includeBaseDirectory);

                // FileMode.Create replaces an existing archive. The using blocks close the archive
                // and stream even when adding a file throws.
                using (FileStream zipFileStream = new FileStream(destinationArchiveFileName, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                {
                    for (int i = 0; i < files.Length; ++i)
                    {
                        if (filter(files[i]))
                        {
                            archive.CreateEntryFromFile(files[i], entryNames[i], compressionLevel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns full file paths into archive entry names by cutting off the source folder and its
        /// separator. Source C:\p and file C:\p\a\b.txt give length 4, raised to 5 for the
        /// separator, so the entry is a\b.txt. With includeBaseName the cut is at C:\ (length 3,
        /// already ending in a separator), giving p\a\b.txt.
        /// </summary>
        private static string[] GetEntryNames(string[] names, string sourceFolder, bool includeBaseName)
        {
            // A null or empty input returns an empty array rather than throwing.
            if (names == null || names.Length == 0) return new string[0];

            if (includeBaseName) sourceFolder = Path.GetDirectoryName(sourceFolder);

            int length = string.IsNullOrEmpty(sourceFolder) ? 0 : sourceFolder.Length;

            // The length is raised by one only when the folder does not already end in a
            // separator, so C:\p and C:\p\ both give the same entry names.
            if (length > 0 && sourceFolder[length - 1] != Path.DirectorySeparatorChar && sourceFolder[length - 1] != Path.AltDirectorySeparatorChar) length++;

            var result = new string[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                result[i] = names[i].Substring(length);
            }

            return result;
        }


        //
        // End Classes to handle JSON
        //
        public ChromeFuncs()
        {
            // Both policy file paths and the kiosk or menus flag are read once here. The instance
            // methods use these fields instead of looking them up again.
            _lgpPath = General.GetLGPFilesPath();
            _lgpLMPath = General.GetLGPFilesPath("lgpLMPath");
            _isNoChromeMenus = IsChromeKioskMode() || IsNoChromeMenus() ? true : false;
            // Each instance gets its own Application log handle. Its Source is set at each write
            // site.
            eventLog = new System.Diagnostics.EventLog("Application");
        }
    }
}
