namespace PelbeRex.Core.Forms
{
    partial class StageValueDataFeedView
    {
        private System.ComponentModel.IContainer components = null;
        private BasePanel PanelDataGrid;

        private void InitializeComponent()
        {
            this.PanelDataGrid = new BasePanel();
            this.SuspendLayout();
            //
            // PanelDataGrid
            //
            this.PanelDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelDataGrid.Location = new System.Drawing.Point(0, 0);
            this.PanelDataGrid.Name = "PanelDataGrid";
            this.PanelDataGrid.Size = new System.Drawing.Size(716, 343);
            this.PanelDataGrid.TabIndex = 0;
            //
            // StageValueDataFeedView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PanelDataGrid);
            this.Name = "StageValueDataFeedView";
            this.Size = new System.Drawing.Size(716, 343);
            this.ResumeLayout(false);
        }
    }
}
