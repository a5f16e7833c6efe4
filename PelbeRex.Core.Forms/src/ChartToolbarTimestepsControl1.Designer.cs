using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class ChartToolbarTimestepsControl1 : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        internal BasePanel PanelMain;
        internal Label LabelTimesteps;
        internal TextBox TextBoxTimesteps;
        internal VisualizationToolbarButton ButtonDate;
        internal BasePanel PanelTimesteps;

        public ChartToolbarTimestepsControl1()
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
            PanelMain = new BasePanel();
            PanelTimesteps = new BasePanel();
            TextBoxTimesteps = new TextBox();
            ButtonDate = new VisualizationToolbarButton();
            LabelTimesteps = new Label();
            PanelMain.SuspendLayout();
            PanelTimesteps.SuspendLayout();
            SuspendLayout();
            // 
            // PanelMain
            // 
            PanelMain.BackColor = System.Drawing.Color.White;
            PanelMain.BorderColor = System.Drawing.Color.LightGray;
            PanelMain.Controls.Add(PanelTimesteps);
            PanelMain.Controls.Add(ButtonDate);
            PanelMain.Location = new System.Drawing.Point(76, 0);
            PanelMain.Margin = new Padding(0);
            PanelMain.Name = "PanelMain";
            PanelMain.PaintBottomBorder = true;
            PanelMain.PaintLeftBorder = true;
            PanelMain.PaintRightBorder = true;
            PanelMain.PaintTopBorder = true;
            PanelMain.Size = new System.Drawing.Size(155, 23);
            PanelMain.TabIndex = 4;
            // 
            // PanelTimesteps
            // 
            PanelTimesteps.BorderColor = System.Drawing.Color.FromArgb(198, 197, 216);
            PanelTimesteps.Controls.Add(TextBoxTimesteps);
            PanelTimesteps.Dock = DockStyle.Fill;
            PanelTimesteps.Location = new System.Drawing.Point(0, 0);
            PanelTimesteps.Margin = new Padding(2);
            PanelTimesteps.Name = "PanelTimesteps";
            PanelTimesteps.Padding = new Padding(3, 5, 3, 3);
            PanelTimesteps.PaintBottomBorder = true;
            PanelTimesteps.PaintLeftBorder = true;
            PanelTimesteps.PaintRightBorder = true;
            PanelTimesteps.PaintTopBorder = true;
            PanelTimesteps.Size = new System.Drawing.Size(139, 23);
            PanelTimesteps.TabIndex = 2;
            // 
            // TextBoxTimesteps
            // 
            TextBoxTimesteps.BorderStyle = BorderStyle.None;
            TextBoxTimesteps.Dock = DockStyle.Fill;
            TextBoxTimesteps.Location = new System.Drawing.Point(3, 5);
            TextBoxTimesteps.Margin = new Padding(0);
            TextBoxTimesteps.Name = "TextBoxTimesteps";
            TextBoxTimesteps.Size = new System.Drawing.Size(133, 13);
            TextBoxTimesteps.TabIndex = 2;
            // 
            // ButtonDate
            // 
            ButtonDate.Dock = DockStyle.Right;
            ButtonDate.Location = new System.Drawing.Point(139, 0);
            ButtonDate.Margin = new Padding(2);
            ButtonDate.Name = "ButtonDate";
            ButtonDate.Size = new System.Drawing.Size(16, 23);
            ButtonDate.TabIndex = 1;
            // 
            // LabelTimesteps
            // 
            LabelTimesteps.AutoEllipsis = true;
            LabelTimesteps.Location = new System.Drawing.Point(0, 4);
            LabelTimesteps.Margin = new Padding(2, 0, 2, 0);
            LabelTimesteps.Name = "LabelTimesteps";
            LabelTimesteps.Size = new System.Drawing.Size(72, 16);
            LabelTimesteps.TabIndex = 5;
            LabelTimesteps.Text = "Timesteps";
            // 
            // ChartToolbarTimestepsControl1
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(LabelTimesteps);
            Controls.Add(PanelMain);
            Name = "ChartToolbarTimestepsControl1";
            Size = new System.Drawing.Size(228, 23);
            PanelMain.ResumeLayout(false);
            PanelTimesteps.ResumeLayout(false);
            PanelTimesteps.PerformLayout();
            ResumeLayout(false);
        }
    }
}
