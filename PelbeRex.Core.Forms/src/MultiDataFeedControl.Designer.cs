using System.ComponentModel;

namespace PelbeRex.Core.Forms
{
    partial class MultiDataFeedControl
    {
        [System.Diagnostics.DebuggerStepThrough]
        void InitializeComponent()
        {
            this.SplitContainerMain = new BaseSplitContainer();
            this.TreeViewDataFeeds = new BaseTreeView();
            
            ((ISupportInitialize)this.SplitContainerMain).BeginInit();
            this.SplitContainerMain.Panel1.SuspendLayout();
            this.SplitContainerMain.SuspendLayout();
            this.SuspendLayout();

            // 
            // SplitContainerMain
            // 
            this.SplitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.SplitContainerMain.Margin = new System.Windows.Forms.Padding(0);
            this.SplitContainerMain.Name = "SplitContainerMain";

            // 
            // SplitContainerMain.Panel1
            // 
            this.SplitContainerMain.Panel1.BackColor = System.Drawing.Color.White;
            this.SplitContainerMain.Panel1.Controls.Add(TreeViewDataFeeds);
            this.SplitContainerMain.Panel1.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);

            // 
            // SplitContainerMain.Panel2
            // 
            this.SplitContainerMain.Panel2.BackColor = System.Drawing.Color.White;
            this.SplitContainerMain.Panel2.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.SplitContainerMain.Size = new System.Drawing.Size(641, 423);
            this.SplitContainerMain.SplitterDistance = 113;
            this.SplitContainerMain.SplitterWidth = 3;
            this.SplitContainerMain.TabIndex = 0;

            // 
            // TreeViewDataFeeds
            // 
            this.TreeViewDataFeeds.BackColor = System.Drawing.Color.White;
            this.TreeViewDataFeeds.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TreeViewDataFeeds.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeViewDataFeeds.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.TreeViewDataFeeds.HasCheckBoxes = false;
            this.TreeViewDataFeeds.HasImages = true;
            this.TreeViewDataFeeds.ItemHeight = 20;
            this.TreeViewDataFeeds.Location = new System.Drawing.Point(0, 0);
            this.TreeViewDataFeeds.Name = "TreeViewDataFeeds";
            this.TreeViewDataFeeds.ShowLines = false;
            this.TreeViewDataFeeds.ShowPlusMinus = false;
            this.TreeViewDataFeeds.Size = new System.Drawing.Size(109, 423);
            this.TreeViewDataFeeds.TabIndex = 0;
            this.TreeViewDataFeeds.TopNodePath = null;

            // 
            // MultiDataFeedControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainerMain);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "MultiDataFeedControl";
            this.Size = new System.Drawing.Size(641, 423);

            this.SplitContainerMain.Panel1.ResumeLayout(false);
            ((ISupportInitialize)this.SplitContainerMain).EndInit();
            this.SplitContainerMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }        
    }
}
