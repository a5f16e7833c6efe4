/*
 * Modal dialog for device sign-in that shows a read-only one-time code, puts it on the clipboard
 * and opens the verification page on Continue. Callers pass the code and page address through the
 * two setters before showing it, and end it from outside by setting DialogResult.
 */
using System;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms.Auth
{
    internal partial class Auth0SignInForm : Form
    {
        /// <summary>
        /// Set by SetVerificationURI and opened by the Continue button; it stays null until set.
        /// </summary>
        private string _verificationURI;

        public Auth0SignInForm()
        {
            InitializeComponent();
        }

        public void SetOneTimeCode(string oneTimeCode)
        {
            TextBoxOneTimeCode.Text = oneTimeCode;
            
            // The copy on set is only a convenience, so a clipboard failure is swallowed here and
            // the code stays readable in the box.
            try
            {
                Clipboard.SetText(TextBoxOneTimeCode.Text);
            }
            catch (Exception) 
            { 
            }
        }

        public void SetVerificationURI(string verificationURI)
        {
            _verificationURI = verificationURI;
        }

        private void OneTimeCode_Copy_Click(object sender, EventArgs e)
        {
            try
            {
                Clipboard.SetText(TextBoxOneTimeCode.Text);
            }
            catch (Exception)
            {
                CoreFormsShared.ErrorMessageBox(Resources.CORE_FORMS_CLIPBOARD_ERROR);
            }
        }

        private void GotoSite_Click(object sender, EventArgs e)
        {
            CoreFormsShared.LoadWebPage(_verificationURI);
        }

        private void Auth0SignInForm_Shown(object sender, EventArgs e)
        {
            TextBoxOneTimeCode.DeselectAll();
            ActiveControl = ButtonCopy;
        }

        private void Close_Click(object sender, EventArgs e)
        {
            Visible = false;
            DialogResult = DialogResult.Ignore;
        }

        /// <summary>
        /// A user close hides the dialog and makes ShowDialog return Ignore, which the landing form
        /// does not treat as Cancel.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Visible = false;
                DialogResult = DialogResult.Ignore;
            }
        }
    }
}
