[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The designer class code is generally out of our control and necessarily has high class coupling.")]

namespace PelbeRex.Core.Forms
{
	internal class FileVizTimestepsControl : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components;
		internal System.Windows.Forms.Label LabelTimesteps;
		internal System.Windows.Forms.TextBox TextBoxTimeSteps;
		
		public FileVizTimestepsControl()
		{
			InitializeComponent();
		}
		
		//UserControl overrides dispose to clean up the component list.
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing && components != null) {
					components.Dispose();
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}
		
		//Required by the Windows Form Designer
		
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
            this.LabelTimesteps = new System.Windows.Forms.Label();
            this.TextBoxTimeSteps = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // LabelTimesteps
            // 
            this.LabelTimesteps.AutoEllipsis = true;
            this.LabelTimesteps.Location = new System.Drawing.Point(0, 4);
            this.LabelTimesteps.Name = "LabelTimesteps";
            this.LabelTimesteps.Size = new System.Drawing.Size(72, 16);
            this.LabelTimesteps.TabIndex = 2;
            this.LabelTimesteps.Text = "Timesteps";
            this.LabelTimesteps.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TextBoxTimeSteps
            // 
            this.TextBoxTimeSteps.Location = new System.Drawing.Point(76, 2);
            this.TextBoxTimeSteps.Name = "TextBoxTimeSteps";
            this.TextBoxTimeSteps.Size = new System.Drawing.Size(90, 20);
            this.TextBoxTimeSteps.TabIndex = 3;
            // 
            // FileVizTimestepsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TextBoxTimeSteps);
            this.Controls.Add(this.LabelTimesteps);
            this.Name = "FileVizTimestepsControl";
            this.Size = new System.Drawing.Size(169, 23);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		
	}
}
