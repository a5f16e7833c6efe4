/*
 * Hosts a multi-row grid that edits the external variable value sheet and adjusts how its
 * distribution type and range columns behave. InitializeView puts the grid view into PanelMain and
 * looks up the id of the "Uniform Integer" distribution type. LoadDataFeed then takes that grid
 * from PanelMain.Controls[0], so InitializeView must run first. LoadDataFeed also loads the sheet
 * and attaches four cell event handlers, which Dispose detaches. The handlers narrow the type
 * drop-down while a row is being edited, restore it afterwards, and show min and max with four
 * decimals or as whole numbers for Uniform Integer rows.
 */
#pragma warning disable 0114
#pragma warning disable 1591
#pragma warning disable 0105
#pragma warning disable 1574

using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace PelbeRex.Core.Forms
{
	internal class ExternalVariableValueDataFeedView: DataFeedView
	{
        #region Private Variables

        /// <summary>
        /// Name of the sheet that LoadDataFeed binds to the grid.
        /// </summary>
        private const string sheetName = "core_ExternalVariableValue";
        private const string sheetNameDistributionType = "core_DistributionType";
        private const string columnNameDistributionTypeId = "DistributionTypeId";
        private const string columnNameDistributionMin = "DistributionMin";
        private const string columnNameDistributionMax = "DistributionMax";
        /// <summary>
        /// Default format for the min and max cells, so 2.5 shows as "2.5000".
        /// </summary>
        private const string decimalFormat = "0.0000";
        /// <summary>
        /// Used instead of decimalFormat only on Uniform Integer rows, so 3 shows as "3" rather
        /// than "3.0000".
        /// </summary>
        private const string integerFormat = "0";

        /// <summary>
        /// Stays null if the lookup in InitializeView throws, and then GridCellFormatting never
        /// switches to the integer format.
        /// </summary>
        private int? _distributionTypeIdUniformInteger;
		
		/// <summary>
		/// Null until LoadDataFeed runs, which is why Dispose checks it before detaching handlers.
		/// </summary>
		private BaseDataGridView m_Grid;

		private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors

        public ExternalVariableValueDataFeedView()
		{
            //-------------------
            //Do not use InitializeView() here, because Session is still null

			InitializeComponent();
		}

        #endregion

        #region InitializeView

        /// <summary>
        /// Adds the grid view that LoadDataFeed and EnableView later read as the panel's first
        /// control.
        /// </summary>
        protected internal override void InitializeView()
        {
            base.InitializeView();

            //Multi-Row Grid Control

            DataFeedView gridControl = Session.CreateMultiRowDataFeedView(this.Scenario, this.ControllingScenario);
            // It has to be the first control in the panel, because other methods reach it through
            // Controls[0].
            this.PanelMain.Controls.Add(gridControl);


            //Uniform Integer reference

            DataSheet dataSheetDistributionType = this.Project.GetDataSheet(ExternalVariableValueDataFeedView.sheetNameDistributionType);

            // Any exception from the lookup or the Int32 conversion is swallowed, so the view
            // still works, just without integer formatting.
            try
            {
                _distributionTypeIdUniformInteger = Convert.ToInt32(dataSheetDistributionType.ValidationTable.GetValue("Uniform Integer"));
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.IsDisposed)
                {
                    // The grid is only known once LoadDataFeed has run, so a view that was never
                    // loaded has nothing to detach.
                    if (m_Grid != null)
                    {
                        //Deregister to avoid event leaks

                        m_Grid.CellBeginEdit -= GridCellBeginEdit;
                        m_Grid.CellEndEdit -= GridCellEndEdit;
                        m_Grid.CellFormatting -= GridCellFormatting;
                        m_Grid.CellValueChanged -= GridCellValueChanged;
                    }

                    //Components

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region LoadDataFeed

        /// <summary>
        /// Casts the panel's first control, so it throws InvalidCastException if InitializeView has
        /// not placed the multi-row view there.
        /// </summary>
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);


            //Multi-Row Grid Control

            MultiRowDataFeedView multiRowView = (MultiRowDataFeedView)this.PanelMain.Controls[0];
            // Kept so that the event handlers and Dispose can reach the inner grid.
            m_Grid = multiRowView.GridControl;


            //Load Data Feed for Grid

            multiRowView.LoadDataFeed(dataFeed, ExternalVariableValueDataFeedView.sheetName);


            //Register events for Grid

            m_Grid.CellBeginEdit += GridCellBeginEdit;
            m_Grid.CellEndEdit += GridCellEndEdit;
            m_Grid.CellFormatting += GridCellFormatting;
            m_Grid.CellValueChanged += GridCellValueChanged;
        }

        #endregion

        #region EnableView

        /// <summary>
        /// Passes the call on to the inner grid view and does not call the base class. Before
        /// InitializeView the panel is empty, so the call does nothing.
        /// </summary>
        public override void EnableView(bool enable)
        {
            if (PanelMain.Controls.Count > 0)
            {
                ((DataFeedView)PanelMain.Controls[0]).EnableView(enable);
            }
        }
        #endregion

        #region Handle Grid Events

        /// <summary>
        /// For the distribution type column, replaces the edited cell's drop-down list with a
        /// filtered one just before editing starts.
        /// </summary>
        private void GridCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            //DistributionType

            if (e.ColumnIndex == m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionTypeId].Index)
            {
                //Get correct live combo-box
                //The DataGridView keeps replacing the combo-box on us, so we need to get the new one.

                DataGridViewRow gridRow = m_Grid.Rows[e.RowIndex];
                
                //Create filtered data source

                var dataSheetDistributionType = this.Project.GetDataSheet(ExternalVariableValueDataFeedView.sheetNameDistributionType);              
                var dataSourceFilter = CoreShared.CreateKnownDistributionTypeFilter(this.Project);
                // Takes only current rows that match the known-type filter, sorted by display
                // member, so the list offers just those choices.
                var dataSourceDistributionType = new DataView(dataSheetDistributionType.GetData(), dataSourceFilter, dataSheetDistributionType.DisplayMember, DataViewRowState.CurrentRows);

                var comboBox = (DataGridViewComboBoxCell)gridRow.Cells[ExternalVariableValueDataFeedView.columnNameDistributionTypeId];
                // Changes only this cell's source and leaves the column's source alone.
                // GridCellEndEdit puts the column's source back once the edit ends.
                comboBox.DataSource = dataSourceDistributionType;

                comboBox.ValueMember = dataSheetDistributionType.ValueMember;
                comboBox.DisplayMember = dataSheetDistributionType.DisplayMember;
            }
        }

        private void GridCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            //DistributionType

            if (e.ColumnIndex == m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionTypeId].Index)
            {
                //Get live combo-box
                //The combo-box gets replaced after editing ends, so we need to get the new one.

                var comboBox = (DataGridViewComboBoxCell)m_Grid.Rows[e.RowIndex].Cells[ExternalVariableValueDataFeedView.columnNameDistributionTypeId];
                
                // Gives the cell the column's full data source again, so values outside the
                // filtered list can still be displayed.
                var dataSheetColumn = (DataGridViewComboBoxColumn)m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionTypeId];
                comboBox.DataSource = dataSheetColumn.DataSource;

                comboBox.ValueMember = dataSheetColumn.ValueMember;
                comboBox.DisplayMember = dataSheetColumn.DisplayMember;
            }
        }

        /// <summary>
        /// Runs for every painted cell, so the early returns keep it cheap and leave other columns
        /// untouched.
        /// </summary>
        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            //Row index is negative for the column header row

            if (e.RowIndex < 0)
                return;

            //Affected columns

            if (e.ColumnIndex != m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionMin].Index &&
                e.ColumnIndex != m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionMax].Index)
            {
                return;
            }

            //Set default format

            e.CellStyle.Format = ExternalVariableValueDataFeedView.decimalFormat;

            
            //Quick checks before we do anything (this is called a lot, so fail-fast means low overhead)

            var cellValue = m_Grid.Rows[e.RowIndex].Cells[e.ColumnIndex];

            //Check if we have value possibly stored in database
            if (cellValue.Value == null || cellValue.Value == DBNull.Value)
            {
                // An empty min or max keeps the decimal format, and the type check is skipped.
                return;
            }
    
            var cellDistributionType = m_Grid.Rows[e.RowIndex].Cells[ExternalVariableValueDataFeedView.columnNameDistributionTypeId];

            //Check for Uniform Integer reference
            if (cellDistributionType.Value == null || cellDistributionType.Value == DBNull.Value || !_distributionTypeIdUniformInteger.HasValue)
            {
                return;
            }
                
            //Check for Uniform Integer DistributionTypeId
            if (Convert.ToInt32(cellDistributionType.Value, CultureInfo.InvariantCulture) != _distributionTypeIdUniformInteger.Value)
            {
                return;
            }

            //Override format

            e.CellStyle.Format = ExternalVariableValueDataFeedView.integerFormat;
        }

        private void GridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == m_Grid.Columns[ExternalVariableValueDataFeedView.columnNameDistributionTypeId].Index)
            {
                // Repaints the row so min and max pick up the format for the new type right away,
                // without waiting for another repaint.
                m_Grid.InvalidateRow(e.RowIndex);
            }
        }
        #endregion

        #region Windows Form Designer generated code

		/// <summary>
		/// Container filled by the grid view that InitializeView adds.
		/// </summary>
		internal System.Windows.Forms.Panel PanelMain;
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.PanelMain = new System.Windows.Forms.Panel();
            this.SuspendLayout();

            //PanelMain

            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location = new System.Drawing.Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(463, 241);
            this.PanelMain.TabIndex = 1;
            
            //ExternalVariableValueDataFeedView

            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PanelMain);
            this.Name = "ExternalVariableValueDataFeedView";
            this.Size = new System.Drawing.Size(463, 241);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }
}
