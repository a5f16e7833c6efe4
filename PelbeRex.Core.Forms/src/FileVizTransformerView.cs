/*
 * Presents a project's visualization records as a name-sorted grid with a toolbar and context menu
 * for creating, copying, deleting, renaming, locking, publishing and opening them. The grid is
 * bound to a DataView over the primary data sheet, and each record's primary key links it to rows
 * in a facet data sheet through the facet id column. Every toolbar button and its matching menu
 * item call the same private method, and RefreshControls enables them from the current selection
 * count. Edits go straight into the sheets' DataTables, and each edit adds a ChangeRecord to the
 * affected sheet. Opening a record hosts a FileVizControlHost view tagged by its id, so later
 * calls can find, retitle, activate or close that view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    //This code provides a generalized experience for managing and visualizing tabular data that represents multiple maps as a collection of rows in a table. The user is presented with a data grid and toolstrip for adding, removing, and viewing this tabular data. When a row is opened, FileVizControlHost is invoked to display results based on the metadata in the tabular data.
    internal abstract class FileVizTransformerView : TransformerView
    {
        //Data Sheet Properties
        private string _dataSheetName;                  //Name of primary datasheet
        private string _facetDataSheetName;             //Name of collection datasheet
        /// <summary>
        /// Used both to filter facet rows for deletion and as the link column when facet rows are
        /// created or copied.
        /// </summary>
        private string _facetIdColumnName;              //Name of the collection datasheet's foreign key to the primary key on the prime datasheet

        //File Visualization Properties
        private string _newRecordTitle;
        /// <summary>
        /// Seeds the default name offered by NewRecord, and, lower-cased with leading underscores
        /// trimmed, names the record type in user messages (for example "_Map" becomes "map").
        /// </summary>
        private string _newRecordPrefix;

        /// <summary>
        /// Bound to the grid; RecordNameExists scans it to test for duplicate names.
        /// </summary>
        private System.Data.DataView _fileVizDataView;

        //Designer Fields
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.ToolStrip ToolStripFileViz;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonNew;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonCopy;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonDelete;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonRename;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonOpen;
        internal BasePanel PanelMapsGrid;
        internal BaseDataGridView DataGridViewMain;
        internal System.Windows.Forms.ContextMenuStrip CtxMenuMain;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuNew;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuCopy;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuDelete;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuRename;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator1;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuOpen;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonReadOnly;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuReadOnly;
        internal System.Windows.Forms.ToolStripMenuItem CtxMenuPublish;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator2;
        internal System.Windows.Forms.ToolStripButton ToolStripButtonPublish;
        private System.Windows.Forms.DataGridViewTextBoxColumn IsReadOnlyColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn IsPublishColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameColumn;

        //Constructor
        public FileVizTransformerView()
        {
            // Must run first, because every control wired below is created inside
            // InitializeComponent.
            InitializeComponent();

            ToolStripButtonNew.Click += ToolStripButtonNew_Click;
            ToolStripButtonCopy.Click += ToolStripButtonCopy_Click;
            ToolStripButtonDelete.Click += ToolStripButtonDelete_Click;
            ToolStripButtonRename.Click += ToolStripButtonRename_Click;
            ToolStripButtonReadOnly.Click += ToolStripButtonReadOnly_Click;
            ToolStripButtonPublish.Click += ToolStripButtonPublish_Click;
            ToolStripButtonOpen.Click += ToolStripButtonOpen_Click;

            CtxMenuNew.Click += CtxMenuNew_Click;
            CtxMenuCopy.Click += CtxMenuCopy_Click;
            CtxMenuDelete.Click += CtxMenuDelete_Click;
            CtxMenuRename.Click += CtxMenuRename_Click;
            CtxMenuReadOnly.Click += CtxMenuReadOnly_Click;
            CtxMenuPublish.Click += CtxMenuPublish_Click;
            CtxMenuOpen.Click += CtxMenuOpen_Click;

            DataGridViewMain.CellDoubleClick += DataGridViewMain_CellDoubleClick;
            DataGridViewMain.SelectionChanged += DataGridViewMain_SelectionChanged;
            DataGridViewMain.DataBindingComplete += DataGridViewMain_DataBindingComplete;
            DataGridViewMain.KeyDown += DataGridViewMain_KeyDown;
            DataGridViewMain.CellEnter += DataGridViewMain_CellEnter;
            DataGridViewMain.CellPainting += DataGridViewMain_CellPainting;

            CtxMenuMain.Opening += CtxMenuMain_Opening;
            
            // These settings run after InitializeComponent, so they replace the designer's values:
            // image scaling drops from 20 to 16 pixels, and the grid allows multi-select even
            // though the designer turns it off.
            CtxMenuMain.Renderer = new PelbeRexMenuStripRenderer();
            CtxMenuMain.ImageScalingSize = new Size(16, 16);

            ToolStripFileViz.ImageScalingSize = new Size(16, 16);
            ToolStripFileViz.Renderer = new PelbeRexToolStripRender();
            ToolStripFileViz.BackColor = Color.White;

            DataGridViewMain.MultiSelect = true;
            DataGridViewMain.BackgroundColor = Color.White;

            // The left padding indents names away from the icon columns that sit to their left.
            this.NameColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);

            this.ToolStripButtonNew.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonCopy.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonDelete.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonRename.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonOpen.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonReadOnly.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonPublish.Padding = new Padding(0, 0, 6, 0);
        }

        //Properties
        public string DataSheetName
        {
            // GetDataSheet looks this name up on every call, so it must be set before
            // InitializeView runs.
            get
            {
                return this._dataSheetName;
            }

            set
            {
                _dataSheetName = value;
            }
        }

        public string FacetDataSheetName
        {
            get
            {
                return this._facetDataSheetName;
            }

            set
            {
                _facetDataSheetName = value;
            }
        }

        public string FacetIdColumnName
        {
            get
            {
                return _facetIdColumnName;
            }

            set
            {
                _facetIdColumnName = value;
            }
        }

        public string NewRecordTitle
        {
            get
            {
                return this._newRecordTitle;
            }

            set
            {
                this._newRecordTitle = value;
            }
        }

        public string NewRecordPrefix
        {
            get
            {
                return this._newRecordPrefix;
            }

            set
            {
                this._newRecordPrefix = value;
            }
        }

        public DataView FileVizDataView
        {
            get
            {
                return _fileVizDataView;
            }

            set
            {
                _fileVizDataView = value;
            }
        }

        //Initialization Functions
        protected internal override void InitializeView()
        {
            base.InitializeView();

            // CurrentRows leaves out deleted rows, so a deleted record drops out of the grid and
            // out of RecordNameExists at once; sorting on Name keeps the grid in name order as
            // rows are added or renamed.
            DataSheet primaryDataSheet = GetDataSheet();
            FileVizDataView = new DataView(primaryDataSheet.GetData(), null, "Name", DataViewRowState.CurrentRows);

            // Binding raises DataBindingComplete, and that handler updates button states and icon
            // column visibility.
            DataGridViewMain.DataSource = FileVizDataView;

            RefreshControls();
        }

        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal are the designer components released, and that includes
            // the context menu created with this container.
            if (disposing)
            {
                if (!this.IsDisposed)
                {
                    components?.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        //Event Handlers
        private void ToolStripButtonNew_Click(object sender, EventArgs e)
        {
            NewRecord();
        }

        private void ToolStripButtonCopy_Click(object sender, EventArgs e)
        {
            CopyRecord();
        }

        private void ToolStripButtonDelete_Click(object sender, EventArgs e)
        {
            DeleteRecords();
        }

        private void ToolStripButtonRename_Click(object sender, EventArgs e)
        {
            RenameRecord();
        }

        private void ToolStripButtonReadOnly_Click(object sender, EventArgs e)
        {
            UpdateReadOnlyState();
        }

        private void ToolStripButtonPublish_Click(object sender, EventArgs e)
        {
            UpdatePublishState();
        }

        private void ToolStripButtonOpen_Click(object sender, EventArgs e)
        {
            OpenFileViz();
        }

        private void CtxMenuNew_Click(object sender, EventArgs e)
        {
            NewRecord();
        }

        private void CtxMenuCopy_Click(object sender, EventArgs e)
        {
            CopyRecord();
        }

        private void CtxMenuDelete_Click(object sender, EventArgs e)
        {
            DeleteRecords();
        }

        private void CtxMenuRename_Click(object sender, EventArgs e)
        {
            RenameRecord();
        }

        private void CtxMenuReadOnly_Click(object sender, EventArgs e)
        {
            UpdateReadOnlyState();
        }

        private void CtxMenuPublish_Click(object sender, EventArgs e)
        {
            UpdatePublishState();
        }

        private void CtxMenuOpen_Click(object sender, EventArgs e)
        {
            OpenFileViz();
        }

        private void CtxMenuMain_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each item is checked when at least one selected row has the flag set, not only when
            // all of them do.
            bool IsReadOnlyState = IsReadOnly();
            CtxMenuReadOnly.Checked = IsReadOnlyState;

            bool IsPublishState = IsPublish();
            CtxMenuPublish.Checked = IsPublishState;
        }

        private void DataGridViewMain_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            OpenFileViz();
        }

        private void DataGridViewMain_SelectionChanged(object sender, EventArgs e)
        {
            // Keeps the toolbar and menu enabled states in step with the number of selected rows.
            RefreshControls();
        }

        private void DataGridViewMain_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            RefreshControls();
            // Icon columns are shown only when some row has a flag, so they are checked again
            // whenever the grid is rebound.
            UpdateReadOnlyVisible();
        }

        private void DataGridViewMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Each key shortcut first checks the matching toolbar button's Enabled state, so it
            // obeys the same selection rules RefreshControls sets, for example Open needs exactly
            // one selected row.
            if (e.KeyCode == Keys.Return)
            {
                if (ToolStripButtonOpen.Enabled)
                {
                    OpenFileViz();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (ToolStripButtonDelete.Enabled)
                {
                    DeleteRecords();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.F2)
            {
                if (ToolStripButtonRename.Enabled)
                {
                    RenameRecord();
                    e.Handled = true;
                }
            }
        }

        private void DataGridViewMain_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Prevent some unwanted behavior in .NET 4.5.1+.
            if (!this.Focused)
            {
                return;
            }

            // When focus lands on an icon column, the actual move to the name cell is queued on
            // the main form's message loop and runs after this event has returned.
            if (e.ColumnIndex != this.NameColumn.Index)
            {
                // Move after the event has completed or beginedit will log an error
                this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(SelectFirstOrLastCellInRowAfterEnter));
            }
        }

        /// <summary>
        /// Runs after focus has entered a non-name cell. With Shift alone held, it moves to the
        /// name cell of the previous row; on row 0 it sends focus to the toolbar instead. Without
        /// Shift, it starts editing the name cell of the current row.
        /// </summary>
        private void SelectFirstOrLastCellInRowAfterEnter()
        {
            // The queued call can run after the grid has lost its current cell, in which case
            // nothing is moved.
            if (DataGridViewMain.CurrentCell == null)
            {
                return;
            }

            int currentRow = DataGridViewMain.CurrentCell.RowIndex;
            bool isShift = false;

            // This is an exact comparison, so Shift combined with Ctrl or Alt takes the no-Shift
            // path.
            if (Control.ModifierKeys == Keys.Shift)
            {
                if (currentRow == 0)
                {
                    isShift = true;
                }
                else
                {
                    currentRow = currentRow - 1;
                }
            }

            DataGridViewMain.CurrentCell = DataGridViewMain.Rows[currentRow].Cells[this.NameColumn.Index];

            if (isShift)
            {
                this.ActiveControl = ToolStripFileViz;
            }
            else
            {
                DataGridViewMain.BeginEdit(true);
            }
        }

        private void DataGridViewMain_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            bool IsIconLocked = e.ColumnIndex == IsReadOnlyColumn.Index;
            bool IsIconPublish = e.ColumnIndex == IsPublishColumn.Index;
            bool IsName = e.ColumnIndex == NameColumn.Index;
            bool IsRow = e.RowIndex >= 0;

            // Only body cells of the two icon columns and the name column are custom painted;
            // headers (row index -1) and other columns keep default painting.
            if (!(IsIconLocked | IsIconPublish | IsName) || !IsRow)
            {
                return;
            }

            int iconWidth = 16;
            int iconHeight = 16;
            // This centres a 16x16 icon: a 22-pixel-wide column gives (22 - 16) / 2 = 3, and a
            // 20-pixel row gives a y offset of 2.
            int xCoord = (e.CellBounds.Width - iconWidth) / 2;
            int yCoord = (e.CellBounds.Height - iconHeight) / 2;

            DataGridViewRow row = DataGridViewMain.Rows[e.RowIndex];

            // The top border is suppressed so the lines drawn below, right and bottom only, form
            // the grid between rows without doubling.
            e.AdvancedBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;

            if (IsIconLocked | IsIconPublish)
            {
                //Paint Background
                e.PaintBackground(e.CellBounds, row.Selected);

                //Boundary

                using (Pen p = new Pen(DataGridViewMain.GridColor))
                {
                    e.Graphics.DrawLine(p, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
                    e.Graphics.DrawLine(p, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);
                }

                //Icon
                if (e.ColumnIndex == IsReadOnlyColumn.Index)
                {
                    // The cell draws no bound value; the lock icon is drawn from the row's
                    // IsReadOnly flag, one pixel right of centre.
                    if (CoreShared.GetDataBool((DataGridViewMain.Rows[e.RowIndex].DataBoundItem as DataRowView).Row, "IsReadOnly"))
                    {
                        e.Graphics.DrawImage(Properties.Resources.Lock16x16, e.CellBounds.Left + xCoord + 1, e.CellBounds.Top + yCoord);
                    }
                }
                else if (e.ColumnIndex == IsPublishColumn.Index)
                {
                    if (CoreShared.GetDataBool((DataGridViewMain.Rows[e.RowIndex].DataBoundItem as DataRowView).Row, "IsPublish"))
                    {
                        e.Graphics.DrawImage(Properties.Resources.Publish16x16, e.CellBounds.Left + xCoord, e.CellBounds.Top + yCoord);
                    }
                }

                // Marking the cell handled stops the grid from painting its default content over
                // the custom drawing.
                e.Handled = true;
            }
            else if (IsName)
            {
                // XOR flips the Focus flag, so when the grid asks for focus painting the name cell
                // is drawn without its focus rectangle.
                e.Paint(e.ClipBounds, e.PaintParts ^ DataGridViewPaintParts.Focus);
                e.Handled = true;
            }
        }

        //Internal Methods
        internal bool RecordNameExists(string name)
        {
            // The comparison is ordinal and case-sensitive, so "map" and "Map" count as different
            // names.
            foreach (DataRowView rowView in FileVizDataView)
            {
                if (string.Compare(Convert.ToString(rowView.Row["Name"], CultureInfo.InvariantCulture), name, System.StringComparison.Ordinal) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns name unchanged when it is free; otherwise counting starts at 2. With "Map" and
        /// "Map2" taken, a new record gets "Map3", and a copy of "Map" gets "Map (2)".
        /// </summary>
        internal string GetNextRecordName(string name, bool isCopy)
        {
            int num = 1;
            string text = name;

            while (RecordNameExists(text))
            {
                num += 1;

                if (isCopy)
                {
                    text = string.Format("{0} ({1})", name, num);
                }
                else
                {
                    text = string.Format("{0}{1}", name, num);
                }
            }

            return text;
        }

        //Private Methods

        //Create a new record
        private void NewRecord()
        {
            string newRecordName = null;

            // The dialog below is seeded with this default name, built from the prefix and the
            // primary sheet.
            var defaultName = CoreShared.GetInitialFileVizName(this.Project, this.NewRecordPrefix, this.DataSheetName);

            ItemNameForm form = new ItemNameForm();
            // No validator is passed here, so a duplicate name is accepted by the dialog and made
            // unique later by GetNextRecordName.
            form.Initialize(this.NewRecordTitle, defaultName, 256, null);

            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            newRecordName = form.ItemName;

            using (new HourGlass())
            {
                newRecordName = GetNextRecordName(newRecordName, false);

                // The new id comes from the library's sequence and serves as both the primary key
                // and the facet link value.
                int visualizationId = this.Library.GetNextVisualizationSequenceId();

                CoreShared.CreateFileVizRecord(this.Project, newRecordName, visualizationId, this.DataSheetName);
                // Facet rows are created for the new id immediately, so the record has its facet
                // data before it is opened.
                CoreShared.CreateNewFileVizFacetRecords(visualizationId, this.Project, this.FacetDataSheetName, this.FacetIdColumnName);

                // Selecting only the new row first matters, because OpenFileViz opens every
                // selected row.
                RefreshSelection(visualizationId);
                OpenFileViz();
            }
        }

        //Copy the selected record
        private int CopyRecords()
        {
            DataSheet dataSheet = GetDataSheet();
            DataTable dt = dataSheet.GetData();
            // Callers must ensure a selection exists; RefreshControls enables Copy only when
            // exactly one row is selected.
            DataRow originalFileVizRow = (DataGridViewMain.SelectedRows[0].DataBoundItem as DataRowView).Row;

            var originalVisualizationId = Convert.ToInt32(originalFileVizRow[dataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
            var originalFileVizName = Convert.ToString(originalFileVizRow["Name"], CultureInfo.InvariantCulture);
            var newFileVizName = GetNextRecordName(originalFileVizName, true);

            var visualizationId = this.Library.GetNextVisualizationSequenceId();

            // Save any dirty controls before reading the table into memory
            FileVizCriteria choices = FileVizCriteriaCollection.GetChoices(originalVisualizationId, this.Project);

            // Unsaved criteria edits held in memory for the original are written back into its row
            // first, so the copy picks up the current criteria.
            if (choices.HasChanges)
            {
                originalFileVizRow["Criteria"] = choices.Serialize();
            }

            DataRow newFileVizRow = dt.NewRow();
            newFileVizRow[dataSheet.PrimaryKeyColumn.Name] = visualizationId;
            newFileVizRow["Name"] = newFileVizName;
            newFileVizRow["Timesteps"] = originalFileVizRow["Timesteps"];
            newFileVizRow["Iteration"] = originalFileVizRow["Iteration"];
            newFileVizRow["ShowScenarioName"] = originalFileVizRow["ShowScenarioName"];
            newFileVizRow["ShowScenarioId"] = originalFileVizRow["ShowScenarioId"];
            newFileVizRow["ShowIndicatorLabel"] = originalFileVizRow["ShowIndicatorLabel"];
            newFileVizRow["ShowTimestepLabel"] = originalFileVizRow["ShowTimestepLabel"];
            newFileVizRow["ShowTimestepPrefix"] = originalFileVizRow["ShowTimestepPrefix"];
            newFileVizRow["ScenarioNameFont"] = originalFileVizRow["ScenarioNameFont"];
            newFileVizRow["IndicatorLabelFont"] = originalFileVizRow["IndicatorLabelFont"];
            newFileVizRow["TimestepFont"] = originalFileVizRow["TimestepFont"];
            newFileVizRow["PanelSize"] = originalFileVizRow["PanelSize"];
            newFileVizRow["ViewExtent"] = originalFileVizRow["ViewExtent"];
            newFileVizRow["Criteria"] = originalFileVizRow["Criteria"];
            newFileVizRow["NestLabels"] = originalFileVizRow["NestLabels"];
            // A copy always starts unpublished and editable, whatever flags the original has.
            newFileVizRow["IsPublish"] = Booleans.BoolToInt(false);
            newFileVizRow["IsReadOnly"] = Booleans.BoolToInt(false);

            dt.Rows.Add(newFileVizRow);

            dataSheet.Changes.Add(new ChangeRecord(this, "Copy"));

            return visualizationId;
        }

        //Copy the selected record and its facet records
        private void CopyRecord()
        {
            using (new HourGlass())
            {
                var newRecord = CopyRecords();
                DataSheet primaryDataSheet = GetDataSheet();

                // The source id is read from the row that is still selected; RefreshSelection
                // moves the selection to the copy only afterwards.
                int originalRecordId = Convert.ToInt32((DataGridViewMain.SelectedRows[0].DataBoundItem as DataRowView).Row[primaryDataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);

                CoreShared.CopyFileVizFacetRecords(originalRecordId, newRecord, this.Project, this.FacetDataSheetName, this.FacetIdColumnName);

                RefreshSelection(newRecord);
            }
        }

        //Delete records in the grid view
        private void DeleteRecords()
        {
            // Nothing is deleted unless the user answers Yes.
            DialogResult result = CoreFormsShared.ApplicationMessageBox("Are you sure you want to delete the selected items?", MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                DataSheet dataSheet = GetDataSheet();

                foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
                {
                    DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                    int visualizationId = Convert.ToInt32(dataRow[dataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                    // This is captured before the row is deleted, since deleting it shifts the
                    // grid's row indexes.
                    bool isLastRow = row.Index == DataGridViewMain.Rows.Count - 1;

                    string fileVizTagName = CoreFormsShared.CreateFileVizTag(visualizationId, this.Library);
                    // Any open view for the record is closed first, so no view is left open on a
                    // deleted record.
                    if (this.Session.Application.GetView(fileVizTagName) != null)
                    {
                        this.Session.Application.CloseView(fileVizTagName);
                    }

                    CoreShared.DeleteTableRow(dataRow.Table, dataRow);
                    // The record's facet rows are removed as well; DeleteChildRecords adds its own
                    // change record to the facet sheet.
                    DeleteChildRecords(visualizationId);

                    // When the deleted row was last in the grid, the new last row is selected, so
                    // the selection does not become empty.
                    if (DataGridViewMain.Rows.Count > 0 & isLastRow)
                    {
                        int newRow = DataGridViewMain.Rows.Count - 1;
                        DataGridViewMain.Rows[newRow].Selected = true;
                    }
                }

                // One change record is added for the whole batch on the primary sheet.
                dataSheet.Changes.Add(new ChangeRecord(this, "Delete"));
            }
        }

        //Delete Child Records
        private void DeleteChildRecords(int id)
        {
            DataSheet facetDataSheet = GetFacetDataSheet();
            DataTable dt = facetDataSheet.GetData();

            // This builds a filter such as "X=7" for facet column X and id 7, and selects every
            // facet row that belongs to the record.
            DataRow[] rows = dt.Select(string.Format("{0}={1}", this.FacetIdColumnName, id));

            foreach (DataRow dataRow in rows)
            {
                CoreShared.DeleteTableRow(dt, dataRow);
            }

            facetDataSheet.Changes.Add(new ChangeRecord(this, "Delete"));
        }

        //Rename a record
        private void RenameRecord()
        {
            DataSheet dataSheet = GetDataSheet();

            DataRow dataRow = (DataGridViewMain.SelectedRows[0].DataBoundItem as DataRowView).Row;
            bool isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");

            int visualizationId = Convert.ToInt32(dataRow[dataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
            string originalFileVizName = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);

            // Read-only records cannot be renamed, so the rename path never has to keep the "
            // [Read Only]" tab suffix.
            if (isReadOnly == true)
            {
                CoreFormsShared.InformationMessageBox(string.Format("The selected {0} is read-only", this.NewRecordPrefix.ToLower().TrimStart('_')));
                return;
            }

            ItemNameForm form = new ItemNameForm();
            // Passing RecordNameExists lets the dialog check the typed name against existing
            // names.
            form.Initialize(this.NewRecordTitle, originalFileVizName, 256, RecordNameExists);
            form.ShowDialog(this);

            if (form.DialogResult != DialogResult.OK)
            {
                return;
            }

            // If the name is unchanged, nothing is recorded and the selection stays as it is.
            if (!form.HasChanges)
            {
                return;
            }

            dataRow["Name"] = form.ItemName;

            string newFileVizName = form.ItemName;

            string fileVizTagName = CoreFormsShared.CreateFileVizTag(visualizationId, this.Library);

            // An open view's tab title is changed to the new name; the view is found by the tag
            // built from the record id.
            this.Session.Application.SetViewTitle(fileVizTagName, newFileVizName);

            dataSheet.Changes.Add(new ChangeRecord(this, "Rename"));

            RefreshSelection(visualizationId);
        }

        //Update Read Only State
        private void UpdateReadOnlyState()
        {
            int readOnlyCount = 0;

            // Detect Read Only State by Checking for Selected Records
            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                var isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");

                // A row added since the last save blocks the whole operation, and because this
                // check runs before any row is changed, no row is left half-updated.
                if (dataRow.RowState == DataRowState.Added)
                {
                    CoreFormsShared.ErrorMessageBox("A new {0} cannot be set to read only. Please save your library before applying this change.", this.NewRecordPrefix.ToLower().TrimStart('_'));
                    return;
                }

                if (isReadOnly)
                {
                    readOnlyCount = readOnlyCount + 1;
                }
            }

            // No Records are Read Only Records
            bool valid1 = readOnlyCount == 0;

            // All Records are Read Only Records
            bool valid2 = readOnlyCount == DataGridViewMain.SelectedRows.Count;

            DataSheet fileVizDataSheet = GetDataSheet();

            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                var isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");
                var fileVizName = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);

                var fileVizTagName = CoreFormsShared.CreateFileVizTag(Convert.ToInt32(dataRow[fileVizDataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture), this.Library);
                bool setReadOnly = !isReadOnly;
                string tabTitle = fileVizName;

                // For example, with three rows selected, one of them locked, readOnlyCount is 1,
                // so neither valid1 nor valid2 holds and all three are locked.
                if (DataGridViewMain.SelectedRows.Count > 1)
                {
                    if (valid1)
                    {
                        setReadOnly = true;
                    }
                    else if (valid2)
                    {
                        setReadOnly = false;
                    }
                    else
                    {
                        setReadOnly = true;
                    }
                }

                if (setReadOnly)
                {
                    tabTitle = tabTitle + " [Read Only]";
                }

                //Dataset
                dataRow["IsReadOnly"] = Booleans.BoolToInt(setReadOnly);

                //UI
                this.Session.Application.SetViewTitle(fileVizTagName, tabTitle);
            }

            // Changing a flag can make an icon column appear or disappear; Invalidate then
            // repaints the lock icons.
            UpdateReadOnlyVisible();
            fileVizDataSheet.Changes.Add(new ChangeRecord(this, "Change Read Only"));
            DataGridViewMain.Invalidate();
        }

        //Update Publish State
        private void UpdatePublishState()
        {
            int publish_count = 0;

            // Detect Publish State by Checking for Selected Records
            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                var isPublish = CoreShared.GetDataBool(dataRow, "IsPublish");

                if (isPublish)
                {
                    publish_count = publish_count + 1;
                }
            }
            
            // No Records are Publish Records
            bool valid1 = publish_count == 0;

            // All Records are Publish Records
            bool valid2 = publish_count == this.DataGridViewMain.SelectedRows.Count;
            
            // Change Publish State
            DataSheet fileVizDataSheet = GetDataSheet();

            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                var isPublish = CoreShared.GetDataBool(dataRow, "IsPublish");
                var fileVizName = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);

                var fileVizTagName = CoreFormsShared.CreateFileVizTag(Convert.ToInt32(dataRow[fileVizDataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture), this.Library);
                bool setPublish = !isPublish;
                string tabTitle = fileVizName;

                if (this.DataGridViewMain.SelectedRows.Count > 1)
                {
                    if (valid1)
                    {
                        setPublish = true;
                    }
                    else if (valid2)
                    {
                        setPublish = false;
                    }
                    else
                    {
                        setPublish = true;
                    }
                }

                if (setPublish)
                {
                    tabTitle = tabTitle + " [Publish]";
                }

                //Dataset
                dataRow["IsPublish"] = Booleans.BoolToInt(setPublish);

                //UI
                this.Session.Application.SetViewTitle(fileVizTagName, tabTitle);
            }

            // This also updates the publish icon column, because UpdateReadOnlyVisible handles
            // both flag columns.
            UpdateReadOnlyVisible();
            fileVizDataSheet.Changes.Add(new ChangeRecord(this, "Change Publish"));
            DataGridViewMain.Invalidate();
        }

        //Refresh
        private void RefreshControls()
        {
            // New is always available; Copy, Rename and Open need exactly one selected row;
            // Delete, Read Only and Publish need at least one.
            ToolStripButtonNew.Enabled = true;
            ToolStripButtonCopy.Enabled = DataGridViewMain.SelectedRows.Count == 1;
            ToolStripButtonDelete.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            ToolStripButtonRename.Enabled = DataGridViewMain.SelectedRows.Count == 1;
            ToolStripButtonReadOnly.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            ToolStripButtonPublish.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            ToolStripButtonOpen.Enabled = DataGridViewMain.SelectedRows.Count == 1;

            CtxMenuNew.Enabled = true;
            CtxMenuCopy.Enabled = DataGridViewMain.SelectedRows.Count == 1;
            CtxMenuDelete.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            CtxMenuRename.Enabled = DataGridViewMain.SelectedRows.Count == 1;
            CtxMenuReadOnly.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            CtxMenuPublish.Enabled = DataGridViewMain.SelectedRows.Count > 0;
            CtxMenuOpen.Enabled = DataGridViewMain.SelectedRows.Count == 1;
        }

        //Update Visible Columns (Locks and Publish)
        private void UpdateReadOnlyVisible()
        {
            // Both columns start hidden and are shown once any row in the grid has the matching
            // flag, so an empty grid shows neither.
            IsReadOnlyColumn.Visible = false;
            IsPublishColumn.Visible = false;

            foreach (DataGridViewRow row in DataGridViewMain.Rows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;

                if (CoreShared.GetDataBool(dataRow, "IsReadOnly"))
                {
                    IsReadOnlyColumn.Visible = true;
                }

                if (CoreShared.GetDataBool(dataRow, "IsPublish"))
                {
                    IsPublishColumn.Visible = true;
                }
            }
        }

        //Launch FileViz
        private void OpenFileViz()
        {
            // Each selected row is handled in turn: an existing view found by its tag is brought
            // forward, and otherwise a new view is built.
            using (new HourGlass())
            {
                DataSheet primaryDataSheet = GetDataSheet();

                foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
                {
                    DataRow dataRow = (row.DataBoundItem as DataRowView).Row;
                    int visualizationId = Convert.ToInt32(dataRow[primaryDataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                    string fileVizTagName = CoreFormsShared.CreateFileVizTag(visualizationId, this.Library);

                    if (this.Session.Application.GetView(fileVizTagName) != null)
                    {
                        this.Session.Application.ActivateView(fileVizTagName);
                    }
                    else
                    {
                        //Load the stored criteria unless there are unsaved changes
                        FileVizCriteria doctoredCriteria = FileVizCriteriaCollection.GetChoices(visualizationId, this.Project);

                        if (!doctoredCriteria.HasChanges)
                        {
                            doctoredCriteria.Deserialize(dataRow["Criteria"]);
                        }

                        FileVizControlHost host = (FileVizControlHost)this.Session.CreatePelbeRexView(typeof(FileVizControlHost), this.Project);
                        string fileVizName = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);

                        if (CoreShared.GetDataBool(dataRow, "IsReadOnly"))
                        {
                            fileVizName = fileVizName + " [Read Only]";
                        }

                        Rectangle bounds = this.Session.Application.GetWorkspaceBounds();
                        // A new view is sized at two thirds of the workspace width and three
                        // quarters of its height, so a 1200x900 workspace gives 800x675.
                        int width = bounds.Width * 2 / 3;
                        int height = bounds.Height * 3 / 4;

                        try
                        {
                            host.CriteriaControlMain.TreeViewCriteria.Enabled = true;
                            host.Initialize(visualizationId, this.DataSheetName, this.FacetDataSheetName, this.FacetIdColumnName);
                            this.Session.Application.HostView(host, fileVizName, width, height, fileVizTagName);

                            //Allow the View to Load
                            System.Windows.Forms.Application.DoEvents();
                        }
                        finally
                        {
                            host.CriteriaControlMain.TreeViewCriteria.Enabled = true;
                        }

                        // This runs after the view is hosted and its criteria are initialized.
                        host.CreateVisualizations();
                    }
                }
            }
        }

        //Data Sheet Methods
        private DataSheet GetDataSheet()
        {
            return this.Project.GetDataSheet(this.DataSheetName);
        }

        private DataSheet GetFacetDataSheet()
        {
            return this.Project.GetDataSheet(this.FacetDataSheetName);
        }

        /// <summary>
        /// Clears the selection, then selects the row whose primary key matches, scrolls it to the
        /// top and focuses the grid. If no row matches, the selection is left empty.
        /// </summary>
        private void RefreshSelection(int visualizationId)
        {
            var dataSheet = GetDataSheet();

            DataGridViewMain.ClearSelection();

            foreach (DataGridViewRow row in DataGridViewMain.Rows)
            {
                if (Convert.ToInt32((row.DataBoundItem as DataRowView).Row[dataSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture) == visualizationId)
                {
                    row.Selected = true;
                    DataGridViewMain.FirstDisplayedScrollingRowIndex = row.Index;

                    this.ActiveControl = DataGridViewMain;

                    break;
                }
            }
        }

        //Read-Only Dataset State Evaluation
        private bool IsReadOnly()
        {
            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;

                if (CoreShared.GetDataBool(dataRow, "IsReadOnly"))
                {
                    return true;
                }
            }

            return false;
        }

        //Publish Dataset State Evaluation
        private bool IsPublish()
        {
            foreach (DataGridViewRow row in DataGridViewMain.SelectedRows)
            {
                DataRow dataRow = (row.DataBoundItem as DataRowView).Row;

                if (CoreShared.GetDataBool(dataRow, "IsPublish"))
                {
                    return true;
                }
            }

            return false;
        }

        //Designer Layout
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            this.ToolStripFileViz = new ToolStrip();
            this.ToolStripButtonNew = new ToolStripButton();
            this.ToolStripButtonCopy = new ToolStripButton();
            this.ToolStripButtonDelete = new ToolStripButton();
            this.ToolStripButtonRename = new ToolStripButton();
            this.ToolStripButtonOpen = new ToolStripButton();
            this.ToolStripButtonReadOnly = new ToolStripButton();
            this.ToolStripButtonPublish = new ToolStripButton();
            this.PanelMapsGrid = new BasePanel();
            this.DataGridViewMain = new BaseDataGridView();
            this.IsReadOnlyColumn = new DataGridViewTextBoxColumn();
            this.IsPublishColumn = new DataGridViewTextBoxColumn();
            this.NameColumn = new DataGridViewTextBoxColumn();
            this.CtxMenuMain = new ContextMenuStrip(this.components);
            this.CtxMenuOpen = new ToolStripMenuItem();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.CtxMenuNew = new ToolStripMenuItem();
            this.CtxMenuCopy = new ToolStripMenuItem();
            this.CtxMenuDelete = new ToolStripMenuItem();
            this.CtxMenuRename = new ToolStripMenuItem();
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.CtxMenuReadOnly = new ToolStripMenuItem();
            this.CtxMenuPublish = new ToolStripMenuItem();
            this.ToolStripFileViz.SuspendLayout();
            this.PanelMapsGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.DataGridViewMain).BeginInit();
            this.CtxMenuMain.SuspendLayout();
            this.SuspendLayout();
            //
            //ToolStripFileViz
            //
            this.ToolStripFileViz.BackColor = Color.White;
            this.ToolStripFileViz.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolStripFileViz.ImageScalingSize = new Size(20, 20);
            this.ToolStripFileViz.Items.AddRange(new ToolStripItem[] { this.ToolStripButtonNew, this.ToolStripButtonCopy, this.ToolStripButtonDelete, this.ToolStripButtonRename, this.ToolStripButtonOpen, this.ToolStripButtonReadOnly, this.ToolStripButtonPublish });
            this.ToolStripFileViz.Location = new Point(0, 0);
            this.ToolStripFileViz.Name = "ToolStripFileViz";
            this.ToolStripFileViz.RenderMode = ToolStripRenderMode.System;
            this.ToolStripFileViz.Size = new Size(482, 27);
            this.ToolStripFileViz.TabIndex = 2;
            this.ToolStripFileViz.TabStop = true;
            this.ToolStripFileViz.Text = "ToolStripViz";
            //
            //ToolStripButtonNew
            //
            this.ToolStripButtonNew.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonNew.Image = Properties.Resources.New16x16;
            this.ToolStripButtonNew.ImageTransparentColor = Color.White;
            this.ToolStripButtonNew.Name = "ToolStripButtonNew";
            this.ToolStripButtonNew.Size = new Size(24, 24);
            this.ToolStripButtonNew.Text = "New";
            this.ToolStripButtonNew.ToolTipText = "New";
            //
            //ToolStripButtonCopy
            //
            this.ToolStripButtonCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonCopy.Image = Properties.Resources.Copy16x16;
            this.ToolStripButtonCopy.ImageTransparentColor = Color.White;
            this.ToolStripButtonCopy.Name = "ToolStripButtonCopy";
            this.ToolStripButtonCopy.Size = new Size(24, 24);
            this.ToolStripButtonCopy.Text = "Copy";
            //
            //ToolStripButtonDelete
            //
            this.ToolStripButtonDelete.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonDelete.Image = Properties.Resources.Delete16x16Viewer;
            this.ToolStripButtonDelete.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonDelete.Name = "ToolStripButtonDelete";
            this.ToolStripButtonDelete.Size = new Size(24, 24);
            this.ToolStripButtonDelete.Text = "Delete";
            //
            //ToolStripButtonRename
            //
            this.ToolStripButtonRename.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonRename.Image = Properties.Resources.Edit16x16;
            this.ToolStripButtonRename.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonRename.Name = "ToolStripButtonRename";
            this.ToolStripButtonRename.Size = new Size(24, 24);
            this.ToolStripButtonRename.Text = "Rename";
            //
            //ToolStripButtonOpen
            //
            this.ToolStripButtonOpen.Alignment = ToolStripItemAlignment.Right;
            this.ToolStripButtonOpen.Image = Properties.Resources.Open16x16;
            this.ToolStripButtonOpen.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonOpen.Name = "ToolStripButtonOpen";
            this.ToolStripButtonOpen.Size = new Size(60, 24);
            this.ToolStripButtonOpen.Text = "Open";
            //
            //ToolStripButtonReadOnly
            //
            this.ToolStripButtonReadOnly.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonReadOnly.Image = Properties.Resources.Lock16x16;
            this.ToolStripButtonReadOnly.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonReadOnly.Name = "ToolStripButtonReadOnly";
            this.ToolStripButtonReadOnly.Size = new Size(24, 24);
            this.ToolStripButtonReadOnly.Text = "Read Only";
            //
            //ToolStripButtonPublish
            //
            this.ToolStripButtonPublish.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonPublish.Image = Properties.Resources.Publish16x16;
            this.ToolStripButtonPublish.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonPublish.Name = "ToolStripButtonPublish";
            this.ToolStripButtonPublish.Size = new Size(24, 24);
            this.ToolStripButtonPublish.Text = "Publish";
            //
            //PanelMapsGrid
            //
            this.PanelMapsGrid.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelMapsGrid.Controls.Add(this.DataGridViewMain);
            this.PanelMapsGrid.Dock = DockStyle.Fill;
            this.PanelMapsGrid.Location = new Point(0, 27);
            this.PanelMapsGrid.Name = "PanelMapsGrid";
            this.PanelMapsGrid.PaintBottomBorder = false;
            this.PanelMapsGrid.PaintLeftBorder = false;
            this.PanelMapsGrid.PaintRightBorder = false;
            this.PanelMapsGrid.PaintTopBorder = false;
            this.PanelMapsGrid.Size = new Size(482, 267);
            this.PanelMapsGrid.TabIndex = 4;
            //
            //DataGridViewMain
            //
            this.DataGridViewMain.AllowUserToAddRows = false;
            this.DataGridViewMain.AllowUserToDeleteRows = false;
            this.DataGridViewMain.AllowUserToResizeRows = false;
            this.DataGridViewMain.ApplyFocusColors = true;
            this.DataGridViewMain.BackgroundColor = Color.FromArgb(230, 231, 232);
            this.DataGridViewMain.BorderStyle = BorderStyle.None;
            this.DataGridViewMain.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.DataGridViewMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridViewMain.ColumnHeadersHeight = 22;
            this.DataGridViewMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.DataGridViewMain.Columns.AddRange(new DataGridViewColumn[] { this.IsReadOnlyColumn, this.IsPublishColumn, this.NameColumn });
            this.DataGridViewMain.ContextMenuStrip = this.CtxMenuMain;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            dataGridViewCellStyle2.ForeColor = Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(232, 232, 232);
            dataGridViewCellStyle2.SelectionForeColor = Color.Black;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            this.DataGridViewMain.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataGridViewMain.Dock = DockStyle.Fill;
            this.DataGridViewMain.EditMode = DataGridViewEditMode.EditOnKeystroke;
            this.DataGridViewMain.GridColor = Color.FromArgb(208, 215, 229);
            this.DataGridViewMain.IsReadOnly = false;
            this.DataGridViewMain.Location = new Point(0, 0);
            this.DataGridViewMain.MultiSelect = false;
            this.DataGridViewMain.Name = "DataGridViewMain";
            this.DataGridViewMain.RowHeadersVisible = false;
            this.DataGridViewMain.RowHeadersWidth = 40;
            dataGridViewCellStyle3.ForeColor = Color.Black;
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(232, 232, 232);
            dataGridViewCellStyle3.SelectionForeColor = Color.Black;
            this.DataGridViewMain.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.DataGridViewMain.RowTemplate.Height = 20;
            this.DataGridViewMain.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewMain.Size = new Size(482, 267);
            this.DataGridViewMain.StandardTab = true;
            this.DataGridViewMain.TabIndex = 0;
            //
            //IsReadOnlyColumn
            //
            dataGridViewCellStyle4.ForeColor = Color.Black;
            dataGridViewCellStyle4.SelectionForeColor = Color.Black;
            this.IsReadOnlyColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.IsReadOnlyColumn.HeaderText = "";
            this.IsReadOnlyColumn.MinimumWidth = 22;
            this.IsReadOnlyColumn.Name = "IsReadOnlyColumn";
            this.IsReadOnlyColumn.ReadOnly = true;
            this.IsReadOnlyColumn.Resizable = DataGridViewTriState.False;
            this.IsReadOnlyColumn.Width = 22;
            //
            //IsPublishColumn
            //
            dataGridViewCellStyle5.ForeColor = Color.Black;
            dataGridViewCellStyle5.SelectionForeColor = Color.Black;
            this.IsPublishColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.IsPublishColumn.HeaderText = "";
            this.IsPublishColumn.MinimumWidth = 22;
            this.IsPublishColumn.Name = "IsPublishColumn";
            this.IsPublishColumn.ReadOnly = true;
            this.IsPublishColumn.Resizable = DataGridViewTriState.False;
            this.IsPublishColumn.Width = 22;
            //
            //NameColumn
            //
            this.NameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NameColumn.DataPropertyName = "Name";
            dataGridViewCellStyle6.ForeColor = Color.Black;
            dataGridViewCellStyle6.SelectionForeColor = Color.Black;
            this.NameColumn.DefaultCellStyle = dataGridViewCellStyle6;
            this.NameColumn.HeaderText = "Name";
            this.NameColumn.MinimumWidth = 6;
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.ReadOnly = true;
            this.NameColumn.Resizable = DataGridViewTriState.True;
            //
            //CtxMenuMain
            //
            this.CtxMenuMain.ImageScalingSize = new Size(20, 20);
            this.CtxMenuMain.Items.AddRange(new ToolStripItem[] { this.CtxMenuOpen, this.ToolStripSeparator1, this.CtxMenuNew, this.CtxMenuCopy, this.CtxMenuDelete, this.CtxMenuRename, this.ToolStripSeparator2, this.CtxMenuReadOnly, this.CtxMenuPublish });
            this.CtxMenuMain.Name = "CtxMenuMaps";
            this.CtxMenuMain.Size = new Size(133, 198);
            //
            //CtxMenuOpen
            //
            this.CtxMenuOpen.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            this.CtxMenuOpen.Image = Properties.Resources.Open16x16;
            this.CtxMenuOpen.Name = "CtxMenuOpen";
            this.CtxMenuOpen.Size = new Size(132, 26);
            this.CtxMenuOpen.Text = "Open";
            //
            //ToolStripSeparator1
            //
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new Size(129, 6);
            //
            //CtxMenuNew
            //
            this.CtxMenuNew.Image = Properties.Resources.New16x16;
            this.CtxMenuNew.Name = "CtxMenuNew";
            this.CtxMenuNew.Size = new Size(132, 26);
            this.CtxMenuNew.Text = "New...";
            //
            //CtxMenuCopy
            //
            this.CtxMenuCopy.Image = Properties.Resources.Copy16x16;
            this.CtxMenuCopy.Name = "CtxMenuCopy";
            this.CtxMenuCopy.Size = new Size(132, 26);
            this.CtxMenuCopy.Text = "Copy";
            //
            //CtxMenuDelete
            //
            this.CtxMenuDelete.Image = Properties.Resources.Delete16x16;
            this.CtxMenuDelete.Name = "CtxMenuDelete";
            this.CtxMenuDelete.Size = new Size(132, 26);
            this.CtxMenuDelete.Text = "Delete";
            //
            //CtxMenuRename
            //
            this.CtxMenuRename.Image = Properties.Resources.Edit16x16;
            this.CtxMenuRename.Name = "CtxMenuRename";
            this.CtxMenuRename.Size = new Size(132, 26);
            this.CtxMenuRename.Text = "Rename...";
            //
            //ToolStripSeparator2
            //
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new Size(129, 6);
            //
            //CtxMenuReadOnly
            //
            this.CtxMenuReadOnly.Name = "CtxMenuReadOnly";
            this.CtxMenuReadOnly.Size = new Size(132, 26);
            this.CtxMenuReadOnly.Text = "Read Only";
            //
            //CtxMenuPublish
            //
            this.CtxMenuPublish.Name = "CtxMenuPublish";
            this.CtxMenuPublish.Size = new Size(132, 26);
            this.CtxMenuPublish.Text = "Publish";
            //
            //FileVizTransformerView
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.PanelMapsGrid);
            this.Controls.Add(this.ToolStripFileViz);
            this.Name = "FileVizTransformerView";
            this.Size = new Size(482, 294);
            this.ToolStripFileViz.ResumeLayout(false);
            this.ToolStripFileViz.PerformLayout();
            this.PanelMapsGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.DataGridViewMain).EndInit();
            this.CtxMenuMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
