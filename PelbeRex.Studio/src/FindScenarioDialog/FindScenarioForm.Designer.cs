namespace FindScenarioDialog
{
    partial class FindScenarioForm
    {
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.TextBox scenarioIdTextBox;
        internal System.Windows.Forms.Label scenarioIdLabel;
        internal System.Windows.Forms.Button findButton;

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
            this.scenarioIdTextBox = new System.Windows.Forms.TextBox();
            this.scenarioIdLabel = new System.Windows.Forms.Label();
            this.findButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // scenarioIdTextBox
            //
            this.scenarioIdTextBox.Location = new System.Drawing.Point(90, 18);
            this.scenarioIdTextBox.Name = "TextBoxScenarioId";
            this.scenarioIdTextBox.Size = new System.Drawing.Size(110, 20);
            this.scenarioIdTextBox.TabIndex = 0;
            this.scenarioIdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            //
            // scenarioIdLabel
            //
            this.scenarioIdLabel.AutoSize = true;
            this.scenarioIdLabel.Location = new System.Drawing.Point(12, 21);
            this.scenarioIdLabel.Name = "Label1";
            this.scenarioIdLabel.Size = new System.Drawing.Size(66, 13);
            this.scenarioIdLabel.TabIndex = 2;
            this.scenarioIdLabel.Text = "Scenario ID:";
            //
            // findButton
            //
            this.findButton.Location = new System.Drawing.Point(209, 16);
            this.findButton.Name = "ButtonFind";
            this.findButton.Size = new System.Drawing.Size(75, 23);
            this.findButton.TabIndex = 3;
            this.findButton.Text = "Find";
            this.findButton.UseVisualStyleBackColor = true;
            //
            // FindScenarioForm
            //
            this.AcceptButton = this.findButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 57);
            this.Controls.Add(this.findButton);
            this.Controls.Add(this.scenarioIdLabel);
            this.Controls.Add(this.scenarioIdTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindItemForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Find Scenario";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
