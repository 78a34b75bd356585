/*
 * Edits Internet Explorer lockdown options and writes them to the registry: per-user flags under
 * the app's own key, the start page under the Internet Explorer Main key, and the allowed-site
 * list as PICS ratings policy under HKLM. On load it requires administrator rights, fills the
 * controls from the registry, and checks license registration unless the first command-line
 * argument equals the OEM value. Each control change sets the shared static isChanged flag and
 * enables Apply. applyChanges saves the flags, switches allowed links, rewrites the site list and
 * turns lockdown on or off, then clears the flag. Closing with pending changes first offers to
 * apply them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Web.UI;
using System.Text;
using Microsoft.Win32;
using Alnenix.Licensing.Client;
using Alnenix.SecureLockdown.Utilities;

namespace InternetExplorerLockdown
{
    public class frmMainWindow : Form
    {
        private ListBox lstNonRestrictedURLs;
        private Button btnApply;
        private CheckBox chkAllowedLinks;
        private TextBox txtAddURL;
        private Button btnAddURL;
        private Button btnRemoveURL;
        private Label lblAllowedURLs;
        private Label lblAddURL;
        private Button btnEditURL;
        private Button btnGenerateWebpage;
        private TabControl tabsIELockdown;
        private TabPage tabCustomizations;
        private TabPage tabAllowedLinks;
        private GroupBox grpOther;
        private CheckBox chkNoRightClickMenu;
        private CheckBox chkNoNewWindow;
        private CheckBox chkNoOpenDialog;
        private CheckBox chkNoPrinting;
        private CheckBox chkNoDownloads;
        private GroupBox grpLayout;
        private CheckBox chkNoMenuBar;
        private CheckBox chkLockBarMenu;
        private CheckBox chkNoNavigation;
        private CheckBox chkNoFavoritesBar;
        private CheckBox chkNoCommandBar;
        private CheckBox chkNoTabs;
        private CheckBox chkNoStatusBar;
        private CheckBox chkNoSearchBar;
        private Label lblHomepageURL;
        private TextBox txtHomepageURL;
        private CheckBox chkEnableIELockdown;
        private WebBrowser webBrowser;
        private CheckBox chkNoClose;
        private Button btnSetPassword;
        private Button btnCreateKioskShortcut;
        private TabPage tabAbout;
        private Label lblIEVerValue;
        private Label lblIEVer;
        private TextBox txtMachineID;
        private Label lblMachineID;
        private PictureBox picAlnenixLogo;
        private Label lblBuild;
        private Label lblProdVersion;
        private Label lblProductName;
        private Label lblAboutCopyright;
        /// <summary>
        /// Four-part "major.minor.build.revision" version of the browser engine behind the hidden
        /// WebBrowser control, filled in by the constructor and shown on the About tab.
        /// </summary>
        public static string IE_VersionNumber = string.Empty;
        /// <summary>
        /// Used both as the last segment of the per-user settings key path and as the application
        /// name passed to RegistrationManager, so changing it moves the saved settings and the
        /// license lookup together.
        /// </summary>
        private string _AppName = "InternetExplorerLockdown";
        /// <summary>
        /// First command-line argument, or empty when none is given. Load and the Deactivate
        /// visibility check compare it with the OEM value to skip licensing.
        /// </summary>
        public string InitPassword = string.Empty;
        /// <summary>
        /// Pending-edit flag shared by all change handlers. applyChanges and restoreSettings clear
        /// it, and checkForChanges reads it when the form closes. It is static, so every instance
        /// of the form shares it.
        /// </summary>
        public static bool isChanged = false;
        /// <summary>
        /// Keeps OnShown from prompting for the password a second time when the form is shown again
        /// after the prompt.
        /// </summary>
        private bool _PasswordAsked = false;
        /// <summary>
        /// Current license registration. It stays null on the OEM path, where no registration
        /// lookup is made.
        /// </summary>
        private Registration _Reg;
        private Button btnDeactivate;
        private CheckBox chkNoPrivateBrowsing;
        private Functions funcs = new Functions();
        private IContainer components = null;

        /// <summary>
        /// Takes the process arguments. Only the first one is read, as the initial password or OEM
        /// marker.
        /// </summary>
        public frmMainWindow(string[] args)
        {
            InitializeComponent();
            // An empty args array makes args[0] throw IndexOutOfRangeException. The empty catch
            // swallows it, so InitPassword keeps its empty default.
            try
            {
                if (args[0] != null) InitPassword = args[0];
            }
            catch { }
            // Has to run after InitializeComponent, which creates webBrowser. For example, a
            // version of 11.0.9600.16384 is stored as "11.0.9600.16384".
            IE_VersionNumber = webBrowser.Version.Major.ToString() + "." + webBrowser.Version.Minor.ToString() + "." + webBrowser.Version.Build.ToString() + "." + webBrowser.Version.Revision.ToString();
        }

        /// <summary>
        /// Releases designer components before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout and wires every change handler. Apply, Edit and Remove start
        /// disabled. The No Browser Close box and the Deactivate button start hidden, and Load
        /// shows them when conditions allow. The WebBrowser stays invisible with navigation off and
        /// is used only to read the engine version.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMainWindow));
            lstNonRestrictedURLs = new ListBox();
            btnApply = new Button();
            chkAllowedLinks = new CheckBox();
            txtAddURL = new TextBox();
            btnAddURL = new Button();
            btnRemoveURL = new Button();
            lblAllowedURLs = new Label();
            lblAddURL = new Label();
            btnEditURL = new Button();
            btnGenerateWebpage = new Button();
            tabsIELockdown = new TabControl();
            tabCustomizations = new TabPage();
            btnCreateKioskShortcut = new Button();
            grpOther = new GroupBox();
            chkNoPrivateBrowsing = new CheckBox();
            chkNoRightClickMenu = new CheckBox();
            chkNoNewWindow = new CheckBox();
            chkNoOpenDialog = new CheckBox();
            chkNoPrinting = new CheckBox();
            chkNoDownloads = new CheckBox();
            grpLayout = new GroupBox();
            chkNoClose = new CheckBox();
            chkNoMenuBar = new CheckBox();
            chkLockBarMenu = new CheckBox();
            chkNoNavigation = new CheckBox();
            chkNoFavoritesBar = new CheckBox();
            chkNoCommandBar = new CheckBox();
            chkNoTabs = new CheckBox();
            chkNoStatusBar = new CheckBox();
            chkNoSearchBar = new CheckBox();
            lblHomepageURL = new Label();
            txtHomepageURL = new TextBox();
            tabAllowedLinks = new TabPage();
            tabAbout = new TabPage();
            btnDeactivate = new Button();
            webBrowser = new WebBrowser();
            picAlnenixLogo = new PictureBox();
            lblBuild = new Label();
            lblProdVersion = new Label();
            lblProductName = new Label();
            lblAboutCopyright = new Label();
            txtMachineID = new TextBox();
            lblMachineID = new Label();
            lblIEVerValue = new Label();
            lblIEVer = new Label();
            chkEnableIELockdown = new CheckBox();
            btnSetPassword = new Button();
            tabsIELockdown.SuspendLayout();
            tabCustomizations.SuspendLayout();
            grpOther.SuspendLayout();
            grpLayout.SuspendLayout();
            tabAllowedLinks.SuspendLayout();
            tabAbout.SuspendLayout();
            ((ISupportInitialize)picAlnenixLogo).BeginInit();
            this.SuspendLayout();
            // 
            // lstNonRestrictedURLs
            // 
            lstNonRestrictedURLs.FormattingEnabled = true;
            lstNonRestrictedURLs.Location = new Point(88, 71);
            lstNonRestrictedURLs.Name = "lstNonRestrictedURLs";
            lstNonRestrictedURLs.Size = new Size(257, 121);
            lstNonRestrictedURLs.TabIndex = 3;
            lstNonRestrictedURLs.SelectedIndexChanged += new EventHandler(lstNonRestrictedURLs_SelectedIndexChanged);
            // 
            // btnApply
            // 
            btnApply.Enabled = false;
            btnApply.Location = new Point(383, 259);
            btnApply.Name = "btnApply";
            btnApply.Size = new Size(75, 23);
            btnApply.TabIndex = 19;
            btnApply.Text = "Apply";
            btnApply.UseVisualStyleBackColor = true;
            btnApply.Click += new EventHandler(btnApply_Click);
            // 
            // chkAllowedLinks
            // 
            chkAllowedLinks.AutoSize = true;
            chkAllowedLinks.Location = new Point(88, 8);
            chkAllowedLinks.Name = "chkAllowedLinks";
            chkAllowedLinks.Size = new Size(125, 17);
            chkAllowedLinks.TabIndex = 16;
            chkAllowedLinks.Text = "Enable Allowed Sites";
            chkAllowedLinks.UseVisualStyleBackColor = true;
            chkAllowedLinks.CheckStateChanged += new EventHandler(chkEnableAllowedLinks_CheckStateChanged);
            // 
            // txtAddURL
            // 
            txtAddURL.Location = new Point(88, 35);
            txtAddURL.Name = "txtAddURL";
            txtAddURL.Size = new Size(257, 20);
            txtAddURL.TabIndex = 1;
            // 
            // btnAddURL
            // 
            btnAddURL.Location = new Point(356, 34);
            btnAddURL.Name = "btnAddURL";
            btnAddURL.Size = new Size(75, 23);
            btnAddURL.TabIndex = 2;
            btnAddURL.Text = "Add";
            btnAddURL.UseVisualStyleBackColor = true;
            btnAddURL.Click += new EventHandler(btnAddURL_Click);
            // 
            // btnRemoveURL
            // 
            btnRemoveURL.Enabled = false;
            btnRemoveURL.Location = new Point(356, 71);
            btnRemoveURL.Name = "btnRemoveURL";
            btnRemoveURL.Size = new Size(75, 23);
            btnRemoveURL.TabIndex = 4;
            btnRemoveURL.Text = "Remove";
            btnRemoveURL.UseVisualStyleBackColor = true;
            btnRemoveURL.Click += new EventHandler(btnRemoveURL_Click);
            // 
            // lblAllowedURLs
            // 
            lblAllowedURLs.AutoSize = true;
            lblAllowedURLs.Location = new Point(8, 71);
            lblAllowedURLs.Name = "lblAllowedURLs";
            lblAllowedURLs.Size = new Size(70, 13);
            lblAllowedURLs.TabIndex = 6;
            lblAllowedURLs.Text = "Allowed Sites";
            // 
            // lblAddURL
            // 
            lblAddURL.AutoSize = true;
            lblAddURL.Location = new Point(53, 39);
            lblAddURL.Name = "lblAddURL";
            lblAddURL.Size = new Size(25, 13);
            lblAddURL.TabIndex = 7;
            lblAddURL.Text = "Site";
            // 
            // btnEditURL
            // 
            btnEditURL.Enabled = false;
            btnEditURL.Location = new Point(356, 100);
            btnEditURL.Name = "btnEditURL";
            btnEditURL.Size = new Size(75, 23);
            btnEditURL.TabIndex = 5;
            btnEditURL.Text = "Edit";
            btnEditURL.UseVisualStyleBackColor = true;
            btnEditURL.Click += new EventHandler(btnEditURL_Click);
            // 
            // btnGenerateWebpage
            // 
            btnGenerateWebpage.Location = new Point(356, 169);
            btnGenerateWebpage.Name = "btnGenerateWebpage";
            btnGenerateWebpage.Size = new Size(75, 23);
            btnGenerateWebpage.TabIndex = 6;
            btnGenerateWebpage.Text = "Create Page";
            btnGenerateWebpage.UseVisualStyleBackColor = true;
            btnGenerateWebpage.Click += new EventHandler(btnGenerateWebpage_Click);
            // 
            // tabsIELockdown
            // 
            tabsIELockdown.Controls.Add(tabCustomizations);
            tabsIELockdown.Controls.Add(tabAllowedLinks);
            tabsIELockdown.Controls.Add(tabAbout);
            tabsIELockdown.Location = new Point(12, 12);
            tabsIELockdown.Name = "tabsIELockdown";
            tabsIELockdown.SelectedIndex = 0;
            tabsIELockdown.Size = new Size(450, 241);
            tabsIELockdown.TabIndex = 10;
            // 
            // tabCustomizations
            // 
            tabCustomizations.Controls.Add(btnCreateKioskShortcut);
            tabCustomizations.Controls.Add(grpOther);
            tabCustomizations.Controls.Add(grpLayout);
            tabCustomizations.Controls.Add(lblHomepageURL);
            tabCustomizations.Controls.Add(txtHomepageURL);
            tabCustomizations.Location = new Point(4, 22);
            tabCustomizations.Name = "tabCustomizations";
            tabCustomizations.Padding = new Padding(3);
            tabCustomizations.Size = new Size(442, 215);
            tabCustomizations.TabIndex = 0;
            tabCustomizations.Text = "Customizations";
            tabCustomizations.UseVisualStyleBackColor = true;
            // 
            // btnCreateKioskShortcut
            // 
            btnCreateKioskShortcut.Location = new Point(278, 12);
            btnCreateKioskShortcut.Name = "btnCreateKioskShortcut";
            btnCreateKioskShortcut.Size = new Size(153, 23);
            btnCreateKioskShortcut.TabIndex = 2;
            btnCreateKioskShortcut.Text = "Create Kiosk Mode Shortcut";
            btnCreateKioskShortcut.UseVisualStyleBackColor = true;
            btnCreateKioskShortcut.Click += new EventHandler(btnCreateKioskShortcut_Click);
            // 
            // grpOther
            // 
            grpOther.Controls.Add(chkNoPrivateBrowsing);
            grpOther.Controls.Add(chkNoRightClickMenu);
            grpOther.Controls.Add(chkNoNewWindow);
            grpOther.Controls.Add(chkNoOpenDialog);
            grpOther.Controls.Add(chkNoPrinting);
            grpOther.Controls.Add(chkNoDownloads);
            grpOther.Location = new Point(278, 44);
            grpOther.Name = "grpOther";
            grpOther.Size = new Size(153, 161);
            grpOther.TabIndex = 17;
            grpOther.TabStop = false;
            grpOther.Text = "Other Options";
            // 
            // chkNoPrivateBrowsing
            // 
            chkNoPrivateBrowsing.AutoSize = true;
            chkNoPrivateBrowsing.Location = new Point(15, 134);
            chkNoPrivateBrowsing.Name = "chkNoPrivateBrowsing";
            chkNoPrivateBrowsing.Size = new Size(122, 17);
            chkNoPrivateBrowsing.TabIndex = 17;
            chkNoPrivateBrowsing.Text = "No Private Browsing";
            chkNoPrivateBrowsing.UseVisualStyleBackColor = true;
            chkNoPrivateBrowsing.CheckedChanged += new EventHandler(chkNoPrivateBrowsing_CheckedChanged);
            // 
            // chkNoRightClickMenu
            // 
            chkNoRightClickMenu.AutoSize = true;
            chkNoRightClickMenu.Location = new Point(15, 111);
            chkNoRightClickMenu.Name = "chkNoRightClickMenu";
            chkNoRightClickMenu.Size = new Size(123, 17);
            chkNoRightClickMenu.TabIndex = 16;
            chkNoRightClickMenu.Text = "No Right-click Menu";
            chkNoRightClickMenu.UseVisualStyleBackColor = true;
            chkNoRightClickMenu.CheckedChanged += new EventHandler(chkNoRightClickMenu_CheckedChanged);
            // 
            // chkNoNewWindow
            // 
            chkNoNewWindow.AutoSize = true;
            chkNoNewWindow.Location = new Point(15, 19);
            chkNoNewWindow.Name = "chkNoNewWindow";
            chkNoNewWindow.Size = new Size(107, 17);
            chkNoNewWindow.TabIndex = 12;
            chkNoNewWindow.Text = "No New Window";
            chkNoNewWindow.UseVisualStyleBackColor = true;
            chkNoNewWindow.CheckedChanged += new EventHandler(chkNoNewWindow_CheckedChanged);
            // 
            // chkNoOpenDialog
            // 
            chkNoOpenDialog.AutoSize = true;
            chkNoOpenDialog.Location = new Point(15, 42);
            chkNoOpenDialog.Name = "chkNoOpenDialog";
            chkNoOpenDialog.Size = new Size(102, 17);
            chkNoOpenDialog.TabIndex = 13;
            chkNoOpenDialog.Text = "No Open Dialog";
            chkNoOpenDialog.UseVisualStyleBackColor = true;
            chkNoOpenDialog.CheckedChanged += new EventHandler(chkNoOpenDialog_CheckedChanged);
            // 
            // chkNoPrinting
            // 
            chkNoPrinting.AutoSize = true;
            chkNoPrinting.Location = new Point(15, 65);
            chkNoPrinting.Name = "chkNoPrinting";
            chkNoPrinting.Size = new Size(78, 17);
            chkNoPrinting.TabIndex = 14;
            chkNoPrinting.Text = "No Printing";
            chkNoPrinting.UseVisualStyleBackColor = true;
            chkNoPrinting.CheckedChanged += new EventHandler(chkNoPrinting_CheckedChanged);
            // 
            // chkNoDownloads
            // 
            chkNoDownloads.AutoSize = true;
            chkNoDownloads.Location = new Point(15, 88);
            chkNoDownloads.Name = "chkNoDownloads";
            chkNoDownloads.Size = new Size(96, 17);
            chkNoDownloads.TabIndex = 15;
            chkNoDownloads.Text = "No Downloads";
            chkNoDownloads.UseVisualStyleBackColor = true;
            chkNoDownloads.CheckedChanged += new EventHandler(chkNoDownloads_CheckedChanged);
            // 
            // grpLayout
            // 
            grpLayout.Controls.Add(chkNoClose);
            grpLayout.Controls.Add(chkNoMenuBar);
            grpLayout.Controls.Add(chkLockBarMenu);
            grpLayout.Controls.Add(chkNoNavigation);
            grpLayout.Controls.Add(chkNoFavoritesBar);
            grpLayout.Controls.Add(chkNoCommandBar);
            grpLayout.Controls.Add(chkNoTabs);
            grpLayout.Controls.Add(chkNoStatusBar);
            grpLayout.Controls.Add(chkNoSearchBar);
            grpLayout.Location = new Point(9, 44);
            grpLayout.Name = "grpLayout";
            grpLayout.Size = new Size(256, 161);
            grpLayout.TabIndex = 16;
            grpLayout.TabStop = false;
            grpLayout.Text = "Layout Options";
            // 
            // chkNoClose
            // 
            chkNoClose.AutoSize = true;
            chkNoClose.Location = new Point(139, 65);
            chkNoClose.Name = "chkNoClose";
            chkNoClose.Size = new Size(110, 17);
            chkNoClose.TabIndex = 11;
            chkNoClose.Text = "No Browser Close";
            chkNoClose.UseVisualStyleBackColor = true;
            chkNoClose.Visible = false;
            chkNoClose.CheckedChanged += new EventHandler(chkNoClose_CheckedChanged);
            // 
            // chkNoMenuBar
            // 
            chkNoMenuBar.AutoSize = true;
            chkNoMenuBar.Location = new Point(10, 111);
            chkNoMenuBar.Name = "chkNoMenuBar";
            chkNoMenuBar.Size = new Size(89, 17);
            chkNoMenuBar.TabIndex = 7;
            chkNoMenuBar.Text = "No Menu Bar";
            chkNoMenuBar.UseVisualStyleBackColor = true;
            chkNoMenuBar.CheckedChanged += new EventHandler(chkNoMenuBar_CheckedChanged);
            // 
            // chkLockBarMenu
            // 
            chkLockBarMenu.AutoSize = true;
            chkLockBarMenu.Location = new Point(10, 19);
            chkLockBarMenu.Name = "chkLockBarMenu";
            chkLockBarMenu.Size = new Size(123, 17);
            chkLockBarMenu.TabIndex = 3;
            chkLockBarMenu.Text = "Locked Bars/Menus";
            chkLockBarMenu.UseVisualStyleBackColor = true;
            chkLockBarMenu.CheckedChanged += new EventHandler(chkLockBarMenu_CheckedChanged);
            // 
            // chkNoNavigation
            // 
            chkNoNavigation.AutoSize = true;
            chkNoNavigation.Location = new Point(10, 42);
            chkNoNavigation.Name = "chkNoNavigation";
            chkNoNavigation.Size = new Size(94, 17);
            chkNoNavigation.TabIndex = 4;
            chkNoNavigation.Text = "No Navigation";
            chkNoNavigation.UseVisualStyleBackColor = true;
            chkNoNavigation.CheckedChanged += new EventHandler(chkNoNavigation_CheckedChanged);
            // 
            // chkNoFavoritesBar
            // 
            chkNoFavoritesBar.AutoSize = true;
            chkNoFavoritesBar.Location = new Point(10, 65);
            chkNoFavoritesBar.Name = "chkNoFavoritesBar";
            chkNoFavoritesBar.Size = new Size(105, 17);
            chkNoFavoritesBar.TabIndex = 5;
            chkNoFavoritesBar.Text = "No Favorites Bar";
            chkNoFavoritesBar.UseVisualStyleBackColor = true;
            chkNoFavoritesBar.CheckedChanged += new EventHandler(chkNoFavorites_CheckedChanged);
            // 
            // chkNoCommandBar
            // 
            chkNoCommandBar.AutoSize = true;
            chkNoCommandBar.Location = new Point(10, 88);
            chkNoCommandBar.Name = "chkNoCommandBar";
            chkNoCommandBar.Size = new Size(109, 17);
            chkNoCommandBar.TabIndex = 6;
            chkNoCommandBar.Text = "No Command Bar";
            chkNoCommandBar.UseVisualStyleBackColor = true;
            chkNoCommandBar.CheckedChanged += new EventHandler(chkNoCommandBar_CheckedChanged);
            // 
            // chkNoTabs
            // 
            chkNoTabs.AutoSize = true;
            chkNoTabs.Location = new Point(139, 19);
            chkNoTabs.Name = "chkNoTabs";
            chkNoTabs.Size = new Size(67, 17);
            chkNoTabs.TabIndex = 9;
            chkNoTabs.Text = "No Tabs";
            chkNoTabs.UseVisualStyleBackColor = true;
            chkNoTabs.CheckedChanged += new EventHandler(chkNoTabs_CheckedChanged);
            // 
            // chkNoStatusBar
            // 
            chkNoStatusBar.AutoSize = true;
            chkNoStatusBar.Location = new Point(10, 134);
            chkNoStatusBar.Name = "chkNoStatusBar";
            chkNoStatusBar.Size = new Size(92, 17);
            chkNoStatusBar.TabIndex = 8;
            chkNoStatusBar.Text = "No Status Bar";
            chkNoStatusBar.UseVisualStyleBackColor = true;
            chkNoStatusBar.CheckedChanged += new EventHandler(chkNoStatusBar_CheckedChanged);
            // 
            // chkNoSearchBar
            // 
            chkNoSearchBar.AutoSize = true;
            chkNoSearchBar.Location = new Point(139, 42);
            chkNoSearchBar.Name = "chkNoSearchBar";
            chkNoSearchBar.Size = new Size(96, 17);
            chkNoSearchBar.TabIndex = 10;
            chkNoSearchBar.Text = "No Search Bar";
            chkNoSearchBar.UseVisualStyleBackColor = true;
            chkNoSearchBar.CheckedChanged += new EventHandler(chkNoSearchBar_CheckedChanged);
            // 
            // lblHomepageURL
            // 
            lblHomepageURL.AutoSize = true;
            lblHomepageURL.Location = new Point(16, 17);
            lblHomepageURL.Name = "lblHomepageURL";
            lblHomepageURL.Size = new Size(84, 13);
            lblHomepageURL.TabIndex = 15;
            lblHomepageURL.Text = "Homepage URL";
            // 
            // txtHomepageURL
            // 
            txtHomepageURL.Location = new Point(106, 14);
            txtHomepageURL.Name = "txtHomepageURL";
            txtHomepageURL.Size = new Size(159, 20);
            txtHomepageURL.TabIndex = 1;
            txtHomepageURL.TextChanged += new EventHandler(txtHomepageURL_TextChanged);
            // 
            // tabAllowedLinks
            // 
            tabAllowedLinks.Controls.Add(txtAddURL);
            tabAllowedLinks.Controls.Add(chkAllowedLinks);
            tabAllowedLinks.Controls.Add(btnGenerateWebpage);
            tabAllowedLinks.Controls.Add(lstNonRestrictedURLs);
            tabAllowedLinks.Controls.Add(btnEditURL);
            tabAllowedLinks.Controls.Add(btnAddURL);
            tabAllowedLinks.Controls.Add(lblAddURL);
            tabAllowedLinks.Controls.Add(btnRemoveURL);
            tabAllowedLinks.Controls.Add(lblAllowedURLs);
            tabAllowedLinks.Location = new Point(4, 22);
            tabAllowedLinks.Name = "tabAllowedLinks";
            tabAllowedLinks.Padding = new Padding(3);
            tabAllowedLinks.Size = new Size(442, 215);
            tabAllowedLinks.TabIndex = 1;
            tabAllowedLinks.Text = "Allowed Sites";
            tabAllowedLinks.UseVisualStyleBackColor = true;
            // 
            // tabAbout
            // 
            tabAbout.Controls.Add(btnDeactivate);
            tabAbout.Controls.Add(webBrowser);
            tabAbout.Controls.Add(picAlnenixLogo);
            tabAbout.Controls.Add(lblBuild);
            tabAbout.Controls.Add(lblProdVersion);
            tabAbout.Controls.Add(lblProductName);
            tabAbout.Controls.Add(lblAboutCopyright);
            tabAbout.Controls.Add(txtMachineID);
            tabAbout.Controls.Add(lblMachineID);
            tabAbout.Controls.Add(lblIEVerValue);
            tabAbout.Controls.Add(lblIEVer);
            tabAbout.Location = new Point(4, 22);
            tabAbout.Name = "tabAbout";
            tabAbout.Padding = new Padding(3);
            tabAbout.Size = new Size(442, 215);
            tabAbout.TabIndex = 2;
            tabAbout.Text = "About";
            tabAbout.UseVisualStyleBackColor = true;
            // 
            // btnDeactivate
            // 
            btnDeactivate.Location = new Point(6, 49);
            btnDeactivate.Name = "btnDeactivate";
            btnDeactivate.Size = new Size(73, 23);
            btnDeactivate.TabIndex = 11;
            btnDeactivate.Text = "Deactivate";
            btnDeactivate.UseVisualStyleBackColor = true;
            btnDeactivate.Visible = false;
            btnDeactivate.Click += new EventHandler(btnDeactivate_Click);
            // 
            // webBrowser
            // 
            webBrowser.AllowNavigation = false;
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.Location = new Point(362, 6);
            webBrowser.MinimumSize = new Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.Size = new Size(74, 20);
            webBrowser.TabIndex = 19;
            webBrowser.Visible = false;
            // 
            // picAlnenixLogo
            // 
            picAlnenixLogo.Image = (Image)resources.GetObject("picAlnenixLogo.Image");
            picAlnenixLogo.InitialImage = (Image)resources.GetObject("picAlnenixLogo.InitialImage");
            picAlnenixLogo.Location = new Point(6, 6);
            picAlnenixLogo.Name = "picAlnenixLogo";
            picAlnenixLogo.Size = new Size(94, 30);
            picAlnenixLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            picAlnenixLogo.TabIndex = 10;
            picAlnenixLogo.TabStop = false;
            // 
            // lblBuild
            // 
            lblBuild.AutoSize = true;
            lblBuild.Location = new Point(119, 54);
            lblBuild.Name = "lblBuild";
            lblBuild.Size = new Size(72, 13);
            lblBuild.TabIndex = 9;
            lblBuild.Text = "Build: 1.00.07";
            // 
            // lblProdVersion
            // 
            lblProdVersion.AutoSize = true;
            lblProdVersion.Location = new Point(119, 41);
            lblProdVersion.Name = "lblProdVersion";
            lblProdVersion.Size = new Size(60, 13);
            lblProdVersion.TabIndex = 7;
            lblProdVersion.Text = "Version 1.0";
            // 
            // lblProductName
            // 
            lblProductName.AutoSize = true;
            lblProductName.Location = new Point(119, 28);
            lblProductName.Name = "lblProductName";
            lblProductName.Size = new Size(137, 13);
            lblProductName.TabIndex = 6;
            lblProductName.Text = "Internet Explorer Lockdown";
            // 
            // lblAboutCopyright
            // 
            lblAboutCopyright.AutoSize = true;
            lblAboutCopyright.Location = new Point(119, 77);
            lblAboutCopyright.Name = "lblAboutCopyright";
            lblAboutCopyright.Size = new Size(242, 13);
            lblAboutCopyright.TabIndex = 5;
            lblAboutCopyright.Text = "Copyright © 2013 Alnenix, LLC. All rights reserved.";
            // 
            // txtMachineID
            // 
            txtMachineID.BackColor = SystemColors.ControlLightLight;
            txtMachineID.BorderStyle = BorderStyle.None;
            txtMachineID.Location = new Point(190, 169);
            txtMachineID.Name = "txtMachineID";
            txtMachineID.ReadOnly = true;
            txtMachineID.Size = new Size(246, 13);
            txtMachineID.TabIndex = 4;
            // 
            // lblMachineID
            // 
            lblMachineID.AutoSize = true;
            lblMachineID.Location = new Point(119, 169);
            lblMachineID.Name = "lblMachineID";
            lblMachineID.Size = new Size(65, 13);
            lblMachineID.TabIndex = 3;
            lblMachineID.Text = "Machine ID:";
            // 
            // lblIEVerValue
            // 
            lblIEVerValue.AutoSize = true;
            lblIEVerValue.Location = new Point(253, 152);
            lblIEVerValue.Name = "lblIEVerValue";
            lblIEVerValue.Size = new Size(54, 13);
            lblIEVerValue.TabIndex = 2;
            lblIEVerValue.Text = "undefined";
            // 
            // lblIEVer
            // 
            lblIEVer.AutoSize = true;
            lblIEVer.Location = new Point(119, 152);
            lblIEVer.Name = "lblIEVer";
            lblIEVer.Size = new Size(128, 13);
            lblIEVer.TabIndex = 1;
            lblIEVer.Text = "Internet Explorer Version: ";
            // 
            // chkEnableIELockdown
            // 
            chkEnableIELockdown.AutoSize = true;
            chkEnableIELockdown.Location = new Point(252, 263);
            chkEnableIELockdown.Name = "chkEnableIELockdown";
            chkEnableIELockdown.Size = new Size(125, 17);
            chkEnableIELockdown.TabIndex = 18;
            chkEnableIELockdown.Text = "Enable IE Lockdown";
            chkEnableIELockdown.UseVisualStyleBackColor = true;
            chkEnableIELockdown.CheckedChanged += new EventHandler(chkEnableIELockdown_CheckedChanged);
            // 
            // btnSetPassword
            // 
            btnSetPassword.Location = new Point(12, 259);
            btnSetPassword.Name = "btnSetPassword";
            btnSetPassword.Size = new Size(102, 23);
            btnSetPassword.TabIndex = 17;
            btnSetPassword.Text = "Set Password";
            btnSetPassword.UseVisualStyleBackColor = true;
            btnSetPassword.Click += new EventHandler(btnSetPassword_Click);
            // 
            // frmMainWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(474, 291);
            this.Controls.Add(btnSetPassword);
            this.Controls.Add(chkEnableIELockdown);
            this.Controls.Add(tabsIELockdown);
            this.Controls.Add(btnApply);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMainWindow";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Internet Explorer Lockdown";
            this.FormClosing += new FormClosingEventHandler(frmMainWindow_FormClosing);
            this.Load += new EventHandler(frmMainWindow_Load);
            tabsIELockdown.ResumeLayout(false);
            tabCustomizations.ResumeLayout(false);
            tabCustomizations.PerformLayout();
            grpOther.ResumeLayout(false);
            grpOther.PerformLayout();
            grpLayout.ResumeLayout(false);
            grpLayout.PerformLayout();
            tabAllowedLinks.ResumeLayout(false);
            tabAllowedLinks.PerformLayout();
            tabAbout.ResumeLayout(false);
            tabAbout.PerformLayout();
            ((ISupportInitialize)picAlnenixLogo).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Reads the major version straight from the embedded WebBrowser control, for example 11
        /// for version 11.0.9600.
        /// </summary>
        public int GetIEVerMajor()
        {
            return webBrowser.Version.Major;
        }

        /// <summary>
        /// Runs the startup sequence in this order: administrator check, About-tab values,
        /// restoring settings from the registry, showing the IE-version-dependent option, and
        /// finally the license check.
        /// </summary>
        private void frmMainWindow_Load(object sender, EventArgs e)
        {
            // Non-administrators get an error and the application exits. Applying changes writes
            // under HKLM, which requires elevated rights.
            if (!General.IsAdministrator())
            {
                MessageBox.Show("Internet Explorer Lockdown can only be run under the context of an administrator. " +
                    "Please log in as an administrator before proceeding.\n\nNote: If you'd like to apply Internet Explorer Lockdown settings to this user, " +
                    "change the User Account Type to Administrator, adjust the Interent Explorer Lockdown settings, then change the Type back to Standard User. " +
                    "See the Windows Help to learn how to adjust User Account Types.",
                    "Interent Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit does not stop this method by itself, so the return below is
                // needed to keep the rest of Load from running.
                Application.Exit();
                return;
            }

            // IE_VersionNumber was already computed in the constructor, so it is ready to display
            // here.
            lblIEVerValue.Text = IE_VersionNumber;
            txtMachineID.Text = funcs.GetMachineID();
            // Restoring the settings sets Checked and Text on controls, which fires their change
            // handlers. restoreSettings resets isChanged afterwards for that reason.
            restoreSettings();
            // No Browser Close is offered only for engines below major version 9. For example, 8
            // shows the box, while 9 or 11 keeps it hidden. Its stored value is still restored and
            // saved either way.
            if (webBrowser.Version.Major < 9)
            {
                chkNoClose.Visible = true;
            }

            // Check License Registration
            if (InitPassword == "OEM_PASSWORD_PLACEHOLDER") // We don't care about license activation with OEM installations
            {
                // The OEM path skips the whole license check and also removes the Set Password
                // button.
                btnSetPassword.Visible = false;
            }
            else
            {
                try
                {
                    // A failure to read the registration is logged to the event log, the user is
                    // told, and the form closes without running the rest of Load.
                    _Reg = RegistrationManager.GetCurrentRegistration(_AppName);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("Secure Lockdown", ex.ToString(), EventLogEntryType.Error);
                    MessageBox.Show("License registration error. Can not continue.\nThe licensing component can not determine unique machine id information. " +
                        "Please contact Alnenix support.", "Secure Lockdown");
                    this.Close();
                    return;
                }

                // The license is enforced only when Functions reports that registration is
                // required. Otherwise the registration read above is not acted on.
                if (funcs.IsRegistrationRequired())
                {
                    bool bRegistered = _Reg.IsRegistered();
                    if (!bRegistered)
                    {
                        // attempt to register automatically using device stored key
                        string sRegistrationKey = funcs.GetAutoRegistrationKey();
                        // The stored key must parse as a Guid. A FormatException from new Guid is
                        // caught together with any Register failure, logged, and leaves
                        // bRegistered false.
                        if (!string.IsNullOrEmpty(sRegistrationKey))
                        {
                            try
                            {
                                RegistrationManager.Register(_AppName, new Guid(sRegistrationKey));
                                // Reloads the registration after registering so that _Reg reflects
                                // the new state.
                                _Reg = RegistrationManager.GetCurrentRegistration(_AppName);
                                bRegistered = true;
                            }
                            catch (Exception ex)
                            {
                                EventLog.WriteEntry("Secure Lockdown", string.Format("Unable to autoregister using the stored key. Error: {0}", ex.Message), EventLogEntryType.Error);
                            }
                        }
                    }

                    // Still unregistered after the auto-register attempt, so the splash dialog is
                    // shown modally before the form continues loading.
                    if (!bRegistered)
                    {
                        frmSplash frmSp = new frmSplash();
                        frmSp.ShowDialog();
                    }
                    else
                    {
                        // Deactivate is offered only once the product is known to be registered.
                        if (InitPassword != "OEM_PASSWORD_PLACEHOLDER") btnDeactivate.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the form is first displayed, so the password prompt appears only after Load
        /// has filled the controls.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            // Determine whether a password has been set and secure the form interface if so
            RegistryKey rkSecureLock = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName);
            if (rkSecureLock != null)
            {
                // A missing or empty Password value means no prompt, and the form opens directly.
                string sSecureLockPassword = (string)rkSecureLock.GetValue("Password");
                rkSecureLock.Close();
                if ((sSecureLockPassword != null) && (sSecureLockPassword != string.Empty) && !_PasswordAsked)
                {
                    // The form stays hidden while the password dialog is open and is shown again
                    // once ShowDialog returns. Mono raises Shown again from that Show(): asked once.
                    _PasswordAsked = true;
                    this.Hide();
                    frmPassword frmPswd = new frmPassword();
                    frmPswd.ShowDialog();
                    Show();
                }
            }

            // The base call raises the Shown event after any password prompt has finished.
            base.OnShown(e);
        }

        /// <summary>
        /// Clears the whole PRPolicy tree before rewriting it. Without this, a list that shrinks
        /// from 5 to 3 sites would leave subkeys 3 and 4 behind. The empty catch covers the case
        /// where the tree does not exist yet.
        /// </summary>
        private void applyAllowedURLList()
        {
            // Clear the previous registry entries first
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy");
            }
            catch { }

            // A failed save is reported to the user, but applyChanges carries on with its
            // remaining steps.
            if (!saveAllowedURLs())
            {
                MessageBox.Show("Couldn't save Allowed Site List.", "Interent Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes PRNumPolicy as the item count. Item i then gets subkey i with PRPPolicyAttribute
        /// 2, a PRPPolicySub child declaring one URL expression, and PRPPolicySub\0 holding the URL
        /// details. Any exception makes the method return false.
        /// </summary>
        private bool saveAllowedURLs()
        {
            try
            {
                int iRestrictedURLItemCount = lstNonRestrictedURLs.Items.Count;
                RegistryKey rkPolicyRoot = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy");
                rkPolicyRoot.SetValue("PRNumPolicy", iRestrictedURLItemCount, RegistryValueKind.DWord);
                for (int ctrLoop = 0; ctrLoop < iRestrictedURLItemCount; ctrLoop++)
                {
                    RegistryKey rkRestrictedSite = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy\" + ctrLoop.ToString());
                    rkRestrictedSite.SetValue("PRPPolicyAttribute", 2, RegistryValueKind.DWord);
                    RegistryKey rkPRPolicySub = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy\" + ctrLoop.ToString() + @"\PRPPolicySub");
                    rkPRPolicySub.SetValue("PRNumURLExpressions", 1, RegistryValueKind.DWord);
                    RegistryKey rkPRPolicySubItem = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Ratings\PICSRules\.Default\0\PRPolicy\" + ctrLoop.ToString() + @"\PRPPolicySub\0");
                    rkPRPolicySubItem.SetValue("PRBUInternetPattern", 1, RegistryValueKind.DWord);
                    rkPRPolicySubItem.SetValue("PRBUSpecified", 31, RegistryValueKind.DWord);
                    rkPRPolicySubItem.SetValue("PRBUUrl", lstNonRestrictedURLs.Items[ctrLoop].ToString());
                    // The scheme picks which host, port, scheme and path values are written. An
                    // empty scheme is handled by the else branch below.
                    string sScheme = SecureLockdownUtils.GetURLScheme(lstNonRestrictedURLs.Items[ctrLoop].ToString());
                    // PRBUNonWild is derived from the scheme and from whether the URL has a
                    // non-empty path.
                    rkPRPolicySubItem.SetValue("PRBUNonWild", SecureLockdownUtils.GetPRBUNonWildVal(sScheme, (SecureLockdownUtils.GetURLPath(lstNonRestrictedURLs.Items[ctrLoop].ToString()) != string.Empty)), RegistryValueKind.DWord);
                    
                    if (sScheme != string.Empty)
                    {
                        // http, https and ftp get host, port, scheme and an optional path. file
                        // gets a path and the scheme. A UNC path ("\\") gets host and port only.
                        // Any other scheme gets just the common values written above.
                        switch (sScheme)
                        {
                            case "http":
                            case "https":
                            case "ftp":
                                rkPRPolicySubItem.SetValue("PRBUHost", SecureLockdownUtils.GetURLHost(lstNonRestrictedURLs.Items[ctrLoop].ToString()));
                                rkPRPolicySubItem.SetValue("PRBUPort", SecureLockdownUtils.GetURLSchemePort(lstNonRestrictedURLs.Items[ctrLoop].ToString(), sScheme));
                                rkPRPolicySubItem.SetValue("PRBUScheme", sScheme);
                                string sPath = SecureLockdownUtils.GetURLPath(lstNonRestrictedURLs.Items[ctrLoop].ToString());
                                // The PRBUPath value is written only when the URL actually has a
                                // path.
                                if (sPath != string.Empty) rkPRPolicySubItem.SetValue("PRBUPath", sPath);
                                break;
                            case "file":
                                rkPRPolicySubItem.SetValue("PRBUPath", SecureLockdownUtils.GetURLFilePath(lstNonRestrictedURLs.Items[ctrLoop].ToString()));
                                rkPRPolicySubItem.SetValue("PRBUScheme", sScheme);
                                break;
                            case @"\\": // UNC paths
                                rkPRPolicySubItem.SetValue("PRBUHost", SecureLockdownUtils.GetURLHost(lstNonRestrictedURLs.Items[ctrLoop].ToString()));
                                rkPRPolicySubItem.SetValue("PRBUPort", SecureLockdownUtils.GetURLSchemePort(lstNonRestrictedURLs.Items[ctrLoop].ToString(), sScheme));
                                break;
                        }
                    }
                    else
                    {
                        // A bare entry such as "example.com" is stored whole as PRBUHost, with
                        // PRBUPort set to the string "80".
                        rkPRPolicySubItem.SetValue("PRBUHost", lstNonRestrictedURLs.Items[ctrLoop].ToString());
                        rkPRPolicySubItem.SetValue("PRBUPort", "80");
                    }
                    // Closes the per-item keys from the innermost outward before the loop moves to
                    // the next index.
                    rkPRPolicySubItem.Close();
                    rkPRPolicySub.Close();
                    rkRestrictedSite.Close();
                }
                rkPolicyRoot.Close();
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Saves the per-user flags first. saveUserSettings handles its own errors, so a failed
        /// save does not stop the policy steps that follow.
        /// </summary>
        private void applyChanges()
        {
            // About to change one or more of the options and needs to be persisted
            saveUserSettings();

            // Allowed links are enabled only when both the Allowed Sites box and the lockdown box
            // are checked. Checking Allowed Sites alone disables them.
            if (chkAllowedLinks.Checked && chkEnableIELockdown.Checked)
            {
                SecureLockdownUtils.EnableAllowedLinks();
            }
            else
            {
                SecureLockdownUtils.DisableAllowedLinks();
            }
            // The site list is rewritten on every apply, whether or not allowed links are enabled.
            applyAllowedURLList();
            if (chkEnableIELockdown.Checked)
            {
                funcs.EnableIELockdown();
            }
            else
            {
                funcs.DisableIELockdown();
            }
            // Clears the pending state only after all steps have run, so closing the form
            // afterwards does not prompt.
            isChanged = false;
            btnApply.Enabled = false;
            btnEditURL.Enabled = false;
            btnRemoveURL.Enabled = false;
        }

        /// <summary>
        /// Saves each checkbox as a 1 or 0 integer. An int passed to SetValue is stored as a DWORD,
        /// which restoreSettings casts back to int.
        /// </summary>
        private void saveUserSettings()
        {
            try
            {
                RegistryKey rkSecureLock = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
                RegistryKey rkIEMain = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\");
                // The start page is written only when lockdown is enabled and the box is not
                // empty. Otherwise the existing Start Page value is left unchanged.
                if (txtHomepageURL.Text != string.Empty && chkEnableIELockdown.Checked)
                {
                    rkIEMain.SetValue("Start Page", txtHomepageURL.Text);
                }
                if (chkEnableIELockdown.Checked)
                    rkSecureLock.SetValue("EnableIELockdown", 1);
                else
                    rkSecureLock.SetValue("EnableIELockdown", 0);
                if (chkAllowedLinks.Checked)
                    rkSecureLock.SetValue("AllowedLinks", 1);
                else
                    rkSecureLock.SetValue("AllowedLinks", 0);
                if (chkNoClose.Checked)
                    rkSecureLock.SetValue("NoClose", 1);
                else
                    rkSecureLock.SetValue("NoClose", 0);
                if (chkNoOpenDialog.Checked)
                    rkSecureLock.SetValue("NoOpenDialog", 1);
                else
                    rkSecureLock.SetValue("NoOpenDialog", 0);
                if (chkNoNewWindow.Checked)
                    rkSecureLock.SetValue("NoNewWindow", 1);
                else
                    rkSecureLock.SetValue("NoNewWindow", 0);
                if (chkNoRightClickMenu.Checked)
                    rkSecureLock.SetValue("NoRightClick", 1);
                else
                    rkSecureLock.SetValue("NoRightClick", 0);
                if (chkNoPrivateBrowsing.Checked)
                    rkSecureLock.SetValue("NoPrivateBrowsing", 1);
                else
                    rkSecureLock.SetValue("NoPrivateBrowsing", 0);
                if (chkLockBarMenu.Checked)
                    rkSecureLock.SetValue("LockedBarsMenus", 1);
                else
                    rkSecureLock.SetValue("LockedBarsMenus", 0);
                if (chkNoCommandBar.Checked)
                    rkSecureLock.SetValue("NoCommandBar", 1);
                else
                    rkSecureLock.SetValue("NoCommandBar", 0);
                if (chkNoTabs.Checked)
                    rkSecureLock.SetValue("NoTabs", 1);
                else
                    rkSecureLock.SetValue("NoTabs", 0);
                if (chkNoFavoritesBar.Checked)
                    rkSecureLock.SetValue("NoFavoritesBar", 1);
                else
                    rkSecureLock.SetValue("NoFavoritesBar", 0);
                if (chkNoDownloads.Checked)
                    rkSecureLock.SetValue("NoDownload", 1);
                else
                    rkSecureLock.SetValue("NoDownload", 0);
                if (chkNoPrinting.Checked)
                    rkSecureLock.SetValue("NoPrint", 1);
                else
                    rkSecureLock.SetValue("NoPrint", 0);
                if (chkNoNavigation.Checked)
                    rkSecureLock.SetValue("NoNavigation", 1);
                else
                    rkSecureLock.SetValue("NoNavigation", 0);
                if (chkNoMenuBar.Checked)
                    rkSecureLock.SetValue("NoMenuBar", 1);
                else
                    rkSecureLock.SetValue("NoMenuBar", 0);
                if (chkNoStatusBar.Checked)
                    rkSecureLock.SetValue("NoStatusBar", 1);
                else
                    rkSecureLock.SetValue("NoStatusBar", 0);
                if (chkNoSearchBar.Checked)
                    rkSecureLock.SetValue("NoSearchBar", 1);
                else
                    rkSecureLock.SetValue("NoSearchBar", 0);
                // Both keys are closed only on success. Any exception skips straight to the catch,
                // which shows and logs the error.
                rkSecureLock.Close();
                rkIEMain.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Application error. Unable to save current user settings.\n" + ex.Message, "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EventLog.WriteEntry("Internet Explorer Lockdown", "Application error. Unable to save current user settings.\n" + ex.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Opens both keys read-only. The allowed sites come from the policy registry through
        /// SecureLockdownUtils, and the checkbox states come from the app key.
        /// </summary>
        private void restoreSettings()
        {
            RegistryKey rkSecureLock = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName);
            RegistryKey rkIEMain = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\");

            try
            {
                // Restore the allowed site list
                int iRestrictedURLItemCount = SecureLockdownUtils.GetNumberOfAllowedRegURLs();
                // AddRange runs only when at least one site is stored, so a count of 0 leaves the
                // list empty.
                if (iRestrictedURLItemCount > 0) lstNonRestrictedURLs.Items.AddRange(SecureLockdownUtils.GetAllowedURLRegList(iRestrictedURLItemCount));

                // Restore IE Lockdown options
                string sHomePageURL = (string)rkIEMain.GetValue("Start Page");
                // Setting Text fires TextChanged and marks the form changed. The reset at the end
                // of this method undoes that.
                txtHomepageURL.Text = sHomePageURL;
                // This can only check the box, never clear it. Together with the stored
                // AllowedLinks value below, the box ends up checked if either source says it is
                // enabled.
                if (SecureLockdownUtils.IsAllowedLinksEnabled())
                    chkAllowedLinks.Checked = true;

                // Without the app key, every checkbox keeps its unchecked default.
                if (rkSecureLock != null)
                {
                    // Each value is cast straight to int. A missing value makes the cast throw,
                    // and the outer catch then logs the error and skips the remaining boxes and
                    // the reset below.
                    int iValue = (int)rkSecureLock.GetValue("EnableIELockdown");
                    if (iValue == 1) chkEnableIELockdown.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("AllowedLinks");
                    if (iValue == 1) chkAllowedLinks.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoClose");
                    if (iValue == 1) chkNoClose.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoOpenDialog");
                    if (iValue == 1) chkNoOpenDialog.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoNewWindow");
                    if (iValue == 1) chkNoNewWindow.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoRightClick");
                    if (iValue == 1) chkNoRightClickMenu.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("LockedBarsMenus");
                    if (iValue == 1) chkLockBarMenu.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoCommandBar");
                    if (iValue == 1) chkNoCommandBar.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoTabs");
                    if (iValue == 1) chkNoTabs.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoFavoritesBar");
                    if (iValue == 1) chkNoFavoritesBar.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoDownload");
                    if (iValue == 1) chkNoDownloads.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoPrint");
                    if (iValue == 1) chkNoPrinting.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoNavigation");
                    if (iValue == 1) chkNoNavigation.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoMenuBar");
                    if (iValue == 1) chkNoMenuBar.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoStatusBar");
                    if (iValue == 1) chkNoStatusBar.Checked = true;

                    iValue = (int)rkSecureLock.GetValue("NoSearchBar");
                    if (iValue == 1) chkNoSearchBar.Checked = true;

                    // NoPrivateBrowsing alone has its own try, so if that value is absent the box
                    // stays unchecked and the restore still completes.
                    try
                    {
                        iValue = (int)rkSecureLock.GetValue("NoPrivateBrowsing");
                        if (iValue == 1) chkNoPrivateBrowsing.Checked = true;
                    }
                    catch { }
                }
                // Reset the form change status
                isChanged = false;
                // The controls set above fired their change handlers, so this reset makes freshly
                // loaded settings count as unchanged.
                btnApply.Enabled = false;
                btnEditURL.Enabled = false;
                btnRemoveURL.Enabled = false;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Internet Explorer Lockdown", "Application error. Unable to restore current user settings.\n" + ex.ToString(), EventLogEntryType.Error);
            }
            finally
            {
                // The finally block closes whichever keys were opened, even when the restore fails
                // partway through.
                if (rkSecureLock != null) rkSecureLock.Close();
                if (rkIEMain != null) rkIEMain.Close();
            }
        }


        private bool generateWebpage()
        {
            string commonDocumentsDir = funcs.GetCommonDocumentsFolder();
            string sAllowedWebpage = ("file://" + commonDocumentsDir + @"\AllowedSites.htm").ToLower();
            // Contains compares strings exactly. An entry for the same file typed with different
            // letter case does not match, so this lowercase URL is added alongside it.
            if (!lstNonRestrictedURLs.Items.Contains(sAllowedWebpage))
            {
                // Inserting at Count appends the item to the end of the list.
                lstNonRestrictedURLs.Items.Insert(lstNonRestrictedURLs.Items.Count, sAllowedWebpage);
                btnEditURL.Enabled = true;
                btnRemoveURL.Enabled = true;
                btnApply.Enabled = true;
                isChanged = true;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(getHTML());
            // Writes to the path without lowercasing it. The StreamWriter replaces any existing
            // file.
            using (StreamWriter outfile = new StreamWriter(commonDocumentsDir + @"\AllowedSites.htm"))
            {
                outfile.Write(sb.ToString());
            }
            DialogResult result = MessageBox.Show("A webpage called 'AllowedSites.htm' has been saved under the '" + commonDocumentsDir + "' folder (Public Documents).\n\nOpen your Documents folder, then double-click on this file to open Internet Explorer to this page. Make this page a homepage or a Favorite to get quick access to allowed websites.\n\nWould you like to open Internet Explorer now at this page?",
                "Internet Explorer Lockdown", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                Process process = new Process();
                // Opens the lowercase file URL in Internet Explorer.
                process.StartInfo = new ProcessStartInfo("iexplore.exe", sAllowedWebpage);
                process.Start();
            }
            else
                return false; // Don't show confirmation msg
            // The only caller ignores this result.
            return true;
        }

        /// <summary>
        /// Copies the list items into an array, then renders an html page. The head holds a title
        /// and two CSS classes, and the body holds a bold heading followed by one paragraph per
        /// site containing a link whose text is the URL itself.
        /// </summary>
        private string getHTML()
        {
            int iURLItemCount = lstNonRestrictedURLs.Items.Count;
            string[] sAllowedURLs = new string[iURLItemCount];
            for (int ctrLoopURL = 0; ctrLoopURL < iURLItemCount; ctrLoopURL++)
            {
                sAllowedURLs[ctrLoopURL] = lstNonRestrictedURLs.Items[ctrLoopURL].ToString();
            }

            using (StringWriter StrWriter = new StringWriter())
            {
                using (HtmlTextWriter HtmlWriter = new HtmlTextWriter(StrWriter))
                {
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.Title);
                    HtmlWriter.Write("Allowed Sites");
                    HtmlWriter.RenderEndTag();
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.Style);
                    HtmlWriter.Write(".style1 {font-family: Arial, Helvetica, sans-serif; font-size: large;"
                    + "\tcolor: #3366FF;}");
                    HtmlWriter.Write(".style2 {font-family: Arial, Helvetica, sans-serif;}");
                    HtmlWriter.RenderEndTag();
                    HtmlWriter.RenderEndTag();
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);
                    HtmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "style1");
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                    HtmlWriter.RenderBeginTag(HtmlTextWriterTag.B);
                    HtmlWriter.Write("Allowed Sites");
                    HtmlWriter.RenderEndTag();
                    HtmlWriter.RenderEndTag();
                    foreach (string s in sAllowedURLs)
                    {
                        HtmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "style2");
                        HtmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                        // The third argument asks HtmlTextWriter to encode the href value.
                        HtmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, s, true);
                        HtmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        HtmlWriter.Write(s);
                        HtmlWriter.RenderEndTag();
                        HtmlWriter.RenderEndTag();
                    }
                    // These two calls close body and html, the tags still left open.
                    HtmlWriter.RenderEndTag();
                    HtmlWriter.RenderEndTag();
                }
                // HtmlWriter wrote straight into StrWriter, so its buffer now holds the complete
                // page.
                return StrWriter.ToString();
            }
        }

        /// <summary>
        /// Asks only when there are pending edits. No returns without applying, and nothing here
        /// cancels the close, so the form closes whichever answer is given.
        /// </summary>
        private void checkForChanges()
        {
            if (isChanged)
            {
                DialogResult userResponse = MessageBox.Show("You have made one or more changes to the settings.\nWould you like to apply them now?", "Internet Explorer Lockdown",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (userResponse == DialogResult.No)
                {
                    return;
                }
                else applyChanges();
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Applies everything at once. There is no per-control apply.
            applyChanges();
        }

        private void btnAddURL_Click(object sender, EventArgs e)
        {
            // ValidateURL decides what counts as a valid entry. Invalid text stays in the box with
            // focus for correction.
            if (SecureLockdownUtils.ValidateURL(txtAddURL.Text))
            {
                // Appends the entry without checking for duplicates. The same site added twice is
                // written as two policy entries on apply.
                lstNonRestrictedURLs.Items.Insert(lstNonRestrictedURLs.Items.Count, txtAddURL.Text);
                txtAddURL.Text = string.Empty;
                isChanged = true;
                btnApply.Enabled = true;
            }
            else
            {
                MessageBox.Show("\"" + txtAddURL.Text + "\" is not a valid URL.", "Interent Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtAddURL.Focus();
            }
        }

        private void btnRemoveURL_Click(object sender, EventArgs e)
        {
            // Removing clears the selection, so Edit and Remove are disabled until another item is
            // selected.
            lstNonRestrictedURLs.Items.Remove(lstNonRestrictedURLs.SelectedItem);
            btnEditURL.Enabled = false;
            btnRemoveURL.Enabled = false;
            isChanged = true;
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Edit moves the selected site into the Site box and removes it from the list. It returns
        /// only when Add is clicked, so applying before that saves the list without it.
        /// </summary>
        private void btnEditURL_Click(object sender, EventArgs e)
        {
            txtAddURL.Text = (string)lstNonRestrictedURLs.SelectedItem;
            lstNonRestrictedURLs.Items.Remove(lstNonRestrictedURLs.SelectedItem);
            btnEditURL.Enabled = false;
            btnRemoveURL.Enabled = false;
            isChanged = true;
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Any selection change enables Edit and Remove. They are disabled again after a remove, an
        /// edit or an apply.
        /// </summary>
        private void lstNonRestrictedURLs_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnEditURL.Enabled = true;
            btnRemoveURL.Enabled = true;
        }

        private void btnGenerateWebpage_Click(object sender, EventArgs e)
        {
            // The result of generateWebpage is not used here.
            generateWebpage();
        }

        private void frmMainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs before the form closes, so any pending edits can still be applied.
            checkForChanges();
        }

        /// <summary>
        /// This and the option handlers below each just mark the form as changed and enable Apply.
        /// Nothing is written until Apply is clicked or the close prompt is accepted.
        /// </summary>
        private void chkEnableAllowedLinks_CheckStateChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void txtHomepageURL_TextChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkKioskMode_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkLockBarMenu_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoNavigation_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoFavorites_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoCommandBar_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoMenuBar_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoStatusBar_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoTabs_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoSearchBar_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoNewWindow_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoOpenDialog_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoPrinting_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoDownloads_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoRightClickMenu_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkEnableIELockdown_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoClose_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        private void chkNoPrivateBrowsing_CheckedChanged(object sender, EventArgs e)
        {
            isChanged = true;
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Opens the password setup dialog modally. Its result is not used here.
        /// </summary>
        private void btnSetPassword_Click(object sender, EventArgs e)
        {
            frmPasswordConfig frmPswdConfig = new frmPasswordConfig();
            frmPswdConfig.ShowDialog();
        }

        /// <summary>
        /// The kiosk shortcut is built from the homepage text as typed, whether or not that text
        /// has been applied yet.
        /// </summary>
        private void btnCreateKioskShortcut_Click(object sender, EventArgs e)
        {
            if (txtHomepageURL.Text != string.Empty)
            {
                funcs.GenerateShortcut(txtHomepageURL.Text);
                MessageBox.Show("A Windows shortcut to Internet Explorer Kiosk Mode has been saved to your Desktop. Double-click on it to open IE in kiosk mode with your homepage.",
                    "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Please enter a Homepage URL before continuing.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtHomepageURL.Focus();
            }
        }

        /// <summary>
        /// Asks for confirmation first, where Cancel leaves everything unchanged. It then
        /// unregisters through RegistrationManager. On failure it shows the error and keeps the
        /// application open. On success it tells the user and exits.
        /// </summary>
        private void btnDeactivate_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("Are you sure you want to deactivate your product registration?\nDoing so will allow you to install and activate Internet Explorer Lockdown on a different computer.", "Internet Explorer Lockdown", MessageBoxButtons.OKCancel);
            if (dr == DialogResult.Cancel)
            {
                return; //leave form
            }

            //Deactivate
            try
            {
                //attempt to unregister
                RegistrationManager.Unregister(_AppName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error deactivating product. Please try again.\nBe sure the system is connected to the Internet.\n" + ex.Message, "Internet Explorer Lockdown");
                return;
            }
            MessageBox.Show("You have successfully deactivated Internet Explorer Lockdown.\nPress OK to close the application, then uninstall it.", "Internet Explorer Lockdown");
            Application.Exit();
        }
    }
}
