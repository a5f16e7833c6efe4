/*
 * Shows a fixed dialog saying that the PelbeRex subscription has expired, with the message built
 * from AuthState's trial flag and edition once InitializeComponent has created the controls.
 * "Continue to Browser" opens a web page and leaves the dialog open. "Sign Out" sets
 * DialogResult.OK only after the user confirms. Closing the window by user action ends the whole
 * application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    internal class LicenseExpiredForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label m_LabelMessage;
        private Panel m_PanelBottom;
        private Button m_ButtonContinue;
        private Button m_ButtonSignOut;
        private Label m_LabelPrompt;
        private TextBox m_TextBoxSeparator;
        private PictureBox m_PictureBoxLogo;

        public LicenseExpiredForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, since it overwrites the designer's placeholder
            // text in m_LabelMessage.
            InitializeForm();
        }

        private void InitializeForm()
        {
            // Example: a trial of "Professional" gives "Your PelbeRex Trial Professional
            // subscription has expired."
            string message = string.Format(
                "Your PelbeRex {0}{1} subscription has expired.",
                AuthState.IsTrialLicense() ? "Trial " : "",
                AuthState.GetLicenseEdition());

            this.m_LabelMessage.Text = message;
        }

        private void SignOutButton_Click(object sender, EventArgs e)
        {
            // Confirm sign-out
            if (!Shared.ConfirmSignOut())
            {
                // Declining the confirmation leaves the dialog open with DialogResult unset.
                return;
            }

            // On a dialog shown with ShowDialog, setting DialogResult closes it and returns OK to
            // the caller.
            DialogResult = DialogResult.OK;
        }

        private void ButtonContinue_Click(object sender, EventArgs e)
        {
            // The dialog stays open after the page is loaded.
            CoreFormsShared.LoadWebPage("https://www.vendor.example/license-expired/");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only user-initiated closes, such as the title-bar close button, exit the
            // application. Closes for other reasons are not handled here.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Application.Exit();
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseExpiredForm));
            this.m_LabelMessage = new Label();
            this.m_PanelBottom = new Panel();
            this.m_ButtonContinue = new Button();
            this.m_ButtonSignOut = new Button();
            this.m_LabelPrompt = new Label();
            this.m_TextBoxSeparator = new TextBox();
            this.m_PictureBoxLogo = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            //
            // LabelMessage
            //
            this.m_LabelMessage.AutoSize = true;
            this.m_LabelMessage.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelMessage.Location = new Point(26, 67);
            this.m_LabelMessage.Name = "LabelMessage";
            this.m_LabelMessage.Size = new Size(425, 20);
            this.m_LabelMessage.TabIndex = 33;
            this.m_LabelMessage.Text = "Your PelbeRex Trial Professional subscription has expired.";
            //
            // PanelBottom
            //
            this.m_PanelBottom.BackColor = SystemColors.Control;
            this.m_PanelBottom.Dock = DockStyle.Bottom;
            this.m_PanelBottom.Location = new Point(0, 291);
            this.m_PanelBottom.Name = "PanelBottom";
            this.m_PanelBottom.Size = new Size(512, 41);
            this.m_PanelBottom.TabIndex = 34;
            //
            // ButtonContinue
            //
            this.m_ButtonContinue.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_ButtonContinue.BackColor = Color.FromArgb(64, 0, 0);
            this.m_ButtonContinue.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold);
            this.m_ButtonContinue.ForeColor = Color.White;
            this.m_ButtonContinue.ImageAlign = ContentAlignment.MiddleLeft;
            this.m_ButtonContinue.ImeMode = ImeMode.NoControl;
            this.m_ButtonContinue.Location = new Point(147, 138);
            this.m_ButtonContinue.Name = "ButtonContinue";
            this.m_ButtonContinue.Size = new Size(226, 50);
            this.m_ButtonContinue.TabIndex = 35;
            this.m_ButtonContinue.Text = "Continue to Browser";
            this.m_ButtonContinue.UseVisualStyleBackColor = false;
            this.m_ButtonContinue.Click += new EventHandler(this.ButtonContinue_Click);
            //
            // ButtonSignOut
            //
            this.m_ButtonSignOut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_ButtonSignOut.BackColor = Color.Gray;
            this.m_ButtonSignOut.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold);
            this.m_ButtonSignOut.ForeColor = Color.White;
            this.m_ButtonSignOut.ImageAlign = ContentAlignment.MiddleLeft;
            this.m_ButtonSignOut.ImeMode = ImeMode.NoControl;
            this.m_ButtonSignOut.Location = new Point(147, 218);
            this.m_ButtonSignOut.Name = "ButtonSignOut";
            this.m_ButtonSignOut.Size = new Size(226, 50);
            this.m_ButtonSignOut.TabIndex = 36;
            this.m_ButtonSignOut.Text = "Sign Out";
            this.m_ButtonSignOut.UseVisualStyleBackColor = false;
            this.m_ButtonSignOut.Click += new EventHandler(this.SignOutButton_Click);
            //
            // label1
            //
            this.m_LabelPrompt.AutoSize = true;
            this.m_LabelPrompt.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelPrompt.Location = new Point(26, 92);
            this.m_LabelPrompt.Name = "label1";
            this.m_LabelPrompt.Size = new Size(460, 20);
            this.m_LabelPrompt.TabIndex = 37;
            this.m_LabelPrompt.Text = "Continue to the PelbeRex website to update your subscription?";
            //
            // textBox1
            //
            this.m_TextBoxSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_TextBoxSeparator.BorderStyle = BorderStyle.None;
            this.m_TextBoxSeparator.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.m_TextBoxSeparator.ForeColor = SystemColors.WindowFrame;
            this.m_TextBoxSeparator.Location = new Point(175, 197);
            this.m_TextBoxSeparator.Name = "textBox1";
            this.m_TextBoxSeparator.Size = new Size(176, 13);
            this.m_TextBoxSeparator.TabIndex = 38;
            this.m_TextBoxSeparator.Text = "------------------ OR ------------------";
            //
            // pictureBox1
            //
            this.m_PictureBoxLogo.Image = Properties.Resources.PelbeRexLogo;
            this.m_PictureBoxLogo.ImeMode = ImeMode.NoControl;
            this.m_PictureBoxLogo.Location = new Point(27, 22);
            this.m_PictureBoxLogo.Name = "pictureBox1";
            this.m_PictureBoxLogo.Size = new Size(152, 34);
            this.m_PictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.m_PictureBoxLogo.TabIndex = 41;
            this.m_PictureBoxLogo.TabStop = false;
            //
            // LicenseExpiredForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(512, 332);
            this.Controls.Add(this.m_PictureBoxLogo);
            this.Controls.Add(this.m_TextBoxSeparator);
            this.Controls.Add(this.m_LabelPrompt);
            this.Controls.Add(this.m_ButtonSignOut);
            this.Controls.Add(this.m_ButtonContinue);
            this.Controls.Add(this.m_PanelBottom);
            this.Controls.Add(this.m_LabelMessage);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseExpiredForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelbeRex Studio";
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
