using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Alnenix.Utilities;

namespace InternetExplorerLockdown
{
    /// <summary>
    /// Sets the password that frmPassword asks for at the next start, stored encrypted under the
    /// current user's settings key. An empty password clears it.
    /// </summary>
    public class frmPasswordConfig : Form
    {
        private Label lblNewPassword;
        private TextBox txtNewPassword;
        private Label lblConfirmPassword;
        private TextBox txtConfirmPassword;
        private Button btnOK;
        private Button btnCancel;
        private string _AppName = "InternetExplorerLockdown";
        private IContainer components = null;

        public frmPasswordConfig()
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
            lblNewPassword = new Label();
            txtNewPassword = new TextBox();
            lblConfirmPassword = new Label();
            txtConfirmPassword = new TextBox();
            btnOK = new Button();
            btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblNewPassword
            // 
            lblNewPassword.AutoSize = true;
            lblNewPassword.Location = new Point(12, 15);
            lblNewPassword.Name = "lblNewPassword";
            lblNewPassword.Size = new Size(78, 13);
            lblNewPassword.TabIndex = 0;
            lblNewPassword.Text = "New Password";
            // 
            // txtNewPassword
            // 
            txtNewPassword.Location = new Point(110, 12);
            txtNewPassword.Name = "txtNewPassword";
            txtNewPassword.PasswordChar = '*';
            txtNewPassword.Size = new Size(152, 20);
            txtNewPassword.TabIndex = 1;
            // 
            // lblConfirmPassword
            // 
            lblConfirmPassword.AutoSize = true;
            lblConfirmPassword.Location = new Point(12, 41);
            lblConfirmPassword.Name = "lblConfirmPassword";
            lblConfirmPassword.Size = new Size(91, 13);
            lblConfirmPassword.TabIndex = 2;
            lblConfirmPassword.Text = "Confirm Password";
            // 
            // txtConfirmPassword
            // 
            txtConfirmPassword.Location = new Point(110, 38);
            txtConfirmPassword.Name = "txtConfirmPassword";
            txtConfirmPassword.PasswordChar = '*';
            txtConfirmPassword.Size = new Size(152, 20);
            txtConfirmPassword.TabIndex = 3;
            // 
            // btnOK
            // 
            btnOK.Location = new Point(106, 68);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 4;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(187, 68);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmPasswordConfig
            // 
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(274, 103);
            this.Controls.Add(lblNewPassword);
            this.Controls.Add(txtNewPassword);
            this.Controls.Add(lblConfirmPassword);
            this.Controls.Add(txtConfirmPassword);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPasswordConfig";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Set Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A mismatch returns before the registry is touched, so the stored password stays as it
        /// was.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtNewPassword.Text != txtConfirmPassword.Text)
            {
                MessageBox.Show("The passwords do not match.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtConfirmPassword.Focus();
                return;
            }
            // CreateSubKey opens the key or creates it, so the first save also works for a user
            // who has no key yet. This is the same path frmPassword reads.
            RegistryKey rkSecureLock = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
            // An empty password is stored empty, which the main window reads as no password.
            rkSecureLock.SetValue("Password", txtNewPassword.Text == string.Empty ? string.Empty : ConfigurationUtils.EncryptValue(txtNewPassword.Text));
            rkSecureLock.Close();
            // This closes the dialog. Cancel leaves DialogResult.Cancel and writes nothing, since
            // this form has no FormClosing handler.
            this.DialogResult = DialogResult.OK;
        }
    }
}
