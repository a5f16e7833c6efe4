namespace PelbeRex.Core.Forms.Auth
{
    partial class Auth0SignInForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Auth0SignInForm));
            this.ButtonCopy = new System.Windows.Forms.Button();
            this.TextBoxOneTimeCode = new System.Windows.Forms.TextBox();
            this.PictureBoxBanner = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ButtonContinue = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBanner)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.ButtonCopy, "ButtonCopy");
            this.ButtonCopy.Name = "ButtonCopy";
            this.ButtonCopy.UseVisualStyleBackColor = true;
            this.ButtonCopy.Click += new System.EventHandler(this.OneTimeCode_Copy_Click);
            this.TextBoxOneTimeCode.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.TextBoxOneTimeCode, "TextBoxOneTimeCode");
            this.TextBoxOneTimeCode.Name = "TextBoxOneTimeCode";
            this.TextBoxOneTimeCode.ReadOnly = true;
            this.PictureBoxBanner.Image = global::PelbeRex.Core.Forms.Properties.Resources.PelbeRexLogo;
            resources.ApplyResources(this.PictureBoxBanner, "PictureBoxBanner");
            this.PictureBoxBanner.Name = "PictureBoxBanner";
            this.PictureBoxBanner.TabStop = false;
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.RoyalBlue;
            this.label4.Name = "label4";
            this.ButtonContinue.BackColor = System.Drawing.Color.FromArgb(64, 0, 0);
            resources.ApplyResources(this.ButtonContinue, "ButtonContinue");
            this.ButtonContinue.ForeColor = System.Drawing.Color.White;
            this.ButtonContinue.Name = "ButtonContinue";
            this.ButtonContinue.UseVisualStyleBackColor = false;
            this.ButtonContinue.Click += new System.EventHandler(this.GotoSite_Click);
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.panel1.BackColor = System.Drawing.Color.Cornsilk;
            this.panel1.Controls.Add(this.label6);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.AcceptButton = this.ButtonCopy;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ButtonContinue);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.PictureBoxBanner);
            this.Controls.Add(this.TextBoxOneTimeCode);
            this.Controls.Add(this.ButtonCopy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Auth0SignInForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.Auth0SignInForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxBanner)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button ButtonCopy;
        private System.Windows.Forms.TextBox TextBoxOneTimeCode;
        private System.Windows.Forms.PictureBox PictureBoxBanner;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button ButtonContinue;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel1;
    }
}
