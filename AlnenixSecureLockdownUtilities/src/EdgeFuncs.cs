/*
 * Turns the lockdown options stored under the per-edition options key in HKEY_CURRENT_USER into
 * Edge policy values and removes them again. SetEdgeLockdown writes the values into the policy
 * file at _lgpPath, and SetEdgeLockdownOnWinHome writes them directly under
 * HKCU\Software\Policies. Both apply a fixed baseline, then add values for each option flag that
 * is set, then fill the URL lists. A list helper writes either an allow list or a fixed block list
 * and returns a count. setBlockedEdgeURLs uses that count as the starting number for the extension
 * and internal pages it appends. Static helpers report the Edge install path or version, read
 * stored URL and extension lists, and close running Edge processes.
 */
using Alnenix.LGP;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Alnenix.SecureLockdown.Utilities
{
    public class EdgeFuncs
    {
        /// <summary>
        /// Policy file path used by every policy-file method. SetEdgeLockdown returns at once when
        /// it is empty, so the private helpers it calls can assume a usable path.
        /// </summary>
        private string _lgpPath = General.GetLGPFilesPath();
        private string _lgpLMPath = General.GetLGPFilesPath("lgpLMPath");
        /// <summary>
        /// Handle on the Application event log. Source is assigned just before each WriteEntry,
        /// because EventLog.WriteEntry throws when no source is set.
        /// </summary>
        private EventLog eventLog = new EventLog("Application");

        /// <summary>
        /// Edition name that builds every options path, "Software\Alnenix\" + edition. It is
        /// static, so it is read once per process and shared by the static and instance members.
        /// </summary>
        static string _AppName = SecureLockdownUtils.GetEdition();

        /// <summary>
        /// Shorthand for GetEdgeInfo("version"). It returns the file version of the registered
        /// executable or one of the status strings.
        /// </summary>
        public static string GetEdgeInfo()
        {
            return GetEdgeInfo("version");
        }

        /// <summary>
        /// Reads the default value of the msedge.exe App Paths key in HKLM and returns one of three
        /// things. It returns that path for "exepath" and the file's version for "version", in any
        /// letter case. It returns "not installed" when the value or the file is missing, and
        /// "invalid parameter" otherwise. A null infoType throws on ToLower.
        /// </summary>
        public static string GetEdgeInfo(string infoType)
        {
            object _regValue;
            // On a 64-bit system the App Paths entry is read from the Wow6432Node view; otherwise
            // it is read from the normal SOFTWARE path.
            if (General.Is64Bit())
                _regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\msedge.exe", "", null);
            else
                _regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\msedge.exe", "", null);

            // With a null default, Registry.GetValue yields null both when the key is absent and
            // when it has no default value. Both cases count as not installed.
            if (_regValue == null)
                return "not installed";

            // The file check comes before infoType is examined. An unknown infoType therefore
            // returns "not installed" when the file is missing and "invalid parameter" only when
            // the file exists.
            if (System.IO.File.Exists(_regValue.ToString()))
            {
                if (infoType.ToLower() == "exepath")
                    return _regValue.ToString();
                else if (infoType.ToLower() == "version")
                    return System.Diagnostics.FileVersionInfo.GetVersionInfo(_regValue.ToString()).FileVersion;
            }
            else
            {
                return "not installed";
            }

            return "invalid parameter";
        }

        /// <summary>
        /// Reads the list for the current edition. Only regPath varies between callers.
        /// </summary>
        public static List<string> GetEdgeURLsList(string regPath)
        {
            return GetEdgeURLsList(_AppName, regPath);
        }

        /// <summary>
        /// Reads an HKCU key holding a "URLCount" value and numbered values "1" to URLCount. It
        /// returns them in order, skipping null or empty ones. For example, URLCount 3 with "2"
        /// empty gives the values of "1" and "3". The appName argument is not used by the body.
        /// </summary>
        public static List<string> GetEdgeURLsList(string appName, string regPath)
        {
            List<string> urlsList = null;
            string _URLValue = "";
            int _URLCount;
            int j = 0;

            // The list is created only when the key exists and URLCount is positive. Otherwise the
            // method returns null rather than an empty list, so callers must check for null.
            if (General.IsHKCURegkeyExist(regPath))
            {
                _URLCount = General.GetRegVal<int>(regPath, "URLCount");
                if (_URLCount > 0)
                {
                    urlsList = new List<string>();
                    for (int i = 0; i < _URLCount; i++)
                    {
                        // Value names are 1-based decimal strings, matching the names the policy
                        // writers below use.
                        _URLValue = General.GetRegVal<string>(regPath, (i + 1).ToString());
                        if (_URLValue != null)
                        {
                            if (_URLValue != "")
                            {
                                urlsList.Add(_URLValue);
                                j++;
                            }
                        }
                    }
                }
            }

            return urlsList;
        }

        /// <summary>
        /// Lockdown counts as enabled only when the SelectedBrowser value under the edition key
        /// equals 2. Any other value, or whatever GetRegVal yields for a missing value, returns
        /// false.
        /// </summary>
        public static bool IsEdgeLockdownEnabled()
        {
            if (General.GetRegVal<int>("Software\\Alnenix\\" + _AppName, "SelectedBrowser") == 2)
                return true;

            return false;
        }

        /// <summary>
        /// Registry-only form of SetEdgeLockdown. It writes the same policy values straight into
        /// HKCU policy keys instead of a policy file. Only the exact string "enable" applies the
        /// policies; any other value, null included, deletes the policy subtrees.
        /// </summary>
        public void SetEdgeLockdownOnWinHome(string state)
        {
            if (state == "enable")
            {
                string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts";

                // The check runs before any policy key is created, so a missing options key leaves
                // the registry untouched. It only logs event 1190.
                if (!General.IsHKCURegkeyExist(_slKey))
                {
                    eventLog.Source = "Secure Lockdown";
                    eventLog.WriteEntry("Could not find 'EdgeLockdownOpts' registry key. Path: " + _slKey, EventLogEntryType.Error, 1190);
                    return;
                }

                // CreateSubKey opens the key for writing, creating it and any missing parents.
                // Repeated calls therefore overwrite values in place rather than failing.
                RegistryKey cuPoliciesMainKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Policies\\Microsoft\\Edge");
                RegistryKey cuMicrosoftEdgeMainKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Policies\\Microsoft\\MicrosoftEdge\\Main");
                RegistryKey cuPrivacyPolKey = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\MicrosoftEdge\\Privacy");
                RegistryKey cuSearchScopesKey = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\MicrosoftEdge\\SearchScopes");

                // This baseline is written every time, whatever the options say. Only the values
                // further down depend on option flags.
                cuPoliciesMainKey.SetValue("DeveloperToolsAvailability", 2, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("DisableScreenshots", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("BackgroundModeEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("BrowserGuestModeEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("BrowserAddProfileEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("BlockExternalExtensions", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("WebCaptureEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("EdgeCollectionsEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("UserFeedbackAllowed", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("ConfigureShare", 1, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("FamilySafetySettingsEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("MathSolverEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("EnableMediaRouter", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("PinningWizardAllowed", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("TaskManagerEndProcessEnabled", 0, RegistryValueKind.DWord);
                cuPoliciesMainKey.SetValue("SmartScreenEnabled", 1, RegistryValueKind.DWord);

                // InPrivateModeAvailability is set to 2 only when InPrivateMode is on and
                // KioskPublicMode is off. If NoInPrivateMode is also set, the next block
                // overwrites it with 1. ForceEphemeralProfiles stays at 1 in that case.
                if (General.GetRegVal<bool>(_slKey, "InPrivateMode") && !General.GetRegVal<bool>(_slKey, "KioskPublicMode"))
                {
                    cuPoliciesMainKey.SetValue("InPrivateModeAvailability", 2, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("ForceEphemeralProfiles", 1, RegistryValueKind.DWord);
                }

                if (General.GetRegVal<bool>(_slKey, "NoInPrivateMode"))
                {
                    cuPoliciesMainKey.SetValue("InPrivateModeAvailability", 1, RegistryValueKind.DWord);
                    cuMicrosoftEdgeMainKey.SetValue("AllowInPrivate", 0, RegistryValueKind.DWord);
                }

                if (General.GetRegVal<bool>(_slKey, "NoAutoFill"))
                    cuMicrosoftEdgeMainKey.SetValue("Use FormSuggest", 0, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "NoHistory"))
                    cuMicrosoftEdgeMainKey.SetValue("AllowSavingHistory", 0, RegistryValueKind.DWord);

                // ResetEdge writes to two keys. It writes the history value under the
                // MicrosoftEdge Privacy key and the data and download values under the Edge key.
                if (General.GetRegVal<bool>(_slKey, "ResetEdge"))
                {
                    cuPrivacyPolKey.SetValue("ClearBrowsingHistoryOnExit", 1, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("ClearBrowsingDataOnExit", 1, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("KioskDeleteDownloadsOnExit", 1, RegistryValueKind.DWord);
                }

                if (General.GetRegVal<bool>(_slKey, "NoOpenDialog"))
                    cuPoliciesMainKey.SetValue("AllowFileSelectionDialogs", 0, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "NoPrinting"))
                    cuPoliciesMainKey.SetValue("PrintingEnabled", 0, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "NoDownloads"))
                    cuPoliciesMainKey.SetValue("DownloadRestrictions", 3, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "SafeBrowsing"))
                {
                    cuPoliciesMainKey.SetValue("ForceBingSafeSearch", 2, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("ForceGoogleSafeSearch", 1, RegistryValueKind.DWord);
                }

                if (General.GetRegVal<bool>(_slKey, "NoSavePasswords"))
                    cuPoliciesMainKey.SetValue("PasswordManagerEnabled", 0, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "NoEdgeLogin"))
                    cuPoliciesMainKey.SetValue("BrowserSignin", 0, RegistryValueKind.DWord);

                if (General.GetRegVal<bool>(_slKey, "NoAddressBarSearch"))
                {
                    cuSearchScopesKey.SetValue("ShowSearchSuggestionsGlobal", 0, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("AddressBarMicrosoftSearchInBingProviderEnabled", 0, RegistryValueKind.DWord);
                    cuPoliciesMainKey.SetValue("SearchSuggestEnabled", 0, RegistryValueKind.DWord);
                }

                // Address bar editing is turned off only when both KioskPublicMode and
                // NoEditAddressBar are set.
                if (General.GetRegVal<bool>(_slKey, "KioskPublicMode") && General.GetRegVal<bool>(_slKey, "NoEditAddressBar"))
                    cuPoliciesMainKey.SetValue("KioskAddressBarEditingEnabled", 0, RegistryValueKind.DWord);

                // These four options are applied only when KioskMode is off. With KioskMode on,
                // the stored flags are ignored and no value is written.
                if (!General.GetRegVal<bool>(_slKey, "KioskMode"))
                {
                    if (General.GetRegVal<bool>(_slKey, "NoFullscreen"))
                        cuPoliciesMainKey.SetValue("FullscreenAllowed", 0, RegistryValueKind.DWord);

                    if (General.GetRegVal<bool>(_slKey, "NoFavoritesBar"))
                        cuPoliciesMainKey.SetValue("FavoritesBarEnabled", 0, RegistryValueKind.DWord);

                    if (General.GetRegVal<bool>(_slKey, "NoEditFavorites"))
                        cuPoliciesMainKey.SetValue("EditFavoritesEnabled", 0, RegistryValueKind.DWord);

                    if (General.GetRegVal<bool>(_slKey, "NoHomeButton"))
                        cuPoliciesMainKey.SetValue("ShowHomeButton", 0, RegistryValueKind.DWord);
                }

                // The list helper returns how many numbered values it wrote, and
                // setBlockedEdgeURLs numbers its entries from that count plus one. For example, 3
                // allowed sites give allow list values "1" to "3", and the extra pages start at
                // "4". A return of 0 makes the extras start at "1".
                if (General.GetRegVal<bool>(_slKey, "EnableAllowedSites"))
                    setBlockedEdgeURLs(setEdgeAllowedURLsOnWinHome(), "whitelist", true, true);
                else
                    setBlockedEdgeURLs(setAlwaysBlockedEdgeURLsOnWinHome(true), "blocklist", true, true);

                // The keys are closed only after the list helpers run. Those helpers open their
                // own keys under the same Edge subtree.
                cuPoliciesMainKey.Close();
                cuMicrosoftEdgeMainKey.Close();
                cuPrivacyPolKey.Close();
                cuSearchScopesKey.Close();
            }
            else
            {
                // Passing false means a missing subtree is not an error, so disabling twice is
                // harmless. Deleting the Edge subtree also removes its URLBlocklist and
                // URLAllowlist subkeys written above.
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Policies\\Microsoft\\Edge", false);
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Policies\\Microsoft\\MicrosoftEdge\\Main", false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Policies\\Microsoft\\MicrosoftEdge\\Privacy", false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Policies\\Microsoft\\MicrosoftEdge\\SearchScopes", false);
            }
        }

        /// <summary>
        /// Blocks every scheme through block list values "1" to "5", then copies the stored allowed
        /// URLs into the allow list with wildcards removed. It returns the number of allowed URLs,
        /// or 0 when the options key is missing, URLCount is 0, or any step in the try block
        /// throws.
        /// </summary>
        private int setEdgeAllowedURLsOnWinHome()
        {
            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts\\AllowedURLs";

            if (!General.IsHKCURegkeyExist(_slKey))
                return 0;

            RegistryKey _slCUKey = Registry.CurrentUser.OpenSubKey(_slKey);

            // URLCount defaults to 0 when absent. The cast sits outside the try, so a URLCount
            // that is not a DWORD throws to the caller instead of returning 0.
            int _allowedURLsCount = (int)_slCUKey.GetValue("URLCount", 0);
            if (_allowedURLsCount == 0)
            {
                // The key is closed by hand here because this return comes before the try whose
                // finally closes it on the later paths.
                _slCUKey.Close();
                return 0;
            }

            try
            {
                RegistryKey _blockListKeyRootKey = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\Edge\\URLBlocklist");
                // These five values block http, https, ftp, edge and file URLs outright. Only the
                // allow list entries written below, and those appended later, open anything up.
                _blockListKeyRootKey.SetValue("1", "http://*", RegistryValueKind.String);
                _blockListKeyRootKey.SetValue("2", "https://*", RegistryValueKind.String);
                _blockListKeyRootKey.SetValue("3", "ftp://*", RegistryValueKind.String);
                _blockListKeyRootKey.SetValue("4", "edge://*", RegistryValueKind.String);
                _blockListKeyRootKey.SetValue("5", "file://*", RegistryValueKind.String);

                string _edgeURL = string.Empty;
                RegistryKey _eAllowListRootKey = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\Edge\\URLAllowlist");
                for (int i = 0; i < _allowedURLsCount; i++)
                {
                    // A missing numbered value makes GetValue return null, and ToString then
                    // throws. The catch turns that into 0, but the block list values already
                    // written stay in place.
                    _edgeURL = _slCUKey.GetValue((i + 1).ToString()).ToString();
                    _edgeURL = _edgeURL.Replace("*.", string.Empty);
                    _edgeURL = _edgeURL.Replace("*", string.Empty);

                    _eAllowListRootKey.SetValue((i + 1).ToString(), _edgeURL, RegistryValueKind.String);
                }

                _blockListKeyRootKey.Close();
                _eAllowListRootKey.Close();
            }
            catch
            {
                // A return of 0 makes setBlockedEdgeURLs number its entries from "1", so they land
                // on the same names as the block list values.
                return 0;
            }
            finally
            {
                // Runs on every exit from the try, including the return in catch, so the options
                // key is always closed after it was opened.
                _slCUKey.Close();
            }

            return _allowedURLsCount;
        }

        /// <summary>
        /// Policy-file form of the lockdown. "enable" writes the baseline and option-driven values
        /// to the file at _lgpPath, then fills the URL lists. "disable" removes every entry from
        /// that file. Any other state string does nothing beyond the two checks below.
        /// </summary>
        public void SetEdgeLockdown(string state)
        {
            // An empty path stops both enabling and disabling. The helpers called later
            // (setAlwaysBlockedEdgeURLs, DeleteGPEntries, setBlockedEdgeURLs) do no check of their
            // own and rely on this one.
            if (_lgpPath == string.Empty)
                return;

            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts";
            // Same guard as the registry form, but it logs event 1189. It applies to "disable"
            // too, so entries cannot be removed while the options key is missing.
            if (!General.IsHKCURegkeyExist(_slKey))
            {
                eventLog.Source = "Secure Lockdown";
                eventLog.WriteEntry("Could not find 'EdgeLockdownOpts' registry key. Path: " + _slKey, EventLogEntryType.Error, 1189);
                return;
            }

            string _PolKeyEdge = "SOFTWARE\\Policies\\Microsoft\\Edge";
            string _PolKeyF12 = "SOFTWARE\\Policies\\Microsoft\\MicrosoftEdge\\F12";
            string _PolKeyMain = "SOFTWARE\\Policies\\Microsoft\\MicrosoftEdge\\Main";
            string _PolKeyPrivacy = "Software\\Policies\\Microsoft\\MicrosoftEdge\\Privacy";
            string _PolKeySearchScopes = "Software\\Policies\\Microsoft\\MicrosoftEdge\\SearchScopes";
            string _PolKeyInternetSettings = "Software\\Policies\\Microsoft\\MicrosoftEdge\\Internet Settings";
            string _PolKeyExtensions = "Software\\Policies\\Microsoft\\MicrosoftEdge\\Extensions";

            PolFile polFile = new PolFile();

            if (state == "enable")
            {
                // Unlike the registry form, the file form also writes AllowDeveloperTools under
                // the F12 key.
                polFile.SetDWORDValue(_PolKeyF12, "AllowDeveloperTools", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "DeveloperToolsAvailability", 2);
                polFile.SetDWORDValue(_PolKeyEdge, "DisableScreenshots", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "BackgroundModeEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "BrowserGuestModeEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "BrowserAddProfileEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "BlockExternalExtensions", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "WebCaptureEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "EdgeCollectionsEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "UserFeedbackAllowed", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "ConfigureShare", 1);
                polFile.SetDWORDValue(_PolKeyEdge, "FamilySafetySettingsEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "MathSolverEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "EnableMediaRouter", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "PinningWizardAllowed", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "TaskManagerEndProcessEnabled", 0);
                polFile.SetDWORDValue(_PolKeyEdge, "SmartScreenEnabled", 1);

                // As in the registry form, NoInPrivateMode in the next block overwrites
                // InPrivateModeAvailability with 1 when both flags are set.
                if (General.GetRegVal<bool>(_slKey, "InPrivateMode") && !General.GetRegVal<bool>(_slKey, "KioskPublicMode"))
                {
                    polFile.SetDWORDValue(_PolKeyEdge, "InPrivateModeAvailability", 2);
                    polFile.SetDWORDValue(_PolKeyEdge, "ForceEphemeralProfiles", 1);
                }

                if (General.GetRegVal<bool>(_slKey, "NoInPrivateMode"))
                {
                    polFile.SetDWORDValue(_PolKeyEdge, "InPrivateModeAvailability", 1);
                    polFile.SetDWORDValue(_PolKeyMain, "AllowInPrivate", 0);
                }

                if (General.GetRegVal<bool>(_slKey, "NoAutoFill"))
                    polFile.SetDWORDValue(_PolKeyMain, "Use FormSuggest", 0);

                if (General.GetRegVal<bool>(_slKey, "NoHistory"))
                    polFile.SetDWORDValue(_PolKeyMain, "AllowSavingHistory", 0);

                if (General.GetRegVal<bool>(_slKey, "ResetEdge"))
                {
                    polFile.SetDWORDValue(_PolKeyPrivacy, "ClearBrowsingHistoryOnExit", 1);
                    polFile.SetDWORDValue(_PolKeyEdge, "ClearBrowsingDataOnExit", 1);
                    polFile.SetDWORDValue(_PolKeyEdge, "KioskDeleteDownloadsOnExit", 1);
                }

                // NoExtensions is honoured only in the file form; the registry form has no
                // counterpart for it.
                if (General.GetRegVal<bool>(_slKey, "NoExtensions"))
                    polFile.SetDWORDValue(_PolKeyExtensions, "ExtensionsEnabled", 0);

                if (General.GetRegVal<bool>(_slKey, "NoOpenDialog"))
                    polFile.SetDWORDValue(_PolKeyEdge, "AllowFileSelectionDialogs", 0);

                if (General.GetRegVal<bool>(_slKey, "NoPrinting"))
                    polFile.SetDWORDValue(_PolKeyEdge, "PrintingEnabled", 0);

                if (General.GetRegVal<bool>(_slKey, "NoDownloads"))
                    polFile.SetDWORDValue(_PolKeyEdge, "DownloadRestrictions", 3);

                if (General.GetRegVal<bool>(_slKey, "SafeBrowsing"))
                {
                    polFile.SetDWORDValue(_PolKeyEdge, "ForceBingSafeSearch", 2);
                    polFile.SetDWORDValue(_PolKeyEdge, "ForceGoogleSafeSearch", 1);
                }

                if (General.GetRegVal<bool>(_slKey, "NoSavePasswords"))
                    polFile.SetDWORDValue(_PolKeyEdge, "PasswordManagerEnabled", 0);

                if (General.GetRegVal<bool>(_slKey, "NoEdgeLogin"))
                    polFile.SetDWORDValue(_PolKeyEdge, "BrowserSignin", 0);

                if (General.GetRegVal<bool>(_slKey, "NoAddressBarSearch"))
                {
                    polFile.SetDWORDValue(_PolKeySearchScopes, "ShowSearchSuggestionsGlobal", 0);
                    polFile.SetDWORDValue(_PolKeyEdge, "AddressBarMicrosoftSearchInBingProviderEnabled", 0);
                    polFile.SetDWORDValue(_PolKeyEdge, "SearchSuggestEnabled", 0);
                }

                if (General.GetRegVal<bool>(_slKey, "KioskPublicMode") && General.GetRegVal<bool>(_slKey, "NoEditAddressBar"))
                    polFile.SetDWORDValue(_PolKeyEdge, "KioskAddressBarEditingEnabled", 0);

                if (!General.GetRegVal<bool>(_slKey, "KioskMode"))
                {
                    if (General.GetRegVal<bool>(_slKey, "NoFullscreen"))
                        polFile.SetDWORDValue(_PolKeyEdge, "FullscreenAllowed", 0);

                    if (General.GetRegVal<bool>(_slKey, "NoFavoritesBar"))
                        polFile.SetDWORDValue(_PolKeyEdge, "FavoritesBarEnabled", 0);

                    if (General.GetRegVal<bool>(_slKey, "NoEditFavorites"))
                        polFile.SetDWORDValue(_PolKeyEdge, "EditFavoritesEnabled", 0);

                    if (General.GetRegVal<bool>(_slKey, "NoHomeButton"))
                        polFile.SetDWORDValue(_PolKeyEdge, "ShowHomeButton", 0);
                }

                // The values are set on polFile first, and LoadFile and SaveFile are then called
                // with the same path. This runs before the list helpers, which each load and save
                // the file again afterwards.
                polFile.LoadFile(_lgpPath);
                polFile.SaveFile(_lgpPath);

                // setEdgeAllowedURLs returns the allowed count, and setAlwaysBlockedEdgeURLs
                // returns the file's entry count. Either result becomes the starting number for
                // the entries that setBlockedEdgeURLs adds.
                if (General.GetRegVal<bool>(_slKey, "EnableAllowedSites"))
                    setBlockedEdgeURLs(setEdgeAllowedURLs(), "whitelist");
                else
                    setBlockedEdgeURLs(setAlwaysBlockedEdgeURLs(), "blocklist");
            }

            // A separate if rather than an else, so any state other than "enable" or "disable"
            // writes nothing.
            if (state == "disable")
            {
                DeleteGPEntries();
            }
        }

        /// <summary>
        /// File counterpart of setEdgeAllowedURLsOnWinHome. It writes block list values "1" to "5"
        /// and the wildcard-stripped allow list through a PolFile, then returns the allowed count.
        /// It returns 0 when the options key is missing, URLCount is 0, the path is empty, or
        /// anything throws.
        /// </summary>
        private int setEdgeAllowedURLs()
        {
            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts\\AllowedURLs";

            if (!General.IsHKCURegkeyExist(_slKey))
                return 0;

            RegistryKey _slCUKey = Registry.CurrentUser.OpenSubKey(_slKey);

            int _allowedURLsCount = (int)_slCUKey.GetValue("URLCount", 0);
            if (_allowedURLsCount == 0)
            {
                _slCUKey.Close();
                return 0;
            }

            try
            {
                // This return is inside the try, so the finally still closes the options key.
                if (_lgpPath == string.Empty)
                    return 0;

                string _blocklistPolKey = "Software\\Policies\\Microsoft\\Edge\\URLBlocklist";
                PolFile polFile = new PolFile();
                // The file gets the same five scheme blocks as the registry form, each a string
                // value named "1" to "5".
                polFile.SetStringValue(_blocklistPolKey, "1", "http://*");
                polFile.SetStringValue(_blocklistPolKey, "2", "https://*");
                polFile.SetStringValue(_blocklistPolKey, "3", "ftp://*");
                polFile.SetStringValue(_blocklistPolKey, "4", "edge://*");
                polFile.SetStringValue(_blocklistPolKey, "5", "file://*");

                string _allowedListPolKey = "Software\\Policies\\Microsoft\\Edge\\URLAllowlist";
                string _edgeURL = string.Empty;
                for (int i = 0; i < _allowedURLsCount; i++)
                {
                    _edgeURL = _slCUKey.GetValue((i + 1).ToString()).ToString();
                    _edgeURL = _edgeURL.Replace("*.", string.Empty);
                    _edgeURL = _edgeURL.Replace("*", string.Empty);

                    polFile.SetStringValue(_allowedListPolKey, (i + 1).ToString(), _edgeURL);
                }

                // As in SetEdgeLockdown, values are set before LoadFile and SaveFile are called
                // with _lgpPath.
                polFile.LoadFile(_lgpPath);
                polFile.SaveFile(_lgpPath);
            }
            catch
            {
                return 0;
            }
            finally
            {
                _slCUKey.Close();
            }

            return _allowedURLsCount;
        }

        /// <summary>
        /// Writes the fixed block list to HKCU under the numbered names "1" to the array length
        /// when isSLEnabled is true. When it is false, it deletes those same names, ignoring any
        /// that are missing. It returns the array length either way, so numbering after it is the
        /// same in both modes.
        /// </summary>
        private int setAlwaysBlockedEdgeURLsOnWinHome(bool isSLEnabled)
        {
            string _blockListWHKey = "Software\\Policies\\Microsoft\\Edge\\URLBlocklist";
            RegistryKey _eBlockListKey = Registry.CurrentUser.CreateSubKey(_blockListWHKey);

            int _count = 0;

            string[] edgeURLs = new string[] {
                "file:///C:/", "file:///A:/", "file:///B:/", "file:///D:/", "file:///E:/", "file:///F:/", "file:///G:/", "file:///H:/", "file:///I:/", "file:///J:/", "file:///K:/", "file:///L:/",
                "file:///M:/", "file:///N:/", "file:///O:/", "file:///P:/", "file:///Q:/", "file:///R:/", "file:///S:/", "file:///T:/", "file:///U:/", "file:///V:/", "file:///W:/", "file:///X:/",
                "file:///Y:/", "file:///Z:/", "edge://about/", "edge://accessibility/", "edge://appcache-internals/", "edge://application-guard-internals", "edge://apps/",
                "edge://autofill-internals", "edge://blob-internals", "edge://bluetooth-internals", "edge://collected-cookies-dialog", "edge://compat", "edge://components", "edge://conflicts",
                "edge://conversion-internals", "edge://crashes", "edge://credits", "edge://data-viewer", "edge://device-log", "edge://discards", "edge://download-internals",
                "edge://edge-dlp-internals", "edge://edge-urls", "edge://flags", "edge://gpu", "edge://help", "edge://histograms", "edge://indexeddb-internals", "edge://inspect",
                "edge://interstitials", "edge://invalidations", "edge://local-state", "edge://management", "edge://media-engagement", "edge://media-internals", "edge://memories",
                "edge://nacl", "edge://net-export", "edge://net-internals", "edge://network-error", "edge://network-errors", "edge://ntp-tiles-internals", "edge://password-manager-internals",
                "edge://policy", "edge://predictors", "edge://prefs-internals", "edge://process-internals", "edge://push-internals", "edge://quota-internals", "edge://sandbox",
                "edge://serviceworker-internals", "edge://session-service-internals", "edge://settings", "edge://signin-internals", "edge://site-engagement", "edge://sync-internals", "edge://system",
                "edge://terms", "edge://tracing", "edge://translate-internals", "edge://ukm", "edge://usb-internals", "edge://user-actions", "edge://version", "edge://webrtc-internals",
                "edge://webrtc-logs", "edge://badcastcrash/", "edge://inducebrowsercrashforrealz/", "edge://crash/", "edge://crashintegrity/", "edge://crashdump/", "edge://kill/", "edge://hang/",
                "edge://shorthang/", "edge://gpuclean/", "edge://gpucrash/", "edge://gpuhang/", "edge://memory-exhaust/", "edge://memory-pressure-critical/", "edge://memory-pressure-moderate/",
                "edge://ppapiflashcrash/", "edge://ppapiflashhang/", "edge://inducebrowserheapcorruption/", "edge://heapcorruptioncrash/", "edge://quit/", "edge://restart/"
            };

            if (isSLEnabled)
            {
                while (_count < edgeURLs.Length)
                {
                    _eBlockListKey.SetValue((_count + 1).ToString(), edgeURLs[_count], RegistryValueKind.String);
                    _count++;
                }
            }
            else
            {
                while (_count < edgeURLs.Length)
                {
                    _eBlockListKey.DeleteValue((_count + 1).ToString(), false);
                    _count++;
                }
            }

            // Closed before returning, so setBlockedEdgeURLs can reopen the same URLBlocklist key
            // to append.
            _eBlockListKey.Close();
            return edgeURLs.Length;
        }

        /// <summary>
        /// Policy-file form: the entries are written into the file at _lgpPath rather than deleted.
        /// </summary>
        private void setBlockedEdgeURLs(int uRLCountStartingPoint, string edgeFilterType)
        {
            setBlockedEdgeURLs(uRLCountStartingPoint, edgeFilterType, false, true);
        }

        /// <summary>
        /// Builds the extra list entries and stores them as consecutive numbered values starting at
        /// uRLCountStartingPoint + 1. In "whitelist" mode they go to URLAllowlist, and any other
        /// filter type targets URLBlocklist. They go to the policy file when isWinHome is false and
        /// to HKCU otherwise. With isSLEnabled false, the HKCU branch deletes the same numbered
        /// names instead.
        /// </summary>
        private void setBlockedEdgeURLs(int uRLCountStartingPoint, string edgeFilterType, bool isWinHome, bool isSLEnabled)
        {
            ArrayList _edgeBlockedURLsList = new ArrayList();
            string polKeyName = string.Empty;

            if (edgeFilterType == "whitelist")
            {
                polKeyName = "Software\\Policies\\Microsoft\\Edge\\URLAllowlist";


                // The parameterless overload returns every category, so all stored extensions are
                // allowed whatever their tag.
                List<PolEntry> _edgeExtList = GetEdgeExtensionsListFromRegistry();
                int _extListLen = _edgeExtList.Count;

                if (_extListLen > 0)
                {
                    for (int i = 0; i < _extListLen; i++)
                        _edgeBlockedURLsList.Add("edge-extension://" + _edgeExtList[i].Extension + "/");
                }
            }

            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts";
            // Checked after the extension entries are gathered. A missing options key still drops
            // them, because nothing is written.
            if (!General.IsHKCURegkeyExist(_slKey))
                return;

            // In whitelist mode a page is allowed when its feature is not disabled. Since
            // everything else is blocked, leaving the page off the allow list is what blocks it.
            // The else branch does the reverse: a page is blocked only when its feature is
            // disabled.
            if (edgeFilterType == "whitelist")
            {
                if (!General.GetRegVal<bool>(_slKey, "NoDownloads"))
                    _edgeBlockedURLsList.Add("edge://downloads/");

                if (!General.GetRegVal<bool>(_slKey, "NoHistory"))
                    _edgeBlockedURLsList.Add("edge://history/");

                if (!General.GetRegVal<bool>(_slKey, "NoPrinting"))
                    _edgeBlockedURLsList.Add("edge://print/");

                if (!General.GetRegVal<bool>(_slKey, "NoAddressBarSearch"))
                    _edgeBlockedURLsList.Add("edge://omnibox/");

                if (!General.GetRegVal<bool>(_slKey, "NoExtensions"))
                    _edgeBlockedURLsList.Add("edge://extensions/");

                if (!General.GetRegVal<bool>(_slKey, "NoEditFavorites"))
                    _edgeBlockedURLsList.Add("edge://favorites/");
            }
            else
            {
                polKeyName = "Software\\Policies\\Microsoft\\Edge\\URLBlocklist";

                if (General.GetRegVal<bool>(_slKey, "NoDownloads"))
                    _edgeBlockedURLsList.Add("edge://downloads/");

                if (General.GetRegVal<bool>(_slKey, "NoHistory"))
                    _edgeBlockedURLsList.Add("edge://history/");

                if (General.GetRegVal<bool>(_slKey, "NoPrinting"))
                    _edgeBlockedURLsList.Add("edge://print/");

                if (General.GetRegVal<bool>(_slKey, "NoAddressBarSearch"))
                    _edgeBlockedURLsList.Add("edge://omnibox/");

                if (General.GetRegVal<bool>(_slKey, "NoExtensions"))
                    _edgeBlockedURLsList.Add("edge://extensions/");

                if (General.GetRegVal<bool>(_slKey, "NoEditFavorites"))
                    _edgeBlockedURLsList.Add("edge://favorites/");
            }

            // The file branch loads before setting values, unlike SetEdgeLockdown, and saves once
            // after the loop.
            if (!isWinHome)
            {
                PolFile edgePolFile = new PolFile();
                edgePolFile.LoadFile(_lgpPath);

                for (int i = 0; i < _edgeBlockedURLsList.Count; i++)
                {
                    // Names continue from the offset. For example, with offset 5 and three
                    // entries, they are written as "6", "7" and "8".
                    edgePolFile.SetStringValue(polKeyName, (uRLCountStartingPoint + 1).ToString(), _edgeBlockedURLsList[i].ToString());
                    uRLCountStartingPoint++;
                }

                edgePolFile.SaveFile(_lgpPath);
            }
            else
            {
                // CreateSubKey creates URLBlocklist or URLAllowlist if needed. The deletion path
                // therefore may create an empty key.
                RegistryKey _blockListWHKey = Registry.CurrentUser.CreateSubKey(polKeyName);

                if (isSLEnabled)
                {
                    for (int i = 0; i < _edgeBlockedURLsList.Count; i++)
                    {
                        _blockListWHKey.SetValue((uRLCountStartingPoint + 1).ToString(), _edgeBlockedURLsList[i].ToString(), RegistryValueKind.String);
                        uRLCountStartingPoint++;
                    }
                }
                else
                {
                    for (int i = 0; i < _edgeBlockedURLsList.Count; i++)
                    {
                        // The deletion walks the same range that writing would use. This works
                        // only when the list is rebuilt from the same options and offset as when
                        // it was written.
                        _blockListWHKey.DeleteValue((uRLCountStartingPoint + 1).ToString(), false);
                        uRLCountStartingPoint++;
                    }
                }

                _blockListWHKey.Close();
            }
        }

        public class PolEntry
        {
            public string Name
            {
                get;set;
            }

            public string Extension
            {
                get;set;
            }

            public string URL
            {
                get;set;
            }
        }

        /// <summary>
        /// All four categories. This is the form setBlockedEdgeURLs uses.
        /// </summary>
        public static List<PolEntry> GetEdgeExtensionsListFromRegistry()
        {
            return GetEdgeExtensionsListFromRegistry(true, true, true, true);
        }

        /// <summary>
        /// Reads numbered values "1" to ExtCount from the Extensions subkey under the options key.
        /// Each value is parsed as "category;id;url". Entries are kept when the category's flag is
        /// set, and "custom" means any category other than the three tags. A missing key or
        /// non-positive count gives an empty list, never null.
        /// </summary>
        public static List<PolEntry> GetEdgeExtensionsListFromRegistry(bool getBuiltIn, bool getInstalled, bool getIgnore, bool getCustom)
        {
            List<PolEntry> polEntryList = new List<PolEntry>();

            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts\\Extensions";
            if (General.IsHKCURegkeyExist(_slKey))
            {
                int _extCount = General.GetRegVal<int>(_slKey, "ExtCount");
                int j = 0;

                if (_extCount > 0)
                {
                    string _extInfo = string.Empty;
                    string _extCat = string.Empty;
                    string _extID = string.Empty;
                    string _extURL = string.Empty;
                    int _atPos = 0;
                    int _atPos2 = 0;

                    for (int i = 0; i < _extCount; i++)
                    {
                        _extInfo = General.GetRegVal<string>(_slKey, (i + 1).ToString());

                        if (_extInfo != null)
                        {
                            _atPos = _extInfo.IndexOf(";", 0);
                            _atPos2 = _extInfo.IndexOf(";", (_atPos + 1));

                            // With fewer than two ';', the id is empty, so the entry is skipped
                            // below.
                            _extCat = _atPos > 0 ? _extInfo.Substring(0, _atPos) : "";
                            _extID = _atPos2 > 0 ? _extInfo.Substring((_atPos + 1), (_atPos2 - (_atPos + 1))) : "";
                            // IndexOf from _atPos2 finds _atPos2 itself. The URL is therefore
                            // everything after the second separator, including any further ';'.
                            _extURL = _atPos2 > 0 ? _extInfo.Substring((_extInfo.IndexOf(";", _atPos2) + 1)) : "";

                            if (_extID != "")
                            {
                                // A first separator at position 0 leaves the category empty, so
                                // such an entry falls into the custom case. The three tags are
                                // matched exactly, with case counted.
                                if (_extCat == "<BUILT-IN>" & getBuiltIn)
                                {
                                    polEntryList.Add(new PolEntry()
                                    {
                                        Name = _extCat,
                                        Extension = _extID,
                                        URL = _extURL
                                    });
                                }

                                if (_extCat == "<INSTALLED>" & getInstalled)
                                {
                                    polEntryList.Add(new PolEntry()
                                    {
                                        Name = _extCat,
                                        Extension = _extID,
                                        URL = _extURL
                                    });
                                }

                                if (_extCat == "<IGNORE>" & getIgnore)
                                {
                                    polEntryList.Add(new PolEntry()
                                    {
                                        Name = _extCat,
                                        Extension = _extID,
                                        URL = _extURL
                                    });
                                }

                                // & binds tighter than &&, so this reads as (not a tag) && (not a
                                // tag) && ((not a tag) & getCustom). That has the same result as
                                // applying getCustom last. The four conditions are mutually
                                // exclusive, so each entry is added at most once.
                                if (_extCat != "<BUILT-IN>" && _extCat != "<INSTALLED>" && _extCat != "<IGNORE>" & getCustom)
                                {
                                    polEntryList.Add(new PolEntry()
                                    {
                                        Name = _extCat,
                                        Extension = _extID,
                                        URL = _extURL
                                    });
                                }

                                j++;
                            }
                        }
                    }
                }
            }

            return polEntryList;
        }

        /// <summary>
        /// Deletes block list values "1" to "5" and allow list values from the policy file, then
        /// returns a count derived from the file size. It returns 0 when the AllowedURLs key is
        /// missing, the path is empty, or anything throws.
        /// </summary>
        private int disableEdgeAllowedURLs()
        {
            string _slKey = "Software\\Alnenix\\" + _AppName + "\\EdgeLockdownOpts\\AllowedURLs";
            if (!General.IsHKCURegkeyExist(_slKey))
                return 0;

            try
            {
                if (_lgpPath == string.Empty)
                    return 0;

                string _blockListRootKey = "Software\\Policies\\Microsoft\\Edge\\URLBlocklist";
                string _allowListRootKey = "Software\\Policies\\Microsoft\\Edge\\URLAllowlist";

                PolFile polFile = new PolFile();
                polFile.LoadFile(_lgpPath);

                // Both counts come from the total number of entries in the loaded file, whatever
                // keys they belong to. For example, 12 entries give allow list deletions "1" to
                // "7" and a return of 17. With fewer than 5 entries, _allowListLen is negative and
                // its loop is skipped.
                int _fileEntriesLen = polFile.Entries.Count;
                int _blockListLen = 5;

                int _allowListLen = _fileEntriesLen - _blockListLen;
                int _rootKeysLen = _fileEntriesLen + _blockListLen;

                for (int i = 0; i < _blockListLen; i++)
                    polFile.DeleteValue(_blockListRootKey, (i + 1).ToString());

                for (int i = 0; i < _allowListLen; i++)
                    polFile.DeleteValue(_allowListRootKey, (i + 1).ToString());

                polFile.SaveFile(_lgpPath);

                return _rootKeysLen;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Loads the policy file, writes the fixed block list as values "1" to the array length,
        /// and saves. It does not check _lgpPath itself and relies on SetEdgeLockdown having done
        /// so.
        /// </summary>
        private int setAlwaysBlockedEdgeURLs()
        {
            string _blockListRootKey = "Software\\Policies\\Microsoft\\Edge\\URLBlocklist";

            PolFile polFile = new PolFile();
            polFile.LoadFile(_lgpPath);

            int i = 0;
            string[] edgeURLs = new string[] {
                "file:///C:/", "file:///A:/", "file:///B:/", "file:///D:/", "file:///E:/", "file:///F:/", "file:///G:/", "file:///H:/", "file:///I:/", "file:///J:/", "file:///K:/", "file:///L:/",
                "file:///M:/", "file:///N:/", "file:///O:/", "file:///P:/", "file:///Q:/", "file:///R:/", "file:///S:/", "file:///T:/", "file:///U:/", "file:///V:/", "file:///W:/", "file:///X:/",
                "file:///Y:/", "file:///Z:/", "edge://about/", "edge://accessibility/", "edge://appcache-internals/", "edge://application-guard-internals", "edge://apps/",
                "edge://autofill-internals", "edge://blob-internals", "edge://bluetooth-internals", "edge://collected-cookies-dialog", "edge://compat", "edge://components", "edge://conflicts",
                "edge://conversion-internals", "edge://crashes", "edge://credits", "edge://data-viewer", "edge://device-log", "edge://discards", "edge://download-internals",
                "edge://edge-dlp-internals", "edge://edge-urls", "edge://flags", "edge://gpu", "edge://help", "edge://histograms", "edge://indexeddb-internals", "edge://inspect",
                "edge://interstitials", "edge://invalidations", "edge://local-state", "edge://management", "edge://media-engagement", "edge://media-internals", "edge://memories",
                "edge://nacl", "edge://net-export", "edge://net-internals", "edge://network-error", "edge://network-errors", "edge://ntp-tiles-internals", "edge://password-manager-internals",
                "edge://policy", "edge://predictors", "edge://prefs-internals", "edge://process-internals", "edge://push-internals", "edge://quota-internals", "edge://sandbox",
                "edge://serviceworker-internals", "edge://session-service-internals", "edge://settings", "edge://signin-internals", "edge://site-engagement", "edge://sync-internals", "edge://system",
                "edge://terms", "edge://tracing", "edge://translate-internals", "edge://ukm", "edge://usb-internals", "edge://user-actions", "edge://version", "edge://webrtc-internals",
                "edge://webrtc-logs", "edge://badcastcrash/", "edge://inducebrowsercrashforrealz/", "edge://crash/", "edge://crashintegrity/", "edge://crashdump/", "edge://kill/", "edge://hang/",
                "edge://shorthang/", "edge://gpuclean/", "edge://gpucrash/", "edge://gpuhang/", "edge://memory-exhaust/", "edge://memory-pressure-critical/", "edge://memory-pressure-moderate/",
                "edge://ppapiflashcrash/", "edge://ppapiflashhang/", "edge://inducebrowserheapcorruption/", "edge://heapcorruptioncrash/", "edge://quit/", "edge://restart/"
            };

            while (i < edgeURLs.Length)
            {
                polFile.SetStringValue(_blockListRootKey, (i + 1).ToString(), edgeURLs[i]);
                i++;
            }

            polFile.SaveFile(_lgpPath);
            // The return value is the loaded file's total entry count after the writes, not
            // edgeURLs.Length. setBlockedEdgeURLs starts numbering after that count.
            return polFile.Entries.Count;
        }

        /// <summary>
        /// Removes every entry found in the file at _lgpPath, whatever its key, not only the Edge
        /// policies, and then saves the file.
        /// </summary>
        private void DeleteGPEntries()
        {
            PolFile polFile = new PolFile();

            polFile.LoadFile(_lgpPath);
            
            // The full name is needed because the nested EdgeFuncs.PolEntry hides the library type
            // inside this class.
            foreach (Alnenix.LGP.PolEntry p in polFile.Entries)
            {
                polFile.DeleteValue(p.KeyName, p.ValueName);
            }

            polFile.SaveFile(_lgpPath);
        }

        /// <summary>
        /// Calls CloseUserUIProcess with "msedge.exe" and waits 600 ms. If isProcessRunning still
        /// reports the process, it calls KillCurrentUserProcess with "msedge" and waits 200 ms. The
        /// two calls pass the name with and without the extension.
        /// </summary>
        public static void CloseEdgeGracefully()
        {
            General.CloseUserUIProcess("msedge.exe");
            Thread.Sleep(600);

            // The second argument is passed as true. The kill step runs only when this check
            // reports the process still present after the wait.
            if (General.isProcessRunning("msedge.exe", true))
            {
                General.KillCurrentUserProcess("msedge");
                Thread.Sleep(200);
            }
        }
    }
}
