/*
 * Builds a fixed-size, centred dialog whose two buttons carry DialogResult values, so a ShowDialog
 * caller gets OK or Cancel without click handlers; Enter picks Sign Out and Esc picks Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms.Auth
{
    /// <summary>
    /// Tells the user that the account is disabled. Sign Out returns OK; the caller then signs
    /// out and exits.
    /// </summary>
    internal class AccountDisabledForm : Form
    {
        private Label m_LabelMessage;
        private Button m_ButtonSignOut;
        private Button m_ButtonClose;

        public AccountDisabledForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.m_LabelMessage = new Label();
            this.m_ButtonSignOut = new Button();
            this.m_ButtonClose = new Button();
            this.SuspendLayout();

            this.m_LabelMessage.Location = new Point(12, 12);
            this.m_LabelMessage.Size = new Size(360, 60);
            this.m_LabelMessage.Text = "Your PelbeRex account has been disabled. Please contact support, or sign out and sign in with another account.";

            this.m_ButtonSignOut.Location = new Point(216, 80);
            this.m_ButtonSignOut.Size = new Size(75, 25);
            this.m_ButtonSignOut.Text = "Sign Out";
            this.m_ButtonSignOut.DialogResult = DialogResult.OK;

            this.m_ButtonClose.Location = new Point(297, 80);
            this.m_ButtonClose.Size = new Size(75, 25);
            this.m_ButtonClose.Text = "Close";
            this.m_ButtonClose.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.m_ButtonSignOut;
            this.CancelButton = this.m_ButtonClose;
            this.ClientSize = new Size(384, 117);
            this.Controls.Add(this.m_LabelMessage);
            this.Controls.Add(this.m_ButtonSignOut);
            this.Controls.Add(this.m_ButtonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Account Disabled";
            this.ResumeLayout(false);
        }
    }
}
