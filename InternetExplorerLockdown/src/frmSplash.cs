using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alnenix.Licensing.Client;

namespace InternetExplorerLockdown
{
    /// <summary>
    /// Activation dialog, shown while the product is not registered: activates online with the
    /// product key, saves an activation request file for an offline activation, or loads the
    /// activation file made from it. Closing it while still unregistered ends the program.
    /// </summary>
    public class frmSplash : Form
    {
        private Label lblInfo;
        private Label lblProductKey;
        private TextBox txtProductKey;
        private Button btnActivate;
        private Button btnSaveRequest;
        private Button btnLoadActivation;
        private Button btnClose;
        private SaveFileDialog dlgSaveRequest;
        private OpenFileDialog dlgLoadActivation;
        private string _AppName = "InternetExplorerLockdown";
        private Functions funcs = new Functions();
        private IContainer components = null;

        public frmSplash()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblInfo = new Label();
            lblProductKey = new Label();
            txtProductKey = new TextBox();
            btnActivate = new Button();
            btnSaveRequest = new Button();
            btnLoadActivation = new Button();
            btnClose = new Button();
            dlgSaveRequest = new SaveFileDialog();
            dlgLoadActivation = new OpenFileDialog();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            lblInfo.Location = new Point(12, 9);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(360, 42);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "Internet Explorer Lockdown is not activated. Enter your product key and activate online, or save an activation request file and load the activation file you receive for it.";
            // 
            // lblProductKey
            // 
            lblProductKey.AutoSize = true;
            lblProductKey.Location = new Point(12, 63);
            lblProductKey.Name = "lblProductKey";
            lblProductKey.Size = new Size(65, 13);
            lblProductKey.TabIndex = 1;
            lblProductKey.Text = "Product Key";
            // 
            // txtProductKey
            // 
            txtProductKey.Location = new Point(83, 60);
            txtProductKey.Name = "txtProductKey";
            txtProductKey.Size = new Size(289, 20);
            txtProductKey.TabIndex = 2;
            // 
            // btnActivate
            // 
            btnActivate.Location = new Point(12, 92);
            btnActivate.Name = "btnActivate";
            btnActivate.Size = new Size(110, 23);
            btnActivate.TabIndex = 3;
            btnActivate.Text = "Activate Online";
            btnActivate.UseVisualStyleBackColor = true;
            btnActivate.Click += new EventHandler(btnActivate_Click);
            // 
            // btnSaveRequest
            // 
            btnSaveRequest.Location = new Point(137, 92);
            btnSaveRequest.Name = "btnSaveRequest";
            btnSaveRequest.Size = new Size(110, 23);
            btnSaveRequest.TabIndex = 4;
            btnSaveRequest.Text = "Save Request File";
            btnSaveRequest.UseVisualStyleBackColor = true;
            btnSaveRequest.Click += new EventHandler(btnSaveRequest_Click);
            // 
            // btnLoadActivation
            // 
            btnLoadActivation.Location = new Point(262, 92);
            btnLoadActivation.Name = "btnLoadActivation";
            btnLoadActivation.Size = new Size(110, 23);
            btnLoadActivation.TabIndex = 5;
            btnLoadActivation.Text = "Load Activation File";
            btnLoadActivation.UseVisualStyleBackColor = true;
            btnLoadActivation.Click += new EventHandler(btnLoadActivation_Click);
            // 
            // btnClose
            // 
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(297, 130);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 6;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // dlgSaveRequest
            // 
            dlgSaveRequest.FileName = "ActivationRequest.txt";
            dlgSaveRequest.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            // 
            // dlgLoadActivation
            // 
            dlgLoadActivation.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            // 
            // frmSplash
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnClose;
            this.ClientSize = new Size(384, 165);
            this.Controls.Add(lblInfo);
            this.Controls.Add(lblProductKey);
            this.Controls.Add(txtProductKey);
            this.Controls.Add(btnActivate);
            this.Controls.Add(btnSaveRequest);
            this.Controls.Add(btnLoadActivation);
            this.Controls.Add(btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSplash";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Activate Internet Explorer Lockdown";
            this.FormClosing += new FormClosingEventHandler(frmSplash_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Tells the user when the product key is empty or not a valid key.
        /// </summary>
        private bool checkProductKey()
        {
            // The key is trimmed here and again at each use, so spaces around a pasted key are not
            // refused.
            string sProductKey = txtProductKey.Text.Trim();
            // TryParse only checks the form of the key. Callers parse the trimmed text again
            // themselves.
            Guid licenseKey;
            if (sProductKey == string.Empty)
                MessageBox.Show("Please enter your product key.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (!Guid.TryParse(sProductKey, out licenseKey))
                MessageBox.Show("\"" + sProductKey + "\" is not a valid product key.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                return true;
            // This is reached only after one of the two warnings, with focus back in the key box
            // for a correction.
            txtProductKey.Focus();
            return false;
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            if (!checkProductKey()) return;
            // Any exception is shown with its message, and the dialog stays open so another key or
            // the offline route can be tried.
            try
            {
                RegistrationManager.Register(_AppName, new Guid(txtProductKey.Text.Trim()));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not activate Internet Explorer Lockdown. Please check the product key and the connection to the Internet.\n\n" + ex.Message, "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show("Internet Explorer Lockdown has been activated.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Close runs frmSplash_FormClosing, which lets the program go on only if the
            // registration now holds.
            this.Close();
        }

        private void btnSaveRequest_Click(object sender, EventArgs e)
        {
            // No request file is made without a well-formed key. Cancelling the save dialog does
            // nothing.
            if (!checkProductKey() || dlgSaveRequest.ShowDialog() != DialogResult.OK) return;
            funcs.GenerateRegistrationRequestFile(txtProductKey.Text.Trim(), dlgSaveRequest.FileName);
            // The message is shown only when the file exists afterwards. Otherwise nothing more is
            // said here.
            if (File.Exists(dlgSaveRequest.FileName))
                MessageBox.Show("The activation request has been saved to '" + dlgSaveRequest.FileName + "'. Send it to Alnenix, then load the activation file you receive with 'Load Activation File'.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnLoadActivation_Click(object sender, EventArgs e)
        {
            // RegisterFromFile tells the user why a file is refused.
            if (dlgLoadActivation.ShowDialog() == DialogResult.OK && funcs.RegisterFromFile(dlgLoadActivation.FileName))
            {
                MessageBox.Show("Internet Explorer Lockdown has been activated.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // As with online activation, closing is let through by FormClosing only once
                // registered.
                this.Close();
            }
        }

        private void frmSplash_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The licence check stays in force: unregistered, the program ends here, from inside
            // the main window's Load.
            if (!RegistrationManager.GetCurrentRegistration(_AppName).IsRegistered())
                Environment.Exit(0);
        }
    }
}
