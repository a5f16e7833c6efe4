/*
 * First screen before the main window. Sign-in starts the device flow and shows the code dialog,
 * sign-up opens a web page, and the license-file link installs and checks a legacy license.
 * SignInSuccessful stays null until one path settles it, and success closes this form with
 * DialogResult OK.
 */
using System;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    internal partial class LandingForm : Form
    {
        /// <summary>
        /// Created on the first sign-in click and reused by later clicks.
        /// </summary>
        private Auth0SignInForm _auth0SignInForm;
        public bool? SignInSuccessful = null;

        public LandingForm()
        {
            InitializeComponent();
        }

        private void SignIn_Click(object sender, EventArgs e)
        {
            if(_auth0SignInForm == null)
            {
                _auth0SignInForm = new Auth0SignInForm();
            }
            try
            {
                AuthState.StartDeviceAuthFlow();

                _auth0SignInForm.SetOneTimeCode(AuthState.UserCode);
                _auth0SignInForm.SetVerificationURI(AuthState.VerificationURI);

                // The returned task completes in the background while the code dialog below is
                // modal, and its continuation is what ends that dialog.
                var TASK = AuthState.AttemptSignInViaDeviceAuthorizationFlow();

                TASK.ContinueWith((antecedent) =>
                {
                    // A fault ends the dialog with Abort, and the exception is rethrown once
                    // ShowDialog returns. A false result changes nothing, so the dialog stays open
                    // until the user closes it.
                    if (antecedent.IsFaulted)
                    {
                        SignInSuccessful = false;
                        _auth0SignInForm.DialogResult = DialogResult.Abort;
                        return;
                    }

                    if (antecedent.Result)
                    {
                        SignInSuccessful = true;
                        _auth0SignInForm.DialogResult = DialogResult.OK;

                        // Setting this form's own DialogResult closes the landing form as well.
                        DialogResult = DialogResult.OK;
                    }
                });

                DialogResult RESULT = _auth0SignInForm.ShowDialog(this);

                // The rethrown AggregateException lands in the catch below, which reports it and
                // closes this form.
                if (SignInSuccessful == false && TASK.Exception != null)
                {
                    throw TASK.Exception;
                }

                if (RESULT == DialogResult.Cancel)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.UnhandledException(this, "Cannot sign into PelbeRex at this time.", PelbeRex.Core.Properties.Resources.CORE_AUTH_FETCH_ERROR, ex);
                Close();
                return;
            }
        }

        private void SignUp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CoreFormsShared.LoadWebPage(AuthState.SignUpUrl);
        }

        private void LinkLabel_InstallLicenseFile_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LicenseFileSignInForm licenseFileSignInForm = new LicenseFileSignInForm();
            DialogResult RESULT = licenseFileSignInForm.ShowDialog(this);

            // Only a valid legacy license completes sign-in. Any other outcome deletes the
            // installed license file, and TestForValidLegacyLicense has already shown its own
            // message for the failures it detects.
            if (RESULT == DialogResult.OK)
            {
                if (Shared.TestForValidLegacyLicense())
                {
                    CoreFormsShared.InformationMessageBox(Resources.CORE_FORMS_LICENSE_APPLIED);
                         
                    SignInSuccessful = true;
                    DialogResult = DialogResult.OK;

                    AuthState.OnSignInWithLegacyLicenseFile();

                    return;
                }

                Licensing.RemoveLicenseFile();
            }
        }
    }
}
