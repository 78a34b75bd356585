using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using System.Runtime.InteropServices;

using Alnenix.SecureLockdown.Utilities;
using Alnenix.Licensing;
using Alnenix.Licensing.Client;

using IWshRuntimeLibrary;

namespace InternetExplorerLockdown
{
    /// <summary>
    /// Writes and removes per-user browser lockdown policy under HKCU, builds the desktop kiosk
    /// shortcut and wraps the licensing client calls. Nothing here touches HKLM, so each change
    /// applies only to the user running the tool.
    /// </summary>
    class Functions
    {
        #region Fields

        /// <summary>
        /// Used both as the subkey name under Software\Alnenix and as the product name given to
        /// RegistrationManager, so renaming it moves where settings and licensing are looked up.
        /// </summary>
        private string _AppName = "InternetExplorerLockdown";
        private WshShellClass WshShell;
        private frmMainWindow MainWindow;
        #endregion

        #region SHGetFolderPath (Get Special Folder Location)

        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath(
            IntPtr hwndOwner, int nFolder, IntPtr hToken,
            uint dwFlags, [Out] StringBuilder pszPath);

        #endregion

        #region Enable & Disable IE Lockdown
        public void EnableIELockdown()
        {
            // Clears all previously written policy keys first, so an option unticked since the
            // last run does not stay in force. This call sits outside the try below, so its
            // exceptions reach the caller.
            DisableIELockdown();
            try
            {
                #region Init Registry Keys

                //Application Settings Registry Subkey - Custom Keys Created for IE Lockdown Utility
                RegistryKey settingsReg = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName, false);
                //Standard Internet Explorer and Windows Explorer Configuration Keys & Subkeys
                RegistryKey internetExplorerWinRestrictions = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer");
                RegistryKey hideControlPanelTabs = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Control Panel");
                RegistryKey setSuggestedSites = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Suggested Sites");
                RegistryKey restrictedFeatures = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Restrictions");
                RegistryKey disableCommandBar = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\CommandBar");
                RegistryKey setMainWindow = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Main");
                RegistryKey disableToolbar = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\ToolBar");
                RegistryKey disableToolbarsMenu = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\ToolBars\Restrictions");
                RegistryKey setPrivacyPopup = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Safety\PrivacIE");
                RegistryKey setPrivacySettings = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Privacy");
                RegistryKey favoritesBar = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\LinksBar");
                RegistryKey disableSearchBox = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Infodelivery\Restrictions");
                //Windows Security Configuration Keys & Subkeys
                RegistryKey winDownload = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                RegistryKey winDevMenu = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\IEDevTools");


                #endregion

                #region Generic IE Lockdown Configurations

                // From here to the tracking-protection region the restrictions are written
                // regardless of the administrator's choices.
                restrictedFeatures.SetValue("NoBrowserOptions", 1);

                hideControlPanelTabs.SetValue("ProgramsTab", 1);
                hideControlPanelTabs.SetValue("ContentTab", 1);
                hideControlPanelTabs.SetValue("GeneralTab", 1);
                hideControlPanelTabs.SetValue("AdvancedTab", 1);
                hideControlPanelTabs.SetValue("PrivacyTab", 1);
                hideControlPanelTabs.SetValue("SecurityTab", 1);
                hideControlPanelTabs.SetValue("ConnectionsTab", 1);
                restrictedFeatures.SetValue("NoBrowserSaveAs", 1);

                restrictedFeatures.SetValue("NoViewSource", 1);

                restrictedFeatures.SetValue("NoHelpMenu", 1);
                internetExplorerWinRestrictions.SetValue("NoWindowsUpdate", 1);

                #endregion

                #region Disable Internet Explorer Developer Tools

                disableCommandBar.SetValue("FrameToolbarAutoHide", 1);
                winDevMenu.SetValue("Disabled", 1);

                restrictedFeatures.SetValue("NoExtensionManagement", 1);
                setSuggestedSites.SetValue("Enabled", 0);

                /* Internet Explorer Zone Lockdown
                 * Disable Download File Security Notification */
                winDownload.SetValue("1001", 3);

                #endregion

                #region IE Settings

                #region Disable IE Tracking Protection Features/Settings
                // Each option must be stored as a DWORD. If the value is missing or has another
                // type, the cast throws and execution jumps to the catch, leaving the keys written
                // so far in place.
                bool opt;
                opt = (((int)settingsReg.GetValue("NoPrivateBrowsing")) == 1);
                if (opt == true)
                {
                    setPrivacySettings.SetValue("EnableInPrivateBrowsing", 0);
                    setPrivacyPopup.SetValue("DisableInPrivateBlocking", 0);
                }

                #endregion

                #region Disable Close
                opt = (((int)settingsReg.GetValue("NoClose")) == 1);
                if (opt == true)
                {
                    restrictedFeatures.SetValue("NoBrowserClose", 1);
                }

                #endregion

                #region opt = ((int)settingsReg.GetValue("NoOpenDialog") == 1) -> Disable Open Website For Editing Context Menu Option.

                opt = (((int)settingsReg.GetValue("NoOpenDialog")) == 1);
                if (opt == true)
                    restrictedFeatures.SetValue("NoFileOpen", 1);

                #endregion

                #region opt = ((int)settingsReg.GetValue("NoRightClick") == 1) -> Windows Explorer - Disable Context menu

                opt = (((int)settingsReg.GetValue("NoRightClick")) == 1);
                if (opt == true)
                    restrictedFeatures.SetValue("NoBrowserContextMenu", 1);

                #endregion

                #region openswitch = (((int)settingsReg.GetValue("LockedBarsMenus")) == 1) -> Prevents the user from doing anything with the toolbar--no additions, deletions, or rearrangements--or from removing a toolbar when the toolbar can be removed by the user.

                opt = (((int)settingsReg.GetValue("LockedBarsMenus")) == 1);
                if (opt == true)
                {
                    disableToolbar.SetValue("Locked", 1);
                    internetExplorerWinRestrictions.SetValue("NoToolbarCustomize", 1);
                    disableToolbarsMenu.SetValue("NoToolbarOptions", 1);
                    
                    // NoBandCustomize is written only when the major version parsed from
                    // IE_VersionNumber (the part before the first dot) is above 8. A non-numeric
                    // major version makes Convert throw into the catch below.
                    int ieMajorVersion = Convert.ToInt32(frmMainWindow.IE_VersionNumber.Split('.')[0]);
                    bool bandsOpts = false;
                    bandsOpts = ieMajorVersion <= 8;
                    if (bandsOpts == false)
                        internetExplorerWinRestrictions.SetValue("NoBandCustomize", 1);
                }

                #endregion

                #region openswitch = ((int)settingsReg.GetValue("NoNewWindow") == 1) -> Set "Open in New Window" in the right-click context menu to "Disabled", and prevents users from opening new IE web browser windows.

                opt = (((int)settingsReg.GetValue("NoNewWindow")) == 1);
                if (opt == true)
                {
                    restrictedFeatures.SetValue("NoOpeninNewWnd", 1);
                    restrictedFeatures.SetValue("NoFileNew", 1);
                }

                #endregion

                #region openswitch = ((int)settingsReg.GetValue("NoCommandBar") == 1) -> Turns off the command bar in Microsoft Internet Explorer. This setting does not override the user's preference to display the command bar, but turns the display off.

                opt = (((int)settingsReg.GetValue("NoCommandBar")) == 1);
                if (opt == true)
                    disableCommandBar.SetValue("CommandBarEnabled", 0);

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoTabs") == 1) -> Hides tabs.

                opt = (((int)settingsReg.GetValue("NoTabs")) == 1);
                // Setting NoCommandBar under ToolBars\Restrictions is what the NoTabs option uses
                // to hide tabs.
                if (opt == true)
                    disableToolbarsMenu.SetValue("NoCommandBar", 1);

                #endregion

                #region opt = ((int)settingsReg.GetValue("NoFavoritesBar") == 1) -> Prevents changes by the user to the browser's Favorites bar (on the toolbar).

                opt = (((int)settingsReg.GetValue("NoFavoritesBar")) == 1);
                if (opt == true)
                {
                    restrictedFeatures.SetValue("NoFavorites", 1);
                    favoritesBar.SetValue("Enabled", 0);
                }

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoDownload") == 1) -> Restricts file downloads.

                opt = (((int)settingsReg.GetValue("NoDownload")) == 1);
                if (opt == true)
                {
                    restrictedFeatures.SetValue("NoSelectDownloadDir", 1);
                    //Restrict File Download Options
                    winDownload.SetValue("1803", 3);
                }

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoPrint") == 1) -> Removes printing capabilities from IE user interface (toolbar buttons, menu items, right-click menu).

                opt = (((int)settingsReg.GetValue("NoPrint")) == 1);
                if (opt == true)
                    restrictedFeatures.SetValue("NoPrinting", 1);

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoNavigation") == 1) -> Removes all controls that can be used to go to another document.

                opt = (((int)settingsReg.GetValue("NoNavigation")) == 1);
                if (opt == true)
                {
                    disableToolbarsMenu.SetValue("NoNavBar", 1);
                    disableToolbarsMenu.SetValue("NoAddressBar", 1);
                    restrictedFeatures.SetValue("NoNavButtons", 1);
                }

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoMenuBar") == 1) -> When switched, this setting removes the browser menu bar.

                opt = (((int)settingsReg.GetValue("NoMenuBar")) == 1);
                if (opt == true)
                    setMainWindow.SetValue("AlwaysShowMenus", 0);

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoStatusBar") == 1) -> When switched, this setting removes the browser Status Bar

                opt = (((int)settingsReg.GetValue("NoStatusBar")) == 1);
                if (opt == true)
                    setMainWindow.SetValue("StatusBarWeb", 0);

                #endregion

                #region 'opt = ((int)settingsReg.GetValue("NoSearchBar") == 1) -> When switched, this setting removes the browser Search Bar/Box

                opt = (((int)settingsReg.GetValue("NoSearchBar")) == 1);
                if (opt == true)
                    disableSearchBox.SetValue("NoSearchBox", 1);

                #endregion

                #endregion

                #region Close Registry Vars

                restrictedFeatures.Close();
                hideControlPanelTabs.Close();
                disableCommandBar.Close();
                disableToolbar.Close();
                setMainWindow.Close();
                favoritesBar.Close();
                disableToolbarsMenu.Close();
                winDevMenu.Close();
                setPrivacySettings.Close();
                setPrivacyPopup.Close();
                disableSearchBox.Close();
                winDownload.Close();
                setSuggestedSites.Close();
                internetExplorerWinRestrictions.Close();
                settingsReg.Close();

                #endregion

                #region Disable Special IE Keys

                // Runs after the registry work, so it only happens when every earlier write
                // succeeded.
                SecureLockdownUtils.DisableSpecialIEKeys();

                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not enable IE Lockdown. The current user must be an administrator of this computer.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Error);

                EventLog.WriteEntry("Internet Explorer Lockdown", "Application error. Unable to save current user settings to the Windows Registry.\n" + ex.ToString(), EventLogEntryType.Error);
            }
        }

        public void DisableIELockdown()
        {
            // Each delete is guarded because DeleteSubKeyTree(string) throws when the subkey does
            // not exist. The check also makes repeated calls harmless.
            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Restrictions") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Restrictions");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Control Panel") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Control Panel");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Suggested Sites") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Suggested Sites");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\CommandBar") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\CommandBar");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Main") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Main");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\ToolBar") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\ToolBar");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\ToolBars\Restrictions") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\ToolBars\Restrictions");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Infodelivery\Restrictions") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Infodelivery\Restrictions");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Safety\PrivacIE") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Safety\PrivacIE");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\Privacy") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\Privacy");

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Internet Explorer\LinksBar") == true)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Internet Explorer\LinksBar");

            // The Explorer policy key holds other policies too: only the values the lockdown writes go.
            RegistryKey explorerRestrictions = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer");
            explorerRestrictions.DeleteValue("NoWindowsUpdate", false);
            explorerRestrictions.DeleteValue("NoToolbarCustomize", false);
            explorerRestrictions.DeleteValue("NoBandCustomize", false);
            explorerRestrictions.Close();

            //Restrict File Download Options (Default Settings)
            RegistryKey restrictedFileDownloads = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");

            //Enable dev tools
            RegistryKey devTools = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\IEDevTools");

            restrictedFileDownloads.SetValue("1803", 0);
            // Signed ActiveX downloads prompt again, the Internet zone's default.
            restrictedFileDownloads.SetValue("1001", 1);
            devTools.SetValue("Disabled", 0);

            restrictedFileDownloads.Close();
            devTools.Close();

            // Uses the same name as the SecureLockdownUtils.DisableSpecialIEKeys call made at the
            // end of EnableIELockdown.
            General.KillCurrentUserProcess("DisableSpecialIEKeys");
        }
        #endregion

        #region GetCommonDocumentsFolder

        public string GetCommonDocumentsFolder()
        {
            const int CSIDL_COMMON_DOCUMENTS = 46;
            // SHGetFolderPath writes up to MAX_PATH (260) characters.
            StringBuilder commonDocumentsFolderPath = new StringBuilder(260);
            // The return code is not checked. On failure the result is whatever the buffer holds,
            // possibly an empty string.
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DOCUMENTS,
              IntPtr.Zero, 0, commonDocumentsFolderPath);
            return commonDocumentsFolderPath.ToString();
        }
        #endregion

        #region GenerateShortcut

        /// <summary>
        /// Helper method to generate an IE Kiosk Shortcut on the Desktop
        /// </summary>
        /// <param name="hompageURL">Homepage URL.</param>
        public void GenerateShortcut(string hompageURL)
        {
            string MyDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string IE_Directory = string.Empty;

            // The form instance is created only to read the browser's major version through
            // GetIEVerMajor.
            MainWindow = new frmMainWindow(null);

            // On a 64-bit system the shortcut targets Program Files (x86) for major versions below
            // 10 and the native Program Files otherwise.
            if (General.Is64Bit() == true && (MainWindow.GetIEVerMajor() < 10))
                IE_Directory = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            else
                IE_Directory = Environment.GetEnvironmentVariable("ProgramFiles");

            string IE_Path = IE_Directory + "\\Internet Explorer\\iexplore.exe ";

            WshShell = new WshShellClass();
            IWshShortcut myShortcut;
            // Saving to the same name replaces an existing kiosk shortcut instead of adding a
            // second one.
            myShortcut = (IWshShortcut)WshShell.CreateShortcut(MyDesktop + "\\Internet Explorer Kiosk Mode.lnk");
            myShortcut.TargetPath = IE_Path;
            // -k starts the browser in kiosk mode. The URL is wrapped in quotes so spaces in it
            // stay a single argument.
            myShortcut.Arguments = " -k \"" + hompageURL + "\"";
            myShortcut.Description = "Internet Explorer Kiosk Mode";
            // ",0" selects the first icon resource of the executable.
            myShortcut.IconLocation = IE_Path + ",0";
            myShortcut.Save();
        }
        #endregion

        #region License/Registration Utility Functions
        public string GetMachineID()
        {
            try
            {
                // Any failure from the licensing client gives an empty string instead of an
                // exception.
                string machineGUID = RegistrationManager.GetCurrentMachineId();
                return machineGUID;
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool IsRegistrationRequired()
        {
            // Registration is required when the settings key is missing or has no voidReg value. A
            // voidReg value of any kind, even an empty string, clears the requirement.
            bool bolresult = true;
            string licensesubkey = @"Software\Alnenix\" + _AppName;

            RegistryKey settingsReg = Registry.CurrentUser.OpenSubKey(licensesubkey, false);

            if (settingsReg != null)
            {
                bolresult = (settingsReg.GetValue("voidReg") == null);

                settingsReg.Close();
            }

            return bolresult;
        }

        /// <summary>
        /// Gets the auto registration key.
        /// </summary>
        /// <returns></returns>
        public string GetAutoRegistrationKey()
        {
            string str = string.Empty;
            string licensesubkey = @"Software\Alnenix\" + _AppName;

            RegistryKey settingsReg = Registry.CurrentUser.OpenSubKey(licensesubkey, false);

            if (settingsReg != null)
            {
                object objPropValue = settingsReg.GetValue("AutoRegistrationKey");
                // A value stored as anything other than a string makes this cast throw. A missing
                // key or value returns an empty string.
                str = objPropValue == null ? string.Empty : (string)objPropValue;

                settingsReg.Close();
            }

            return str;
        }

        /// <summary>
        /// Generates the registration request file.
        /// </summary>
        /// <param name="strlicenseKey">The strlicense key.</param>
        /// <param name="location">The location.</param>
        public void GenerateRegistrationRequestFile(string strlicenseKey, string location)
        {
            Guid li_GUID = new Guid();
            // A key that is not a valid GUID throws here, before the try, so the caller sees the
            // exception and no file is written.
            li_GUID = new Guid(strlicenseKey);
            ActivationRequest request = new ActivationRequest(li_GUID, RegistrationManager.GetCurrentMachineId());
            string strRequest = request.ToEcryptedBase64String();
            try
            {
                // StreamWriter(path) overwrites an existing file at the location.
                using (StreamWriter writer = new StreamWriter(location))
                {
                    writer.Write(strRequest);
                    writer.Close();
                }
                                    
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not save to this location. Please ensure that there is enough disk space and that you have write permissions to this location. \n\n" + ex.ToString(), "Internet Explorer Lockdown", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Registers from file.
        /// </summary>
        /// <param name="fileLocation">Request File location.</param>
        /// <returns>true or false</returns>
        public bool RegisterFromFile(string fileLocation)
        {
            try
            {
                // Any exception from registration is shown to the user and reported as false, so
                // callers only see success or failure.
                RegistrationManager.RegisterFromFile(_AppName, fileLocation);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error processing the product key: " + ex.Message, "Internet Explorer Lockdown", MessageBoxButtons.OK);
                return false;
            }

            return true;
        }
        #endregion
    }
}
