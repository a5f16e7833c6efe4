/*
 * Offers to install Miniforge or Miniconda into the stored conda folder, with a message saying
 * that folder has no conda executable. The constructor shows the stored path read-only and
 * preselects Miniforge. Yes saves that path and hands the install to
 * CoreFormsShared.TryUpdateCondaSupport, together with the status label, both buttons and the
 * form. On success the form closes with DialogResult.Yes. On failure it falls back to the default
 * conda folder or clears the stored path, and this handler leaves the form open. No closes with
 * Cancel.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class CondaInstallSettingsForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label LabelStatus;
        private Button ButtonNo;
        private Button ButtonYes;
        private LinkLabel LinkLabelConfirmInstall;
        private TextBox CondaPath;
        private Panel PanelStatus;
        private Label LabelMessage;
        private RadioButton RadioButtonMiniforge;
        private RadioButton RadioButtonMiniconda;
        private LinkLabel LinkLabelMiniconda;
        private LinkLabel LinkLabelMiniforge;

        /// <summary>
        /// InitializeComponent must run first, because the fields it fills are null until then.
        /// </summary>
        public CondaInstallSettingsForm()
        {
            InitializeComponent();

            CondaPath.Text = CoreShared.GetCondaPath();
            // Focus starts on Yes, which is also the AcceptButton, so pressing Enter starts the
            // install.
            ActiveControl = ButtonYes;

            RadioButtonMiniforge.Checked = true;
        }

        private void ButtonAccept_Click(object sender, EventArgs e)
        {

            // The chosen path is saved before the install attempt, so the install works against
            // it; on failure the fallback below overwrites it.
            CoreShared.SetCondaPath(CondaPath.Text);
            string condaPath = CondaPath.Text;
            // Any state other than Miniconda checked maps to "miniforge", matching the
            // constructor's default selection.
            string condaType = (RadioButtonMiniconda.Checked == true) ? "miniconda" : "miniforge";
            // TryUpdateCondaSupport returning false means the install did not succeed, so the flag
            // is true on failure and routes to the fallback below.
            bool isManagedCondaInstallation = (!CoreFormsShared.TryUpdateCondaSupport(condaPath, condaType, LabelStatus, ButtonYes, ButtonNo, this));

            // This branch neither sets DialogResult nor closes the form, so the dialog stays on
            // screen after a failed install.
            if (isManagedCondaInstallation)
            {
                string defaultCondaPath = CoreShared.GetDefaultCondaEnvironmentFolder();
                // The default folder counts as usable only if the conda executable file actually
                // exists there; an empty default folder is not enough.
                if (File.Exists(Path.Combine(defaultCondaPath, CoreShared.GetCondaExeName())))
                {
                    CoreShared.SetCondaPath(defaultCondaPath);
                }
                else
                {
                    // The stored path is cleared and also set to null, so no stale folder remains
                    // saved.
                    CoreShared.ClearCondaPath();
                    CoreShared.SetCondaPath(null);
                }
            }
            else
            {
                // ButtonYes has DialogResult.None, so clicking it does not close the form by
                // itself; closing happens only here, after a reported success.
                DialogResult = DialogResult.Yes;
                this.Close();
            }
        }

        private void ButtonDeny_Click(object sender, EventArgs e)
        { 
            // ButtonNo already carries DialogResult.Cancel, so this matches what the button would
            // return on its own.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnMoreInfo_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://simulation-docs.example/conda");
        }

        private void LinkLabelMiniforge_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://github.com/conda-forge/miniforge");
        }

        private void linkLabelMiniconda_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://docs.conda.io/en/latest/miniconda.html");
        }

        /// <summary>
        /// The base call disposes the child controls added to Controls, so only the components
        /// container is handled here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are configured and resumed at the end, so the
        /// form lays itself out once. Making ButtonYes the AcceptButton routes Enter through
        /// ButtonAccept_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.LabelStatus = new Label();
            this.ButtonNo = new Button();
            this.ButtonYes = new Button();
            this.LinkLabelConfirmInstall = new LinkLabel();
            this.CondaPath = new TextBox();
            this.PanelStatus = new Panel();
            this.LabelMessage = new Label();
            this.RadioButtonMiniforge = new RadioButton();
            this.RadioButtonMiniconda = new RadioButton();
            this.LinkLabelMiniconda = new LinkLabel();
            this.LinkLabelMiniforge = new LinkLabel();
            this.PanelStatus.SuspendLayout();
            this.SuspendLayout();
            //
            // LabelStatus
            //
            this.LabelStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.LabelStatus.AutoSize = true;
            this.LabelStatus.Location = new Point(4, 4);
            this.LabelStatus.Margin = new Padding(2, 0, 2, 0);
            this.LabelStatus.Name = "LabelStatus";
            this.LabelStatus.Size = new Size(37, 13);
            this.LabelStatus.TabIndex = 4;
            this.LabelStatus.Text = "Status";
            //
            // ButtonNo
            //
            this.ButtonNo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonNo.DialogResult = DialogResult.Cancel;
            this.ButtonNo.Location = new Point(462, 176);
            this.ButtonNo.Name = "ButtonNo";
            this.ButtonNo.Size = new Size(75, 23);
            this.ButtonNo.TabIndex = 3;
            this.ButtonNo.Text = "No";
            this.ButtonNo.UseVisualStyleBackColor = true;
            this.ButtonNo.Click += new EventHandler(this.ButtonDeny_Click);
            //
            // ButtonYes
            //
            this.ButtonYes.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonYes.DialogResult = DialogResult.None;
            this.ButtonYes.Location = new Point(380, 176);
            this.ButtonYes.Name = "ButtonYes";
            this.ButtonYes.Size = new Size(75, 23);
            this.ButtonYes.TabIndex = 2;
            this.ButtonYes.Text = "Yes";
            this.ButtonYes.UseVisualStyleBackColor = true;
            this.ButtonYes.Click += new EventHandler(this.ButtonAccept_Click);
            //
            // LinkLabelConfirmInstall
            //
            this.LinkLabelConfirmInstall.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.LinkLabelConfirmInstall.Location = new Point(12, 178);
            this.LinkLabelConfirmInstall.Margin = new Padding(2, 0, 2, 0);
            this.LinkLabelConfirmInstall.Name = "LinkLabelConfirmInstall";
            this.LinkLabelConfirmInstall.Size = new Size(219, 19);
            this.LinkLabelConfirmInstall.TabIndex = 0;
            this.LinkLabelConfirmInstall.TabStop = true;
            this.LinkLabelConfirmInstall.Text = "More about conda";
            this.LinkLabelConfirmInstall.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnMoreInfo_Click);
            //
            // CondaPath
            //
            this.CondaPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.CondaPath.Location = new Point(13, 40);
            this.CondaPath.Name = "CondaPathTextBox";
            this.CondaPath.ReadOnly = true;
            this.CondaPath.Size = new Size(524, 20);
            this.CondaPath.TabIndex = 1;
            //
            // PanelStatus
            //
            this.PanelStatus.BackColor = Color.White;
            this.PanelStatus.Controls.Add(this.LabelStatus);
            this.PanelStatus.Dock = DockStyle.Bottom;
            this.PanelStatus.Location = new Point(0, 209);
            this.PanelStatus.Margin = new Padding(2);
            this.PanelStatus.Name = "PanelStatus";
            this.PanelStatus.Size = new Size(552, 23);
            this.PanelStatus.TabIndex = 24;
            //
            // LabelMessage
            //
            this.LabelMessage.AutoSize = true;
            this.LabelMessage.Location = new Point(12, 15);
            this.LabelMessage.Margin = new Padding(2, 0, 2, 0);
            this.LabelMessage.Name = "label1";
            this.LabelMessage.Size = new Size(367, 13);
            this.LabelMessage.TabIndex = 4;
            this.LabelMessage.Text = "The specified conda installation folder does not contain a conda executable.";
            //
            // RadioButtonMiniforge
            //
            this.RadioButtonMiniforge.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.RadioButtonMiniforge.AutoSize = true;
            this.RadioButtonMiniforge.Location = new Point(15, 111);
            this.RadioButtonMiniforge.Name = "RadioButtonMiniforge";
            this.RadioButtonMiniforge.Size = new Size(174, 17);
            this.RadioButtonMiniforge.TabIndex = 26;
            this.RadioButtonMiniforge.TabStop = true;
            this.RadioButtonMiniforge.Text = "Install Miniforge (recommended)";
            this.RadioButtonMiniforge.UseVisualStyleBackColor = true;
            //
            // RadioButtonMiniconda
            //
            this.RadioButtonMiniconda.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.RadioButtonMiniconda.AutoSize = true;
            this.RadioButtonMiniconda.Location = new Point(15, 134);
            this.RadioButtonMiniconda.Name = "RadioButtonMiniconda";
            this.RadioButtonMiniconda.Size = new Size(104, 17);
            this.RadioButtonMiniconda.TabIndex = 27;
            this.RadioButtonMiniconda.TabStop = true;
            this.RadioButtonMiniconda.Text = "Install Miniconda";
            this.RadioButtonMiniconda.UseVisualStyleBackColor = true;
            //
            // LinkLabelMiniconda
            //
            this.LinkLabelMiniconda.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.LinkLabelMiniconda.AutoSize = true;
            this.LinkLabelMiniconda.LinkArea = new LinkArea(3, 9);
            this.LinkLabelMiniconda.Location = new Point(184, 80);
            this.LinkLabelMiniconda.Margin = new Padding(2, 0, 2, 0);
            this.LinkLabelMiniconda.Name = "LinkLabelMiniconda";
            this.LinkLabelMiniconda.Size = new Size(0, 16);
            this.LinkLabelMiniconda.TabIndex = 31;
            this.LinkLabelMiniconda.UseCompatibleTextRendering = true;
            this.LinkLabelMiniconda.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelMiniconda_LinkClicked);
            //
            // LinkLabelMiniforge
            //
            this.LinkLabelMiniforge.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.LinkLabelMiniforge.AutoSize = true;
            this.LinkLabelMiniforge.LinkArea = new LinkArea(0, 0);
            this.LinkLabelMiniforge.Location = new Point(13, 80);
            this.LinkLabelMiniforge.Margin = new Padding(2, 0, 2, 0);
            this.LinkLabelMiniforge.Name = "LinkLabelMiniforge";
            this.LinkLabelMiniforge.Size = new Size(346, 13);
            this.LinkLabelMiniforge.TabIndex = 32;
            this.LinkLabelMiniforge.Text = "Would you like to install Miniforge or Miniconda into the specified folder?";
            this.LinkLabelMiniforge.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkLabelMiniforge_LinkClicked);
            //
            // CondaInstallSettingsForm
            //
            this.AcceptButton = this.ButtonYes;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(552, 232);
            this.Controls.Add(this.LinkLabelMiniconda);
            this.Controls.Add(this.LinkLabelMiniforge);
            this.Controls.Add(this.RadioButtonMiniconda);
            this.Controls.Add(this.RadioButtonMiniforge);
            this.Controls.Add(this.LabelMessage);
            this.Controls.Add(this.PanelStatus);
            this.Controls.Add(this.CondaPath);
            this.Controls.Add(this.ButtonNo);
            this.Controls.Add(this.ButtonYes);
            this.Controls.Add(this.LinkLabelConfirmInstall);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CondaInstallSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Conda Install";
            this.PanelStatus.ResumeLayout(false);
            this.PanelStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
