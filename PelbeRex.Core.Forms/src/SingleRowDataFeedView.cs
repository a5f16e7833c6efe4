/*
 * Shows the single data row of one data sheet as a vertical grid. Each non-key sheet column
 * becomes one grid row, holding a hidden column name, a display name, a value cell, and narrow
 * button cells for choosing, removing or exporting a file or picking a date. Loading a feed stores
 * the sheet, sets up the grid layout, then fills the values from the sheet's row. Sheet change
 * events post a reload to the main form. An edit passes per-cell validation, then whole-row
 * validation when focus leaves the grid, and only then reaches the sheet through UpdateDataSheet.
 * The pending and applied flags carry the edit between these steps. SetCellValue writes values
 * from code without triggering the per-cell validation handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A SingleRowDataFeedView represents a view for a data feed that uses a single row model.
    /// </summary>
    public class SingleRowDataFeedView : DataFeedView
    {
        #region Private variables

        /// <summary>
        /// Stays false until SetReadOnlyCellProperties finishes after a load. While it is false,
        /// CellValidating skips all checks, so the current-cell moves made during loading cannot
        /// pop up validation errors.
        /// </summary>
        private bool m_CellClickFirst = false;
        /// <summary>
        /// Sheet being shown, set by SetData_Internal. Nearly every method reads it, so they expect
        /// a feed to have been loaded first.
        /// </summary>
        private DataSheet m_DataSheet = null;

        // To track whether an edit has been committed to the current cell
        private bool m_CellEditPending = false;
        /// <summary>
        /// Set by CellValidated once a value-cell edit has passed validation and been normalized.
        /// The control-level Validated handler writes to the sheet only when this flag and
        /// m_CellEditPending are both set, and it clears this flag every time it runs.
        /// </summary>
        private bool m_CellEditApplied = false;

        // To track whether a "null" row exists in the copy of the underlying data sheet data
        private bool m_NullRowExists = false;

        // To track whether the view has external files
        private bool m_ExternalFiles = false;

        // To track whether the view has dates
        private bool m_Dates = false;

        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The designer adds the columns in a fixed order (name, display name, value, choose file,
        /// remove file, export file, choose date). Code reaches cells through each column's Index
        /// or Name, never through raw positions.
        /// </summary>
        internal BaseDataGridView MainDataGridView;
        internal BasePanel PanelMain;
        /// <summary>
        /// Hidden column holding the sheet column name of each grid row; GetUnderlyingColumn maps a
        /// grid row back to its DataSheetColumn through this text.
        /// </summary>
        private DataGridViewTextBoxColumn NameColumn;
        private DataGridViewTextBoxColumn DisplayNameColumn;
        /// <summary>
        /// LoadGridData replaces each row's cell in this column with either a text box cell or a
        /// combo box cell, depending on whether the sheet column has a validation table.
        /// </summary>
        private DataGridViewTextBoxColumn ValueColumn;
        /// <summary>
        /// The four narrow columns that follow draw icons in CellPainting and act on a mouse click
        /// or the Enter key; CellBeginEdit stops them from ever opening an editor.
        /// </summary>
        private DataGridViewTextBoxColumn ChooseFileColumn;
        private DataGridViewTextBoxColumn ClearFileColumn;
        private DataGridViewTextBoxColumn ExportFileColumn;
        private DataGridViewTextBoxColumn ChooseDateColumn;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SingleRowDataFeedView class.
        /// </summary>
        public SingleRowDataFeedView() : base()
        {
            // Must run first because it creates MainDataGridView, which the handler subscriptions
            // below attach to.
            InitializeComponent();

            // Set up event handlers for the private datagridview that may be overriden
            // in a child class (do not replace these with public handlers)

            MainDataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(MainDataGridView_KeyDown);
            // Control-level Validating and Validated fire when focus leaves the whole grid. They
            // check the complete row against the sheet and then commit it.
            MainDataGridView.Validating += MainDataGridView_Validating;
            MainDataGridView.Validated += MainDataGridView_Validated;

            MainDataGridView.EditingControlShowing += MainDataGridView_EditingControlShowing;
            MainDataGridView.CellMouseClick += MainDataGridView_CellMouseClick;
            // SetCellValue detaches and reattaches this pair around each write made from code, so
            // these must stay as plain method subscriptions for that removal to match.
            MainDataGridView.CellValidating += MainDataGridView_CellValidating;
            MainDataGridView.CellValidated += MainDataGridView_CellValidated;
            MainDataGridView.CellFormatting += MainDataGridView_CellFormatting;
            MainDataGridView.CellPainting += MainDataGridView_CellPainting;
            MainDataGridView.CellBeginEdit += MainDataGridView_CellBeginEdit;
            MainDataGridView.CellEnter += MainDataGridView_CellEnter;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Forwards to InitializeView_Internal, which calls the base method before rebuilding the
        /// command list.
        /// </summary>
        protected internal override void InitializeView()
        {
            //
            // NOTE: The base InitializeView() must be called first since it will
            // reset the view back to its original state
            //

            InitializeView_Internal();
        }

        /// <summary>
        /// Loads the data for the view.
        /// </summary>
        /// <param name="dataFeed">DataFeed to be loaded</param>
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            // This overload always shows the feed's first data sheet; the other overload picks a
            // sheet by name.
            LoadDataFeed_Internal(dataFeed);
        }

        /// <summary>
        /// Loads data from the specified DataSheet.
        /// </summary>
        /// <param name="dataFeed">DataFeed to be loaded</param>
        /// <param name="dataSheetName">Name of DataSheet to be loaded</param>
        public override void LoadDataFeed(DataFeed dataFeed, string dataSheetName)
        {
            LoadDataFeed_Internal(dataFeed, dataSheetName);
        }

        /// <summary>
        /// Either enables or disables the view for editing.
        /// </summary>
        /// <param name="enable">Enable the view (true) or disable the view (false)</param>
        public override void EnableView(bool enable)
        {
            EnableView_Internal(enable);
        }

        /// <summary>
        /// Raises the DataSheetChanged event.
        /// </summary>
        /// <param name="e">An object containing the event data</param>
        protected override void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
            OnDataSheetChanged_Internal(e);
        }

        /// <summary>
        /// Raises the RowsDeleted event.
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">An object containing the event data.</param>
        protected override void OnRowsDeleted(Object sender, DataSheetRowEventArgs e)
        {
            // Clearing the flag makes the next edit on an empty sheet seed column defaults again
            // through SetNullRow.
            base.OnRowsDeleted(sender, e);

            // The data sheet creates a special "null" row after a row deletion
            m_NullRowExists = false;
        }

        /// <summary>
        /// Raises the RowsModified event.
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">An object containing the event data.</param>
        protected override void OnRowsModified(Object sender, DataSheetRowEventArgs e)
        {
            OnRowsModified_Internal(sender, e);
        }

        /// <summary>
        /// Releases the resources used by the view.
        /// </summary>
        /// <param name="disposing">True to release managed resources</param>
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal; the base class is disposed in finally even if releasing
            // the components throws.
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

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Designer layout. LoadGridView later overrides several of these settings on every load,
        /// including SelectionMode (full row to single cell), EditMode (on keystroke to on enter),
        /// AutoSizeRowsMode (to none), ApplyFocusColors (to false) and the button column widths (22
        /// to 25).
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle9 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle10 = new DataGridViewCellStyle();
            this.MainDataGridView = new BaseDataGridView();
            this.PanelMain = new BasePanel();
            this.NameColumn = new DataGridViewTextBoxColumn();
            this.DisplayNameColumn = new DataGridViewTextBoxColumn();
            this.ValueColumn = new DataGridViewTextBoxColumn();
            this.ChooseFileColumn = new DataGridViewTextBoxColumn();
            this.ClearFileColumn = new DataGridViewTextBoxColumn();
            this.ExportFileColumn = new DataGridViewTextBoxColumn();
            this.ChooseDateColumn = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.MainDataGridView)).BeginInit();
            this.PanelMain.SuspendLayout();
            this.SuspendLayout();
            //
            // MainDataGridView
            //
            this.MainDataGridView.AllowUserToAddRows = false;
            this.MainDataGridView.AllowUserToDeleteRows = false;
            this.MainDataGridView.AllowUserToResizeColumns = false;
            this.MainDataGridView.AllowUserToResizeRows = false;
            this.MainDataGridView.ApplyFocusColors = true;
            this.MainDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.MainDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.MainDataGridView.BackgroundColor = Color.White;
            this.MainDataGridView.BorderStyle = BorderStyle.None;
            this.MainDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.MainDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.MainDataGridView.ColumnHeadersHeight = 22;
            this.MainDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.MainDataGridView.ColumnHeadersVisible = false;
            this.MainDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.NameColumn,
                this.DisplayNameColumn,
                this.ValueColumn,
                this.ChooseFileColumn,
                this.ClearFileColumn,
                this.ExportFileColumn,
                this.ChooseDateColumn});
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = Color.White;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(51, 153, 255);
            dataGridViewCellStyle2.SelectionForeColor = Color.Black;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            this.MainDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.MainDataGridView.Dock = DockStyle.Fill;
            this.MainDataGridView.EditMode = DataGridViewEditMode.EditOnKeystroke;
            this.MainDataGridView.GridColor = Color.FromArgb(208, 215, 229);
            this.MainDataGridView.IsReadOnly = false;
            this.MainDataGridView.Location = new Point(0, 0);
            this.MainDataGridView.MultiSelect = false;
            this.MainDataGridView.Name = "MainDataGridView";
            this.MainDataGridView.RowHeadersVisible = false;
            this.MainDataGridView.RowHeadersWidth = 40;
            dataGridViewCellStyle3.BackColor = Color.White;
            dataGridViewCellStyle3.ForeColor = Color.Black;
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(51, 153, 255);
            dataGridViewCellStyle3.SelectionForeColor = Color.White;
            this.MainDataGridView.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.MainDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.MainDataGridView.Size = new Size(577, 343);
            this.MainDataGridView.TabIndex = 0;
            //
            // PanelMain
            //
            this.PanelMain.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelMain.Controls.Add(this.MainDataGridView);
            this.PanelMain.Dock = DockStyle.Fill;
            this.PanelMain.Location = new Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.PaintBottomBorder = false;
            this.PanelMain.PaintLeftBorder = false;
            this.PanelMain.PaintRightBorder = false;
            this.PanelMain.PaintTopBorder = false;
            this.PanelMain.Size = new Size(577, 343);
            this.PanelMain.TabIndex = 1;
            //
            // NameColumn
            //
            dataGridViewCellStyle4.ForeColor = Color.Black;
            dataGridViewCellStyle4.SelectionForeColor = Color.Black;
            this.NameColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.NameColumn.HeaderText = "Name";
            this.NameColumn.MinimumWidth = 6;
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.Visible = false;
            this.NameColumn.Width = 6;
            //
            // DisplayNameColumn
            //
            this.DisplayNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle5.ForeColor = Color.Black;
            dataGridViewCellStyle5.SelectionForeColor = Color.Black;
            this.DisplayNameColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.DisplayNameColumn.HeaderText = "Display Name";
            this.DisplayNameColumn.MinimumWidth = 6;
            this.DisplayNameColumn.Name = "DisplayNameColumn";
            this.DisplayNameColumn.ReadOnly = true;
            this.DisplayNameColumn.Width = 6;
            //
            // ValueColumn
            //
            this.ValueColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.ForeColor = Color.Black;
            dataGridViewCellStyle6.SelectionForeColor = Color.Black;
            this.ValueColumn.DefaultCellStyle = dataGridViewCellStyle6;
            this.ValueColumn.HeaderText = "Value";
            this.ValueColumn.MinimumWidth = 6;
            this.ValueColumn.Name = "ValueColumn";
            //
            // ChooseFileColumn
            //
            dataGridViewCellStyle7.ForeColor = Color.Black;
            dataGridViewCellStyle7.SelectionForeColor = Color.Black;
            this.ChooseFileColumn.DefaultCellStyle = dataGridViewCellStyle7;
            this.ChooseFileColumn.HeaderText = "Choose File";
            this.ChooseFileColumn.MinimumWidth = 22;
            this.ChooseFileColumn.Name = "ChooseFileColumn";
            this.ChooseFileColumn.Resizable = DataGridViewTriState.False;
            this.ChooseFileColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ChooseFileColumn.ToolTipText = "Choose File";
            this.ChooseFileColumn.Width = 22;
            //
            // ClearFileColumn
            //
            dataGridViewCellStyle8.ForeColor = Color.Black;
            dataGridViewCellStyle8.SelectionForeColor = Color.Black;
            this.ClearFileColumn.DefaultCellStyle = dataGridViewCellStyle8;
            this.ClearFileColumn.HeaderText = "Remove File";
            this.ClearFileColumn.MinimumWidth = 22;
            this.ClearFileColumn.Name = "ClearFileColumn";
            this.ClearFileColumn.Resizable = DataGridViewTriState.False;
            this.ClearFileColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ClearFileColumn.ToolTipText = "Remove File";
            this.ClearFileColumn.Width = 22;
            //
            // ExportFileColumn
            //
            dataGridViewCellStyle9.ForeColor = Color.Black;
            dataGridViewCellStyle9.SelectionForeColor = Color.Black;
            this.ExportFileColumn.DefaultCellStyle = dataGridViewCellStyle9;
            this.ExportFileColumn.HeaderText = "Export File";
            this.ExportFileColumn.MinimumWidth = 22;
            this.ExportFileColumn.Name = "ExportFileColumn";
            this.ExportFileColumn.ReadOnly = true;
            this.ExportFileColumn.Resizable = DataGridViewTriState.False;
            this.ExportFileColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ExportFileColumn.ToolTipText = "Export File";
            this.ExportFileColumn.Width = 22;
            //
            // ChooseDateColumn
            //
            dataGridViewCellStyle10.ForeColor = Color.Black;
            dataGridViewCellStyle10.SelectionForeColor = Color.Black;
            this.ChooseDateColumn.DefaultCellStyle = dataGridViewCellStyle10;
            this.ChooseDateColumn.HeaderText = "ChooseDate";
            this.ChooseDateColumn.MinimumWidth = 22;
            this.ChooseDateColumn.Name = "ChooseDateColumn";
            this.ChooseDateColumn.ReadOnly = true;
            this.ChooseDateColumn.Resizable = DataGridViewTriState.False;
            this.ChooseDateColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ChooseDateColumn.ToolTipText = "Choose Date";
            this.ChooseDateColumn.Width = 22;
            //
            // SingleRowDataFeedView
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.PanelMain);
            this.Name = "SingleRowDataFeedView";
            this.Size = new Size(577, 343);
            ((System.ComponentModel.ISupportInitialize)(this.MainDataGridView)).EndInit();
            this.PanelMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The order matters. The sheet must be stored (and checked) before LoadGridView reads its
        /// columns, and LoadGridData uses the file and date flags that LoadGridView sets.
        /// </summary>
        private void SetDataSheet(DataSheet dataSheet)
        {
            SetData_Internal(dataSheet);
            LoadGridView();
            LoadGridData();
        }

        private void SetData_Internal(DataSheet dataSheet)
        {
            // A sheet with no columns is rejected before m_DataSheet is assigned, so the field
            // keeps the sheet it held before.
            if (dataSheet.Columns.Count == 0)
            {
                CoreShared.ThrowArgumentException(Resources.CORE_FORMS_DATA_SHEET_HAS_NO_COLUMNS, dataSheet.DisplayName);
            }

            m_DataSheet = dataSheet;
        }

        /// <summary>
        /// Clearing first keeps repeated initialization from adding duplicate entries. Each Command
        /// pairs a click handler with an update handler that sets IsEnabled.
        /// </summary>
        private void InitializeView_Internal()
        {
            // The base call resets the view, so it has to come before the commands are rebuilt.
            base.InitializeView();

            Commands.Clear();

            Commands.Add(new Command("ssim_copy", Resources.CORE_FORMS_COPY, Resources.Copy16x16, CopyCommandClick, CopyCommandUpdate));
            Commands.Add(new Command("ssim_paste", Resources.CORE_FORMS_PASTE, Resources.Paste16x16, PasteCommandClick, PasteCommandUpdate));
            Commands.Add(Command.CreateSeparatorCommand());
            Commands.Add(new Command("ssim_delete_all", Resources.CORE_FORMS_DELETE_ALL, DeleteAllCommandClick, DeleteAllCommandUpdate));
            Commands.Add(Command.CreateSeparatorCommand());
            Commands.Add(new Command("ssim_import", Resources.CORE_FORMS_IMPORT, Resources.Import16x16, ImportCommandClick, ImportCommandUpdate));
            Commands.Add(new Command("ssim_export_all", Resources.CORE_FORMS_EXPORT, Resources.Export16x16, ExportCommandClick, ExportCommandUpdate));

            // The localize and externalize commands exist only when the view has a Scenario. Their
            // update handlers still check ShouldEnableViewScenarioScopedBasic before enabling.
            if (this.Scenario != null)
            {
                Commands.Add(Command.CreateSeparatorCommand());
                Commands.Add(new Command("ssim_localize_ext_ref", Resources.CORE_FORMS_LOCALIZE_EXT_REF, LocalizeRefCommandClick, LocalizeRefCommandUpdate));

                Commands.Add(new Command("ssim_externalize_ext_ref", Resources.CORE_FORMS_EXTERNALIZE_EXT_REF, ExternalizeRefCommandClick, ExternalizeRefCommandUpdate));
            }
        }

        /// <summary>
        /// Passing true still leaves the grid read-only when ShouldEnableView says no. The display
        /// name background is Control either way; only the text colours switch between gray
        /// (read-only) and black. The value selection background stays white, so a selected cell is
        /// never highlighted.
        /// </summary>
        private void EnableView_Internal(bool enable)
        {
            if (enable)
            {
                MainDataGridView.IsReadOnly = !ShouldEnableView();
            }
            else
            {
                MainDataGridView.IsReadOnly = true;
            }

            if (MainDataGridView.IsReadOnly)
            {
                DisplayNameColumn.DefaultCellStyle.BackColor = SystemColors.Control;
                DisplayNameColumn.DefaultCellStyle.ForeColor = Color.Gray;
                ValueColumn.DefaultCellStyle.SelectionBackColor = Color.White;
                ValueColumn.DefaultCellStyle.SelectionForeColor = Color.Gray;
            }
            else
            {
                DisplayNameColumn.DefaultCellStyle.BackColor = SystemColors.Control;
                DisplayNameColumn.DefaultCellStyle.ForeColor = Color.Black;
                ValueColumn.DefaultCellStyle.SelectionBackColor = Color.White;
                ValueColumn.DefaultCellStyle.SelectionForeColor = Color.Black;
            }

            // Drops any highlight left from before the restyle.
            MainDataGridView.ClearSelection();
        }

        private void LoadDataFeed_Internal(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);
            // A sheet with no columns makes SetDataSheet throw after base.LoadDataFeed has already
            // run.
            SetDataSheet(dataFeed.DataSheets[0]);
        }

        private void LoadDataFeed_Internal(DataFeed dataFeed, string dataSheetName)
        {
            base.LoadDataFeed(dataFeed, dataSheetName);
            SetDataSheet(dataFeed.DataSheets[dataSheetName]);
        }

        private void OnRowsModified_Internal(Object sender, DataSheetRowEventArgs e)
        {
            // Base handling runs first; the grid refresh below happens only when the shown
            // scenario differs from the controlling one.
            base.OnRowsModified(sender, e);

            // Some UI elements may need to update if the data changes for a
            // controlling scenario due a scenario being run or a selected
            // ancestor scenario changing

            if (this.Scenario != this.ControllingScenario)
            {
                // BeginInvoke queues LoadGridData on the main form, so the reload runs on the UI
                // thread after this event handler returns.
                this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(LoadGridData));
            }
        }

        /// <summary>
        /// Unlike OnRowsModified_Internal, this posts a grid reload for every sheet change, with no
        /// scenario check.
        /// </summary>
        private void OnDataSheetChanged_Internal(DataSheetMonitorEventArgs e)
        {
            base.OnDataSheetChanged(e);

            // Some UI elements may need to update if the data changes for a
            // controlling scenario due a scenario being run or a selected
            // ancestor scenario changing

            this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(LoadGridData));
        }

        /// <summary>
        /// Sets the grid and column layout for the current sheet; LoadGridData then fills in the
        /// rows.
        /// </summary>
        private void LoadGridView()
        {
            //
            // NOTE: Any changes to the properties of the MainDataGridView object 
            // directly in this method must be re-applied in LoadGridData()
            //

            // Valid row selection not needed
            MainDataGridView.MultiSelect = false;

            // No row indexes needed
            MainDataGridView.RowHeadersVisible = false;

            // Disable user add and delete
            MainDataGridView.AllowUserToAddRows = false;
            MainDataGridView.AllowUserToDeleteRows = false;

            // Don't change any colors with focus
            MainDataGridView.ApplyFocusColors = false;

            // A white selection background together with a white default background means the
            // selected cell does not stand out; CellPainting draws its own focus marking instead.
            MainDataGridView.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            MainDataGridView.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.White;

            // Select individual cells
            MainDataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;

            MainDataGridView.BorderStyle = BorderStyle.None;
            // The 8-pixel side padding matches the margin CellPainting uses when it draws date and
            // file text by hand (left + 8, width - 16).
            MainDataGridView.RowTemplate.DefaultCellStyle.Padding = new Padding(8, 0, 8, 0);

            // Rows get a fixed 22-pixel height in SetReadOnlyCellProperties, so automatic row
            // sizing is turned off.
            MainDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;

            // Entering an editable cell opens its editor at once. Together with FocusToValueCell,
            // clicking a display name puts the user straight into editing the value.
            MainDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;

            MainDataGridView.IsReadOnly = !ShouldEnableView();

            DisplayNameColumn.ReadOnly = true;

            // External file columns need to be narrow
            ChooseFileColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            // A 25-pixel column centres the 16-pixel icons with an offset of (25 - 16) / 2 = 4
            // pixels in CellPainting.
            ChooseFileColumn.Width = 25;
            ChooseFileColumn.MinimumWidth = 25;
            ClearFileColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ClearFileColumn.Width = 25;
            ClearFileColumn.MinimumWidth = 25;
            ExportFileColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ExportFileColumn.Width = 25;
            ExportFileColumn.MinimumWidth = 25;
            ChooseDateColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ChooseDateColumn.Width = 25;
            ChooseDateColumn.MinimumWidth = 25;

            // Store whether the datasheet has external files and dates
            m_ExternalFiles = HasExternalFileColumns();
            // Worked out once per load. LoadGridData uses them for button column visibility, and
            // FocusToValueCell uses them to pick the Shift-navigation target.
            m_Dates = HasDateColumns();
        }

        /// <summary>
        /// Rebuilds all grid rows from the sheet. It runs after loading, paste and import, and from
        /// posted sheet-change events.
        /// </summary>
        private void LoadGridData()
        {
            // The sheet's data row is read next; it is null when the sheet has no data, and then
            // every value cell stays blank.
            MainDataGridView.Rows.Clear();

            // A null data row means no data exists
            DataRow row = m_DataSheet.GetDataRow();

            MainDataGridView.SuspendLayout();

            // Grid rows follow the sheet's column order, skipping primary key columns. A grid row
            // index therefore does not match a sheet column index, and GetUnderlyingColumn goes
            // through the hidden name instead.
            foreach (DataSheetColumn c in m_DataSheet.Columns)
            {
                // Don't show the ID column
                if (c.IsPrimaryKey == false)
                {
                    // Rows.Add fills the first three columns in order: hidden name, display name,
                    // and a DBNull placeholder in the value cell that is replaced just below.
                    Int32 i = MainDataGridView.Rows.Add(c.Name, c.DisplayName, DBNull.Value);

                    DataGridViewRow r = MainDataGridView.Rows[i];

                    ((DataGridViewTextBoxCell)r.Cells[DisplayNameColumn.Name]).Style.Alignment = CoreFormsShared.AlignmentFromAlignment(c.HeaderAlignment);

                    // A column with no validation table gets a free-text cell; otherwise it gets a
                    // combo box bound to the table.
                    if (c.ValidationTable == null)
                    {
                        BaseDataGridViewTextBoxCell ctb = new BaseDataGridViewTextBoxCell();
                        ctb.Style.Alignment = CoreFormsShared.AlignmentFromAlignment(c.ColumnAlignment);

                        if (c.DataType == typeof(string))
                        {
                            if (c.DataSize != null)
                            {
                                // Only string columns with a DataSize get an input length limit;
                                // other types accept any length as they are typed.
                                ctb.MaxInputLength = (Int32)c.DataSize;
                            }
                        }

                        // The new cell is put in the row before its value is set, so SetCellValue
                        // writes into the cell that will actually be shown.
                        r.Cells[ValueColumn.Index] = ctb;

                        // With no data row, the cell keeps DBNull, and CellFormatting leaves such
                        // values undisplayed.
                        if (row != null)
                        {
                            // Format dates for display
                            if (c.DataType == typeof(DateTime))
                            {
                                // Check for null dates
                                if (row[c.Name] != System.DBNull.Value)
                                {
                                    DateTime d = Convert.ToDateTime(row[c.Name]);
                                    // Dates are kept in the grid as ten-character year-month-day
                                    // text. CellFormatting, UpdateRow and ChooseDate all parse
                                    // this text back with the system date formats.
                                    object o = d.ToString("yyyy-MM-dd");
                                    // SetCellValue keeps these load-time writes from firing the
                                    // validation handlers.
                                    SetCellValue(ctb, o);
                                }
                            }
                            else
                            {
                                SetCellValue(ctb, row[c.Name]);
                            }
                        }

                        // Text boxes that correspond to external files must be set to read only
                        if (c.IsExternalFile)
                        {
                            // File cells cannot be typed into. Their values change only through
                            // the choose and remove buttons, which write through
                            // SelectAndFocusCell.
                            ctb.ReadOnly = true;
                            ctb.Style.ForeColor = Color.Gray;
                        }
                    }
                    else
                    {
                        BaseDataGridViewComboBoxCell cbt = new BaseDataGridViewComboBoxCell();
                        // The drop-down arrow is hidden until the cell is edited, so the combo
                        // looks like plain text.
                        cbt.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                        // DisplayMember and ValueMember let the cell store the table's value while
                        // showing its display text.
                        cbt.DataSource = c.ValidationTable.SortedView;
                        cbt.DisplayMember = c.ValidationTable.DisplayMember;
                        cbt.ValueMember = c.ValidationTable.ValueMember;

                        r.Cells[ValueColumn.Index] = cbt;

                        // Check for null values
                        if (row != null)
                        {
                            if (row[c.Name] != System.DBNull.Value)
                            {
                                // The .Value is null because the text inside and/or below the
                                // combobox is the validation table display value (not stored value) 

                                // Must set the underlying value which then triggers the formatter to set the display value

                                object v = Convert.ToInt32(row[c.Name], System.Globalization.CultureInfo.CurrentCulture);

                                // Need to cast this to a long in order to avoid issues later with the data sheet
                                // scalar munging logic
                                v = (Int64)(Int32)v;

                                // The stored value is boxed as Int64, so a stored 7 becomes
                                // (long)7 in the cell. SetCellValue writes it without validation.
                                SetCellValue(cbt, v);
                            }
                        }
                    }
                }
            }

            // Show or hide template column that corresponds to external files and dates
            ChooseFileColumn.Visible = m_ExternalFiles;
            // The file button columns appear only for sheets with external file columns, and the
            // date column only for sheets with dates. Rows of other kinds still show the columns
            // but draw no icon in them.
            ClearFileColumn.Visible = m_ExternalFiles;
            ExportFileColumn.Visible = m_ExternalFiles;
            ChooseDateColumn.Visible = m_Dates;

            // Cell properties that need the finished grid are set in SetReadOnlyCellProperties,
            // which is posted to the main form rather than called here.
            MainDataGridView.ResumeLayout();

            // Need to operate on the grid view outside of the method that sets the row data
            this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(SetReadOnlyCellProperties));
        }

        /// <summary>
        /// Runs after LoadGridData through BeginInvoke. It finishes the grid's look, hides rows,
        /// picks the first current cell, and only then turns on cell validation through
        /// m_CellClickFirst.
        /// </summary>
        private void SetReadOnlyCellProperties()
        {
            MainDataGridView.ClearSelection();

            // Set the colors for the current cell, but these may be overriden by custom formatting
            // in CellFormatting, and CellPainting

            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.SelectionBackColor = Color.White;
            style.SelectionForeColor = Color.Black;

            // Replaces the designer's row style, whose blue selection background would otherwise
            // show on the current cell.
            MainDataGridView.RowsDefaultCellStyle = style;

            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                // Matches the fixed height that LoadGridView sets up by turning off automatic row
                // sizing.
                r.Height = 22;
            }

            // Seems like this property needs to be explicitly set before
            // the call to CurrentCell

            MainDataGridView.CurrentCell = null;

            // Show/hide read only rows based on DataSheetView metadata

            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                // A row is hidden whenever its sheet column's IsVisible is false. The row still
                // exists, so the row-walking loops and RowValuesEmpty include it.
                r.Visible = GetUnderlyingColumn(r.Index).IsVisible;
            }

            // Select the value cell of the first visible row as the initial cell that has focus

            foreach (DataGridViewRow row in MainDataGridView.Rows)
            {
                if (row.Visible == true)
                {
                    // Making the value cell current fires CellEnter, whose posted FocusToValueCell
                    // returns at once because the cell is not a display name cell.
                    MainDataGridView.CurrentCell = row.Cells[ValueColumn.Name];
                    break;
                }
            }

            // Need to split an image tooltip out of the event-driven paint code
            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                // Tooltips are set per cell because CellPainting draws the button images itself.
                r.Cells[ChooseFileColumn.Index].ToolTipText = "Choose File";
                r.Cells[ClearFileColumn.Index].ToolTipText = "Remove File";
                r.Cells[ExportFileColumn.Index].ToolTipText = "Export File";
                r.Cells[ChooseDateColumn.Index].ToolTipText = "Choose Date";
            }

            // Any validation from here on is the user's doing rather than a side effect of
            // loading.
            m_CellClickFirst = true;
        }

        /// <summary>
        /// Clears the value cells only. DeleteAllCommandClick clears the sheet data separately.
        /// </summary>
        private void ClearValues()
        {
            // Cancelling first throws away half-typed text so that it is not committed when the
            // current cell is cleared.
            MainDataGridView.CancelEdit();

            Int32 originalRowIndex = -1;
            Int32 originalColumnIndex = -1;

            if (MainDataGridView.CurrentCell != null)
            {
                originalRowIndex = MainDataGridView.CurrentCell.RowIndex;
                originalColumnIndex = MainDataGridView.CurrentCell.ColumnIndex;
            }

            // No cell can be current or in edit while the values are overwritten; the old position
            // is restored afterwards by index, which stays valid because the rows are not rebuilt.
            MainDataGridView.CurrentCell = null;

            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                DataGridViewCell value = r.Cells[ValueColumn.Index];
                // Every value cell, hidden rows included, becomes DBNull without firing
                // validation.
                SetCellValue(value, DBNull.Value);
            }

            if (originalRowIndex != -1)
            {
                MainDataGridView.CurrentCell = MainDataGridView.Rows[originalRowIndex].Cells[originalColumnIndex];
            }
        }

        /// <summary>
        /// Writes the grid's values into the sheet. If the sheet has no row yet, a new row is
        /// built, filled, given a key and added inside BeginAddRows/EndAddRows. Otherwise the
        /// existing row is changed in place inside BeginModifyRows/EndModifyRows.
        /// </summary>
        private void UpdateDataSheet()
        {
            DataRow row = m_DataSheet.GetDataRow();
            Boolean isNewRow = false;

            if (row == null)
            {
                // Create a new row because no data exists
                row = m_DataSheet.GetData().NewRow();
                isNewRow = true;
            }

            if (isNewRow)
            {
                m_DataSheet.BeginAddRows();

                UpdateRow(row);

                // The key needs to be modified because it may be the wrong value if the single
                // row data sheet is a copy of another data sheet
                if (m_DataSheet.CanValidate)
                {
                    // Replaces the key only when the sheet can validate; a new id comes from the
                    // library's sequence.
                    row[m_DataSheet.PrimaryKeyColumn.Name] = this.Library.GetNextSequenceId();
                }

                m_DataSheet.GetData().Rows.Add(row);

                m_DataSheet.EndAddRows();
            }
            else
            {
                m_DataSheet.BeginModifyRows();

                UpdateRow(row);

                m_DataSheet.EndModifyRows();
            }
        }

        /// <summary>
        /// Copies each grid row's value into the matching field of the given DataRow, hidden rows
        /// included. Blank values become DBNull. Other values are parsed from their current-culture
        /// text according to the DataTable column type. For example, Double text "1,234.5" under a
        /// culture whose group separator is a comma becomes 1234.5.
        /// </summary>
        private void UpdateRow(DataRow row)
        {
            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                DataSheetColumn column = GetUnderlyingColumn(r.Index);
                object cellValue = GetCellValue(r.Index);

                // Null, DBNull (which converts to an empty string) and empty text all end up as
                // DBNull in the row.
                if (cellValue == null || String.IsNullOrEmpty(Convert.ToString(cellValue, CultureInfo.CurrentCulture)))
                {
                    row[column.Name] = DBNull.Value;
                }
                else
                {
                    Type type = m_DataSheet.GetData().Columns[column.Name].DataType;

                    string stringValue = Convert.ToString(cellValue, CultureInfo.CurrentCulture);

                    if (type == typeof(Int64) || type == typeof(Int32))
                    {
                        // Int64 and Int32 columns both go through Int32.Parse, and
                        // NumberStyles.Any accepts group separators, so text like "1,000" gives
                        // 1000 under such a culture. Combo values stored as Int64 pass through
                        // here as text too.
                        row[column.Name] = Int32.Parse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture);
                    }
                    else if (type == typeof(Double))
                    {
                        row[column.Name] = Double.Parse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture);
                    }
                    else if (type == typeof(DateTime))
                    {
                        // Date text has to match one of the system date formats; text that matches
                        // none makes ParseExact throw a FormatException to the caller.
                        row[column.Name] = DateTime.ParseExact(stringValue, CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                            System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
                    }
                    else
                    {
                        // Strings, booleans and other types are stored as the cell holds them.
                        row[column.Name] = cellValue;
                    }
                }
            }
        }

        /// <summary>
        /// On the first accepted edit of a sheet with no data, fills every still-blank value cell
        /// with its column's default. That way the new row starts from the defaults rather than
        /// nulls. The flag keeps this to once, until OnRowsDeleted or FixDataGridViewValue clears
        /// it.
        /// </summary>
        private void SetNullRow()
        {
            // A copy of the underlying data sheet data exists, so no change needed
            if (m_DataSheet.GetDataRow() != null)
            {
                return;
            }

            // The null row has already been set
            if (m_NullRowExists)
            {
                return;
            }

            // Set empty cell values to the DataSheet column's default value 
            foreach (DataGridViewRow r in MainDataGridView.Rows)
            {
                DataGridViewCell cell = r.Cells[ValueColumn.Index];

                DataSheetColumn column = GetUnderlyingColumn(r.Index);
                object cellValue = GetCellValue(r.Index);

                // Cells the user has already filled keep their values; only blank ones take
                // defaults.
                if (cellValue == null || String.IsNullOrEmpty(Convert.ToString(cellValue, CultureInfo.CurrentCulture)))
                {
                    if (column.HasDefaultValue)
                    {
                        if (column.ValidationTable != null)
                        {
                            Int64 id;

                            // Combo cells hold Int64 values, so a validation-table default must
                            // parse as Int64. For example, "3" becomes 3L, while text that does
                            // not parse leaves the cell blank.
                            if (Int64.TryParse(Convert.ToString(column.DefaultValue), out id))
                            {
                                SetCellValue(cell, id);
                            }
                        }
                        else
                        {
                            SetCellValue(cell, column.DefaultValue);
                        }
                    }
                }
            }

            // The underlying data sheet data now has a null row
            m_NullRowExists = true;
        }

        /// <summary>
        /// Runs after a value cell passes validation. Any text that parses with the system date
        /// formats is rewritten as year-month-day, so every accepted date is stored one way. Once
        /// every value is empty, the flag is cleared so the next edit seeds defaults again.
        /// </summary>
        private void FixDataGridViewValue(Int32 rowIndex, Int32 columnIndex)
        {
            DataGridViewCell cell = MainDataGridView.Rows[rowIndex].Cells[columnIndex];
            DateTime date;

            // Store dates in the standard format
            if (DateTime.TryParseExact(Convert.ToString(cell.Value), CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                // The check runs on whatever text the cell holds, not just date columns, so any
                // text that parses as a date is rewritten.
                SetCellValue(cell, date.ToString("yyyy-MM-dd"));
            }

            if (RowValuesEmpty())
            {
                m_NullRowExists = false;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A false result from Validate() stops the command before the clipboard is touched.
        /// </summary>
        private void CopyCommandClick(Command c)
        {
            if (Validate() == false)
            {
                return;
            }

            using (new HourGlass())
            {
                // Copies just the one data row. CopyCommandUpdate enables the command only when
                // the sheet HasData.
                CoreFormsShared.CopyToClipboard(new List<DataRow> { m_DataSheet.GetDataRow() }, m_DataSheet);
            }
        }

        private void CopyCommandUpdate(Command c)
        {
            c.IsEnabled = m_DataSheet.HasData();
        }

        private void PasteCommandClick(Command c)
        {
            if (Validate() == false)
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    // The paste goes into the sheet first, and the grid is then rebuilt from the
                    // sheet. A failed paste skips the rebuild and shows an error by exception
                    // kind.
                    CoreFormsShared.PasteFromClipboard(m_DataSheet);
                    LoadGridData();
                }
                catch (DataTranslateException ex)
                {
                    CoreFormsShared.HandleDataTranslateException(ex);
                    return;
                }
                catch (DataException ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_PASTE_CLIPBOARD_DATA_EXCEPTION, ex);
                    return;
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);
                    return;
                }
            }
        }

        private void PasteCommandUpdate(Command c)
        {
            // Needs both an editable view and clipboard contents that CanPasteFromClipboard
            // accepts for this sheet.
            c.IsEnabled = CanPaste() && CoreFormsShared.CanPasteFromClipboard(m_DataSheet);
        }

        private void DeleteAllCommandClick(Command c)
        {
            DialogResult result = CoreFormsShared.ApplicationMessageBox("Are you sure you want to delete all values?",
                MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
            { 
                return;
            }

            using (new HourGlass())
            {
                // The grid is cleared first, so the cells are blank before the sheet data is
                // cleared.
                ClearValues();
                m_DataSheet.ClearData();
            }
        }

        private void DeleteAllCommandUpdate(Command c)
        {
            // Enabled only when editable and at least one value cell holds something other than
            // null or DBNull.
            c.IsEnabled = ShouldEnableView() && ! RowValuesEmpty();
        }

        private void ImportCommandClick(Command c)
        {
            if (Validate() == false)
            {
                return;
            }

            string fileName = null;
            DataProviderMetaData dataProviderMetaData = null;

            // A false result ends the command with nothing imported.
            if (CoreFormsShared.GetImportFileInfo(this, m_DataSheet, ref fileName, ref dataProviderMetaData) == false)
            {
                return;
            }

            // The overwrite prompt appears only when there is existing data to lose.
            if (m_DataSheet.HasData())
            {
                DialogResult result = CoreFormsShared.ApplicationMessageBox("Are you sure you want to overwrite existing values?",
                    MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes)
                {
                    return;
                }
            }

            using (new HourGlass())
            {
                try
                {
                    // Cancelling and then ending the edit drops text being typed, so it cannot be
                    // committed over the imported data.
                    MainDataGridView.CancelEdit();
                    MainDataGridView.EndEdit();

                    DataProvider provider = this.Library.CreateDataProvider(dataProviderMetaData);
                    // Overwrite replaces the sheet's data with the file's contents.
                    provider.Import(fileName, m_DataSheet, DataTransferMethod.Overwrite);
                }
                catch (System.IO.PathTooLongException ex)
                {
                    CoreFormsShared.ErrorMessageBox(ex.Message);
                }
                catch (DataTranslateException ex)
                {
                    CoreFormsShared.HandleDataTranslateException(ex);
                }
                catch (DataException ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_IMPORT_DATA_EXCEPTION, ex);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);
                }
            }

            // Runs even after a failed import, so the grid always ends up showing whatever the
            // sheet now holds.
            LoadGridData();
        }

        private void ImportCommandUpdate(Command c)
        {
            c.IsEnabled = CanPaste();
        }

        private void ExportCommandClick(Command c)
        {
            if (Validate() == false)
            {
                return;
            }

            string fileName = null;
            DataProviderMetaData dataProviderMetaData = null;

            if (CoreFormsShared.GetExportFileInfo(this, m_DataSheet, ref fileName, ref dataProviderMetaData) == false)
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    DataProvider provider = this.Library.CreateDataProvider(dataProviderMetaData);
                    provider.Force = true;
                    provider.Export(fileName, m_DataSheet);

                    // The saved-to message is shown only for the provider named "core_csv".
                    if (dataProviderMetaData.Name == "core_csv")
                    {
                        CoreFormsShared.InformationMessageBox(Resources.CORE_FORMS_DATA_SAVED_TO_MESSAGE
                            + Environment.NewLine + Environment.NewLine + fileName);
                    }
                }
                catch (System.IO.PathTooLongException ex)
                {
                    CoreFormsShared.ErrorMessageBox(ex.Message);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_ERROR_EXPORT_EXCEPTION, ex);
                }
            }
        }

        private void ExportCommandUpdate(Command c)
		{
            // Export stays available even when the view is read-only.
            c.IsEnabled = true;
        }

        private void LocalizeRefCommandClick(Command c)
        {
            try
            {
                // The sheet is localized only after validation succeeds; any exception becomes a
                // message box.
                if (Validate())
                {
                    CoreFormsShared.LocalizeData(m_DataSheet);
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox("Cannot localize data.", ex);
            }
        }

        private void LocalizeRefCommandUpdate(Command c)
        {
            // Localize is enabled only when the sheet has an external data reference, and
            // Externalize (below) only when it does not. So at most one of the two is enabled at a
            // time.
            if (ShouldEnableViewScenarioScopedBasic() == false)
            {
                c.IsEnabled = false;
                return;
            }

            c.IsEnabled = CoreShared.DataSheetHasExternalDataReference(m_DataSheet);
        }

        private void ExternalizeRefCommandClick(Command c)
        {
            try
            {
                if (Validate())
                {
                    CoreFormsShared.ExternalizeData(m_DataSheet);
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox("Cannot externalize data.", ex);
            }
        }

        private void ExternalizeRefCommandUpdate(Command c)
        {
            if (ShouldEnableViewScenarioScopedBasic() == false)
            {
                c.IsEnabled = false;
                return;
            }

            c.IsEnabled = ! CoreShared.DataSheetHasExternalDataReference(m_DataSheet);
        }

        #endregion

        #region MainDataGridView event handlers

        /// <summary>
        /// Runs a button's action when the button matches the row's kind: file buttons only on
        /// external-file rows, the date button only on date rows. Choose, remove and date also need
        /// an editable view. Remove and export need a non-blank value. Export does not need an
        /// editable view, so a read-only view can still export files.
        /// </summary>
        private void MainDataGridView_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (IsOptionButtonColumn(e.RowIndex, e.ColumnIndex) == false)
            {
                return;
            }

            DataGridViewCell valueCell = MainDataGridView.Rows[e.RowIndex].Cells[ValueColumn.Index];

            Boolean valueCellBlank = (valueCell.Value == DBNull.Value ||
                String.IsNullOrEmpty(Convert.ToString(valueCell.Value, CultureInfo.CurrentCulture)));

            DataSheetColumn column = GetUnderlyingColumn(e.RowIndex);

            Boolean isExternalFile = (column.IsExternalFile || column.IsExternalFileAbsolute);
            Boolean isDate = (column.DataType == typeof(DateTime));
            Boolean isOrdinary = (! isExternalFile) && (! isDate);

            Boolean enableView = ShouldEnableView();

            if ((e.ColumnIndex == ChooseFileColumn.Index) && (! isOrdinary) && (isExternalFile) && enableView)
            {
                ChooseExternalFile(e.RowIndex);
                return;
            }

            else if ((e.ColumnIndex == ClearFileColumn.Index) && (! isOrdinary) && (isExternalFile) && enableView && (! valueCellBlank))
            {
                ClearExternalFile(e.RowIndex);
                return;
            }

            else if ((e.ColumnIndex == ExportFileColumn.Index) && (! isOrdinary) && (isExternalFile) && (! valueCellBlank))
            {
                ExportExternalFile(e.RowIndex);
                return;
            }

            else if ((e.ColumnIndex == ChooseDateColumn.Index) && (! isOrdinary) && (isDate) && enableView)
            {
                ChooseDate(e.RowIndex);
                return;
            }
        }

        /// <summary>
        /// Stops button cells from ever opening a text editor, even with EditOnEnter.
        /// </summary>
        private void MainDataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (IsOptionButtonColumn(e.RowIndex, e.ColumnIndex))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Checks a typed value cell change against the sheet column before the grid accepts it.
        /// Nothing is checked while loading, outside the value column, or when the cell is not
        /// dirty. A failure cancels so focus stays in the cell. The pending flag is set whether or
        /// not the check passes.
        /// </summary>
        private void MainDataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (m_CellClickFirst == false)
            {
                return;
            }

            if (e.ColumnIndex != ValueColumn.Index)
            {
                return;
            }

            if (MainDataGridView.IsCurrentCellDirty)
            {
                if (ValidateDataGridViewValue(e.RowIndex, e.FormattedValue) == false)
                {
                    e.Cancel = true;
                }

                m_CellEditPending = true;
            }
        }

        /// <summary>
        /// Fires only after the value cell passes validation. It seeds defaults into blank cells,
        /// normalizes date text, and marks the edit as applied for the control-level Validated
        /// handler.
        /// </summary>
        private void MainDataGridView_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == ValueColumn.Index) && (m_CellEditPending == true))
            {
                SetNullRow();
                FixDataGridViewValue(e.RowIndex, e.ColumnIndex);
                m_CellEditApplied = true;
                m_CellEditPending = false;
            }
        }


        /// <summary>
        /// Changes only the displayed text, never the stored cell value. It also whitens the
        /// current cell's selection background, with gray or black text depending on read-only
        /// state. Combo cells are left to their own display member. For example, a Double column
        /// whose Format were "N2" would show 1234.5 as "1,234.50" under a culture using those
        /// separators.
        /// </summary>
        private void MainDataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // If the value of the cell is null, then don't update the display
            if (e.Value == null || e.Value == DBNull.Value)
            {
                return;
            }

            // This logic only applies to the value column
            if (e.ColumnIndex != ValueColumn.Index)
            {
                return;
            }

            DataGridViewCell c = MainDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];

            // Set the selection colors for the current cell
            if (c == MainDataGridView.CurrentCell)
            {
                c.Style.SelectionBackColor = Color.White;

                if (MainDataGridView.IsReadOnly)
                {
                    c.Style.SelectionForeColor = Color.Gray;
                }
                else
                {
                    c.Style.SelectionForeColor = Color.Black;
                }
            }

            // Formatting does not apply to combo box cells
            if (c is DataGridViewComboBoxCell)
            {
                return;
            }

            // Format Int32's and Double's for display in the data grid
            string stringValue = Convert.ToString(e.Value, System.Globalization.CultureInfo.CurrentCulture);
            DataSheetColumn column = GetUnderlyingColumn(e.RowIndex);

            if (column.DataType == typeof(Int32) || column.DataType == typeof(Int64))
            {
                Int32 valueInt32;
                // Int64 values outside the Int32 range fail this parse and are shown unformatted.
                if (Int32.TryParse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out valueInt32))
                {
                    e.Value = valueInt32.ToString(column.Format, CultureInfo.CurrentCulture);
                    return;
                }
            }
            else if (column.DataType == typeof(Double))
            {
                Double valueDouble;
                if (Double.TryParse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out valueDouble))
                {
                    e.Value = valueDouble.ToString(column.Format, CultureInfo.CurrentCulture);
                    return;
                }
            }
            else if (column.DataType == typeof(DateTime))
            {
                // Format date for display
                DateTime valueDate;
                if (DateTime.TryParseExact(stringValue, CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                    System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out valueDate))
                {
                    e.Value = valueDate.ToString("yyyy-MM-dd");
                }
            }
        }

        /// <summary>
        /// Draws every body cell except the display name column by hand, then sets Handled so
        /// default painting does not draw over it. Button cells get a centred 16-pixel icon, drawn
        /// disabled when its action is not allowed. For a 25 by 22 cell, the icon sits at offset
        /// (4, 3).
        /// </summary>
        private void MainDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // No custom painting for the header or for bad indexes
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Don't show the top border of a row that follows a hidden row
            if (e.RowIndex > 0)
            {
                // Removes the top border of a row that follows a hidden row, so no doubled line
                // appears where the hidden row would be.
                if (MainDataGridView.Rows[e.RowIndex - 1].Visible == false)
                {
                    e.AdvancedBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
                }
            }

            // Nothing custom to see here
            if (e.ColumnIndex == DisplayNameColumn.Index)
            {
                // Display name cells also keep their top-border change from above, since the grid
                // still paints them.
                return;
            }

            DataGridViewCell settingCell = MainDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            DataGridViewCell valueCell = MainDataGridView.Rows[e.RowIndex].Cells[ValueColumn.Index];

            Boolean valueCellBlank = (valueCell.Value == DBNull.Value ||
                String.IsNullOrEmpty(Convert.ToString(valueCell.Value, CultureInfo.CurrentCulture)));

            Boolean dataGridHasFocus = MainDataGridView.ContainsFocus;
            Boolean settingCellHasFocus = ((dataGridHasFocus == true) && (settingCell == MainDataGridView.CurrentCell));

            DataSheetColumn column = GetUnderlyingColumn(e.RowIndex);

            Boolean isExternalFile = (column.IsExternalFile || column.IsExternalFileAbsolute);
            Boolean isDate = (column.DataType == typeof(DateTime));
            Boolean isOrdinary = (! isExternalFile) && (! isDate);

            Boolean enableView = ShouldEnableView();

            Int32 xOffset = (e.CellBounds.Width - 16) / 2;
            Int32 yOffset = (e.CellBounds.Height - 16) / 2;

            e.PaintBackground(e.ClipBounds, false);

            if (settingCellHasFocus == true)
            {
                // When the grid has focus, a focused button cell (or any focused cell in a
                // read-only grid) is filled light gray, since the white selection colours would
                // otherwise leave no mark.
                if ((e.ColumnIndex == ChooseFileColumn.Index) || (e.ColumnIndex == ClearFileColumn.Index) || (e.ColumnIndex == ExportFileColumn.Index) || (e.ColumnIndex == ChooseDateColumn.Index) || MainDataGridView.IsReadOnly)
                {
                    e.Graphics.FillRectangle(Brushes.LightGray, e.CellBounds);
                    e.PaintContent(e.CellBounds);
                }
            }

            // Rows that are neither files nor dates match none of the button branches, so their
            // button cells get only a background.
            if ((e.ColumnIndex == ChooseFileColumn.Index) && ! isOrdinary && ! isDate)
            {
                if (enableView)
                {
                    e.Graphics.DrawImage(Resources.OpenFolder16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(e.Graphics, Resources.OpenFolder16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset, Color.White);
                }
            }
            else if ((e.ColumnIndex == ClearFileColumn.Index) && ! isOrdinary && ! isDate)
            {
                if (enableView && (! valueCellBlank))
                {
                    e.Graphics.DrawImage(Resources.Delete16x16Viewer, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset, 16, 16);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(e.Graphics, Resources.Delete16x16Viewer, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset, Color.White);
                }
            }
            else if ((e.ColumnIndex == ExportFileColumn.Index) && ! isOrdinary && ! isDate)
            {
                if (! valueCellBlank)
                {
                    e.Graphics.DrawImage(Resources.Export16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(e.Graphics, Resources.Export16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset, Color.White);
                }
            }
            else if ((e.ColumnIndex == ChooseDateColumn.Index) && ! isOrdinary && ! isExternalFile)
            {
                if (enableView)
                {
                    e.Graphics.DrawImage(Resources.Calendar16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(e.Graphics, Resources.Calendar16x16, e.CellBounds.Left + xOffset, e.CellBounds.Top + yOffset, Color.White);
                }
            }
            else if (e.ColumnIndex == ValueColumn.Index)
            {
                if (isDate)
                {
                    String placeholder;

                    if (valueCellBlank)
                    {
                        // Blank date cells show a gray format hint instead of nothing.
                        placeholder = "YYYY-MM-DD";
                    }
                    else
                    {
                        placeholder = Convert.ToString(valueCell.Value);
                    }

                    // These parts leave out the foreground content, so the cell's own text is not
                    // drawn under the text drawn below.
                    e.Paint(e.ClipBounds, DataGridViewPaintParts.Background |
                        DataGridViewPaintParts.Border | DataGridViewPaintParts.ContentBackground |
                        DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.SelectionBackground);

                    // Black only for a non-blank date in an editable view; otherwise gray.
                    using (SolidBrush brush = new SolidBrush((enableView && ! valueCellBlank) ? Color.Black : Color.Gray))
                    {
                        using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
                        {
                            format.Alignment = StringAlignment.Near;
                            format.LineAlignment = StringAlignment.Center;

                            // Want to do our own word wrapping
                            format.FormatFlags = StringFormatFlags.NoWrap;

                            // Use the ellipsis trimming character
                            format.Trimming = StringTrimming.EllipsisCharacter;

                            // Painting the cell content from scratch and need a border and margin
                            Rectangle rectangle = new Rectangle(e.CellBounds.Left + 8, e.CellBounds.Top,
                                e.CellBounds.Width - 16, e.CellBounds.Height);

                            // The rectangle keeps the same 8-pixel side margins as the row padding
                            // set in LoadGridView.
                            e.Graphics.DrawString(placeholder, e.CellStyle.Font, brush, rectangle, format);
                        }
                    }
                }
                else if (isExternalFile && valueCellBlank)
                {
                    // Required because the cell paint parts (border, background, etc.) are being painted by hand
                    e.PaintContent(e.ClipBounds);

                    using (SolidBrush brush = new SolidBrush(Color.Gray))
                    {
                        using (StringFormat format = new StringFormat())
                        {
                            format.Alignment = StringAlignment.Near;
                            format.LineAlignment = StringAlignment.Center;

                            // Want to do our own word wrapping
                            format.FormatFlags = StringFormatFlags.NoWrap;
                            format.Trimming = StringTrimming.EllipsisCharacter;

                            // Painting the cell content from scratch and need a border and margin
                            Rectangle rectangle = new Rectangle(e.CellBounds.Left + 8, e.CellBounds.Top,
                                e.CellBounds.Width - 16, e.CellBounds.Height);

                            // Blank file cells show a gray hint instead of an empty box.
                            e.Graphics.DrawString("(No file selected)", e.CellStyle.Font, brush, rectangle, format);
                        }
                    }
                }
                else
                {
                    // Text box and combo values that are neither dates nor blank file cells use
                    // the grid's normal content painting.
                    e.PaintContent(e.ClipBounds);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The redirect is posted instead of run here because CellEnter fires while the grid is
        /// still changing its current cell.
        /// </summary>
        private void MainDataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Move focus to the value cell whenever a new row is selected
            this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(FocusToValueCell));
        }

        // Focuses to the value cell on the corresponding row (unless shift is held down then 
        // focuses to the previous visible row)
        private void FocusToValueCell()
        {
            // Redirects only from a display name cell. The redirect goes to the same row's value
            // cell, or with Shift held to the previous visible row, landing on its choose-date
            // cell when the sheet has dates, its export cell when it has only files, or its value
            // cell otherwise. For example, Shift+Tab from row 3's value cell reaches row 3's
            // display name; with row 2 hidden, the focus lands on row 1.
            if (MainDataGridView.CurrentCell == null)
            {
                return;
            }

            Int32 rowIndex = MainDataGridView.CurrentCell.RowIndex;
            Int32 colIndex = MainDataGridView.CurrentCell.ColumnIndex;

            if (colIndex != DisplayNameColumn.Index)
            {
                return;
            }

            colIndex = ValueColumn.Index;

            if (Control.ModifierKeys == Keys.Shift)
            {
                rowIndex = FindPreviousVisibleRowIndex();

                if (m_Dates)
                {
                    colIndex = ChooseDateColumn.Index;
                }
                else if (m_ExternalFiles && ! m_Dates)
                {
                    colIndex = ExportFileColumn.Index;
                }
            }

            MainDataGridView.CurrentCell = MainDataGridView.Rows[rowIndex].Cells[colIndex];
        }

        /// <summary>
        /// Enter on a button cell runs the same actions as a click, but here export also needs an
        /// editable view, and remove does not check for a blank value. Enter is marked handled on
        /// any button cell, so the grid does not move down a row.
        /// </summary>
        private void MainDataGridView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (MainDataGridView.CurrentCell == null)
            {
                return;
            }

            DataGridViewCell cell = MainDataGridView.CurrentCell;

            if (IsOptionButtonColumn(cell.RowIndex, cell.ColumnIndex) == false)
            {
                return;
            }

            DataSheetColumn column = GetUnderlyingColumn(cell.RowIndex);

            Boolean isExternalFile = (column.IsExternalFile || column.IsExternalFileAbsolute);
            Boolean isDate = (column.DataType == typeof(DateTime));
            Boolean isOrdinary = (! isExternalFile) && (! isDate);

            Boolean enableView = ShouldEnableView();

            if (e.KeyCode == Keys.Enter)
            {
                if ((cell.ColumnIndex == ChooseFileColumn.Index) && ! isOrdinary && isExternalFile && enableView)
                {
                    ChooseExternalFile(cell.RowIndex);
                }
                else if ((cell.ColumnIndex == ClearFileColumn.Index) && ! isOrdinary && isExternalFile && enableView)
                {
                    ClearExternalFile(cell.RowIndex);
                }
                else if ((cell.ColumnIndex == ExportFileColumn.Index) && ! isOrdinary && isExternalFile && enableView)
                {
                    ExportExternalFile(cell.RowIndex);
                }
                else if ((cell.ColumnIndex == ChooseDateColumn.Index) && ! isOrdinary && isDate && enableView)
                {
                    ChooseDate(cell.RowIndex);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks the whole row when focus leaves the grid. An all-empty grid skips the check but
        /// still marks an update pending, so Validated can clear the sheet. Otherwise a scratch row
        /// is filled from the grid and checked with Append when the sheet has no row, or Overwrite
        /// when it does. Any error cancels the focus change.
        /// </summary>
        private void MainDataGridView_Validating(object sender, CancelEventArgs e)
        {
            if (RowValuesEmpty())
            {
                // Need to signal to CellValidated that a row update is needed
                m_CellEditPending = true;
                return;
            }

            DataRow row = m_DataSheet.GetData().NewRow();
            DataTransferMethod transferMethod = DataTransferMethod.Overwrite;

            if (m_DataSheet.GetDataRow() == null)
            {
                transferMethod = DataTransferMethod.Append;
            }

            // Runs outside the try, so a parse failure inside UpdateRow is not turned into a
            // message box here.
            UpdateRow(row);

            try
            {
                m_DataSheet.Validate(row, transferMethod);

                // Need to signal to CellValidated that a row update is needed
                m_CellEditPending = true;
            }
            catch (DataTranslateException ex)
            {
                CoreFormsShared.HandleDataTranslateException(ex);

                e.Cancel = true;
                return;
            }
            catch (DataException ex)
            {
                CoreFormsShared.ErrorMessageBox(ex.Message);

                e.Cancel = true;
                return;
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);

                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Commits only when a cell edit has been applied since focus last left the grid. An
        /// all-empty grid clears the sheet data; anything else goes through UpdateDataSheet. Both
        /// flags are reset afterwards.
        /// </summary>
        private void MainDataGridView_Validated(object sender, EventArgs e)
        {
            if (m_CellEditPending)
            {
                if (m_CellEditApplied)
                {
                    if (RowValuesEmpty())
                    {
                        // The underlying data sheet data was set to null
                        m_DataSheet.ClearData();
                    }
                    else
                    {
                        UpdateDataSheet();
                    }
                }

                m_CellEditPending = false;
            }

            m_CellEditApplied = false;
        }

        private void MainDataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {          
            if (MainDataGridView.CurrentCell.ColumnIndex == ValueColumn.Index)
            {
                // Only combo editors need this; text box editors give a null here and are skipped.
                ComboBox comboBox = e.Control as ComboBox;

                if (comboBox != null)
                {
                    ComboBox combo = comboBox;

                    // Show no selection for an empty validation table combo box cell
                    if (MainDataGridView.CurrentCell.Value == null)
                    {
                        // Without this, an empty validation-table cell's editor would show an item
                        // from its data source as if it were chosen.
                        combo.SelectedIndex = -1;
                    }
                }
            }
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Uses the column metadata's IsExternalFile flag; the first match ends the search.
        /// </summary>
        private Boolean HasExternalFileColumns()
        {
            foreach (DataSheetColumn column in m_DataSheet.Columns)
            {
                if (column.MetaData.IsExternalFile)
                {
                    return true;
                }
            }

            return false;
        }

        private Boolean HasDateColumns()
        {
            foreach (DataSheetColumn column in m_DataSheet.Columns)
            {
                if (column.DataType == typeof(DateTime))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Paste and import are allowed exactly when the view can be edited.
        /// </summary>
        private Boolean CanPaste()
        {
            if (! ShouldEnableView())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when every value cell, hidden rows included, is null or DBNull. An empty string
        /// counts as a value here.
        /// </summary>
        private Boolean RowValuesEmpty()
        {
            foreach (DataGridViewRow row in MainDataGridView.Rows)
            {
                object cellValue = GetCellValue(row.Index);

                if ((cellValue != DBNull.Value) && (cellValue != null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns an empty string into DBNull; null and every other value pass through unchanged.
        /// </summary>
        private static object NormalizeDBNull(object o)
        {
            if (o is String && String.IsNullOrEmpty(Convert.ToString(o, CultureInfo.InvariantCulture)))
            {
                return DBNull.Value;
            }

            return o;
        }

        private object GetCellValue(int rowIndex)
        {
            return MainDataGridView.Rows[rowIndex].Cells[ValueColumn.Name].Value;
        }

        /// <summary>
        /// Reads the hidden name cell as invariant text and looks the column up by that name in the
        /// sheet.
        /// </summary>
        internal DataSheetColumn GetUnderlyingColumn(int rowIndex)
        {
            string c = Convert.ToString(MainDataGridView.Rows[rowIndex].Cells[NameColumn.Name].Value, CultureInfo.InvariantCulture);
            return m_DataSheet.Columns[c];
        }

        /// <summary>
        /// Converts the edited value to the column's form and checks it with the sheet. It returns
        /// true on success; otherwise it shows the error by exception kind and returns false.
        /// </summary>
        private Boolean ValidateDataGridViewValue(Int32 rowIndex, object value)
        {
            DataSheetColumn column = GetUnderlyingColumn(rowIndex);

            // Convert the value to the type expected by the column
            object modified = ModifyValueForColumnType(value, column);

            try
            {
                m_DataSheet.Validate(modified, column.Name);
                return true;
            }
            catch (DataTranslateException ex)
            {
                CoreFormsShared.HandleDataTranslateException(ex);
            }
            catch (DataException ex)
            {
                CoreFormsShared.ErrorMessageBox(ex.Message);
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);
            }

            return false;
        }

        /// <summary>
        /// Empty strings and null become DBNull, and text in a Boolean column goes through
        /// Booleans.StringToBool. Other values are returned unchanged.
        /// </summary>
        private static Object ModifyValueForColumnType(object value, DataSheetColumn column)
        {
            object o = NormalizeDBNull(value);

            if ((column.DataType == typeof(Boolean)) && (o != DBNull.Value))
            {
                o = Booleans.StringToBool(Convert.ToString(o, CultureInfo.InvariantCulture));
            }

            if (o == null)
            {
                o = DBNull.Value;
            }

            return o;
        }

        /// <summary>
        /// Negative indexes, which the grid uses for headers, count as no button.
        /// </summary>
        internal Boolean IsOptionButtonColumn(Int32 rowIndex, Int32 columnIndex)
        {
            if (rowIndex < 0 || columnIndex < 0)
            {
                return false;
            }

            if (columnIndex != ChooseFileColumn.Index && columnIndex != ClearFileColumn.Index
                && columnIndex != ExportFileColumn.Index && columnIndex != ChooseDateColumn.Index)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the text parses as both Int32 and Double under the current culture. For
        /// example, "12" gives true, while "1.5" gives false because it is not an Int32.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            int intValue;
            double doubleValue;

            if (! Int32.TryParse(value, out intValue))
            {
                return false;
            }

            if (! Double.TryParse(value, out doubleValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Absolute-path columns store the full chosen path. Other file columns register the file
        /// with the sheet (passing the includeExtensions property when the metadata has it) and
        /// store only the file name, so a path ending in data.csv stores "data.csv". Any failure
        /// shows an error and clears the cell.
        /// </summary>
        internal void ChooseExternalFile(Int32 rowIndex)
        {
            DataSheetColumn column = GetUnderlyingColumn(rowIndex);

            OpenFileDialog d = new OpenFileDialog();
            d.Filter = column.MetaData.ExternalFileFilter;
            d.Title = "Choose File";

            if (d.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    if (column.IsExternalFileAbsolute)
                    {
                        SelectAndFocusCell(rowIndex, d.FileName);
                    }
                    else
                    {
                        if (column.MetaData.Properties != null && column.MetaData.Properties.Contains("includeExtensions"))
                        {
                            string includeExt = column.MetaData.Properties["includeExtensions"].Value;
                            m_DataSheet.AddExternalInputFile(d.FileName, includeExt);
                        }
                        else
                        {
                            m_DataSheet.AddExternalInputFile(d.FileName);
                        }
                        SelectAndFocusCell(rowIndex, System.IO.Path.GetFileName(d.FileName));
                    }
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_UNHANDLED_EXCEPTION, ex);
                    SelectAndFocusCell(rowIndex, DBNull.Value);
                }
            }
        }

        /// <summary>
        /// Only the cell value is cleared, through the same edit path as a user change.
        /// </summary>
        internal void ClearExternalFile(Int32 rowIndex)
        {
            DialogResult result = CoreFormsShared.ApplicationMessageBox("Are you sure you want to remove the specified file?",
                MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                SelectAndFocusCell(rowIndex, DBNull.Value);
            }
        }

        /// <summary>
        /// The source is the file of the same name in the library's data folder for this sheet. An
        /// existing target is deleted first because File.Copy without the overwrite argument throws
        /// when the destination exists.
        /// </summary>
        internal void ExportExternalFile(Int32 rowIndex)
        {
            // Get the selected external file from the selected row of the grid
            String valueCell = (String)MainDataGridView.Rows[rowIndex].Cells[ValueColumn.Index].Value;

            string datasheetFile = Path.Combine(m_DataSheet.Library.GetFolderName(LibraryFolderType.Data, m_DataSheet, false),
                Path.GetFileName(valueCell));

            SaveFileDialog d = new SaveFileDialog();

            d.FileName = valueCell;
            d.Filter = "All files (*.*)|*.*";

            if (d.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            using (new HourGlass())
            {
                try
                {
                    if (File.Exists(d.FileName))
                    {
                        File.Delete(d.FileName);
                    }

                    File.Copy(datasheetFile, d.FileName);

                    CoreFormsShared.StartExplorerSelectFile(d.FileName);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox("The file could not be copied.", ex);
                }
            }
        }

        /// <summary>
        /// Opens a date picker starting from the cell's date, or from now when the cell is blank.
        /// The picker sits 10 pixels left of the current cell. On OK, the pick is written as
        /// year-month-day text through the normal edit path.
        /// </summary>
        internal void ChooseDate(Int32 rowIndex)
        {
            DataGridViewCell originalCell = MainDataGridView.CurrentCell;
            String valueCell = Convert.ToString(MainDataGridView.Rows[originalCell.RowIndex].Cells[ValueColumn.Index].Value);

            ChooseDateForm f = new ChooseDateForm();
            DateTime initial = DateTime.Now;

            // Validate string in cell
            if (! string.IsNullOrWhiteSpace(valueCell))
            {
                // Non-blank text has to match a system date format, or ParseExact throws before
                // the picker opens.
                initial = DateTime.ParseExact(valueCell, CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                    System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            f.Initialize(initial);
            f.StartPosition = FormStartPosition.Manual;
            f.Location = MainDataGridView.PointToScreen(MainDataGridView.GetCellDisplayRectangle(originalCell.ColumnIndex, rowIndex, false).Location);
            f.Location = new System.Drawing.Point(f.Location.X - f.Width - 10, f.Location.Y);

            // Return selected value
            if (f.ShowDialog() == DialogResult.OK)
            {
                string date = f.SelectedValue.ToString("yyyy-MM-dd");
                SelectAndFocusCell(rowIndex, date);
            }
        }

        /// <summary>
        /// Writes a value as if the user had edited the cell, so the grid's validation and commit
        /// steps run, unlike SetCellValue. EditProgrammatically keeps EditOnEnter from opening an
        /// editor when the cell becomes current. Marking the cell dirty and doing a begin/end edit
        /// commits the new value.
        /// </summary>
        private void SelectAndFocusCell(Int32 rowIndex, object value)
        {
            DataGridViewCell originalCell = MainDataGridView.CurrentCell;
            DataGridViewEditMode originalEditMode = MainDataGridView.EditMode;

            MainDataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            MainDataGridView.CurrentCell = MainDataGridView.Rows[rowIndex].Cells[ValueColumn.Index];

            MainDataGridView.Rows[rowIndex].Cells[ValueColumn.Index].Value = value;
            MainDataGridView.NotifyCurrentCellDirty(true);
            MainDataGridView.BeginEdit(false);
            MainDataGridView.EndEdit();

            MainDataGridView.EditMode = originalEditMode;
            // The original current cell and edit mode are restored so focus stays on the button
            // that was used.
            MainDataGridView.CurrentCell = originalCell;

            // Ensure option buttons visible (if in scrollable area)
            MainDataGridView.InvalidateCell(ChooseFileColumn.Index, rowIndex);
            MainDataGridView.InvalidateCell(ClearFileColumn.Index, rowIndex);
            MainDataGridView.InvalidateCell(ExportFileColumn.Index, rowIndex);
        }

        /// <summary>
        /// Walks upward from the current row past hidden rows. For example, from row 3 with row 2
        /// hidden it returns 1. Reaching index 0 ends the walk and returns 0 whether or not row 0
        /// is visible.
        /// </summary>
        private Int32 FindPreviousVisibleRowIndex()
        {
            Int32 index = MainDataGridView.CurrentCell.RowIndex;

            do
            {
                index--;
                if (index <= 0)
                {
                    index = 0;
                    break;
                }
            } while (MainDataGridView.Rows[index].Visible == false);

            return index;
        }

        /// <summary>
        /// Puts a value into a cell from code without running the cell validation handlers, so
        /// loads, defaults and clears neither raise validation errors nor mark an edit pending. The
        /// finally block reattaches both handlers even if the write throws.
        /// </summary>
        private void SetCellValue(DataGridViewCell c, Object o)
        {
            try
            {
                // Detach the validating and validated event handlers
                MainDataGridView.CellValidating -= MainDataGridView_CellValidating;
                MainDataGridView.CellValidated -= MainDataGridView_CellValidated;

                c.Value = o;
                MainDataGridView.EndEdit();
            }
            finally
            {
                // Reattached the validating and validated event handlers
                MainDataGridView.CellValidating += MainDataGridView_CellValidating;
                MainDataGridView.CellValidated += MainDataGridView_CellValidated;
            }
        }

        #endregion
    }
}
