using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Alnenix.Utilities;

namespace InternetExplorerLockdown
{
    /// <summary>
    /// Asks for the password set with frmPasswordConfig before the main window is shown. A wrong
    /// password is told and asked again; Cancel or closing the dialog ends the program.
    /// </summary>
    public class frmPassword : Form
    {
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOK;
        private Button btnCancel;
        private string _AppName = "InternetExplorerLockdown";
        private IContainer components = null;

        public frmPassword()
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
            lblPassword = new Label();
            txtPassword = new TextBox();
            btnOK = new Button();
            btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new Point(12, 15);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(53, 13);
            lblPassword.TabIndex = 0;
            lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(71, 12);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(191, 20);
            txtPassword.TabIndex = 1;
            // 
            // btnOK
            // 
            btnOK.Location = new Point(106, 42);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(187, 42);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmPassword
            // 
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(274, 77);
            this.Controls.Add(lblPassword);
            this.Controls.Add(txtPassword);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPassword";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Internet Explorer Lockdown";
            this.FormClosing += new FormClosingEventHandler(frmPassword_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The stored password is read again on every try, so a password set in frmPasswordConfig
        /// takes effect at once.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            RegistryKey rkSecureLock = Registry.CurrentUser.OpenSubKey(@"Software\Alnenix\" + _AppName);
            string sPassword = ConfigurationUtils.GetRegSetting(rkSecureLock, "Password", string.Empty, true);
            rkSecureLock.Close();
            // frmPasswordConfig stores the password encrypted and an empty one as empty; the value
            // read here is compared straight with what was typed.
            if (txtPassword.Text == sPassword)
            {
                // This closes the modal dialog, and FormClosing then lets the program go on.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show("The password is not correct.", "Internet Explorer Lockdown", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // DialogResult stays unset, so the dialog stays open for another try.
                txtPassword.Text = string.Empty;
                txtPassword.Focus();
            }
        }

        private void frmPassword_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Without the right password the program ends here, before the main window shows again.
            if (this.DialogResult != DialogResult.OK)
                Environment.Exit(0);
        }
    }
}
