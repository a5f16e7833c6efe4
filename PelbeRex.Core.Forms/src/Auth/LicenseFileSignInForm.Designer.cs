namespace PelbeRex.Core.Forms.Auth
{
    partial class LicenseFileSignInForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseFileSignInForm));
            this.ButtonCopy = new System.Windows.Forms.Button();
            this.TextBoxOneTimeCode = new System.Windows.Forms.TextBox();
            this.PictureBoxBanner = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBanner)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonCopy
            // 
            resources.ApplyResources(this.ButtonCopy, "ButtonCopy");
            this.ButtonCopy.Name = "ButtonCopy";
            this.ButtonCopy.UseVisualStyleBackColor = true;
            this.ButtonCopy.Click += new System.EventHandler(this.ButtonCopy_Click);
            // 
            // TextBoxOneTimeCode
            // 
            this.TextBoxOneTimeCode.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.TextBoxOneTimeCode, "TextBoxOneTimeCode");
            this.TextBoxOneTimeCode.Name = "TextBoxOneTimeCode";
            this.TextBoxOneTimeCode.ReadOnly = true;
            this.TextBoxOneTimeCode.TextChanged += new System.EventHandler(this.TextBoxOneTimeCode_TextChanged);
            // 
            // PictureBoxBanner
            // 
            this.PictureBoxBanner.Image = global::PelbeRex.Core.Forms.Properties.Resources.PelbeRexLogo;
            resources.ApplyResources(this.PictureBoxBanner, "PictureBoxBanner");
            this.PictureBoxBanner.Name = "PictureBoxBanner";
            this.PictureBoxBanner.TabStop = false;
            this.PictureBoxBanner.Click += new System.EventHandler(this.PictureBoxBanner_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.RoyalBlue;
            this.label4.Name = "label4";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Cornsilk;
            this.panel1.Controls.Add(this.label6);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OpenActivateLicenseFormLinkLabel_LinkClicked);
            // 
            // linkLabel2
            // 
            resources.ApplyResources(this.linkLabel2, "linkLabel2");
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.TabStop = true;
            this.linkLabel2.UseCompatibleTextRendering = true;
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ContactPelbeRexLinkLabel_LinkClicked);
            // 
            // LicenseFileSignInForm
            // 
            this.AcceptButton = this.ButtonCopy;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.PictureBoxBanner);
            this.Controls.Add(this.TextBoxOneTimeCode);
            this.Controls.Add(this.ButtonCopy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseFileSignInForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.SignInForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBanner)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button ButtonCopy;
        private System.Windows.Forms.TextBox TextBoxOneTimeCode;
        private System.Windows.Forms.PictureBox PictureBoxBanner;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.LinkLabel linkLabel2;
    }
}
