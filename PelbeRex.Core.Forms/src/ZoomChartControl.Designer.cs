using System;

namespace PelbeRex.Core.Forms
{
    partial class ZoomChartControl
    {
        private void InitializeComponent()
        {
            this.m_components = new System.ComponentModel.Container();
            this.CtxMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.m_components);
            this.CtxMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.CtxMenuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // CtxMenuStripMain
            // 
            this.CtxMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CtxMenuItemCopy});
            this.CtxMenuStripMain.Name = "CtxMenuStripMain";
            this.CtxMenuStripMain.Size = new System.Drawing.Size(172, 26);
            // 
            // CtxMenuItemCopy
            // 
            this.CtxMenuItemCopy.Name = "CtxMenuItemCopy";
            this.CtxMenuItemCopy.Size = new System.Drawing.Size(171, 22);
            this.CtxMenuItemCopy.Text = "Copy to Clipboard";
            this.CtxMenuItemCopy.Click += new System.EventHandler(this.CtxMenuItemCopy_Click);
            // 
            // ZoomChartControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.CtxMenuStripMain;
            this.Name = "ZoomChartControl";
            this.Size = new System.Drawing.Size(242, 174);
            this.CtxMenuStripMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
