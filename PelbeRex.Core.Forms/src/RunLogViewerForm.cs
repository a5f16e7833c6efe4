/*
 * A dialog that shows log text set through SetLogText in a multiline, non-wrapping monospace box.
 * Its Close button is also the cancel button, so Escape closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Shows a scenario's run log (or the error that kept it from running) as read-only text.
    /// </summary>
    internal class RunLogViewerForm : Form
    {
        private TextBox m_TextBoxLog;
        private Button m_ButtonClose;

        public RunLogViewerForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the log text shown.
        /// </summary>
        public void SetLogText(string text)
        {
            // Line endings are turned into the platform newline, so both CRLF and bare LF text
            // break lines in the box.
            this.m_TextBoxLog.Text = (text == null) ? string.Empty : text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            this.m_TextBoxLog.Select(0, 0);
        }

        private void InitializeComponent()
        {
            this.m_TextBoxLog = new TextBox();
            this.m_ButtonClose = new Button();
            this.SuspendLayout();

            this.m_TextBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_TextBoxLog.Location = new Point(9, 9);
            this.m_TextBoxLog.Multiline = true;
            this.m_TextBoxLog.ReadOnly = true;
            this.m_TextBoxLog.ScrollBars = ScrollBars.Both;
            this.m_TextBoxLog.WordWrap = false;
            this.m_TextBoxLog.BackColor = Color.White;
            this.m_TextBoxLog.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.m_TextBoxLog.Size = new Size(582, 380);

            this.m_ButtonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_ButtonClose.Location = new Point(516, 397);
            this.m_ButtonClose.Size = new Size(75, 25);
            this.m_ButtonClose.Text = "Close";
            this.m_ButtonClose.DialogResult = DialogResult.Cancel;

            this.CancelButton = this.m_ButtonClose;
            this.ClientSize = new Size(600, 431);
            this.Controls.Add(this.m_TextBoxLog);
            this.Controls.Add(this.m_ButtonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Run Log";
            this.ResumeLayout(false);
        }
    }
}
