/*
 * Shows stage values in a multi-row grid taken from the session, and adds stage-name list
 * filtering and run-order defaults to it. LoadDataFeed has to run first: it builds the grid, loads
 * the core_StageValue sheet into it and subscribes the three grid handlers. Until then EnableView
 * does nothing. While a StageNameId cell is being edited, its combo box lists a filtered, sorted
 * view of core_StageName, and when editing ends the cell goes back to the column's list. A new row
 * gets a RunOrder one above the largest in the grid.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace PelbeRex.Core.Forms
{
    partial class StageValueDataFeedView : DataFeedView
    {
        /// <summary>
        /// Stays null until LoadDataFeed creates it, which is why EnableView checks it.
        /// </summary>
        private MultiRowDataFeedView m_MultiRowDataFeedView;
        /// <summary>
        /// The inner grid of m_MultiRowDataFeedView; the handlers find its columns by name
        /// (StageNameId, RunOrder).
        /// </summary>
        private BaseDataGridView m_DataGridView;

        /// <summary>
        /// Represents a view for a stage value data feed
        /// </summary>
        public StageValueDataFeedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overrides dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (!this.IsDisposed))
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the provided data feed into the form
        /// </summary>
        /// <param name="dataFeed">The data feed</param>
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            // The base load comes first; the grid created next loads from this.DataFeed.
            base.LoadDataFeed(dataFeed);

            // Each call adds another grid control to the panel and subscribes handlers on it.
            this.CreateMultiRowDataFeedView();
        }

        /// <summary>
        /// Forwards the flag to the grid instead of calling the base; before LoadDataFeed there is
        /// no grid and the call is ignored.
        /// </summary>
        public override void EnableView(bool enable)
        {
            // Tell the control whether the view should allow user changes.
            if (m_MultiRowDataFeedView != null)
            {
                m_MultiRowDataFeedView.EnableView(enable);
            }
        }

        private void CreateMultiRowDataFeedView()
        {
            // Create the control
            m_MultiRowDataFeedView = this.Session.CreateMultiRowDataFeedView(this.Project);
            this.PanelDataGrid.Controls.Add(m_MultiRowDataFeedView);

            // Load the grid
            m_MultiRowDataFeedView.LoadDataFeed(this.DataFeed, "core_StageValue");
            // Taken after loading, since the handlers below read rows and columns from this grid.
            m_DataGridView = m_MultiRowDataFeedView.GridControl;

            // Wire up the grid events
            m_DataGridView.CellBeginEdit += this.dataGridView_CellBeginEdit;
            m_DataGridView.CellEndEdit += this.dataGridView_CellEndEdit;
            m_DataGridView.DefaultValuesNeeded += this.dataGridView_DefaultValuesNeeded;
        }

        private void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == m_DataGridView.Columns["StageNameId"].Index)
            {
                DataGridViewRow row = m_DataGridView.Rows[e.RowIndex];

                DataSheet stageNameDataSheet = this.Project.GetDataSheet("core_StageName");
                string stageNameFilter = CoreShared.CreateUserStageNameFilter(this.Project);

                // CurrentRows leaves deleted rows out, and sorting on the display member orders
                // the choices by their shown text.
                DataView stageNameDataView = new DataView(stageNameDataSheet.GetData(), stageNameFilter, 
                    stageNameDataSheet.DisplayMember, DataViewRowState.CurrentRows);

                DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)(row.Cells["StageNameId"]);
                // A data source set on the cell overrides the column's list for this one cell
                // only, so other rows keep the full list.
                comboBoxCell.DataSource = stageNameDataView;

                comboBoxCell.ValueMember = stageNameDataSheet.ValueMember;
                comboBoxCell.DisplayMember = stageNameDataSheet.DisplayMember;
            }
        }
        
        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == m_DataGridView.Columns["StageNameId"].Index)
            {
                DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)(m_DataGridView.Rows[e.RowIndex].Cells["StageNameId"]);
                DataGridViewComboBoxColumn columnCell = (DataGridViewComboBoxColumn)(m_DataGridView.Columns["StageNameId"]);

                // Undoes the filter set at edit start, so the cell again shows its value from the
                // column's list.
                comboBoxCell.DataSource = columnCell.DataSource;
                comboBoxCell.ValueMember = columnCell.ValueMember;
                comboBoxCell.DisplayMember = columnCell.DisplayMember;
            }
        }

        private void dataGridView_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            // int.MinValue means no saved row has been seen yet; the new-row placeholder is
            // skipped.
            int max = int.MinValue;
            foreach (DataGridViewRow row in m_DataGridView.Rows)
            {
                if (!row.IsNewRow)
                {
                    // A null or database null cell counts as 0, so an empty RunOrder counts as 0.
                    object value = row.Cells["RunOrder"].Value;
                    int next = (value == DBNull.Value) ? 0 : Convert.ToInt32(value);

                    if (next > max)
                    {
                        max = next;
                    }
                }
            }

            // Example: RunOrder values 2, 5 and empty give max 5, so the new row gets 6. With no
            // saved rows the max stays int.MinValue and the row gets 1. With only empty values the
            // max is 0, which also gives 1.
            if (max == int.MinValue)
            {
                e.Row.Cells["RunOrder"].Value = 1;
            }
            else
            {
                e.Row.Cells["RunOrder"].Value = max + 1;
            }
        }
    }
}
