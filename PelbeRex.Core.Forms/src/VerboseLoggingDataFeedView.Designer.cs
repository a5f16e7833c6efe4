namespace PelbeRex.Core.Forms
{
    internal partial class VerboseLoggingDataFeedView
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label LabelHeader;
        internal System.Windows.Forms.CheckBox CheckBoxEnableVerboseLogging;
        internal System.Windows.Forms.CheckBox CheckBoxIncludeRunPerformanceStatistics;

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.LabelHeader = new System.Windows.Forms.Label();
            this.CheckBoxEnableVerboseLogging = new System.Windows.Forms.CheckBox();
            this.CheckBoxIncludeRunPerformanceStatistics = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // LabelHeader
            //
            this.LabelHeader.AutoSize = true;
            this.LabelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelHeader.Location = new System.Drawing.Point(17, 23);
            this.LabelHeader.Name = "LabelHeader";
            this.LabelHeader.Size = new System.Drawing.Size(67, 13);
            this.LabelHeader.TabIndex = 0;
            this.LabelHeader.Text = "Model run:";
            //
            // CheckBoxEnableVerboseLogging
            //
            this.CheckBoxEnableVerboseLogging.AutoSize = true;
            this.CheckBoxEnableVerboseLogging.Location = new System.Drawing.Point(21, 51);
            this.CheckBoxEnableVerboseLogging.Name = "CheckBoxEnableVerboseLogging";
            this.CheckBoxEnableVerboseLogging.Size = new System.Drawing.Size(148, 17);
            this.CheckBoxEnableVerboseLogging.TabIndex = 1;
            this.CheckBoxEnableVerboseLogging.Text = "Enable verbose run logs";
            this.CheckBoxEnableVerboseLogging.UseVisualStyleBackColor = true;
            //
            // CheckBoxIncludeRunPerformanceStatistics
            //
            this.CheckBoxIncludeRunPerformanceStatistics.AutoSize = true;
            this.CheckBoxIncludeRunPerformanceStatistics.Location = new System.Drawing.Point(21, 74);
            this.CheckBoxIncludeRunPerformanceStatistics.Name = "CheckBoxIncludeRunPerformanceStatistics";
            this.CheckBoxIncludeRunPerformanceStatistics.Size = new System.Drawing.Size(178, 17);
            this.CheckBoxIncludeRunPerformanceStatistics.TabIndex = 2;
            this.CheckBoxIncludeRunPerformanceStatistics.Text = "Include run performance statistics";
            this.CheckBoxIncludeRunPerformanceStatistics.UseVisualStyleBackColor = true;
            //
            // VerboseLoggingDataFeedView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.CheckBoxIncludeRunPerformanceStatistics);
            this.Controls.Add(this.CheckBoxEnableVerboseLogging);
            this.Controls.Add(this.LabelHeader);
            this.Name = "VerboseLoggingDataFeedView";
            this.Size = new System.Drawing.Size(554, 314);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
