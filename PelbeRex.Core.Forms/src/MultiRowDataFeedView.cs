/*
 * Edits one data sheet of a data feed in a grid. Loading a feed picks the sheet, builds one grid
 * column per sheet column and binds a filtered view of the sheet's data, numbered in its
 * sort-on-demand column. Grid edits are marked pending and committed one row at a time inside the
 * sheet's add or modify brackets; user deletes go inside its delete bracket. While an edit is
 * pending, the sheet's row notifications don't rebind, so the grid is not reset under the user.
 * The delete, delete-all and import commands change the sheet and then rebind; export leaves the
 * binding as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The view of a data sheet with many rows: a grid bound to the sheet's data, with a column
    /// for each visible column (a drop-down list where the column is validated against another
    /// sheet). Rows are added, edited and deleted in the grid; each change is reported to the
    /// data sheet.
    /// </summary>
    [ToolboxItem(false)]
    public class MultiRowDataFeedView : DataFeedView
    {
        private readonly MultiRowGridInternal m_Grid;
        private DataSheet m_DataSheet;
        /// <summary>
        /// The table last bound, kept so its TableNewRow handler can be detached when the view
        /// rebinds or is disposed.
        /// </summary>
        private DataTable m_BoundData;
        /// <summary>
        /// Set by a changed data cell, a user delete or a command delete, and cleared when the row
        /// is committed or the delete ends; OnRowsModified and OnRowsDeleted skip rebinding while
        /// it is set.
        /// </summary>
        private bool m_RowEditPending;
        /// <summary>
        /// True only while provider.Import runs, so Data_TableNewRow leaves the rows the import
        /// creates alone.
        /// </summary>
        private bool m_Importing;

        public MultiRowDataFeedView()
        {
            m_Grid = new MultiRowGridInternal();
            m_Grid.Dock = DockStyle.Fill;
            m_Grid.AutoGenerateColumns = false;
            // Adding and deleting start out allowed; EnableView later sets both from whether the
            // view is editable.
            m_Grid.AllowUserToAddRows = true;
            m_Grid.AllowUserToDeleteRows = true;
            m_Grid.BackgroundColor = Color.White;
            m_Grid.BorderStyle = BorderStyle.None;
            m_Grid.RowHeadersWidth = 24;
            m_Grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            // These handlers form the edit path: a value change marks an edit pending, row
            // validation or the end of a cell edit commits it, user deletes open and close the
            // sheet's delete bracket, and DefaultValuesNeeded fills the new row.
            m_Grid.DataError += this.Grid_DataError;
            m_Grid.CellValueChanged += this.Grid_CellValueChanged;
            m_Grid.RowValidated += this.Grid_RowValidated;
            m_Grid.CellEndEdit += this.Grid_CellEndEdit;
            m_Grid.UserDeletingRow += this.Grid_UserDeletingRow;
            m_Grid.UserDeletedRow += this.Grid_UserDeletedRow;
            m_Grid.DefaultValuesNeeded += this.Grid_DefaultValuesNeeded;

            this.Dock = DockStyle.Fill;
            this.Controls.Add(m_Grid);
        }

        /// <summary>
        /// Gets the grid that shows the data.
        /// </summary>
        public BaseDataGridView GridControl
        {
            get { return m_Grid; }
        }

        public override void LoadDataFeed(DataFeed dataFeed)
        {
            // Shows the feed's first data sheet.
            base.LoadDataFeed(dataFeed);
            this.SetDataSheet(dataFeed.DataSheets[0]);
        }

        public override void LoadDataFeed(DataFeed dataFeed, string dataSheetName)
        {
            base.LoadDataFeed(dataFeed, dataSheetName);
            this.SetDataSheet(dataFeed.DataSheets[dataSheetName]);
        }

        public override void EnableView(bool enable)
        {
            // The grid is editable only when the caller enables it and ShouldEnableView agrees;
            // both read-only flags and both add and delete permissions follow that one value.
            bool editable = enable && this.ShouldEnableView();

            m_Grid.IsReadOnly = !editable;
            m_Grid.ReadOnly = !editable;
            m_Grid.AllowUserToAddRows = editable;
            m_Grid.AllowUserToDeleteRows = editable;
        }

        public override void RefreshControls()
        {
            // Before a sheet is loaded there is nothing to bind.
            if (m_DataSheet != null)
            {
                this.BindData();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_BoundData != null)
            {
                // Detaching the handler stops the table's event from keeping a reference to this
                // view.
                m_BoundData.TableNewRow -= this.Data_TableNewRow;
                m_BoundData = null;
            }

            base.Dispose(disposing);
        }

        protected internal override void InitializeView()
        {
            base.InitializeView();

            // Each command pairs a click handler with an update handler that sets whether the
            // command is enabled.
            this.Commands.Add(new Command("ssim_delete", Resources.CORE_FORMS_DELETE, Resources.Delete16x16, this.DeleteClick, this.DeleteUpdate));
            this.Commands.Add(new Command("ssim_delete_all", Resources.CORE_FORMS_DELETE_ALL, this.DeleteAllClick, this.DeleteAllUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_import", Resources.CORE_FORMS_IMPORT, Resources.Import16x16, this.ImportClick, this.ImportUpdate));
            this.Commands.Add(new Command("ssim_export_all", Resources.CORE_FORMS_EXPORT, Resources.Export16x16, this.ExportClick, this.ExportUpdate));
        }

        protected override void OnRowsModified(object sender, DataSheetRowEventArgs e)
        {
            // The grid already shows its own edits; changes made elsewhere (a run, an import) are
            // shown by binding again.
            if (!m_RowEditPending && !m_Grid.IsCurrentCellInEditMode)
            {
                this.BindData();
            }
        }

        protected override void OnRowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            // A delete made by this view sets the flag: DeleteClick rebinds once itself, and a
            // user delete is already gone from the grid. Only deletes made elsewhere rebind here.
            if (!m_RowEditPending)
            {
                this.BindData();
            }
        }

        #region Private methods

        private void SetDataSheet(DataSheet dataSheet)
        {
            // Checked before the sheet is stored or the columns are rebuilt.
            if (dataSheet.Columns.Count == 0)
            {
                CoreShared.ThrowArgumentException(Resources.CORE_FORMS_DATA_SHEET_HAS_NO_COLUMNS, dataSheet.DisplayName);
            }

            m_DataSheet = dataSheet;
            this.CreateColumns();
            this.BindData();
        }

        private void CreateColumns()
        {
            // Columns are rebuilt from scratch for each sheet, one per sheet column in order,
            // hidden ones included, so cells can be found by column name.
            m_Grid.Columns.Clear();

            foreach (DataSheetColumn c in m_DataSheet.Columns)
            {
                DataGridViewColumn col;

                // A validated column shows a drop-down that stores the validation table's
                // ValueMember and shows its DisplayMember. With DisplayStyle Nothing, the
                // drop-down button is hidden until the cell is edited.
                if (c.ValidationTable != null)
                {
                    DataGridViewComboBoxColumn cb = new DataGridViewComboBoxColumn();
                    cb.DataSource = c.ValidationTable.SortedView;
                    cb.ValueMember = c.ValidationTable.ValueMember;
                    cb.DisplayMember = c.ValidationTable.DisplayMember;
                    cb.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    cb.FlatStyle = FlatStyle.Flat;
                    col = cb;
                }
                else if (c.DataType == typeof(bool))
                {
                    col = new DataGridViewCheckBoxColumn();
                }
                else
                {
                    col = new DataGridViewTextBoxColumn();
                }

                col.Name = c.Name;
                col.DataPropertyName = c.Name;
                col.HeaderText = c.DisplayName;
                col.ReadOnly = c.IsReadOnly;
                // Primary keys and columns marked invisible are hidden. Optional columns are
                // hidden too, unless InitOptionalVisible is set; for example, a visible optional
                // column with InitOptionalVisible false starts hidden.
                col.Visible = c.IsVisible && !c.IsPrimaryKey && (!c.IsOptional || c.InitOptionalVisible);
                col.DefaultCellStyle.Alignment = CoreFormsShared.AlignmentFromAlignment(c.ColumnAlignment);
                col.HeaderCell.Style.Alignment = CoreFormsShared.AlignmentFromAlignment(c.HeaderAlignment);
                col.SortMode = DataGridViewColumnSortMode.Automatic;

                if (c.Format != null)
                {
                    col.DefaultCellStyle.Format = c.Format;
                }

                // A width of zero or less keeps the grid's default width.
                if (c.Width > 0)
                {
                    col.Width = c.Width;
                }

                m_Grid.Columns.Add(col);
            }
        }

        private void BindData()
        {
            // The table comes from the sheet on each bind, and the new-row handler moves from the
            // old table to this one.
            DataTable data = m_DataSheet.GetData();

            if (m_BoundData != null)
            {
                m_BoundData.TableNewRow -= this.Data_TableNewRow;
            }

            m_BoundData = data;
            m_BoundData.TableNewRow += this.Data_TableNewRow;

            // Rows show in the sheet's sort order as bound, numbered in its sort-on-demand column,
            // and keep their places while they are edited: a row that moved would leave the grid's
            // current cell stale.
            m_DataSheet.UpdateSystemColumns();
            int position = 0;

            // Walks the current rows in the sheet's sort order and numbers them 0, 1, 2 and so on,
            // so three rows get 0, 1 and 2 in sort order.
            foreach (DataRowView r in new DataView(data, null, m_DataSheet.CreateSortSpec(), DataViewRowState.CurrentRows))
            {
                // The state is read before the write, because writing the number turns an
                // unchanged row into a modified one.
                bool unchanged = (r.Row.RowState == DataRowState.Unchanged);
                r.Row[CoreConstants.SORT_ON_DEMAND_COLUMN_NAME] = position++;

                // The number alone is no edit to save.
                if (unchanged)
                {
                    // Rows that were already added or modified are left as they are, so their real
                    // edits are still saved.
                    r.Row.AcceptChanges();
                }
            }

            // Sorting on the numbers just written, not on the sheet's sort spec, is what holds an
            // edited row in place until the next bind numbers the rows again.
            m_Grid.DataSource = new DataView(data, m_DataSheet.CreateFilterSpec(), CoreConstants.SORT_ON_DEMAND_COLUMN_NAME, DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// A row the grid adds shows last and gets its key at once, so it can be committed to the
        /// table. An import gives its rows their keys itself, inside its own transaction.
        /// </summary>
        private void Data_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            if (m_Importing)
            {
                return;
            }

            // int.MaxValue sorts a new row after every numbered row, since those run from 0 to the
            // row count minus one.
            e.Row[CoreConstants.SORT_ON_DEMAND_COLUMN_NAME] = int.MaxValue;

            // A key is filled only when the sheet validates, has a key column and the row has no
            // key yet; the library's next sequence id supplies it.
            if (m_DataSheet.CanValidate && m_DataSheet.PrimaryKeyColumn != null && e.Row[m_DataSheet.PrimaryKeyColumn.Name] == DBNull.Value)
            {
                e.Row[m_DataSheet.PrimaryKeyColumn.Name] = this.Library.GetNextSequenceId();
            }
        }

        private void Grid_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            foreach (DataSheetColumn c in m_DataSheet.Columns)
            {
                // Columns not present in the grid are skipped.
                if (c.HasDefaultValue && m_Grid.Columns.Contains(c.Name))
                {
                    e.Row.Cells[c.Name].Value = c.DefaultValue;
                }
            }
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // A row index below zero is not a data row, so only changes to data cells mark an edit
            // pending.
            if (e.RowIndex >= 0)
            {
                m_RowEditPending = true;
            }
        }

        /// <summary>
        /// Ends an edit still in progress in the grid and commits its row, as leaving the row does.
        /// </summary>
        public void EndGridEdit()
        {
            // If EndEdit returns false, the cell's value was not committed, so nothing is
            // committed and the edit stays pending.
            if (m_Grid.CurrentCell != null && m_Grid.EndEdit())
            {
                this.CommitRowEdit(m_Grid.CurrentCell.RowIndex);
            }
        }

        private void Grid_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            this.CommitRowEdit(e.RowIndex);
        }

        /// <summary>
        /// A finished cell edit commits its row too, once the grid has finished its own work (the
        /// grid under Mono raises no RowValidated); a view that is closing commits it at once.
        /// </summary>
        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (this.IsHandleCreated)
            {
                // Posting the commit lets the grid finish ending the edit before the row is
                // committed; BeginInvoke needs a window handle, so without one the commit runs at
                // once.
                this.BeginInvoke((MethodInvoker)(() => this.CommitRowEdit(e.RowIndex)));
            }
            else
            {
                this.CommitRowEdit(e.RowIndex);
            }
        }

        /// <summary>
        /// A finished row edit is committed: a new row gets its key and system columns, and the
        /// data sheet reports the added or modified rows.
        /// </summary>
        private void CommitRowEdit(int rowIndex)
        {
            // A commit needs a pending edit and a row that still exists; an index can fall out of
            // range if rows change before a posted commit runs. The call that gets past these
            // checks clears the flag, so later calls for the same edit return here.
            if (!m_RowEditPending || rowIndex < 0 || rowIndex >= m_Grid.Rows.Count)
            {
                return;
            }

            DataRowView drv = m_Grid.Rows[rowIndex].DataBoundItem as DataRowView;

            // A row with no DataRowView behind it has nothing to commit, so the pending edit is
            // dropped.
            if (drv == null)
            {
                m_RowEditPending = false;
                return;
            }

            // A row counts as new while it is in add mode, not yet in the table, or added but not
            // saved. New rows are committed in an add bracket, all others in a modify bracket.
            bool isNew = drv.IsNew || drv.Row.RowState == DataRowState.Detached || drv.Row.RowState == DataRowState.Added;

            try
            {
                if (isNew)
                {
                    m_DataSheet.BeginAddRows();
                    drv.EndEdit();
                    // System columns are set after EndEdit has put the row in the table and before
                    // EndAddRows reports it.
                    m_DataSheet.UpdateSystemColumns();
                    m_DataSheet.EndAddRows();
                }
                else
                {
                    m_DataSheet.BeginModifyRows();
                    drv.EndEdit();
                    m_DataSheet.EndModifyRows();
                }
            }
            catch (Exception ex)
            {
                // A failed commit is shown in a message box rather than thrown out of the grid's
                // event. The finally block clears the flag either way, so sheet notifications
                // rebind again afterwards.
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);
            }
            finally
            {
                m_RowEditPending = false;
            }
        }

        private void Grid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            // The flag keeps OnRowsDeleted from rebinding while the grid removes the row;
            // UserDeletedRow closes the bracket and clears the flag.
            m_RowEditPending = true;
            m_DataSheet.BeginDeleteRows();
        }

        private void Grid_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
        {
            m_DataSheet.EndDeleteRows();
            m_RowEditPending = false;
        }

        private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Shows the message of the grid's data error.
            CoreFormsShared.ErrorMessageBox(e.Exception.Message);
            e.Cancel = true;
        }

        private List<DataRow> GetSelectedRows()
        {
            // Collects the selected rows, skipping the grid's new-row line. If no whole row is
            // selected, it falls back to the current row, so a single selected cell gives that
            // cell's row.
            List<DataRow> rows = new List<DataRow>();

            foreach (DataGridViewRow r in m_Grid.SelectedRows)
            {
                DataRowView drv = r.DataBoundItem as DataRowView;

                if (drv != null && !r.IsNewRow)
                {
                    rows.Add(drv.Row);
                }
            }

            if (rows.Count == 0 && m_Grid.CurrentRow != null && !m_Grid.CurrentRow.IsNewRow)
            {
                DataRowView drv = m_Grid.CurrentRow.DataBoundItem as DataRowView;

                if (drv != null)
                {
                    rows.Add(drv.Row);
                }
            }

            return rows;
        }

        #endregion

        #region Commands

        private void DeleteUpdate(Command c)
        {
            // Delete needs an editable view and at least one row to act on.
            c.IsEnabled = this.ShouldEnableView() && this.GetSelectedRows().Count > 0;
        }

        private void DeleteClick(Command c)
        {
            // The rows are gathered before the confirmation dialog opens.
            List<DataRow> rows = this.GetSelectedRows();

            if (CoreFormsShared.ApplicationMessageBox(Resources.CORE_FORMS_CONFIRM_DELETE_SELECTED_RECORDS, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                // The flag stops a rebind on each deletion notification; the one BindData call
                // below shows the result, even after a failed delete.
                m_RowEditPending = true;

                try
                {
                    m_DataSheet.DeleteRows(rows);
                }
                finally
                {
                    m_RowEditPending = false;
                }

                this.BindData();
            }
        }

        private void DeleteAllUpdate(Command c)
        {
            // The sheet is checked for null because commands can update before any sheet is
            // loaded.
            c.IsEnabled = this.ShouldEnableView() && m_DataSheet != null && m_DataSheet.HasData();
        }

        private void DeleteAllClick(Command c)
        {
            if (CoreFormsShared.ApplicationMessageBox(Resources.CORE_FORMS_CONFIRM_DELETE_ALL_RECORDS, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                m_DataSheet.ClearData();
                // Rebinding shows the emptied sheet whether or not the sheet reported the change.
                this.BindData();
            }
        }

        private void ImportUpdate(Command c)
        {
            c.IsEnabled = this.ShouldEnableView();
        }

        private void ImportClick(Command c)
        {
            string fileName = null;
            DataProviderMetaData meta = null;

            // Nothing happens unless validation passes and the user picks a file and its provider.
            if (!this.Validate() || !CoreFormsShared.GetImportFileInfo(this, m_DataSheet, ref fileName, ref meta))
            {
                return;
            }

            // Overwrite is used without asking when the sheet is empty; otherwise the user picks
            // the transfer method or cancels the import.
            DataTransferMethod method = DataTransferMethod.Overwrite;

            if (m_DataSheet.HasData())
            {
                using (ConfirmImportForm1 form = new ConfirmImportForm1())
                {
                    if (form.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    method = form.TransferMethod;
                }
            }

            using (new HourGlass())
            {
                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(meta);
                    // Set just before Import, so rows the import creates keep the keys and order
                    // it gives them.
                    m_Importing = true;
                    provider.Import(fileName, m_DataSheet, method);
                }
                catch (DataTranslateException ex)
                {
                    // Translation errors get their own handling, and other failures get a generic
                    // message. m_Importing is reset either way, and the grid rebinds even after a
                    // failed import.
                    CoreFormsShared.HandleDataTranslateException(ex);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_IMPORT_DATA_EXCEPTION, ex);
                }
                finally
                {
                    m_Importing = false;
                }

                this.BindData();
            }
        }

        private void ExportUpdate(Command c)
        {
            c.IsEnabled = (m_DataSheet != null);
        }

        private void ExportClick(Command c)
        {
            string fileName = null;
            DataProviderMetaData meta = null;

            // Export needs the same validation and file choice as import.
            if (!this.Validate() || !CoreFormsShared.GetExportFileInfo(this, m_DataSheet, ref fileName, ref meta))
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(meta);
                    provider.Force = true;
                    provider.Export(fileName, m_DataSheet);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_EXPORT_EXCEPTION, ex);
                }
            }
        }

        #endregion
    }
}
