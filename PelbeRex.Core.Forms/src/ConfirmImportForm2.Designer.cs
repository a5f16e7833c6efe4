namespace PelbeRex.Core.Forms
{
    partial class ConfirmImportForm2
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Button ButtonMerge;
        internal System.Windows.Forms.Button ButtonCancel;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.PictureBox PictureBox1;
        internal System.Windows.Forms.Panel PanelButtons;

        [System.Diagnostics.DebuggerNonUserCode()]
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

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            ButtonMerge = new System.Windows.Forms.Button();
            ButtonCancel = new System.Windows.Forms.Button();
            Label1 = new System.Windows.Forms.Label();
            PictureBox1 = new System.Windows.Forms.PictureBox();
            PanelButtons = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)PictureBox1).BeginInit();
            PanelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // ButtonMerge
            // 
            ButtonMerge.Location = new System.Drawing.Point(124, 22);
            ButtonMerge.Margin = new System.Windows.Forms.Padding(4);
            ButtonMerge.Name = "ButtonMerge";
            ButtonMerge.Size = new System.Drawing.Size(100, 28);
            ButtonMerge.TabIndex = 0;
            ButtonMerge.Text = "Merge";
            ButtonMerge.UseVisualStyleBackColor = true;
            // 
            // ButtonCancel
            // 
            ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ButtonCancel.Location = new System.Drawing.Point(236, 22);
            ButtonCancel.Margin = new System.Windows.Forms.Padding(4);
            ButtonCancel.Name = "ButtonCancel";
            ButtonCancel.Size = new System.Drawing.Size(100, 28);
            ButtonCancel.TabIndex = 1;
            ButtonCancel.Text = "Cancel";
            ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(85, 37);
            Label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(346, 17);
            Label1.TabIndex = 2;
            Label1.Text = "Do you want to merge new records with existing data?";
            // 
            // PictureBox1
            // 
            PictureBox1.Image = Properties.Resources.Warning32x32;
            PictureBox1.Location = new System.Drawing.Point(23, 15);
            PictureBox1.Margin = new System.Windows.Forms.Padding(4);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Size = new System.Drawing.Size(60, 55);
            PictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            PictureBox1.TabIndex = 4;
            PictureBox1.TabStop = false;
            // 
            // PanelButtons
            // 
            PanelButtons.BackColor = System.Drawing.SystemColors.ButtonFace;
            PanelButtons.Controls.Add(ButtonCancel);
            PanelButtons.Controls.Add(ButtonMerge);
            PanelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            PanelButtons.Location = new System.Drawing.Point(0, 79);
            PanelButtons.Margin = new System.Windows.Forms.Padding(4);
            PanelButtons.Name = "PanelButtons";
            PanelButtons.Size = new System.Drawing.Size(460, 71);
            PanelButtons.TabIndex = 5;
            // 
            // ConfirmImportForm2
            // 
            AcceptButton = ButtonMerge;
            AutoScaleDimensions = new System.Drawing.SizeF(8.0f, 16.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            CancelButton = ButtonCancel;
            ClientSize = new System.Drawing.Size(460, 150);
            Controls.Add(PanelButtons);
            Controls.Add(PictureBox1);
            Controls.Add(Label1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Margin = new System.Windows.Forms.Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfirmImportForm2";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Import";
            ((System.ComponentModel.ISupportInitialize)PictureBox1).EndInit();
            PanelButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
