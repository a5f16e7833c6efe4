using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The base class for a view of a data feed. A package names its data feed view class in its
    /// metadata; the session creates the view and loads the data feed into it.
    /// </summary>
    [ToolboxItem(false)]
    public class DataFeedView : PelbeRexView
    {
        private DataFeed m_DataFeed;
        private Scenario m_ControllingScenario;
        private readonly List<DataSheet> m_EventSheets = new List<DataSheet>();
        private readonly Dictionary<Control, string> m_BoundControls = new Dictionary<Control, string>();
        private bool m_SettingBoundValues;

        /// <summary>
        /// Gets the data feed loaded into the view.
        /// </summary>
        public DataFeed DataFeed
        {
            get { return m_DataFeed; }
        }

        /// <summary>
        /// Gets the scenario whose selection controls this view; when it is not the view's own
        /// scenario the data belongs to another scenario and the view is read only.
        /// </summary>
        public Scenario ControllingScenario
        {
            get { return m_ControllingScenario; }
        }

        internal void SetControllingScenario(Scenario scenario)
        {
            m_ControllingScenario = scenario;
        }

        /// <summary>
        /// Loads the data feed; the view listens to row changes of all its data sheets.
        /// </summary>
        public virtual void LoadDataFeed(DataFeed dataFeed)
        {
            this.SetDataFeed(dataFeed, null);
        }

        /// <summary>
        /// Loads one data sheet of the data feed; the view listens to that sheet's row changes.
        /// </summary>
        public virtual void LoadDataFeed(DataFeed dataFeed, string dataSheetName)
        {
            this.SetDataFeed(dataFeed, dataSheetName);
        }

        /// <summary>
        /// Enables or disables the view for editing. Enabling defers to ShouldEnableView.
        /// </summary>
        public virtual void EnableView(bool enable)
        {
            bool e = enable && this.ShouldEnableView();

            foreach (Control c in this.Controls)
            {
                EnableControl(c, e);
            }
        }

        /// <summary>
        /// True when the view may edit its data: the library is writable, the data is not a
        /// result scenario's and it belongs to the controlling scenario.
        /// </summary>
        public virtual bool ShouldEnableView()
        {
            if (this.Library == null || this.Library.IsReadOnly)
            {
                return false;
            }

            if (this.Scenario != null)
            {
                if (this.Scenario.IsResult || this.Scenario.IsReadOnly)
                {
                    return false;
                }

                if (m_ControllingScenario != null && this.Scenario != m_ControllingScenario)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the view is scenario scoped and may be edited.
        /// </summary>
        protected bool ShouldEnableViewScenarioScopedBasic()
        {
            return (this.Scenario != null && this.ShouldEnableView());
        }

        /// <summary>
        /// Called when a monitored data sheet changes.
        /// </summary>
        protected virtual void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
        }

        /// <summary>
        /// Called when rows are deleted from one of the view's data sheets.
        /// </summary>
        protected virtual void OnRowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            this.RefreshBoundControls();
        }

        /// <summary>
        /// Called when rows of one of the view's data sheets are modified.
        /// </summary>
        protected virtual void OnRowsModified(object sender, DataSheetRowEventArgs e)
        {
            this.RefreshBoundControls();
        }

        #region Bound controls

        /// <summary>
        /// Binds a check box to a column of the view's single-row data sheet.
        /// </summary>
        protected void SetCheckBoxBinding(CheckBox checkBox, string columnName)
        {
            m_BoundControls[checkBox] = columnName;
            this.RefreshBoundControl(checkBox, columnName);
            checkBox.CheckedChanged += this.BoundCheckBox_CheckedChanged;
        }

        /// <summary>
        /// Binds a text box to a column of the view's single-row data sheet.
        /// </summary>
        protected void SetTextBoxBinding(TextBox textBox, string columnName)
        {
            m_BoundControls[textBox] = columnName;
            this.RefreshBoundControl(textBox, columnName);
            textBox.Validating += this.BoundTextBox_Validating;
            textBox.Validated += this.BoundTextBox_Validated;
        }

        /// <summary>
        /// Shows the loaded data again in the view's controls.
        /// </summary>
        public virtual void RefreshControls()
        {
            this.RefreshBoundControls();
        }

        /// <summary>
        /// Reads the bound controls' values again from the data sheet.
        /// </summary>
        protected void RefreshBoundControls()
        {
            foreach (KeyValuePair<Control, string> kvp in m_BoundControls)
            {
                this.RefreshBoundControl(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Writes a check box's value to its column.
        /// </summary>
        protected virtual void OnBoundCheckBoxChanged(CheckBox checkBox, string columnName)
        {
            this.BoundDataSheet.SetSingleRowData(columnName, checkBox.Checked);
        }

        /// <summary>
        /// Writes a text box's value to its column; an empty text clears the value.
        /// </summary>
        protected virtual void OnBoundTextBoxValidated(TextBox textBox, string columnName, string newValue)
        {
            this.BoundDataSheet.SetSingleRowData(columnName, string.IsNullOrEmpty(newValue) ? (object)DBNull.Value : newValue);
        }

        /// <summary>
        /// Adds the commands a single-row view offers: delete all, import and export.
        /// </summary>
        protected void AddStandardCommands()
        {
            this.Commands.Add(new Command("ssim_delete_all", Resources.CORE_FORMS_DELETE_ALL, this.StandardDeleteAllClick, this.StandardDeleteAllUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_import", Resources.CORE_FORMS_IMPORT, Resources.Import16x16, this.StandardImportClick, this.StandardImportUpdate));
            this.Commands.Add(new Command("ssim_export_all", Resources.CORE_FORMS_EXPORT, Resources.Export16x16, this.StandardExportClick, this.StandardExportUpdate));
        }

        private DataSheet BoundDataSheet
        {
            get { return m_DataFeed.DataSheets[0]; }
        }

        private void RefreshBoundControl(Control control, string columnName)
        {
            DataRow dr = this.BoundDataSheet.GetDataRow();
            object value = (dr == null) ? DBNull.Value : dr[columnName];

            m_SettingBoundValues = true;

            try
            {
                CheckBox cb = control as CheckBox;

                if (cb != null)
                {
                    cb.Checked = (value != DBNull.Value && Convert.ToBoolean(value));
                }
                else
                {
                    control.Text = (value == DBNull.Value) ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            finally
            {
                m_SettingBoundValues = false;
            }
        }

        private void BoundCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_SettingBoundValues)
            {
                return;
            }

            CheckBox cb = (CheckBox)sender;
            this.OnBoundCheckBoxChanged(cb, m_BoundControls[cb]);
        }

        private void BoundTextBox_Validating(object sender, CancelEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string columnName = m_BoundControls[tb];
            string text = tb.Text.Trim();

            try
            {
                if (text.Length > 0)
                {
                    this.BoundDataSheet.Validate(text, columnName);
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ErrorMessageBox(ex.Message);
                e.Cancel = true;
            }
        }

        private void BoundTextBox_Validated(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            this.OnBoundTextBoxValidated(tb, m_BoundControls[tb], tb.Text.Trim());
        }

        private void StandardDeleteAllClick(Command c)
        {
            if (CoreFormsShared.ApplicationMessageBox("Are you sure you want to delete all values?", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                this.BoundDataSheet.ClearData();
                this.RefreshBoundControls();
            }
        }

        private void StandardDeleteAllUpdate(Command c)
        {
            c.IsEnabled = this.ShouldEnableView() && this.BoundDataSheet.HasData();
        }

        private void StandardImportClick(Command c)
        {
            string fileName = null;
            DataProviderMetaData meta = null;

            if (!this.Validate() || !CoreFormsShared.GetImportFileInfo(this, this.BoundDataSheet, ref fileName, ref meta))
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(meta);
                    provider.Import(fileName, this.BoundDataSheet, DataTransferMethod.Overwrite);
                }
                catch (DataTranslateException ex)
                {
                    CoreFormsShared.HandleDataTranslateException(ex);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_IMPORT_DATA_EXCEPTION, ex);
                }
            }

            this.RefreshBoundControls();
        }

        private void StandardImportUpdate(Command c)
        {
            c.IsEnabled = this.ShouldEnableView();
        }

        private void StandardExportClick(Command c)
        {
            string fileName = null;
            DataProviderMetaData meta = null;

            if (!this.Validate() || !CoreFormsShared.GetExportFileInfo(this, this.BoundDataSheet, ref fileName, ref meta))
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(meta);
                    provider.Force = true;
                    provider.Export(fileName, this.BoundDataSheet);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_EXPORT_EXCEPTION, ex);
                }
            }
        }

        private void StandardExportUpdate(Command c)
        {
            c.IsEnabled = true;
        }

        #endregion

        private void SetDataFeed(DataFeed dataFeed, string dataSheetName)
        {
            this.DetachSheetEvents();

            m_DataFeed = dataFeed;

            if (this.Session == null)
            {
                this.InitType(dataFeed.Session as WinFormSession, dataFeed.Library, dataFeed.Project, dataFeed.Scenario);
            }

            foreach (DataSheet ds in dataFeed.DataSheets)
            {
                if (dataSheetName == null || ds.Name == dataSheetName)
                {
                    ds.RowsDeleted += this.DataSheet_RowsDeleted;
                    ds.RowsModified += this.DataSheet_RowsModified;
                    m_EventSheets.Add(ds);
                }
            }
        }

        private void DataSheet_RowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            this.OnRowsDeleted(sender, e);
        }

        private void DataSheet_RowsModified(object sender, DataSheetRowEventArgs e)
        {
            this.OnRowsModified(sender, e);
        }

        private void DetachSheetEvents()
        {
            foreach (DataSheet ds in m_EventSheets)
            {
                ds.RowsDeleted -= this.DataSheet_RowsDeleted;
                ds.RowsModified -= this.DataSheet_RowsModified;
            }

            m_EventSheets.Clear();
        }

        private static void EnableControl(Control c, bool enable)
        {
            if (c.HasChildren && !(c is DataGridView))
            {
                foreach (Control child in c.Controls)
                {
                    EnableControl(child, enable);
                }
            }
            else if (!(c is Label))
            {
                c.Enabled = enable;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DetachSheetEvents();
            }

            base.Dispose(disposing);
        }
    }
}
