using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    partial class DeleteLibraryForm
    {
        #region " Windows Form Designer generated code "

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Label LabelMessage;
        private System.Windows.Forms.Label LabelFileName;
        private System.Windows.Forms.Panel PanelTop;
        private DeleteLibraryControl DeleteLibControlMain;

        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.LabelMessage = new System.Windows.Forms.Label();
            this.LabelFileName = new System.Windows.Forms.Label();
            this.PanelTop = new System.Windows.Forms.Panel();
            this.DeleteLibControlMain = new PelbeRex.Core.Forms.DeleteLibraryControl();
            this.PanelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(729, 302);
            this.ButtonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(100, 28);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonOK.Location = new System.Drawing.Point(621, 302);
            this.ButtonOK.Margin = new System.Windows.Forms.Padding(4);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(100, 28);
            this.ButtonOK.TabIndex = 0;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // LabelMessage
            // 
            this.LabelMessage.AutoSize = true;
            this.LabelMessage.Location = new System.Drawing.Point(13, 15);
            this.LabelMessage.Name = "LabelMessage";
            this.LabelMessage.Size = new System.Drawing.Size(387, 17);
            this.LabelMessage.TabIndex = 0;
            this.LabelMessage.Text = "The following Library file and external folders will be deleted:";
            // 
            // LabelFileName
            // 
            this.LabelFileName.AutoSize = true;
            this.LabelFileName.Location = new System.Drawing.Point(13, 61);
            this.LabelFileName.Name = "LabelFileName";
            this.LabelFileName.Size = new System.Drawing.Size(73, 17);
            this.LabelFileName.TabIndex = 0;
            this.LabelFileName.Text = "File name:";
            // 
            // PanelTop
            // 
            this.PanelTop.Controls.Add(this.LabelMessage);
            this.PanelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTop.Location = new System.Drawing.Point(0, 0);
            this.PanelTop.Name = "PanelTop";
            this.PanelTop.Size = new System.Drawing.Size(842, 48);
            this.PanelTop.TabIndex = 0;
            // 
            // DeleteLibControlMain
            // 
            this.DeleteLibControlMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.DeleteLibControlMain.Location = new System.Drawing.Point(16, 91);
            this.DeleteLibControlMain.Name = "DeleteLibControlMain";
            this.DeleteLibControlMain.Size = new System.Drawing.Size(813, 198);
            this.DeleteLibControlMain.TabIndex = 2;
            // 
            // DeleteLibraryForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(842, 341);
            this.Controls.Add(this.DeleteLibControlMain);
            this.Controls.Add(this.LabelFileName);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.PanelTop);
            this.Controls.Add(this.ButtonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteLibraryForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Delete Library";
            this.Shown += new System.EventHandler(this.DeleteLibraryForm_Shown);
            this.PanelTop.ResumeLayout(false);
            this.PanelTop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
