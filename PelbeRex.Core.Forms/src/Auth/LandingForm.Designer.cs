namespace PelbeRex.Core.Forms.Auth
{
    partial class LandingForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LandingForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ButtonSignIn = new System.Windows.Forms.Button();
            this.LinkLabelSignUp = new System.Windows.Forms.LinkLabel();
            this.linkLabelInstallLicenseFile = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            this.pictureBox1.Image = global::PelbeRex.Core.Forms.Properties.Resources.PelbeRexLogo;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            resources.ApplyResources(this.ButtonSignIn, "ButtonSignIn");
            this.ButtonSignIn.BackColor = System.Drawing.Color.FromArgb(64, 0, 0);
            this.ButtonSignIn.ForeColor = System.Drawing.Color.White;
            this.ButtonSignIn.Name = "ButtonSignIn";
            this.ButtonSignIn.UseVisualStyleBackColor = false;
            this.ButtonSignIn.Click += new System.EventHandler(this.SignIn_Click);
            resources.ApplyResources(this.LinkLabelSignUp, "LinkLabelSignUp");
            this.LinkLabelSignUp.Name = "LinkLabelSignUp";
            this.LinkLabelSignUp.TabStop = true;
            this.LinkLabelSignUp.UseCompatibleTextRendering = true;
            this.LinkLabelSignUp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SignUp_LinkClicked);
            resources.ApplyResources(this.linkLabelInstallLicenseFile, "linkLabelInstallLicenseFile");
            this.linkLabelInstallLicenseFile.Name = "linkLabelInstallLicenseFile";
            this.linkLabelInstallLicenseFile.TabStop = true;
            this.linkLabelInstallLicenseFile.UseCompatibleTextRendering = true;
            this.linkLabelInstallLicenseFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_InstallLicenseFile_Click);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabelInstallLicenseFile);
            this.Controls.Add(this.LinkLabelSignUp);
            this.Controls.Add(this.ButtonSignIn);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LandingForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button ButtonSignIn;
        private System.Windows.Forms.LinkLabel LinkLabelSignUp;
        private System.Windows.Forms.LinkLabel linkLabelInstallLicenseFile;
        private System.Windows.Forms.Label label1;
    }
}
