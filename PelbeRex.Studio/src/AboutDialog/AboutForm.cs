/*
 * Shows an about dialog. The constructor builds the designer controls and wires three handlers:
 * the version label is filled only when the form loads, the close button closes the form, and the
 * license link opens a web page through a shared helper.
 */
using System;
using System.Windows.Forms;

using PelbeRex.Process.Auth;
using PelbeRex.Core.Forms;
using PelbeRex.Process;

namespace AboutDialog
{
    internal partial class AboutForm : Form
    {
        public AboutForm()
        {
            this.InitializeComponent();
            this.Load += this.AboutForm_Load;
            this.closeButton.Click += this.closeButton_Click;
            this.licenseLinkLabel.LinkClicked += this.licenseLinkLabel_LinkClicked;
        }

        private void AboutForm_Load(
            object sender,
            System.EventArgs e)
        {
            this.versionLabel.Text = GetVersionText();
        }

        private void closeButton_Click(
            object sender,
            System.EventArgs e)
        {
            this.Close();
        }

        private void licenseLinkLabel_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            CoreFormsShared.LoadWebPage(
                "https://www.product.example/license-agreement/");
        }

        /// <summary>
        /// Joins the system version string and the license edition; for example, version "2.1" with
        /// edition "Standard" gives "Version 2.1 Standard Edition". It is static, so it can be
        /// called without a form.
        /// </summary>
        internal static string GetVersionText()
        {
            string edition = AuthState.GetLicenseEdition();
            return string.Format("Version {0} {1} Edition", VersionUtils.GetHumanReadableSystemVersionString(), edition);
        }
    }
}
