using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class ChartToolbarTimestepsControl2 : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        internal Label LabelTimesteps;
        internal BasePanel PanelMain1;
        internal BasePanel PanelTimesteps1;
        internal TextBox TextBoxTimesteps1;
        internal VisualizationToolbarButton ButtonDate1;
        internal Label LabelTo;

        internal BasePanel PanelMain2;
        internal BasePanel PanelTimesteps2;
        internal TextBox TextBoxTimesteps2;
        internal VisualizationToolbarButton ButtonDate2;

        public ChartToolbarTimestepsControl2()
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
            LabelTimesteps = new Label();
            PanelMain1 = new BasePanel();
            PanelTimesteps1 = new BasePanel();
            TextBoxTimesteps1 = new TextBox();
            ButtonDate1 = new VisualizationToolbarButton();
            LabelTo = new Label();
            PanelMain2 = new BasePanel();
            PanelTimesteps2 = new BasePanel();
            TextBoxTimesteps2 = new TextBox();
            ButtonDate2 = new VisualizationToolbarButton();
            PanelMain1.SuspendLayout();
            PanelTimesteps1.SuspendLayout();
            PanelMain2.SuspendLayout();
            PanelTimesteps2.SuspendLayout();
            SuspendLayout();
            //
            // LabelTimesteps
            //
            LabelTimesteps.AutoSize = true;
            LabelTimesteps.Location = new System.Drawing.Point(3, 5);
            LabelTimesteps.Name = "LabelTimesteps";
            LabelTimesteps.Size = new System.Drawing.Size(40, 17);
            LabelTimesteps.TabIndex = 7;
            LabelTimesteps.Text = "From";
            //
            // PanelMain1
            //
            PanelMain1.BackColor = System.Drawing.Color.White;
            PanelMain1.BorderColor = System.Drawing.Color.LightGray;
            PanelMain1.Controls.Add(PanelTimesteps1);
            PanelMain1.Controls.Add(ButtonDate1);
            PanelMain1.Location = new System.Drawing.Point(56, 0);
            PanelMain1.Margin = new Padding(0);
            PanelMain1.Name = "PanelMain1";
            PanelMain1.PaintBottomBorder = true;
            PanelMain1.PaintLeftBorder = true;
            PanelMain1.PaintRightBorder = true;
            PanelMain1.PaintTopBorder = true;
            PanelMain1.Size = new System.Drawing.Size(130, 28);
            PanelMain1.TabIndex = 6;
            //
            // PanelTimesteps1
            //
            PanelTimesteps1.BorderColor = System.Drawing.Color.FromArgb(198, 197, 216);
            PanelTimesteps1.Controls.Add(TextBoxTimesteps1);
            PanelTimesteps1.Dock = DockStyle.Fill;
            PanelTimesteps1.Location = new System.Drawing.Point(0, 0);
            PanelTimesteps1.Name = "PanelTimesteps1";
            PanelTimesteps1.Padding = new Padding(4, 6, 4, 4);
            PanelTimesteps1.PaintBottomBorder = true;
            PanelTimesteps1.PaintLeftBorder = true;
            PanelTimesteps1.PaintRightBorder = true;
            PanelTimesteps1.PaintTopBorder = true;
            PanelTimesteps1.Size = new System.Drawing.Size(108, 28);
            PanelTimesteps1.TabIndex = 2;
            //
            // TextBoxTimesteps1
            //
            TextBoxTimesteps1.BorderStyle = BorderStyle.None;
            TextBoxTimesteps1.Dock = DockStyle.Fill;
            TextBoxTimesteps1.Location = new System.Drawing.Point(4, 6);
            TextBoxTimesteps1.Margin = new Padding(0);
            TextBoxTimesteps1.Name = "TextBoxTimesteps1";
            TextBoxTimesteps1.Size = new System.Drawing.Size(100, 15);
            TextBoxTimesteps1.TabIndex = 2;
            //
            // ButtonDate1
            //
            ButtonDate1.Dock = DockStyle.Right;
            ButtonDate1.Location = new System.Drawing.Point(108, 0);
            ButtonDate1.Name = "ButtonDate1";
            ButtonDate1.Size = new System.Drawing.Size(22, 28);
            ButtonDate1.TabIndex = 1;
            //
            // LabelTo
            //
            LabelTo.AutoSize = true;
            LabelTo.Location = new System.Drawing.Point(190, 5);
            LabelTo.Margin = new Padding(4, 0, 4, 0);
            LabelTo.Name = "LabelTo";
            LabelTo.Size = new System.Drawing.Size(20, 17);
            LabelTo.TabIndex = 2;
            LabelTo.Text = "to";
            //
            // PanelMain2
            //
            PanelMain2.BackColor = System.Drawing.Color.White;
            PanelMain2.BorderColor = System.Drawing.Color.LightGray;
            PanelMain2.Controls.Add(PanelTimesteps2);
            PanelMain2.Controls.Add(ButtonDate2);
            PanelMain2.Location = new System.Drawing.Point(213, 0);
            PanelMain2.Margin = new Padding(0);
            PanelMain2.Name = "PanelMain2";
            PanelMain2.PaintBottomBorder = true;
            PanelMain2.PaintLeftBorder = true;
            PanelMain2.PaintRightBorder = true;
            PanelMain2.PaintTopBorder = true;
            PanelMain2.Size = new System.Drawing.Size(130, 28);
            PanelMain2.TabIndex = 7;
            //
            // PanelTimesteps2
            //
            PanelTimesteps2.BorderColor = System.Drawing.Color.FromArgb(198, 197, 216);
            PanelTimesteps2.Controls.Add(TextBoxTimesteps2);
            PanelTimesteps2.Dock = DockStyle.Fill;
            PanelTimesteps2.Location = new System.Drawing.Point(0, 0);
            PanelTimesteps2.Name = "PanelTimesteps2";
            PanelTimesteps2.Padding = new Padding(4, 6, 4, 4);
            PanelTimesteps2.PaintBottomBorder = true;
            PanelTimesteps2.PaintLeftBorder = true;
            PanelTimesteps2.PaintRightBorder = true;
            PanelTimesteps2.PaintTopBorder = true;
            PanelTimesteps2.Size = new System.Drawing.Size(108, 28);
            PanelTimesteps2.TabIndex = 2;
            //
            // TextBoxTimesteps2
            //
            TextBoxTimesteps2.BorderStyle = BorderStyle.None;
            TextBoxTimesteps2.Dock = DockStyle.Fill;
            TextBoxTimesteps2.Location = new System.Drawing.Point(4, 6);
            TextBoxTimesteps2.Margin = new Padding(0);
            TextBoxTimesteps2.Name = "TextBoxTimesteps2";
            TextBoxTimesteps2.Size = new System.Drawing.Size(100, 15);
            TextBoxTimesteps2.TabIndex = 2;
            //
            // ButtonDate2
            //
            ButtonDate2.Dock = DockStyle.Right;
            ButtonDate2.Location = new System.Drawing.Point(108, 0);
            ButtonDate2.Name = "ButtonDate2";
            ButtonDate2.Size = new System.Drawing.Size(22, 28);
            ButtonDate2.TabIndex = 1;
            //
            // ChartToolbarTimestepsControl2
            //
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(PanelMain2);
            Controls.Add(LabelTimesteps);
            Controls.Add(PanelMain1);
            Controls.Add(LabelTo);
            Margin = new Padding(4);
            Name = "ChartToolbarTimestepsControl2";
            Size = new System.Drawing.Size(344, 28);
            PanelMain1.ResumeLayout(false);
            PanelTimesteps1.ResumeLayout(false);
            PanelTimesteps1.PerformLayout();
            PanelMain2.ResumeLayout(false);
            PanelTimesteps2.ResumeLayout(false);
            PanelTimesteps2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
