/*
 * Shows a one-button message dialog whose text Initialize fills in; Enter, Esc and the button all
 * return OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Tells the user that the number of jobs asked for is more than the licence allows.
    /// </summary>
    internal class MaxJobsExceededForm : Form
    {
        private Label m_LabelMessage;
        private Button m_ButtonOK;

        public MaxJobsExceededForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the number of jobs the licence allows.
        /// </summary>
        public void Initialize(int maximumJobs)
        {
            // The label has no text until this runs, so call it before the form is shown; both
            // placeholders take the same value, formatted in the current culture.
            this.m_LabelMessage.Text = string.Format(CultureInfo.CurrentCulture,
                "Your license allows at most {0} multiprocessing jobs. The number of jobs has been set to {0}.", maximumJobs);
        }

        private void InitializeComponent()
        {
            this.m_LabelMessage = new Label();
            this.m_ButtonOK = new Button();
            this.SuspendLayout();

            this.m_LabelMessage.Location = new Point(12, 12);
            this.m_LabelMessage.Size = new Size(360, 60);

            this.m_ButtonOK.Location = new Point(297, 80);
            this.m_ButtonOK.Size = new Size(75, 25);
            this.m_ButtonOK.Text = "OK";
            this.m_ButtonOK.DialogResult = DialogResult.OK;

            this.AcceptButton = this.m_ButtonOK;
            this.CancelButton = this.m_ButtonOK;
            this.ClientSize = new Size(384, 117);
            this.Controls.Add(this.m_LabelMessage);
            this.Controls.Add(this.m_ButtonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Maximum Jobs Exceeded";
            this.ResumeLayout(false);
        }
    }
}
