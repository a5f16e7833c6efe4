/*
 * Shows a small dialog with a calendar limited to a one-day selection. Initialize sets the date
 * shown first. Clicking a day closes the dialog with OK, just as the OK button does. SelectedValue
 * then returns the start of the selection as a date without its time part.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Lets the user pick a single date from a calendar.
    /// </summary>
    internal class ChooseDateForm : Form
    {
        private MonthCalendar m_Calendar;
        private Button m_ButtonOK;
        private Button m_ButtonCancel;

        public ChooseDateForm()
        {
            InitializeComponent();
            this.m_Calendar.DateSelected += (sender, e) => { this.DialogResult = DialogResult.OK; };
        }

        /// <summary>
        /// Gets the date chosen.
        /// </summary>
        public DateTime SelectedValue
        {
            get { return this.m_Calendar.SelectionStart.Date; }
        }

        /// <summary>
        /// Sets the date shown first.
        /// </summary>
        public void Initialize(DateTime initial)
        {
            this.m_Calendar.SetDate(initial);
        }

        private void InitializeComponent()
        {
            this.m_Calendar = new MonthCalendar();
            this.m_ButtonOK = new Button();
            this.m_ButtonCancel = new Button();
            this.SuspendLayout();

            this.m_Calendar.Location = new Point(9, 9);
            this.m_Calendar.MaxSelectionCount = 1;

            this.m_ButtonOK.Location = new Point(9, 180);
            this.m_ButtonOK.Size = new Size(75, 25);
            this.m_ButtonOK.Text = "OK";
            this.m_ButtonOK.DialogResult = DialogResult.OK;

            this.m_ButtonCancel.Location = new Point(90, 180);
            this.m_ButtonCancel.Size = new Size(75, 25);
            this.m_ButtonCancel.Text = "Cancel";
            this.m_ButtonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.m_ButtonOK;
            this.CancelButton = this.m_ButtonCancel;
            this.ClientSize = new Size(250, 214);
            this.Controls.Add(this.m_Calendar);
            this.Controls.Add(this.m_ButtonOK);
            this.Controls.Add(this.m_ButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Choose Date";
            this.ResumeLayout(false);
        }
    }
}
