/*
 * Shows a fixed-size message dialog with one OK button that serves as both AcceptButton and
 * CancelButton, so Enter, Esc and a click all return OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms.Auth
{
    /// <summary>
    /// Tells the user that the account is signed in on the largest number of devices its licence
    /// allows; the caller exits afterwards.
    /// </summary>
    internal class MaxDevicesExceededForm : Form
    {
        private Label m_LabelMessage;
        private Button m_ButtonOK;

        public MaxDevicesExceededForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.m_LabelMessage = new Label();
            this.m_ButtonOK = new Button();
            this.SuspendLayout();

            this.m_LabelMessage.Location = new Point(12, 12);
            this.m_LabelMessage.Size = new Size(360, 60);
            this.m_LabelMessage.Text = "Your account is signed in on the maximum number of devices allowed by your license. Please sign out on another device and try again.";

            this.m_ButtonOK.Location = new Point(297, 80);
            this.m_ButtonOK.Size = new Size(75, 25);
            this.m_ButtonOK.Text = "OK";
            this.m_ButtonOK.DialogResult = DialogResult.OK;

            this.AcceptButton = this.m_ButtonOK;
            this.CancelButton = this.m_ButtonOK;
            this.ClientSize = new Size(384, 117);
            this.Controls.Add(this.m_LabelMessage);
            this.Controls.Add(this.m_ButtonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Maximum Devices Exceeded";
            this.ResumeLayout(false);
        }
    }
}
