/*
 * Shows a fixed dialog warning that the subscription will expire soon. The text combines
 * AuthState's edition and trial flag with the suffix it builds from dayCount. The only action
 * opens a web page and leaves the dialog open, so it is dismissed only by closing the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    internal class LicenseExpiringSoonForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label m_LabelExpireDays;
        private Panel m_PanelBottom;
        private Label m_LabelPrompt;
        private Button m_ButtonContinue;
        private PictureBox m_PictureBoxLogo;

        public LicenseExpiringSoonForm(int dayCount)
        {
            InitializeComponent();
            // dayCount is passed unchecked to AuthState.GetLicenseExpiringMessageSuffix, which
            // supplies the text after "expire in".
            InitializeForm(dayCount);
        }

        private void InitializeForm(int dayCount)
        {
            string suffix = AuthState.GetLicenseExpiringMessageSuffix(dayCount);

            // Trial licenses add "Trial" before the edition. For example, a trial "Professional"
            // with suffix S gives "Your PelbeRex Trial Professional subscription will expire in
            // S".
            if (AuthState.IsTrialLicense())
            {
                this.m_LabelExpireDays.Text = string.Format(
                    "Your PelbeRex Trial {0} subscription will expire in {1}",
                    AuthState.GetLicenseEdition(),
                    suffix);
            }
            else
            {
                this.m_LabelExpireDays.Text = string.Format(
                    "Your PelbeRex {0} subscription will expire in {1}",
                    AuthState.GetLicenseEdition(),
                    suffix);
            }
        }

        private void ButtonContinue_Click(object sender, EventArgs e)
        {
            // Loading the page does not close or change the dialog.
            CoreFormsShared.LoadWebPage("https://www.vendor.example/license-expiring/");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseExpiringSoonForm));
            this.m_LabelExpireDays = new Label();
            this.m_PanelBottom = new Panel();
            this.m_LabelPrompt = new Label();
            this.m_ButtonContinue = new Button();
            this.m_PictureBoxLogo = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            //
            // LabelExpireDays
            //
            this.m_LabelExpireDays.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelExpireDays.Location = new Point(25, 76);
            this.m_LabelExpireDays.Name = "LabelExpireDays";
            this.m_LabelExpireDays.Size = new Size(340, 45);
            this.m_LabelExpireDays.TabIndex = 33;
            this.m_LabelExpireDays.Text = "Your PelbeRex Trial Professional subscription \r\nwill expire in X days.";
            //
            // PanelBottom
            //
            this.m_PanelBottom.BackColor = SystemColors.Control;
            this.m_PanelBottom.Dock = DockStyle.Bottom;
            this.m_PanelBottom.Location = new Point(0, 273);
            this.m_PanelBottom.Name = "PanelBottom";
            this.m_PanelBottom.Size = new Size(398, 40);
            this.m_PanelBottom.TabIndex = 35;
            //
            // label1
            //
            this.m_LabelPrompt.AutoSize = true;
            this.m_LabelPrompt.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelPrompt.Location = new Point(25, 132);
            this.m_LabelPrompt.Name = "label1";
            this.m_LabelPrompt.Size = new Size(332, 40);
            this.m_LabelPrompt.TabIndex = 39;
            this.m_LabelPrompt.Text = "Continue to the PelbeRex website to update \r\nyour subscription?";
            //
            // ButtonContinue
            //
            this.m_ButtonContinue.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_ButtonContinue.BackColor = Color.FromArgb(64, 0, 0);
            this.m_ButtonContinue.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold);
            this.m_ButtonContinue.ForeColor = Color.White;
            this.m_ButtonContinue.ImageAlign = ContentAlignment.MiddleLeft;
            this.m_ButtonContinue.ImeMode = ImeMode.NoControl;
            this.m_ButtonContinue.Location = new Point(88, 198);
            this.m_ButtonContinue.Name = "ButtonContinue";
            this.m_ButtonContinue.Size = new Size(226, 50);
            this.m_ButtonContinue.TabIndex = 38;
            this.m_ButtonContinue.Text = "Continue to browser";
            this.m_ButtonContinue.UseVisualStyleBackColor = false;
            this.m_ButtonContinue.Click += new EventHandler(this.ButtonContinue_Click);
            //
            // pictureBox1
            //
            this.m_PictureBoxLogo.Image = Properties.Resources.PelbeRexLogo;
            this.m_PictureBoxLogo.ImeMode = ImeMode.NoControl;
            this.m_PictureBoxLogo.Location = new Point(22, 25);
            this.m_PictureBoxLogo.Name = "pictureBox1";
            this.m_PictureBoxLogo.Size = new Size(152, 34);
            this.m_PictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.m_PictureBoxLogo.TabIndex = 40;
            this.m_PictureBoxLogo.TabStop = false;
            //
            // LicenseExpiringSoonForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(398, 313);
            this.Controls.Add(this.m_PictureBoxLogo);
            this.Controls.Add(this.m_LabelPrompt);
            this.Controls.Add(this.m_ButtonContinue);
            this.Controls.Add(this.m_PanelBottom);
            this.Controls.Add(this.m_LabelExpireDays);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseExpiringSoonForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelbeRex Studio";
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
