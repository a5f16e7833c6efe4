namespace PelbeRex.Core.Forms
{
    internal partial class MultiprocessingDataFeedView
    {
        private System.ComponentModel.IContainer components;

        internal System.Windows.Forms.CheckBox CheckBoxEnableMP;
        internal System.Windows.Forms.TextBox TextBoxMaxJobs;
        internal System.Windows.Forms.Label LabelMaxJobs;
        internal System.Windows.Forms.CheckBox CheckBoxEnableMSMP;
        internal System.Windows.Forms.CheckBox CheckBoxEnableCopyExternalFiles;

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.CheckBoxEnableMP = new System.Windows.Forms.CheckBox();
            this.TextBoxMaxJobs = new System.Windows.Forms.TextBox();
            this.LabelMaxJobs = new System.Windows.Forms.Label();
            this.CheckBoxEnableMSMP = new System.Windows.Forms.CheckBox();
            this.CheckBoxEnableCopyExternalFiles = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // CheckBoxEnableMP
            //
            this.CheckBoxEnableMP.AutoSize = true;
            this.CheckBoxEnableMP.Location = new System.Drawing.Point(27, 23);
            this.CheckBoxEnableMP.Margin = new System.Windows.Forms.Padding(4);
            this.CheckBoxEnableMP.Name = "CheckBoxEnableMP";
            this.CheckBoxEnableMP.Size = new System.Drawing.Size(176, 21);
            this.CheckBoxEnableMP.TabIndex = 0;
            this.CheckBoxEnableMP.Text = "Enable multiprocessing";
            this.CheckBoxEnableMP.UseVisualStyleBackColor = true;
            //
            // TextBoxMaxJobs
            //
            this.TextBoxMaxJobs.Location = new System.Drawing.Point(217, 114);
            this.TextBoxMaxJobs.Margin = new System.Windows.Forms.Padding(4);
            this.TextBoxMaxJobs.Name = "TextBoxMaxJobs";
            this.TextBoxMaxJobs.Size = new System.Drawing.Size(77, 22);
            this.TextBoxMaxJobs.TabIndex = 4;
            //
            // LabelMaxJobs
            //
            this.LabelMaxJobs.AutoSize = true;
            this.LabelMaxJobs.Location = new System.Drawing.Point(23, 116);
            this.LabelMaxJobs.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LabelMaxJobs.Name = "LabelMaxJobs";
            this.LabelMaxJobs.Size = new System.Drawing.Size(168, 17);
            this.LabelMaxJobs.TabIndex = 3;
            this.LabelMaxJobs.Text = "Maximum number of jobs:";
            //
            // CheckBoxEnableMSMP
            //
            this.CheckBoxEnableMSMP.AutoSize = true;
            this.CheckBoxEnableMSMP.Location = new System.Drawing.Point(27, 52);
            this.CheckBoxEnableMSMP.Margin = new System.Windows.Forms.Padding(4);
            this.CheckBoxEnableMSMP.Name = "CheckBoxEnableMSMP";
            this.CheckBoxEnableMSMP.Size = new System.Drawing.Size(238, 21);
            this.CheckBoxEnableMSMP.TabIndex = 1;
            this.CheckBoxEnableMSMP.Text = "Run multiple scenarios in parallel";
            this.CheckBoxEnableMSMP.UseVisualStyleBackColor = true;
            //
            // CheckBoxEnableCopyExternalFiles
            //
            this.CheckBoxEnableCopyExternalFiles.AutoSize = true;
            this.CheckBoxEnableCopyExternalFiles.Location = new System.Drawing.Point(27, 81);
            this.CheckBoxEnableCopyExternalFiles.Margin = new System.Windows.Forms.Padding(4);
            this.CheckBoxEnableCopyExternalFiles.Name = "CheckBoxEnableCopyExternalFiles";
            this.CheckBoxEnableCopyExternalFiles.Size = new System.Drawing.Size(301, 26);
            this.CheckBoxEnableCopyExternalFiles.TabIndex = 2;
            this.CheckBoxEnableCopyExternalFiles.Text = "Copy scenario inputs for each job";
            this.CheckBoxEnableCopyExternalFiles.UseVisualStyleBackColor = true;
            //
            // MultiprocessingDataFeedView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.CheckBoxEnableCopyExternalFiles);
            this.Controls.Add(this.CheckBoxEnableMSMP);
            this.Controls.Add(this.CheckBoxEnableMP);
            this.Controls.Add(this.LabelMaxJobs);
            this.Controls.Add(this.TextBoxMaxJobs);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MultiprocessingDataFeedView";
            this.Size = new System.Drawing.Size(326, 162);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
