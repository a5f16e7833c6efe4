namespace PelbeRex.Core.Forms
{
    partial class SysFolderDataFeedView
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private System.ComponentModel.IContainer components = null;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.LabelDataFolder = new System.Windows.Forms.Label();
            this.LabelTempFolder = new System.Windows.Forms.Label();
            this.LabelBackupFolder = new System.Windows.Forms.Label();
            this.ButtonClearBackupFolder = new System.Windows.Forms.Button();
            this.TextBoxBackupFolder = new System.Windows.Forms.TextBox();
            this.ButtonChooseBackupFolder = new System.Windows.Forms.Button();
            this.ButtonClearTempFolder = new System.Windows.Forms.Button();
            this.TextBoxTempFolder = new System.Windows.Forms.TextBox();
            this.ButtonChooseTempFolder = new System.Windows.Forms.Button();
            this.ButtonClearDataFolder = new System.Windows.Forms.Button();
            this.TextBoxDataFolder = new System.Windows.Forms.TextBox();
            this.ButtonChooseDataFolder = new System.Windows.Forms.Button();
            this.LabelPublishFolder = new System.Windows.Forms.Label();
            this.ButtonClearPublishFolder = new System.Windows.Forms.Button();
            this.TextBoxPublishFolder = new System.Windows.Forms.TextBox();
            this.ButtonChoosePublishFolder = new System.Windows.Forms.Button();
            this.LabelExtFilesFolder = new System.Windows.Forms.Label();
            this.ButtonClearExtDataFolder = new System.Windows.Forms.Button();
            this.TextBoxExtDataFolder = new System.Windows.Forms.TextBox();
            this.ButtonChooseExtDataFolder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // LabelDataFolder
            //
            this.LabelDataFolder.AutoSize = true;
            this.LabelDataFolder.Location = new System.Drawing.Point(9, 15);
            this.LabelDataFolder.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelDataFolder.Name = "LabelDataFolder";
            this.LabelDataFolder.Size = new System.Drawing.Size(54, 13);
            this.LabelDataFolder.TabIndex = 0;
            this.LabelDataFolder.Text = "Data files:";
            this.LabelDataFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // LabelTempFolder
            //
            this.LabelTempFolder.AutoSize = true;
            this.LabelTempFolder.Location = new System.Drawing.Point(9, 108);
            this.LabelTempFolder.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelTempFolder.Name = "LabelTempFolder";
            this.LabelTempFolder.Size = new System.Drawing.Size(81, 13);
            this.LabelTempFolder.TabIndex = 12;
            this.LabelTempFolder.Text = "Temporary files:";
            this.LabelTempFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // LabelBackupFolder
            //
            this.LabelBackupFolder.AutoSize = true;
            this.LabelBackupFolder.Location = new System.Drawing.Point(9, 139);
            this.LabelBackupFolder.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelBackupFolder.Name = "LabelBackupFolder";
            this.LabelBackupFolder.Size = new System.Drawing.Size(68, 13);
            this.LabelBackupFolder.TabIndex = 16;
            this.LabelBackupFolder.Text = "Backup files:";
            this.LabelBackupFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // ButtonClearBackupFolder
            //
            this.ButtonClearBackupFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClearBackupFolder.Location = new System.Drawing.Point(612, 134);
            this.ButtonClearBackupFolder.Name = "ButtonClearBackupFolder";
            this.ButtonClearBackupFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearBackupFolder.TabIndex = 19;
            this.ButtonClearBackupFolder.Text = "Clear";
            this.ButtonClearBackupFolder.UseVisualStyleBackColor = true;
            //
            // TextBoxBackupFolder
            //
            this.TextBoxBackupFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxBackupFolder.Location = new System.Drawing.Point(108, 136);
            this.TextBoxBackupFolder.Name = "TextBoxBackupFolder";
            this.TextBoxBackupFolder.Size = new System.Drawing.Size(415, 20);
            this.TextBoxBackupFolder.TabIndex = 17;
            //
            // ButtonChooseBackupFolder
            //
            this.ButtonChooseBackupFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonChooseBackupFolder.Location = new System.Drawing.Point(531, 134);
            this.ButtonChooseBackupFolder.Name = "ButtonChooseBackupFolder";
            this.ButtonChooseBackupFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonChooseBackupFolder.TabIndex = 18;
            this.ButtonChooseBackupFolder.Text = "Browse...";
            this.ButtonChooseBackupFolder.UseVisualStyleBackColor = true;
            //
            // ButtonClearTempFolder
            //
            this.ButtonClearTempFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClearTempFolder.Location = new System.Drawing.Point(612, 103);
            this.ButtonClearTempFolder.Name = "ButtonClearTempFolder";
            this.ButtonClearTempFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearTempFolder.TabIndex = 15;
            this.ButtonClearTempFolder.Text = "Clear";
            this.ButtonClearTempFolder.UseVisualStyleBackColor = true;
            //
            // TextBoxTempFolder
            //
            this.TextBoxTempFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxTempFolder.Location = new System.Drawing.Point(108, 105);
            this.TextBoxTempFolder.Name = "TextBoxTempFolder";
            this.TextBoxTempFolder.Size = new System.Drawing.Size(415, 20);
            this.TextBoxTempFolder.TabIndex = 13;
            //
            // ButtonChooseTempFolder
            //
            this.ButtonChooseTempFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonChooseTempFolder.Location = new System.Drawing.Point(531, 103);
            this.ButtonChooseTempFolder.Name = "ButtonChooseTempFolder";
            this.ButtonChooseTempFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonChooseTempFolder.TabIndex = 14;
            this.ButtonChooseTempFolder.Text = "Browse...";
            this.ButtonChooseTempFolder.UseVisualStyleBackColor = true;
            //
            // ButtonClearDataFolder
            //
            this.ButtonClearDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClearDataFolder.Location = new System.Drawing.Point(612, 10);
            this.ButtonClearDataFolder.Name = "ButtonClearDataFolder";
            this.ButtonClearDataFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearDataFolder.TabIndex = 3;
            this.ButtonClearDataFolder.Text = "Clear";
            this.ButtonClearDataFolder.UseVisualStyleBackColor = true;
            //
            // TextBoxDataFolder
            //
            this.TextBoxDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxDataFolder.Location = new System.Drawing.Point(108, 12);
            this.TextBoxDataFolder.Name = "TextBoxDataFolder";
            this.TextBoxDataFolder.Size = new System.Drawing.Size(415, 20);
            this.TextBoxDataFolder.TabIndex = 1;
            //
            // ButtonChooseDataFolder
            //
            this.ButtonChooseDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonChooseDataFolder.Location = new System.Drawing.Point(531, 10);
            this.ButtonChooseDataFolder.Name = "ButtonChooseDataFolder";
            this.ButtonChooseDataFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonChooseDataFolder.TabIndex = 2;
            this.ButtonChooseDataFolder.Text = "Browse...";
            this.ButtonChooseDataFolder.UseVisualStyleBackColor = true;
            //
            // LabelPublishFolder
            //
            this.LabelPublishFolder.AutoSize = true;
            this.LabelPublishFolder.Location = new System.Drawing.Point(9, 77);
            this.LabelPublishFolder.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelPublishFolder.Name = "LabelPublishFolder";
            this.LabelPublishFolder.Size = new System.Drawing.Size(65, 13);
            this.LabelPublishFolder.TabIndex = 8;
            this.LabelPublishFolder.Text = "Publish files:";
            this.LabelPublishFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // ButtonClearPublishFolder
            //
            this.ButtonClearPublishFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClearPublishFolder.Location = new System.Drawing.Point(612, 72);
            this.ButtonClearPublishFolder.Name = "ButtonClearPublishFolder";
            this.ButtonClearPublishFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearPublishFolder.TabIndex = 11;
            this.ButtonClearPublishFolder.Text = "Clear";
            this.ButtonClearPublishFolder.UseVisualStyleBackColor = true;
            //
            // TextBoxPublishFolder
            //
            this.TextBoxPublishFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxPublishFolder.Location = new System.Drawing.Point(108, 74);
            this.TextBoxPublishFolder.Name = "TextBoxPublishFolder";
            this.TextBoxPublishFolder.Size = new System.Drawing.Size(415, 20);
            this.TextBoxPublishFolder.TabIndex = 9;
            //
            // ButtonChoosePublishFolder
            //
            this.ButtonChoosePublishFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonChoosePublishFolder.Location = new System.Drawing.Point(531, 72);
            this.ButtonChoosePublishFolder.Name = "ButtonChoosePublishFolder";
            this.ButtonChoosePublishFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonChoosePublishFolder.TabIndex = 10;
            this.ButtonChoosePublishFolder.Text = "Browse...";
            this.ButtonChoosePublishFolder.UseVisualStyleBackColor = true;
            //
            // LabelExtFilesFolder
            //
            this.LabelExtFilesFolder.AutoSize = true;
            this.LabelExtFilesFolder.Location = new System.Drawing.Point(9, 46);
            this.LabelExtFilesFolder.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelExtFilesFolder.Name = "LabelExtFilesFolder";
            this.LabelExtFilesFolder.Size = new System.Drawing.Size(93, 13);
            this.LabelExtFilesFolder.TabIndex = 4;
            this.LabelExtFilesFolder.Text = "External data files:";
            this.LabelExtFilesFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // ButtonClearExtDataFolder
            //
            this.ButtonClearExtDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClearExtDataFolder.Location = new System.Drawing.Point(612, 41);
            this.ButtonClearExtDataFolder.Name = "ButtonClearExtDataFolder";
            this.ButtonClearExtDataFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearExtDataFolder.TabIndex = 7;
            this.ButtonClearExtDataFolder.Text = "Clear";
            this.ButtonClearExtDataFolder.UseVisualStyleBackColor = true;
            //
            // TextBoxExtDataFolder
            //
            this.TextBoxExtDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxExtDataFolder.Location = new System.Drawing.Point(108, 43);
            this.TextBoxExtDataFolder.Name = "TextBoxExtDataFolder";
            this.TextBoxExtDataFolder.Size = new System.Drawing.Size(415, 20);
            this.TextBoxExtDataFolder.TabIndex = 5;
            //
            // ButtonChooseExtDataFolder
            //
            this.ButtonChooseExtDataFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonChooseExtDataFolder.Location = new System.Drawing.Point(531, 41);
            this.ButtonChooseExtDataFolder.Name = "ButtonChooseExtDataFolder";
            this.ButtonChooseExtDataFolder.Size = new System.Drawing.Size(75, 23);
            this.ButtonChooseExtDataFolder.TabIndex = 6;
            this.ButtonChooseExtDataFolder.Text = "Browse...";
            this.ButtonChooseExtDataFolder.UseVisualStyleBackColor = true;
            //
            // SysFolderDataFeedView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LabelExtFilesFolder);
            this.Controls.Add(this.ButtonClearExtDataFolder);
            this.Controls.Add(this.TextBoxExtDataFolder);
            this.Controls.Add(this.ButtonChooseExtDataFolder);
            this.Controls.Add(this.LabelPublishFolder);
            this.Controls.Add(this.ButtonClearPublishFolder);
            this.Controls.Add(this.TextBoxPublishFolder);
            this.Controls.Add(this.ButtonChoosePublishFolder);
            this.Controls.Add(this.LabelBackupFolder);
            this.Controls.Add(this.LabelTempFolder);
            this.Controls.Add(this.LabelDataFolder);
            this.Controls.Add(this.ButtonClearBackupFolder);
            this.Controls.Add(this.ButtonClearTempFolder);
            this.Controls.Add(this.TextBoxBackupFolder);
            this.Controls.Add(this.ButtonChooseBackupFolder);
            this.Controls.Add(this.TextBoxTempFolder);
            this.Controls.Add(this.ButtonChooseTempFolder);
            this.Controls.Add(this.ButtonClearDataFolder);
            this.Controls.Add(this.TextBoxDataFolder);
            this.Controls.Add(this.ButtonChooseDataFolder);
            this.Name = "SysFolderDataFeedView";
            this.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.Size = new System.Drawing.Size(696, 168);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.Button ButtonClearTempFolder;
        internal System.Windows.Forms.TextBox TextBoxTempFolder;
        internal System.Windows.Forms.Button ButtonChooseTempFolder;
        internal System.Windows.Forms.Label LabelDataFolder;
        internal System.Windows.Forms.Label LabelTempFolder;
        internal System.Windows.Forms.Button ButtonClearDataFolder;
        internal System.Windows.Forms.TextBox TextBoxDataFolder;
        internal System.Windows.Forms.Button ButtonChooseDataFolder;
        internal System.Windows.Forms.Label LabelBackupFolder;
        internal System.Windows.Forms.Button ButtonClearBackupFolder;
        internal System.Windows.Forms.TextBox TextBoxBackupFolder;
        internal System.Windows.Forms.Button ButtonChooseBackupFolder;
        internal System.Windows.Forms.Label LabelPublishFolder;
        internal System.Windows.Forms.Button ButtonClearPublishFolder;
        internal System.Windows.Forms.TextBox TextBoxPublishFolder;
        internal System.Windows.Forms.Button ButtonChoosePublishFolder;
        internal System.Windows.Forms.Label LabelExtFilesFolder;
        internal System.Windows.Forms.Button ButtonClearExtDataFolder;
        internal System.Windows.Forms.TextBox TextBoxExtDataFolder;
        internal System.Windows.Forms.Button ButtonChooseExtDataFolder;
    }
}
