namespace PelbeRex.Core.Forms
{
    partial class SpatialMultiprocessingOptionDataFeedView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.TextBoxNumThreads = new System.Windows.Forms.TextBox();
            this.LabelMaxThreads = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // TextBoxNumThreads
            // 
            this.TextBoxNumThreads.Location = new System.Drawing.Point(242, 8);
            this.TextBoxNumThreads.Name = "TextBoxNumThreads";
            this.TextBoxNumThreads.Size = new System.Drawing.Size(59, 20);
            this.TextBoxNumThreads.TabIndex = 4;
            // 
            // LabelMaxThreads
            // 
            this.LabelMaxThreads.AutoSize = true;
            this.LabelMaxThreads.Location = new System.Drawing.Point(15, 11);
            this.LabelMaxThreads.Name = "LabelMaxThreads";
            this.LabelMaxThreads.Size = new System.Drawing.Size(216, 13);
            this.LabelMaxThreads.TabIndex = 3;
            this.LabelMaxThreads.Text = "Number of threads to use when merging tiles";
            // 
            // SpatialMultiprocessingOptionDataFeedView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LabelMaxThreads);
            this.Controls.Add(this.TextBoxNumThreads);
            this.Name = "SpatialMultiprocessingOptionDataFeedView";
            this.Size = new System.Drawing.Size(313, 38);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        internal System.Windows.Forms.TextBox TextBoxNumThreads;
        internal System.Windows.Forms.Label LabelMaxThreads;
        #endregion
    }
}
