/*
 * Shows a read-only device code built by Licensing.EncryptMachineCode from
 * Licensing.GetMachineCode, after the constructor calls Licensing.RemoveLicenseFile, and offers
 * ways to copy or mail that code. The text box is the one source of the code for the Copy button
 * and the mail link. The form ends with DialogResult Ignore on a user close, or OK when the nested
 * ActivateLicenseForm returns OK.
 */
using Microsoft.Win32;
using PelbeRex.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms.Auth
{
    partial class LicenseFileSignInForm : Form
    {
        public LicenseFileSignInForm()
        {
            InitializeComponent();

            PelbeRex.Process.Licensing.RemoveLicenseFile();

            this.TextBoxOneTimeCode.Text = PelbeRex.Process.Licensing.EncryptMachineCode(PelbeRex.Process.Licensing.GetMachineCode());

            try
            {
                // Clipboard errors are swallowed so construction cannot fail over them; the code
                // stays visible for manual copying, while the Copy button reports the same error.
                Clipboard.SetText(this.TextBoxOneTimeCode.Text);
            }
            catch (Exception ex)
            {
                // Intentionally ignored. This just means the device code didn't make its way to the clipboard. Maybe the user will figure it out.
            }
        }

        private void ButtonCopy_Click(object sender, EventArgs e)
        {
            try 
            { 
                Clipboard.SetText(this.TextBoxOneTimeCode.Text); 
            }
            catch (Exception ex) 
            { 
                CoreFormsShared.ErrorMessageBox(Core.Forms.Properties.Resources.CORE_FORMS_CLIPBOARD_ERROR); 
            }
        }

        private void SignInForm_Shown(object sender, EventArgs e)
        {
            this.TextBoxOneTimeCode.DeselectAll(); 
            this.ActiveControl = this.ButtonCopy;
        }

        private void ContinueWithoutSigningInButton_Click(object sender, EventArgs e)
        {
            this.Visible = false;

            this.DialogResult = DialogResult.Ignore;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close started by the user maps to Ignore; other close reasons keep the
            // DialogResult already set.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;

                this.DialogResult = DialogResult.Ignore;
            }
        }

        private void OpenActivateLicenseFormLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ActivateLicenseForm frm = new ActivateLicenseForm();

            // Only OK is passed on; setting DialogResult closes this form if it is shown modally,
            // and any other result leaves it open.
            if (frm.ShowDialog(this.Parent) == DialogResult.OK)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void ContactPelbeRexLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string toEmail = "sales@vendor.example";
                // Percent-escaping keeps spaces, & and = in the subject or body from splitting the
                // mailto query; a space becomes %20.
                string subject = Uri.EscapeDataString("PelbeRex Studio License File Request");
                string body = Uri.EscapeDataString(
                    "I would like to use PelbeRex without a vendor.example account. My device code is: " + 
                    this.TextBoxOneTimeCode.Text
                );

                System.Diagnostics.Process.Start("mailto:" + toEmail + "?subject=" + subject + "&body=" + body);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unable to open mail client. Please send an email to sales@vendor.example."
                );
            }


        }

        private void PictureBoxBanner_Click(object sender, EventArgs e)
        {
        }

        private void TextBoxOneTimeCode_TextChanged(object sender, EventArgs e)
        {
        }
    }
}
