using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class ChartToolbarErrorBarValuesControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        internal TextBox TextBoxPercentMin;
        internal TextBox TextBoxPercentMax;
        internal Label LabelPercentTo;
        internal BasePanel PanelMin;
        internal BasePanel PanelMax;

        public ChartToolbarErrorBarValuesControl()
        {
            InitializeComponent();
        }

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

        private void InitializeComponent()
        {
            TextBoxPercentMin = new TextBox();
            TextBoxPercentMax = new TextBox();
            LabelPercentTo = new Label();
            PanelMin = new BasePanel();
            PanelMax = new BasePanel();
            PanelMin.SuspendLayout();
            PanelMax.SuspendLayout();
            SuspendLayout();
            // 
            // TextBoxPercentMin
            // 
            TextBoxPercentMin.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            TextBoxPercentMin.BorderStyle = BorderStyle.None;
            TextBoxPercentMin.Location = new System.Drawing.Point(7, 6);
            TextBoxPercentMin.Margin = new Padding(0);
            TextBoxPercentMin.Name = "TextBoxPercentMin";
            TextBoxPercentMin.Size = new System.Drawing.Size(47, 15);
            TextBoxPercentMin.TabIndex = 0;
            // 
            // TextBoxPercentMax
            // 
            TextBoxPercentMax.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            TextBoxPercentMax.BorderStyle = BorderStyle.None;
            TextBoxPercentMax.Location = new System.Drawing.Point(7, 6);
            TextBoxPercentMax.Margin = new Padding(0);
            TextBoxPercentMax.Name = "TextBoxPercentMax";
            TextBoxPercentMax.Size = new System.Drawing.Size(47, 15);
            TextBoxPercentMax.TabIndex = 1;
            // 
            // LabelPercentTo
            // 
            LabelPercentTo.AutoSize = true;
            LabelPercentTo.Location = new System.Drawing.Point(64, 6);
            LabelPercentTo.Margin = new Padding(4, 0, 4, 0);
            LabelPercentTo.Name = "LabelPercentTo";
            LabelPercentTo.Size = new System.Drawing.Size(20, 17);
            LabelPercentTo.TabIndex = 2;
            LabelPercentTo.Text = "to";
            // 
            // PanelMin
            // 
            PanelMin.BackColor = System.Drawing.Color.White;
            PanelMin.BorderColor = System.Drawing.Color.LightGray;
            PanelMin.Controls.Add(TextBoxPercentMin);
            PanelMin.Location = new System.Drawing.Point(0, 0);
            PanelMin.Margin = new Padding(0);
            PanelMin.Name = "PanelMin";
            PanelMin.PaintBottomBorder = true;
            PanelMin.PaintLeftBorder = true;
            PanelMin.PaintRightBorder = true;
            PanelMin.PaintTopBorder = true;
            PanelMin.Size = new System.Drawing.Size(60, 28);
            PanelMin.TabIndex = 4;
            // 
            // PanelMax
            // 
            PanelMax.BackColor = System.Drawing.Color.White;
            PanelMax.BorderColor = System.Drawing.Color.LightGray;
            PanelMax.Controls.Add(TextBoxPercentMax);
            PanelMax.Location = new System.Drawing.Point(88, 0);
            PanelMax.Margin = new Padding(0);
            PanelMax.Name = "PanelMax";
            PanelMax.PaintBottomBorder = true;
            PanelMax.PaintLeftBorder = true;
            PanelMax.PaintRightBorder = true;
            PanelMax.PaintTopBorder = true;
            PanelMax.Size = new System.Drawing.Size(60, 28);
            PanelMax.TabIndex = 5;
            // 
            // ChartToolbarErrorBarValuesControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(PanelMax);
            Controls.Add(PanelMin);
            Controls.Add(LabelPercentTo);
            Margin = new Padding(4);
            Name = "ChartToolbarErrorBarValuesControl";
            Size = new System.Drawing.Size(148, 28);
            PanelMin.ResumeLayout(false);
            PanelMin.PerformLayout();
            PanelMax.ResumeLayout(false);
            PanelMax.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
