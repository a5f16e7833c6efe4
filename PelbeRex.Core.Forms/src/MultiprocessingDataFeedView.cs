/*
 * Edits a data feed's multiprocessing settings through check boxes and a job-count text box bound
 * to its columns. LoadDataFeed sets the bindings and subscribes to the library's options-changed
 * event, and Dispose removes that subscription. Edits to the main check box or the job count are
 * announced back to the library through RaiseMPChangedEvent. The m_HandleChange flag stops this
 * view from reacting to its own announcement. UpdateView lets the dependent controls be used only
 * while multiprocessing is both enabled and checked.
 */
using System;
using System.Windows.Forms;
using PelbeRex.Process.Auth;
using PelbeRex.Core;

namespace PelbeRex.Core.Forms
{
    internal partial class MultiprocessingDataFeedView : DataFeedView
    {
        #region Instance fields

        /// <summary>
        /// Stays true except while RaiseMPChangedEvent runs, so the handler ignores the event this
        /// view raised itself.
        /// </summary>
        private bool m_HandleChange = true;

        #endregion

        #region Constructors

        public MultiprocessingDataFeedView()
        {
            InitializeComponent();
        }

        #endregion

        #region Base overrides

        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);

            this.SetCheckBoxBinding(this.CheckBoxEnableMP, "EnableMultiprocessing");
            this.SetTextBoxBinding(this.TextBoxMaxJobs, "MaximumJobs");
            this.SetCheckBoxBinding(this.CheckBoxEnableMSMP, "EnableMultiScenario");
            this.SetCheckBoxBinding(this.CheckBoxEnableCopyExternalFiles, "EnableCopyExternalFiles");

            // Dispose removes this handler again; without that, the library would keep calling
            // into a disposed view.
            this.Library.MultiprocessingOptionsChanged += this.HandleMultiprocessingOptionsChange;
            this.AddStandardCommands();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                this.Library.MultiprocessingOptionsChanged -= this.HandleMultiprocessingOptionsChange;

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void HandleMultiprocessingOptionsChange(object sender, EventArgs e)
        {
            if (!m_HandleChange)
            {
                return;
            }

            // The bound values are re-read every time, but enabled states are recomputed only when
            // the view is enabled, because EnableView(true) calls UpdateView when the view comes
            // back.
            this.RefreshBoundControls();

            if (this.Enabled)
            {
                this.UpdateView();
            }
        }

        public override void EnableView(bool enable)
        {
            base.EnableView(enable);

            if (enable)
            {
                this.UpdateView();
            }
        }

        protected override void OnBoundCheckBoxChanged(CheckBox checkBox, string columnName)
        {
            base.OnBoundCheckBoxChanged(checkBox, columnName);

            // Any bound check box refreshes the enabled states, but only the multiprocessing check
            // box notifies the library.
            this.UpdateView();

            if (checkBox == this.CheckBoxEnableMP)
            {
                this.RaiseMPChangedEvent();
                return;
            }
        }

        protected override void OnBoundTextBoxValidated(TextBox textBox, string columnName, string newValue)
        {
            base.OnBoundTextBoxValidated(textBox, columnName, newValue);

            if (textBox == this.TextBoxMaxJobs)
            {
                int newMaximumJobs = Convert.ToInt32(textBox.Text.Trim());
                int maximumLicensedJobs = AuthState.GetLicenseMaxAuthorizedParallelJobs();

                // For example, with a licensed maximum of 4, entering 8 shows the dialog
                // initialized with 4.
                if (newMaximumJobs > maximumLicensedJobs)
                {
                    MaxJobsExceededForm form = new MaxJobsExceededForm();
                    form.Initialize(maximumLicensedJobs);

                    form.ShowDialog(this);
                }

                // The change is announced whether or not the limit was exceeded, and the typed
                // value is not altered here.
                this.RaiseMPChangedEvent();
            }
        }

        #endregion

        #region Helper functions

        private void UpdateView()
        {
            // Both conditions are required, so a check box that is checked but disabled still
            // turns the dependent controls off.
            bool enabled = this.CheckBoxEnableMP.Enabled && this.CheckBoxEnableMP.Checked;

            this.CheckBoxEnableMSMP.Enabled = enabled;
            this.LabelMaxJobs.Enabled = enabled;
            this.TextBoxMaxJobs.Enabled = enabled;
            this.CheckBoxEnableCopyExternalFiles.Enabled = enabled;
        }

        private void RaiseMPChangedEvent()
        {
            // The flag is cleared before raising and set again afterwards, so the handler returns
            // early for this view alone.
            m_HandleChange = false;

            this.Library.RaiseMPOptionsChanged();

            m_HandleChange = true;
        }

        #endregion
    }
}
