using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    partial class ConfirmClearChoicesForm
    {
        internal Label Label1;
        internal Button ButtonNo;
        internal Button ButtonYes;
        internal PictureBox PictureBoxWarning;
        internal Panel PanelButtons;

        private IContainer components;

        [System.Diagnostics.DebuggerNonUserCode]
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

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            Label1 = new Label();
            ButtonNo = new Button();
            ButtonYes = new Button();
            PictureBoxWarning = new PictureBox();
            PanelButtons = new Panel();

            ((ISupportInitialize)PictureBoxWarning).BeginInit();
            PanelButtons.SuspendLayout();
            SuspendLayout();

            // Label1
            Label1.AutoSize = true;
            Label1.Location = new Point(59, 24);
            Label1.Name = "Label1";
            Label1.Size = new Size(219, 13);
            Label1.TabIndex = 17;
            Label1.Text = "Are you sure you want to clear all selections?";

            // ButtonNo
            ButtonNo.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            ButtonNo.DialogResult = DialogResult.Cancel;
            ButtonNo.Location = new Point(224, 15);
            ButtonNo.Name = "ButtonNo";
            ButtonNo.Size = new Size(75, 23);
            ButtonNo.TabIndex = 16;
            ButtonNo.Text = "No";
            ButtonNo.UseVisualStyleBackColor = true;

            // ButtonYes
            ButtonYes.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            ButtonYes.DialogResult = DialogResult.Cancel;
            ButtonYes.Location = new Point(139, 15);
            ButtonYes.Name = "ButtonYes";
            ButtonYes.Size = new Size(75, 23);
            ButtonYes.TabIndex = 15;
            ButtonYes.Text = "Yes";
            ButtonYes.UseVisualStyleBackColor = true;

            // PictureBoxWarning
            PictureBoxWarning.Image = Properties.Resources.Warning32x32;
            PictureBoxWarning.Location = new Point(12, 9);
            PictureBoxWarning.Name = "PictureBoxWarning";
            PictureBoxWarning.Size = new Size(43, 45);
            PictureBoxWarning.SizeMode = PictureBoxSizeMode.CenterImage;
            PictureBoxWarning.TabIndex = 14;
            PictureBoxWarning.TabStop = false;

            // PanelButtons
            PanelButtons.BackColor = SystemColors.ButtonFace;
            PanelButtons.Controls.Add(ButtonNo);
            PanelButtons.Controls.Add(ButtonYes);
            PanelButtons.Dock = DockStyle.Bottom;
            PanelButtons.Location = new Point(0, 62);
            PanelButtons.Name = "PanelButtons";
            PanelButtons.Size = new Size(311, 52);
            PanelButtons.TabIndex = 18;

            // Form settings
            AcceptButton = ButtonYes;
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = ButtonNo;
            ClientSize = new Size(311, 114);
            Controls.Add(PanelButtons);
            Controls.Add(Label1);
            Controls.Add(PictureBoxWarning);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfirmClearChoicesForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Clear All Selections";

            ((ISupportInitialize)PictureBoxWarning).EndInit();
            PanelButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
