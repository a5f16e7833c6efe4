namespace AboutDialog
{
    partial class AboutForm
    {
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.Button closeButton;
        internal System.Windows.Forms.Label titleLabel;
        internal System.Windows.Forms.Label versionLabel;
        internal System.Windows.Forms.Label copyrightLabel;
        internal System.Windows.Forms.LinkLabel licenseLinkLabel;
        internal System.Windows.Forms.Panel bottomPanel;

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.closeButton = new System.Windows.Forms.Button();
            this.titleLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.copyrightLabel = new System.Windows.Forms.Label();
            this.licenseLinkLabel = new System.Windows.Forms.LinkLabel();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // closeButton
            //
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(430, 11);
            this.closeButton.Name = "ButtonClose";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            //
            // titleLabel
            //
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(23, 18);
            this.titleLabel.Name = "Label2";
            this.titleLabel.Size = new System.Drawing.Size(106, 13);
            this.titleLabel.TabIndex = 3;
            this.titleLabel.Text = "PelbeRex Studio";
            //
            // versionLabel
            //
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(23, 64);
            this.versionLabel.Name = "LabelVersion";
            this.versionLabel.Size = new System.Drawing.Size(42, 13);
            this.versionLabel.TabIndex = 1;
            this.versionLabel.Text = "Version";
            //
            // copyrightLabel
            //
            this.copyrightLabel.AutoSize = true;
            this.copyrightLabel.Location = new System.Drawing.Point(23, 41);
            this.copyrightLabel.Name = "Label3";
            this.copyrightLabel.Size = new System.Drawing.Size(474, 13);
            this.copyrightLabel.TabIndex = 2;
            this.copyrightLabel.Text = "Copyright © 2007-2026 Sample Software Co. (SSC). All rights reserved.";
            //
            // licenseLinkLabel
            //
            this.licenseLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.licenseLinkLabel.AutoSize = true;
            this.licenseLinkLabel.Location = new System.Drawing.Point(23, 86);
            this.licenseLinkLabel.Name = "LinkLabelEOL";
            this.licenseLinkLabel.Size = new System.Drawing.Size(145, 13);
            this.licenseLinkLabel.TabIndex = 7;
            this.licenseLinkLabel.TabStop = true;
            this.licenseLinkLabel.Text = "End-User License Agreement";
            this.licenseLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // bottomPanel
            //
            this.bottomPanel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.bottomPanel.Controls.Add(this.closeButton);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 123);
            this.bottomPanel.Name = "PanelBottom";
            this.bottomPanel.Size = new System.Drawing.Size(521, 46);
            this.bottomPanel.TabIndex = 9;
            //
            // AboutForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(521, 169);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.copyrightLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.licenseLinkLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About PelbeRex Studio";
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
