/*
 * Settings page for how Julia code is run: directly through a Julia executable, or through an IDE,
 * with a path kept for each. LoadDataFeed puts the stored mode into the two radio buttons and
 * fills the read-only path boxes from the core_JlConfig row, storing detected defaults where the
 * row lacks them. It then decides which controls are enabled and subscribes to the library's conda
 * setting. The browse, default and radio handlers write to the same sheet and redraw through
 * UpdateView and SetOptions. While the library's UseConda option is on, the IDE choice stays
 * disabled and a tooltip over the view explains this.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class JlConfigDataFeedView : DataFeedView
    {
        // Private 

        private bool m_preventEvents;
        /// <summary>
        /// Container passed to the tooltip's constructor, so disposing it in Dispose also disposes
        /// the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Each mode has a label, a read-only path box and Browse/Default buttons, and SetOptions
        /// enables one group at a time.
        /// </summary>
        private Button m_buttonBrowseExe;
        private Button m_buttonDefaultExe;
        private TextBox m_textBoxExe;
        private RadioButton m_radioButtonExe;
        private RadioButton m_radioButtonIDE;
        private Button m_buttonDefaultIDE;
        private Button m_buttonBrowseIDE;
        private TextBox m_textBoxIDE;
        private Label m_labelExe;
        private Label m_labelIDE;
        /// <summary>
        /// Has no child controls; its mouse events drive the conda tooltip.
        /// </summary>
        private Panel m_panel;
        private ToolTip m_toolTip;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public JlConfigDataFeedView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Called when disposing
        /// </summary>
        /// <param name="disposing">True if disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // IsDisposed is still false on the first call because base.Dispose runs last, so a
                // repeated call skips the unsubscribe.
                if (!this.IsDisposed)
                {
                    this.DeregisterForEvents();
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void RegisterForEvents()
        {
            // The handler stays attached to the library until Dispose removes it, so the library
            // holds a reference to this view until then.
            this.Library.EnableCondaChanged += CondaSettingWasChanged;
        }

        private void DeregisterForEvents()
        {
            this.Library.EnableCondaChanged -= CondaSettingWasChanged;
        }

        /// <summary>
        /// The IDE choice and its buttons are turned off while conda is enabled. This is called
        /// only when the conda setting changes; SetOptions also keeps them off at load time.
        /// </summary>
        private void CondaSettingWasChanged(object sender, EventArgs e)
        {
            // Handles later conda toggles: the IDE radio follows conda alone, while its buttons
            // and label also need ShouldEnableView to be true.
            bool condaIsEnabled = IsCondaEnabled();
            bool viewShouldBeEnabled = this.ShouldEnableView();

            m_radioButtonIDE.Enabled = !condaIsEnabled;
            m_buttonBrowseIDE.Enabled = viewShouldBeEnabled && !condaIsEnabled;
            m_buttonDefaultIDE.Enabled = viewShouldBeEnabled && !condaIsEnabled;
            m_labelIDE.Enabled = viewShouldBeEnabled && !condaIsEnabled;
        }

        /// <summary>
        /// Load the data feed
        /// </summary>
        /// <param name="dataFeed">The data feed</param>
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);
            this.AddStandardCommands();

            // ReadData must run before SetOptions, which branches on which radio button is
            // checked; UpdateView may also write detected default paths into the sheet.
            this.ReadData();
            this.UpdateView();
            this.SetOptions(true);

            // Subscribes only after the controls show the current state.
            RegisterForEvents();
        }

        private bool IsCondaEnabled()
        {
            // UseConda comes from the library's core_Option sheet, not from this feed's
            // core_JlConfig sheet.
            return CoreShared.GetDataBool(
                    this.Library.GetDataSheet("core_Option").GetDataRow(), "UseConda");
        }

        /// <summary>
        /// Enable the view
        /// </summary>
        /// <param name="enable">True to enable the view</param>
        public override void EnableView(bool enable)
        {
            base.EnableView(enable);
            // SetOptions runs after the base call and settles each control's Enabled state from
            // the checked mode and the conda setting.
            this.SetOptions(enable);
        }

        private void SetOptions(bool enable)
        {
            // The path boxes are always disabled, so paths change only through the Browse and
            // Default buttons.
            m_textBoxExe.Enabled = false;
            m_textBoxIDE.Enabled = false;

            // Only the checked mode's buttons and label follow enable, and the other group is
            // turned off regardless: with enable true and Exe checked, the Exe controls are on and
            // the IDE controls are off.
            if (m_radioButtonExe.Checked == true)
            {
                m_buttonDefaultExe.Enabled = enable;
                m_buttonBrowseExe.Enabled = enable;
                m_labelExe.Enabled = enable;

                m_buttonDefaultIDE.Enabled = false;
                m_buttonBrowseIDE.Enabled = false;
                m_labelIDE.Enabled = false;
            }
            else
            {
                m_buttonDefaultExe.Enabled = false;
                m_buttonBrowseExe.Enabled = false;
                m_labelExe.Enabled = false;

                m_buttonDefaultIDE.Enabled = enable;
                m_buttonBrowseIDE.Enabled = enable;
                m_labelIDE.Enabled = enable;
            }

            // The IDE choice stays off while conda is enabled, also at load time and after
            // EnableView.
            if (IsCondaEnabled())
            {
                m_radioButtonIDE.Enabled = false;
                m_buttonDefaultIDE.Enabled = false;
                m_buttonBrowseIDE.Enabled = false;
                m_labelIDE.Enabled = false;
            }
        }

        private void ReadData()
        {
            try
            {
                // Suppresses OnRadioButtonChanged while the radios are set from stored data, so
                // loading writes no UseVSCode value back; finally clears the flag even if the
                // check below throws.
                m_preventEvents = true;

                // Both are cleared first, so exactly one ends up checked by the branch below.
                m_radioButtonExe.Checked = false;
                m_radioButtonIDE.Checked = false;

                // The mode is decided by CoreShared.Is_Julia_IDE_Configuration for the library,
                // and anything else counts as running directly.
                if (CoreShared.Is_Julia_IDE_Configuration(this.Library))
                {
                    m_radioButtonIDE.Checked = true;
                }
                else
                {
                    m_radioButtonExe.Checked = true;
                }
            }
            finally
            {
                m_preventEvents = false;
            }
        }

        private void UpdateView()
        {
            DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");
            // The row may be null, and both paths then fall back to their defaults.
            DataRow row = dataSheet.GetDataRow();
            string exePath = null;
            string ideExePath = null;

            if (row != null)
            {
                exePath = CoreShared.GetDataStr(row, "ExePath");
            }

            // A stored non-empty path is shown as it is, without checking that the file exists.
            if (!string.IsNullOrEmpty(exePath))
            {
                m_textBoxExe.Text = exePath;
            }
            else
            {
                string defaultExePath = GetDefaultJlScriptPath();

                // The detected default is stored only when that file exists; otherwise, as with
                // the not-found placeholder text, it is only displayed.
                if (File.Exists(defaultExePath))
                {
                    dataSheet.SetSingleRowData("ExePath", defaultExePath);
                    m_textBoxExe.Text = defaultExePath;
                }
                else
                {
                    m_textBoxExe.Text = defaultExePath;
                }
            }

            if (row != null)
            {
                ideExePath = CoreShared.GetDataStr(row, "ExePathVSCode");
            }

            if (!string.IsNullOrEmpty(ideExePath))
            {
                m_textBoxIDE.Text = ideExePath;
            }
            else
            {
                string defaultIdeExePath = GetDefaultVSCodePath();

                // Unlike the Julia path, the IDE default is stored only while ideExePath is still
                // null, so a stored empty string shows the default without saving it.
                if (File.Exists(defaultIdeExePath) && (ideExePath == null))
                {
                    dataSheet.SetSingleRowData("ExePathVSCode", defaultIdeExePath);
                    m_textBoxIDE.Text = defaultIdeExePath;
                }
                else
                {
                    m_textBoxIDE.Text = defaultIdeExePath;
                }
            }
        }

        private string GetDefaultJlScriptPath()
        {
            string juliaExePath = CoreShared.GetDefaultJlScriptPath();

            // A null from CoreShared becomes placeholder text for the read-only box; File.Exists
            // is false for it, so UpdateView never stores it.
            if (juliaExePath == null)
            {
                return "[A Julia installation was not found]";
            }

            return juliaExePath;
        }

        private string GetDefaultVSCodePath()
        {
            string ideExePath = CoreShared.GetDefaultVSCodePath();

            if (ideExePath == null)
            {
                return "[An IDE installation was not found]";
            }

            return ideExePath;
        }

        // Event handlers

        private void OnBrowseExe(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Julia Executable (*.exe)|*.exe";

            // Cancelling the dialog leaves the sheet and the view unchanged.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");
                dataSheet.SetSingleRowData("ExePath", dialog.FileName);
                this.UpdateView();
            }
        }

        private void OnDefaultExe(object sender, EventArgs e)
        {
            DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");
            // Clearing the path sends UpdateView down its default branch, which detects the
            // default again and stores it when that file exists.
            dataSheet.SetSingleRowData("ExePath", null);
            this.UpdateView();
        }

        private void OnBrowseIDE(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "IDE Executable (*.exe)|*.exe";

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");
                dataSheet.SetSingleRowData("ExePathVSCode", dialog.FileName);
                this.UpdateView();
            }
        }

        private void OnDefaultIDE(object sender, EventArgs e)
        {
            DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");
            // The same reset for the IDE path: UpdateView then shows the detected IDE default,
            // storing it under the conditions it checks.
            dataSheet.SetSingleRowData("ExePathVSCode", null);
            this.UpdateView();
        }

        private void OnRadioButtonChanged(object sender, EventArgs e)
        {
            // Only the Exe radio is wired to this handler, but picking the IDE radio unchecks the
            // Exe one, which raises it too. UseVSCode is stored as the inverse of the Exe radio.
            if (m_preventEvents == false)
            {
                DataSheet dataSheet = this.DataFeed.GetDataSheet("core_JlConfig");

                if (m_radioButtonExe.Checked == true)
                {
                    dataSheet.SetSingleRowData("UseVSCode", false);
                }
                else
                {
                    dataSheet.SetSingleRowData("UseVSCode", true);
                }

                // Passes true, so the chosen mode's controls are enabled whatever the last
                // EnableView call passed.
                this.SetOptions(true);
            }
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            // The tooltip is anchored to the IDE radio and stays up for 10000 ms; without conda
            // nothing is shown.
            if (IsCondaEnabled())
            {
                m_toolTip.Show("Julia IDE disabled when conda environments are enabled.", m_radioButtonIDE, 10000);
            }
        }

        private void OnMouseTimerTicked(object sender, EventArgs e)
        {
            // MouseHover shows the same tip again while the pointer rests over the panel.
            if (IsCondaEnabled())
            {
                m_toolTip.Show("Julia IDE disabled when conda environments are enabled.", m_radioButtonIDE, 10000);
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // Hides only while conda is on, matching the condition under which it was shown.
            if (IsCondaEnabled())
            {
                m_toolTip.Hide(this);
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_buttonDefaultExe = new System.Windows.Forms.Button();
            m_buttonBrowseExe = new System.Windows.Forms.Button();
            m_textBoxExe = new System.Windows.Forms.TextBox();
            m_radioButtonExe = new System.Windows.Forms.RadioButton();
            m_radioButtonIDE = new System.Windows.Forms.RadioButton();
            m_buttonDefaultIDE = new System.Windows.Forms.Button();
            m_buttonBrowseIDE = new System.Windows.Forms.Button();
            m_textBoxIDE = new System.Windows.Forms.TextBox();
            m_labelExe = new System.Windows.Forms.Label();
            m_labelIDE = new System.Windows.Forms.Label();
            m_panel = new System.Windows.Forms.Panel();
            m_toolTip = new System.Windows.Forms.ToolTip(components);
            this.SuspendLayout();
            // 
            // ButtonDefaultExe
            // 
            this.m_buttonDefaultExe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonDefaultExe.Location = new System.Drawing.Point(555, 33);
            this.m_buttonDefaultExe.Name = "ButtonDefaultExe";
            this.m_buttonDefaultExe.Size = new System.Drawing.Size(75, 23);
            this.m_buttonDefaultExe.TabIndex = 3;
            this.m_buttonDefaultExe.Text = "Default";
            this.m_buttonDefaultExe.UseVisualStyleBackColor = true;
            this.m_buttonDefaultExe.Click += new System.EventHandler(this.OnDefaultExe);
            // 
            // ButtonBrowseExe
            // 
            this.m_buttonBrowseExe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonBrowseExe.Location = new System.Drawing.Point(474, 33);
            this.m_buttonBrowseExe.Name = "ButtonBrowseExe";
            this.m_buttonBrowseExe.Size = new System.Drawing.Size(75, 23);
            this.m_buttonBrowseExe.TabIndex = 2;
            this.m_buttonBrowseExe.Text = "Browse...";
            this.m_buttonBrowseExe.UseVisualStyleBackColor = true;
            this.m_buttonBrowseExe.Click += new System.EventHandler(this.OnBrowseExe);
            // 
            // TextBoxExe
            // 
            this.m_textBoxExe.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxExe.Location = new System.Drawing.Point(128, 35);
            this.m_textBoxExe.Name = "TextBoxExe";
            this.m_textBoxExe.ReadOnly = true;
            this.m_textBoxExe.Size = new System.Drawing.Size(341, 20);
            this.m_textBoxExe.TabIndex = 1;
            // 
            // RadioButtonExe
            // 
            this.m_radioButtonExe.AutoSize = true;
            this.m_radioButtonExe.Location = new System.Drawing.Point(10, 12);
            this.m_radioButtonExe.Margin = new System.Windows.Forms.Padding(2);
            this.m_radioButtonExe.Name = "RadioButtonExe";
            this.m_radioButtonExe.Size = new System.Drawing.Size(81, 17);
            this.m_radioButtonExe.TabIndex = 0;
            this.m_radioButtonExe.TabStop = true;
            this.m_radioButtonExe.Text = "Run directly";
            this.m_radioButtonExe.UseVisualStyleBackColor = true;
            this.m_radioButtonExe.CheckedChanged += new System.EventHandler(this.OnRadioButtonChanged);
            // 
            // RadioButtonIDE
            // 
            this.m_radioButtonIDE.AutoSize = true;
            this.m_radioButtonIDE.Location = new System.Drawing.Point(10, 81);
            this.m_radioButtonIDE.Margin = new System.Windows.Forms.Padding(2);
            this.m_radioButtonIDE.Name = "RadioButtonIDE";
            this.m_radioButtonIDE.Size = new System.Drawing.Size(94, 17);
            this.m_radioButtonIDE.TabIndex = 5;
            this.m_radioButtonIDE.TabStop = true;
            this.m_radioButtonIDE.Text = "Run using IDE";
            this.m_radioButtonIDE.UseVisualStyleBackColor = true;
            // 
            // ButtonDefaultIDE
            // 
            this.m_buttonDefaultIDE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonDefaultIDE.Location = new System.Drawing.Point(555, 102);
            this.m_buttonDefaultIDE.Name = "ButtonDefaultIDE";
            this.m_buttonDefaultIDE.Size = new System.Drawing.Size(75, 23);
            this.m_buttonDefaultIDE.TabIndex = 8;
            this.m_buttonDefaultIDE.Text = "Default";
            this.m_buttonDefaultIDE.UseVisualStyleBackColor = true;
            this.m_buttonDefaultIDE.Click += new System.EventHandler(this.OnDefaultIDE);
            // 
            // ButtonBrowseIDE
            // 
            this.m_buttonBrowseIDE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonBrowseIDE.Location = new System.Drawing.Point(474, 102);
            this.m_buttonBrowseIDE.Name = "ButtonBrowseIDE";
            this.m_buttonBrowseIDE.Size = new System.Drawing.Size(75, 23);
            this.m_buttonBrowseIDE.TabIndex = 7;
            this.m_buttonBrowseIDE.Text = "Browse...";
            this.m_buttonBrowseIDE.UseVisualStyleBackColor = true;
            this.m_buttonBrowseIDE.Click += new System.EventHandler(this.OnBrowseIDE);
            // 
            // TextBoxIDE
            // 
            this.m_textBoxIDE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxIDE.Location = new System.Drawing.Point(128, 103);
            this.m_textBoxIDE.Name = "TextBoxIDE";
            this.m_textBoxIDE.ReadOnly = true;
            this.m_textBoxIDE.Size = new System.Drawing.Size(341, 20);
            this.m_textBoxIDE.TabIndex = 6;
            // 
            // LabelExe
            // 
            this.m_labelExe.AutoSize = true;
            this.m_labelExe.Location = new System.Drawing.Point(26, 37);
            this.m_labelExe.Name = "LabelExe";
            this.m_labelExe.Size = new System.Drawing.Size(86, 13);
            this.m_labelExe.TabIndex = 4;
            this.m_labelExe.Text = "Julia executable:";
            // 
            // LabelIDE
            // 
            this.m_labelIDE.AutoSize = true;
            this.m_labelIDE.Location = new System.Drawing.Point(26, 106);
            this.m_labelIDE.Name = "LabelIDE";
            this.m_labelIDE.Size = new System.Drawing.Size(83, 13);
            this.m_labelIDE.TabIndex = 9;
            this.m_labelIDE.Text = "IDE executable:";
            // 
            // PanelJuliaIDE
            // 
            this.m_panel.Location = new System.Drawing.Point(0, 0);
            this.m_panel.Margin = new System.Windows.Forms.Padding(2);
            this.m_panel.Name = "PanelJuliaIDE";
            this.m_panel.Size = new System.Drawing.Size(641, 180);
            this.m_panel.TabIndex = 10;
            this.m_panel.MouseEnter += new EventHandler(OnMouseEnter);
            this.m_panel.MouseLeave += new EventHandler(OnMouseLeave);
            this.m_panel.MouseHover += new EventHandler(OnMouseTimerTicked);

            
            // 
            // JlConfigDataFeedView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.m_labelIDE);
            this.Controls.Add(this.m_buttonDefaultIDE);
            this.Controls.Add(this.m_buttonBrowseIDE);
            this.Controls.Add(this.m_textBoxIDE);
            this.Controls.Add(this.m_radioButtonIDE);
            this.Controls.Add(this.m_radioButtonExe);
            this.Controls.Add(this.m_labelExe);
            this.Controls.Add(this.m_buttonDefaultExe);
            this.Controls.Add(this.m_buttonBrowseExe);
            this.Controls.Add(this.m_textBoxExe);
            this.Controls.Add(this.m_panel);
            this.Name = "JlConfigDataFeedView";
            this.Size = new System.Drawing.Size(641, 180);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
