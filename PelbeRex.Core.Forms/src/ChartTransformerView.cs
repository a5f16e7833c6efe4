/*
 * Provides a grid-and-toolbar view for managing the chart records kept in the project's
 * "core_Chart" data sheet: creating, copying, deleting, renaming, opening, and flagging charts as
 * read-only or published. InitializeView binds the grid to a DataView of that sheet sorted by
 * Name, and every toolbar button, context-menu item and grid key or double-click routes into the
 * same small set of private action methods. Those actions edit the underlying DataRows directly,
 * keep any open chart window's title in step through the session's application object, and record
 * a ChangeRecord on the data sheet. Selection drives state: ToolbarInitializeState enables actions
 * by selected-row count, and the key handler reuses those Enabled flags as its own gate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using PelbeRex.Core.Forms.Properties;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Hidden from the designer toolbox; the view is created by the host and fills itself from the
    /// project in InitializeView rather than in the constructor.
    /// </summary>
    [ToolboxItem(false)]
    internal class ChartTransformerView : TransformerView
    {
        /// <summary>
        /// Owns the context menu created in InitializeComponent and is disposed with this view in
        /// Dispose.
        /// </summary>
        private IContainer components;
        internal ContextMenuStrip CtxMenuCharts;
        internal ToolStripMenuItem CtxMenuNewChart;
        internal ToolStripMenuItem CtxMenuCopyChart;
        internal ToolStripMenuItem CtxMenuDeleteChart;
        internal ToolStripMenuItem CtxMenuRenameChart;
        internal ToolStripMenuItem CtxMenuOpenChart;
        internal ToolStripMenuItem CtxMenuReadOnlyChart;
        internal ToolStripMenuItem CtxMenuPublishChart;
        internal ToolStripSeparator ToolStripSeparator2;
        internal ToolStripSeparator ToolStripSeparator1;
        /// <summary>
        /// Outer panel holding the toolbar and the grid panel.
        /// </summary>
        internal BasePanel PanelMain;
        internal BasePanel PanelGrid;
        /// <summary>
        /// Shows one row per non-deleted chart record; each grid row's DataBoundItem is a
        /// DataRowView whose Row the actions read and write.
        /// </summary>
        internal BaseDataGridView DataGridViewCharts;
        internal ToolStrip ToolStripCharts;
        private ToolStripLabel ChartsToolstripLabel;
        internal ToolStripButton ToolStripButtonNewChart;
        internal ToolStripButton ToolStripButtonCopyChart;
        internal ToolStripButton ToolStripButtonDeleteChart;
        internal ToolStripButton ToolStripButtonRenameChart;
        internal ToolStripButton ToolStripButtonOpenChart;
        internal ToolStripButton ToolStripButtonReadOnlyChart;
        internal ToolStripButton ToolStripButtonPublishChart;
        /// <summary>
        /// Unbound column with no data property; its cells show only the lock icon drawn in
        /// dataGridViewCharts_CellPainting, and UpdateStatusColumns hides it when no row is
        /// read-only.
        /// </summary>
        private DataGridViewTextBoxColumn IsReadOnlyColumn;
        /// <summary>
        /// Unbound column whose cells show only the publish icon drawn in
        /// dataGridViewCharts_CellPainting, hidden by UpdateStatusColumns when no row is published.
        /// </summary>
        private DataGridViewTextBoxColumn IsPublishColumn;
        /// <summary>
        /// The only data-bound column, tied to the "Name" field; editing is redirected here by the
        /// CellEnter logic.
        /// </summary>
        private DataGridViewTextBoxColumn NameColumn;

        /// <summary>
        /// InitializeComponent must run first because every handler hookup and style override below
        /// needs the controls it creates, and the overrides win only because they come after the
        /// designer values.
        /// </summary>
        public ChartTransformerView()
        {
            // This call is required by the designer.
            this.InitializeComponent();

            // Attach event handlers
            this.ToolStripButtonNewChart.Click += this.toolStripButtonNewChart_Click;
            this.ToolStripButtonCopyChart.Click += this.toolStripButtonCopyChart_Click;
            this.ToolStripButtonDeleteChart.Click += this.toolStripButtonDeleteChart_Click;
            this.ToolStripButtonRenameChart.Click += this.toolStripButtonRenameChart_Click;
            this.ToolStripButtonReadOnlyChart.Click += this.toolStripButtonReadOnlyChart_Click;
            this.ToolStripButtonPublishChart.Click += this.toolStripButtonPublishChart_Click;
            this.ToolStripButtonOpenChart.Click += this.toolStripButtonOpenChart_Click;
            this.CtxMenuNewChart.Click += this.ctxMenuNewChart_Click;
            this.CtxMenuCopyChart.Click += this.ctxMenuCopyChart_Click;
            this.CtxMenuDeleteChart.Click += this.ctxMenuDeleteChart_Click;
            this.CtxMenuRenameChart.Click += this.ctxMenuRenameChart_Click;
            this.CtxMenuReadOnlyChart.Click += this.ctxMenuReadOnlyChart_Click;
            this.CtxMenuPublishChart.Click += this.ctxMenuPublishChart_Click;
            this.CtxMenuOpenChart.Click += this.ctxMenuOpenChart_Click;
            this.DataGridViewCharts.SelectionChanged += this.dataGridViewCharts_SelectionChanged;
            this.DataGridViewCharts.DataBindingComplete += this.dataGridViewCharts_DataBindingComplete;
            this.DataGridViewCharts.CellDoubleClick += this.dataGridViewCharts_CellDoubleClick;
            this.DataGridViewCharts.KeyDown += this.dataGridViewCharts_KeyDown;
            this.DataGridViewCharts.CellEnter += this.dataGridViewCharts_CellEnter;
            this.DataGridViewCharts.CellPainting += this.dataGridViewCharts_CellPainting;
            this.CtxMenuCharts.Opening += this.ctxMenuCharts_Opening;

            // ToolStrip Renderer
            this.CtxMenuCharts.Renderer = new PelbeRexMenuStripRenderer();
            // These 16x16 scaling sizes replace the 20x20 set in InitializeComponent, so the
            // 16-pixel resource icons are shown at native size.
            this.CtxMenuCharts.ImageScalingSize = new Size(16, 16);
            this.ToolStripCharts.ImageScalingSize = new Size(16, 16);
            this.ToolStripCharts.Renderer = new PelbeRexToolStripRender();
            this.ToolStripCharts.BackColor = Color.White;

            // DataGridView
            this.DataGridViewCharts.MultiSelect = true;
            // Like the MultiSelect setting just above, these replace designer values (single
            // select, grey background) set earlier in InitializeComponent.
            this.DataGridViewCharts.BackgroundColor = Color.White;
            // Indents the chart name 4 pixels from the left edge of its cell.
            this.NameColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);

            // ToolStrip Button Padding 
            this.ToolStripButtonNewChart.Padding = new Padding(0, 0, 6, 0);
            // Each button gets the same 6-pixel right padding so the icons are evenly spaced.
            this.ToolStripButtonCopyChart.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonDeleteChart.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonRenameChart.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonOpenChart.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonReadOnlyChart.Padding = new Padding(0, 0, 6, 0);
            this.ToolStripButtonPublishChart.Padding = new Padding(0, 0, 6, 0);

            // Notes
            //
            // Code for loading data is in InitializeView
        }

        /// <summary>
        /// Loads data only once the base view has a project, which is why the constructor does no
        /// binding.
        /// </summary>
        protected internal override void InitializeView()
        {
            base.InitializeView();

            // The same sheet name is used again by GetDataSheet for every later edit, so a missing
            // sheet here would fail those calls too.
            var dataSheet = this.Project.GetDataSheet("core_Chart");

            if ((dataSheet == null))
            {
                // Stops initialization before the grid is bound, leaving the view empty.
                CoreShared.ThrowArgumentException("Cannot find datasheet: {0}", "core_Chart");
            }

            // Bind data to the grid
            var collectionGridView = new DataView(dataSheet.GetData(), null, "Name", DataViewRowState.CurrentRows);
            this.DataGridViewCharts.DataSource = collectionGridView;

            // Sets button and menu states for whatever selection the new binding produced.
            this.ToolbarInitializeState();
        }

        /// <summary>
        /// Called when the view is no longer needed.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The non-short-circuit & evaluates both sides; components are released only on an
            // explicit dispose that has not already happened, while the base call always runs.
            if (disposing & !(this.IsDisposed))
            {
                if (this.components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// True if tab page, else panel
        /// </summary>
        /// <param name="isTabPage"></param>
        public override void PostConfigure(bool isTabPage)
        {
            // The "Charts" caption is hidden when the view sits on a tab page, where the tab
            // itself already names it.
            base.PostConfigure(isTabPage);

            if (isTabPage == true)
            {
                this.ChartsToolstripLabel.Visible = false;
            }
        }

        /// <summary>
        /// Create a new chart
        /// </summary>
        private void CreateNewChart()
        {
            // Shows the name dialog, makes the chosen name unique, creates the chart record with a
            // fresh library-wide id, then selects and opens it; cancelling the dialog leaves
            // everything unchanged.
            string selectedChartName = null;
            string initialValue = CoreShared.GetInitialChartName(this.Project);
            var itemNameForm = new ItemNameForm();
            // 256 is the name length limit; no validator callback is passed, so a duplicate name
            // is accepted here and resolved by GetNextChartName below.
            itemNameForm.Initialize("New Chart", initialValue, 256, null);

            if (itemNameForm.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            selectedChartName = itemNameForm.ItemName;

            using (var hourGlass = new HourGlass())
            {
                // Passing false gives the plain numeric suffix form, for example "Chart" becoming
                // "Chart2" when "Chart" is taken.
                string nextChartName = this.GetNextChartName(selectedChartName, false);
                int chartId = this.Library.GetNextVisualizationSequenceId();
                VizManager vizManager = new VizManager();
                vizManager.CreateNewChartRecord(nextChartName, this.Project, chartId);
                // OpenChart acts on the selected rows, so selecting the new chart's row first
                // makes it the one that opens.
                this.SelectChartRow(chartId);
                this.OpenChart();
            }
        }

        /// <summary>
        /// Copy the selected Chart.
        /// </summary>
        /// <returns>The ID of the new chart</returns>
        private int CopySelectedChart()
        {
            // Builds a new table row that copies every chart setting from the first selected row
            // under a new id and a unique "(n)" name; callers must ensure a row is selected, which
            // the toolbar does by enabling Copy only for exactly one row.
            var chartsTable = this.GetDataSheet().GetData();

            // Get the row
            var row = ((DataRowView)this.DataGridViewCharts.SelectedRows[0].DataBoundItem).Row;
            int chartId = Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture);
            string selectedChartName = Convert.ToString(row["Name"], CultureInfo.InvariantCulture);
            string newChartCloneName = this.GetNextChartName(selectedChartName, true);
            int newChartId = this.Library.GetNextVisualizationSequenceId();

            // If the chart was accessed, copy the current values to the row collections
            if (ChartCriteriaCollectionY.GetChoices(chartId, this.Project).HasChanges == true)
            {
                row["Criteria"] = ChartCriteriaCollectionY.GetChoices(chartId, this.Project).Serialize();
            }

            if (ChartCriteriaCollectionX.GetChoices(chartId, this.Project).HasChanges == true)
            {
                row["CriteriaXVariable"] = ChartCriteriaCollectionX.GetChoices(chartId, this.Project).Serialize();
            }

            var newRow = chartsTable.NewRow();
            newRow["ChartId"] = newChartId;
            newRow["Name"] = newChartCloneName;
            // A copy always starts neither read-only nor published, whatever the source's flags
            // were.
            newRow["IsReadOnly"] = Booleans.BoolToInt(false);
            newRow["IsPublish"] = Booleans.BoolToInt(false);
            newRow["ChartType"] = row["ChartType"];
            newRow["TimestepsLine"] = row["TimestepsLine"];
            newRow["TimestepsColumn"] = row["TimestepsColumn"];
            newRow["IterationType"] = row["IterationType"];
            newRow["Iteration"] = row["Iteration"];
            newRow["ErrorBarType"] = row["ErrorBarType"];
            newRow["ErrorBarMinPercentile"] = row["ErrorBarMinPercentile"];
            newRow["ErrorBarMaxPercentile"] = row["ErrorBarMaxPercentile"];
            newRow["ChartYAxisTitle"] = row["ChartYAxisTitle"];
            newRow["ChartXAxisTitle"] = row["ChartXAxisTitle"];
            newRow["ChartTitleFont"] = row["ChartTitleFont"];
            newRow["ChartShowLegend"] = row["ChartShowLegend"];
            newRow["ChartLegendShowScenarioName"] = row["ChartLegendShowScenarioName"];
            newRow["ChartLegendShowScenarioId"] = row["ChartLegendShowScenarioId"];
            newRow["ChartLegendShowStageName"] = row["ChartLegendShowStageName"];
            newRow["ChartLegendShowTimestamp"] = row["ChartLegendShowTimestamp"];
            newRow["ChartLegendFont"] = row["ChartLegendFont"];
            newRow["PanelYAxisSameScale"] = row["PanelYAxisSameScale"];
            newRow["PanelYAxisMinZero"] = row["PanelYAxisMinZero"];
            newRow["PanelShowToolTips"] = row["PanelShowToolTips"];
            newRow["PanelShowTitles"] = row["PanelShowTitles"];
            newRow["PanelFixedYAxisIntervals"] = row["PanelFixedYAxisIntervals"];
            newRow["PanelNoDataAsZero"] = row["PanelNoDataAsZero"];
            newRow["PanelShowDataPoints"] = row["PanelShowDataPoints"];
            newRow["PanelShowDataPointsOnly"] = row["PanelShowDataPointsOnly"];
            newRow["PanelLineThickness"] = row["PanelLineThickness"];
            newRow["PanelShowNoDataPanels"] = row["PanelShowNoDataPanels"];
            newRow["PanelYAxisNumberStyle"] = row["PanelYAxisNumberStyle"];
            newRow["PanelYAxisDecimalPlaces"] = row["PanelYAxisDecimalPlaces"];
            newRow["PanelYAxisShowThousandsSep"] = row["PanelYAxisShowThousandsSep"];
            newRow["PanelXAxisNumberStyle"] = row["PanelXAxisNumberStyle"];
            newRow["PanelXAxisDecimalPlaces"] = row["PanelXAxisDecimalPlaces"];
            newRow["PanelXAxisShowThousandsSep"] = row["PanelXAxisShowThousandsSep"];
            newRow["PanelTitleFont"] = row["PanelTitleFont"];
            newRow["PanelAxisFont"] = row["PanelAxisFont"];
            // Taken after the write-back above, so these carry the current criteria for both axes.
            newRow["Criteria"] = row["Criteria"];
            newRow["CriteriaXVariable"] = row["CriteriaXVariable"];

            // Add the copy to the table
            chartsTable.Rows.Add(newRow);

            // Add the changes
            this.GetDataSheet().Changes.Add(new ChangeRecord(this, "Copy"));

            // Returned so the caller can select the new row by id.
            return newChartId;
        }

        /// <summary>
        /// Copy the selected chart
        /// </summary>
        private void CopyChart()
        {
            // Copying and reselecting happen under one hourglass; the new row is found by id
            // because the Name sort may place it anywhere in the grid.
            using (var hourGlass = new HourGlass())
            {
                int chartId = this.CopySelectedChart();
                this.SelectChartRow(chartId);
            }
        }

        /// <summary>
        /// Delete the selected chart
        /// </summary>
        private void DeleteChart()
        {
            // Asks once for the whole selection; any answer other than Yes leaves all rows
            // untouched.
            string message = "Are you sure you want to delete the selected charts?";
            if (CoreFormsShared.ApplicationMessageBox(message, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            using (var hourGlass = new HourGlass())
            {

                foreach (DataGridViewRow gridRow in this.DataGridViewCharts.SelectedRows)
                {
                    DataRow dataRow = ((DataRowView)gridRow.DataBoundItem).Row;
                    int chartId = Convert.ToInt32(dataRow["ChartId"], CultureInfo.InvariantCulture);
                    // Recorded before deletion, because after the row is removed its index no
                    // longer refers to it.
                    bool isLastRow = gridRow.Index == this.DataGridViewCharts.Rows.Count - 1;

                    // If there's already a chart window with this id, close it.
                    string viewTag = CoreFormsShared.CreateChartTag(chartId, this.Library);
                    // An open window for the chart is closed first so no view remains for a record
                    // that no longer exists.
                    if (this.Session.Application.GetView(viewTag) != null)
                    {
                        this.Session.Application.CloseView(viewTag);
                    }

                    CoreShared.DeleteTableRow(dataRow.Table, dataRow);

                    // When the deleted row was at the bottom, the new last row is selected so the
                    // grid keeps a selection; with no rows left nothing is selected.
                    if (this.DataGridViewCharts.Rows.Count > 0 & isLastRow == true)
                    {
                        int lastRow = this.DataGridViewCharts.Rows.Count - 1;
                        this.DataGridViewCharts.Rows[lastRow].Selected = true;
                    }
                }

                // A single change record covers every row removed in this call.
                this.GetDataSheet().Changes.Add(new ChangeRecord(this, "Delete"));
            }
        }

        /// <summary>
        /// Rename the selected chart
        /// </summary>
        private void RenameChart()
        {
            // Works only on the first selected row; Rename is enabled only for exactly one
            // selected row.
            var dataRow = ((DataRowView)this.DataGridViewCharts.SelectedRows[0].DataBoundItem).Row;
            bool isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");
            int chartId = Convert.ToInt32(dataRow["ChartId"], CultureInfo.InvariantCulture);
            string currentName = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);

            // Read-only charts cannot be renamed; the user is told and nothing changes.
            if (isReadOnly == true)
            {
                CoreFormsShared.InformationMessageBox("The selected chart is read-only.");
                return;
            }

            ItemNameForm itemForm = new ItemNameForm();
            // ChartNameExists is handed to the dialog as a callback so it can test names typed by
            // the user against the current records.
            itemForm.Initialize("Chart Name", currentName, 256, ChartNameExists);
            itemForm.ShowDialog(this);
            if (itemForm.DialogResult != DialogResult.OK)
            {
                return;
            }

            // Confirming without changing the name records no change.
            if (itemForm.HasChanges == false)
            {
                return;
            }

            dataRow["Name"] = itemForm.ItemName;
            string newName = itemForm.ItemName;
            string viewTag = CoreFormsShared.CreateChartTag(chartId, this.Library);
            // Keeps the title of an open chart window matching the new name; read-only charts
            // never reach here, so no " [Read Only]" suffix is needed.
            this.Session.Application.SetViewTitle(viewTag, newName);
            this.GetDataSheet().Changes.Add(new ChangeRecord(this, "Rename"));
            // The Name sort can move the renamed row, so it is found again by id and reselected.
            this.SelectChartRow(chartId);
        }

        /// <summary>
        /// Toggle read only status for the selected chart
        /// </summary>
        private void ToggleReadOnlyChart()
        {
            // First pass counts read-only rows and aborts the whole operation, before any row is
            // changed, if any selected chart has not yet been saved.
            int readOnlyCount = 0;
            foreach (DataGridViewRow row in this.DataGridViewCharts.SelectedRows)
            {
                DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;
                bool isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");

                if (dataRow.RowState == DataRowState.Added)
                {
                    CoreFormsShared.ErrorMessageBox("A new chart cannot be set to read only.  Please save your library before applying this change.");
                    return;
                }

                if (isReadOnly == true)
                {
                    readOnlyCount += 1;
                }
            }

            // With one row the flag simply inverts; with several, all non-read-only or mixed
            // selections become read-only and only an all-read-only selection is cleared. Example:
            // three rows with one locked gives readOnlyCount 1, neither flag true, so all three
            // become read-only.
            bool allIsNotReadOnly = readOnlyCount == 0;
            bool allIsReadOnly = readOnlyCount == this.DataGridViewCharts.SelectedRows.Count;

            foreach (DataGridViewRow row in this.DataGridViewCharts.SelectedRows)
            {
                DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;
                bool isReadOnly = CoreShared.GetDataBool(dataRow, "IsReadOnly");
                string name = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);
                int chartId = Convert.ToInt32(dataRow["ChartId"], CultureInfo.InvariantCulture);
                string viewTag = CoreFormsShared.CreateChartTag(chartId, this.Library);

                bool readOnlyChecked = !isReadOnly;

                string viewTitle = name;

                if (this.DataGridViewCharts.SelectedRows.Count > 1)
                {
                    if (allIsNotReadOnly == true)
                    {
                        readOnlyChecked = true;
                    }
                    else if (allIsReadOnly == true)
                    {
                        readOnlyChecked = false;
                    }
                    else
                    {
                        readOnlyChecked = true;
                    }
                }

                if (readOnlyChecked == true)
                {
                    viewTitle += " [Read Only]";
                }

                // The flag is stored as an integer through Booleans.BoolToInt, and the open
                // window's title gains or loses the " [Read Only]" suffix to match.
                dataRow["IsReadOnly"] = Booleans.BoolToInt(readOnlyChecked);
                this.Session.Application.SetViewTitle(viewTag, viewTitle);
            }

            // A first or last read-only flag may show or hide the lock column, and Invalidate then
            // repaints the lock icons.
            this.UpdateStatusColumns();
            this.GetDataSheet().Changes.Add(new ChangeRecord(this, "Change Read Only"));

            this.DataGridViewCharts.Invalidate();

        }

        /// <summary>
        /// Toggles the "Publish" flag on the selected chart
        /// </summary>
        private void TogglePublishChart()
        {
            // Same all-or-mixed rule as ToggleReadOnlyChart, except unsaved charts are not
            // blocked: a single row inverts, several rows all become published unless every one
            // already is.
            int publishCount = 0;
            foreach (DataGridViewRow row in this.DataGridViewCharts.SelectedRows)
            {
                DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;
                bool isPublish = CoreShared.GetDataBool(dataRow, "IsPublish");

                if (isPublish == true)
                {
                    publishCount += 1;
                }
            }

            // Example: two selected rows, both published, gives publishCount 2 equal to the
            // selection count, so both are unpublished.
            bool allIsNotPublished = publishCount == 0;
            bool allIsPublished = publishCount == this.DataGridViewCharts.SelectedRows.Count;

            foreach (DataGridViewRow row in this.DataGridViewCharts.SelectedRows)
            {
                DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;
                bool isPublish = CoreShared.GetDataBool(dataRow, "IsPublish");
                string name = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);
                int chartId = Convert.ToInt32(dataRow["ChartId"], CultureInfo.InvariantCulture);
                string viewTag = CoreFormsShared.CreateChartTag(chartId, this.Library);

                bool publishChecked = !isPublish;

                string viewTitle = name;

                if (this.DataGridViewCharts.SelectedRows.Count > 1)
                {
                    if (allIsNotPublished == true)
                    {
                        publishChecked = true;
                    }
                    else if (allIsPublished == true)
                    {
                        publishChecked = false;
                    }
                    else
                    {
                        publishChecked = true;
                    }
                }

                if (publishChecked == true)
                {
                    // The open window's title gains " [Publish]" for published charts; the
                    // read-only suffix is not added here.
                    viewTitle += " [Publish]";
                }

                dataRow["IsPublish"] = Booleans.BoolToInt(publishChecked);
                this.Session.Application.SetViewTitle(viewTag, viewTitle);
            }

            // Shows or hides the publish column as needed and records a single change for the
            // whole selection.
            this.UpdateStatusColumns();
            this.GetDataSheet().Changes.Add(new ChangeRecord(this, "Change Publish"));
            this.DataGridViewCharts.Invalidate();
        }

        /// <summary>
        /// Opens the selected chart
        /// </summary>
        private void OpenChart()
        {
            // Opens a hosted chart window for each selected row, or brings an already open one
            // forward; the window tag built from the chart id and library identifies the view.
            using (var hourGlass = new HourGlass())
            {
                foreach (DataGridViewRow gridRow in this.DataGridViewCharts.SelectedRows)
                {
                    DataRow row = ((DataRowView)gridRow.DataBoundItem).Row;
                    int chartId = Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture);
                    string viewTag = CoreFormsShared.CreateChartTag(chartId, this.Library);

                    // If there's already a chart window with this id, activate it.
                    if (this.Session.Application.GetView(viewTag) != null)
                    {
                        this.Session.Application.ActivateView(viewTag);
                        continue;
                    }

                    // Take the serialized values first.  If we've accessed the
                    // collection in the past, this will be ignored.
                    {
                        var withBlock = ChartCriteriaCollectionY.GetChoices(chartId, this.Project);
                        if (!withBlock.HasChanges)
                        {
                            withBlock.Deserialize(row["Criteria"]);
                        }
                    }
                    {
                        var withBlock = ChartCriteriaCollectionX.GetChoices(chartId, this.Project);
                        if (!withBlock.HasChanges)
                        {
                            withBlock.Deserialize(row["CriteriaXVariable"]);
                        }
                    }

                    var chartForm = (ChartControlHost)this.Session.CreatePelbeRexView(typeof(ChartControlHost), this.Project);

                    string viewTitle = Convert.ToString(row["Name"], CultureInfo.InvariantCulture);
                    bool isReadOnly = CoreShared.GetDataBool(row, "IsReadOnly");
                    if (isReadOnly == true)
                    {
                        viewTitle += " [Read Only]";
                    }

                    var bounds = this.Session.Application.GetWorkspaceBounds();
                    // The window takes two thirds of the workspace width and three quarters of its
                    // height; a 1200 by 900 workspace gives 800 by 675 with integer division.
                    int width = (bounds.Width * 2) / 3;
                    int height = (bounds.Height * 3) / 4;

                    // Sets the library data store to the chartView
                    using (var dataStore = ((LibraryObject)this.Project).Library.CreateDataStore())
                    {
                        chartForm.Initialize(chartId, dataStore);
                        this.Session.Application.HostView(chartForm, viewTitle, width, height, viewTag);    // Arguments: childForm, title, width, height, viewTag
                    }
                    // Pumps pending window messages so the newly hosted view is processed before
                    // its charts are refreshed.
                    Application.DoEvents();
                    chartForm.InternalRefreshCharts();
                }
            }
        }

        /// <summary>
        /// Update the toolbar based on the current state
        /// </summary>
        private void ToolbarInitializeState()
        {
            // New is always available; Copy, Rename and Open need exactly one selected row, while
            // Delete, Read Only and Publish accept any non-zero number.
            this.ToolStripButtonNewChart.Enabled = true;
            this.ToolStripButtonCopyChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;
            this.ToolStripButtonDeleteChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.ToolStripButtonRenameChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;
            this.ToolStripButtonReadOnlyChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.ToolStripButtonPublishChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.ToolStripButtonOpenChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;

            // Context menu
            this.CtxMenuNewChart.Enabled = true;
            this.CtxMenuCopyChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;
            this.CtxMenuDeleteChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.CtxMenuRenameChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;
            this.CtxMenuReadOnlyChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.CtxMenuPublishChart.Enabled = this.DataGridViewCharts.SelectedRows.Count > 0;
            this.CtxMenuOpenChart.Enabled = this.DataGridViewCharts.SelectedRows.Count == 1;
        }

        /// <summary>
        /// Updates the visibility of the IsReadOnly/IsPublish columns and displays the proper icons
        /// </summary>
        private void UpdateStatusColumns()
        {
            // Both columns start hidden and are shown only if at least one row has the flag, so an
            // empty grid shows neither.
            this.IsReadOnlyColumn.Visible = false;
            this.IsPublishColumn.Visible = false;

            foreach (DataGridViewRow row in this.DataGridViewCharts.Rows)
            {
                // Reads every grid row, not just the selection, because one flagged row anywhere
                // is enough to show the column.
                DataRow dataRow = ((DataRowView)row.DataBoundItem).Row;

                if (CoreShared.GetDataBool(dataRow, "IsReadOnly"))
                {
                    this.IsReadOnlyColumn.Visible = true;
                }

                if (CoreShared.GetDataBool(dataRow, "IsPublish"))
                {
                    this.IsPublishColumn.Visible = true;
                }
            }
        }

        // Events

        #region "Event Handlers"

        /// <summary>
        /// Add button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonNewChart_Click(object sender, EventArgs e)
        {
            // The toolbar and context-menu handlers below only forward to the shared action
            // methods, so both entry points behave the same.
            this.CreateNewChart();
        }

        /// <summary>
        /// Copy button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonCopyChart_Click(object sender, EventArgs e)
        {
            this.CopyChart();
        }

        /// <summary>
        /// Delete button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonDeleteChart_Click(object sender, EventArgs e)
        {
            this.DeleteChart();
        }

        /// <summary>
        /// Rename button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonRenameChart_Click(object sender, EventArgs e)
        {
            this.RenameChart();
        }

        /// <summary>
        /// Click the Read Only button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonReadOnlyChart_Click(object sender, EventArgs e)
        {
            this.ToggleReadOnlyChart();
        }

        /// <summary>
        /// Click the Publish button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonPublishChart_Click(object sender, EventArgs e)
        {
            this.TogglePublishChart();
        }

        /// <summary>
        /// The View button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonOpenChart_Click(object sender, EventArgs e)
        {
            this.OpenChart();
        }

        /// <summary>
        /// Context menu new chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuNewChart_Click(object sender, EventArgs e)
        {
            this.CreateNewChart();
        }

        /// <summary>
        /// Context menu copy chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuCopyChart_Click(object sender, EventArgs e)
        {
            this.CopyChart();
        }

        /// <summary>
        /// Context menu delete chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuDeleteChart_Click(object sender, EventArgs e)
        {
            this.DeleteChart();
        }

        /// <summary>
        /// Context menu rename chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuRenameChart_Click(object sender, EventArgs e)
        {
            this.RenameChart();
        }

        /// <summary>
        /// Context menu read only chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuReadOnlyChart_Click(object sender, EventArgs e)
        {
            this.ToggleReadOnlyChart();
        }

        /// <summary>
        /// Context menu publish chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuPublishChart_Click(object sender, EventArgs e)
        {
            this.TogglePublishChart();
        }

        /// <summary>
        /// Context menu open chart clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuOpenChart_Click(object sender, EventArgs e)
        {
            this.OpenChart();
        }

        /// <summary>
        /// Selection has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_SelectionChanged(object sender, EventArgs e)
        {
            // Re-enables buttons and menu items for the new selection count.
            this.ToolbarInitializeState();
        }

        /// <summary>
        /// Data binding complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Rebinding can change both the selection and which flags exist, so both toolbar state
            // and column visibility are refreshed.
            this.ToolbarInitializeState();
            this.UpdateStatusColumns();
        }

        /// <summary>
        /// Open the chart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on any cell, including a column header, opens whatever rows are
            // selected.
            this.OpenChart();
        }

        /// <summary>
        /// Handle pressing enter, delete and F2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_KeyDown(object sender, KeyEventArgs e)
        {
            // Double check selection because the key event fires whether or not the row is selected
            if (e.KeyCode == Keys.Return)
            {
                // The toolbar's Enabled flags act as selection checks: Enter opens only with
                // exactly one selected row, Delete needs at least one, F2 exactly one; setting
                // Handled keeps the grid from also applying its own handling of the key.
                if (this.ToolStripButtonOpenChart.Enabled == true)
                {
                    this.OpenChart();
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (this.ToolStripButtonDeleteChart.Enabled == true)
                {
                    this.DeleteChart();
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyCode == Keys.F2)
            {
                if (this.ToolStripButtonRenameChart.Enabled == true)
                {
                    this.RenameChart();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cell has enter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Only redirects cell entry while this view reports focus.
            if (this.Focused == false)
            {
                return;
            }

            // Entering an icon column is redirected to the name cell; the change is posted through
            // BeginInvoke so the grid finishes its own cell change before CurrentCell is set
            // again.
            if (e.ColumnIndex != this.NameColumn.Index)
            {
                this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(this.DataGridViewCharts_CellentryBeginInvoke));
            }
        }

        private void DataGridViewCharts_CellentryBeginInvoke()
        {
            // The grid may have lost its current cell by the time the posted call runs.
            if (this.DataGridViewCharts.CurrentCell == null)
                return;

            // If the user is going backwards, move to select the previous row (instead of current row) since we'll be editing it
            int newRowIndex = this.DataGridViewCharts.CurrentCell.RowIndex;
            bool selectToolStrip = false;
            // Shift with the entered cell's row means moving backwards, so the row above is
            // edited; at row 0 there is no row above and focus goes to the toolbar instead.
            if (Control.ModifierKeys == Keys.Shift)
            {
                if (newRowIndex == 0)
                    selectToolStrip = true;
                else
                    newRowIndex--;
            }

            // Edit mode starts on the name cell, or the toolbar takes focus when leaving the top
            // row backwards.
            this.DataGridViewCharts.CurrentCell = this.DataGridViewCharts.Rows[newRowIndex].Cells[this.NameColumn.Index];
            if (selectToolStrip)
                this.ActiveControl = this.ToolStripCharts;
            else
                this.DataGridViewCharts.BeginEdit(true);
        }

        /// <summary>
        /// Cell custom painting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewCharts_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Negative indices are header cells, which keep default painting.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex == this.IsReadOnlyColumn.Index | e.ColumnIndex == this.IsPublishColumn.Index)
            {
                // Centers a 16-pixel icon; a 22-pixel cell gives an offset of (22 - 16) / 2 = 3 on
                // each axis.
                int positionX = (e.CellBounds.Width - 16) / 2;
                int positionY = (e.CellBounds.Height - 16) / 2;
                var gridRow = this.DataGridViewCharts.Rows[e.RowIndex];

                // Because Handled is set below, the default painting is skipped, so background and
                // the right and bottom grid lines are drawn here by hand.
                e.PaintBackground(e.CellBounds, gridRow.Selected);
                using (var p = new Pen(this.DataGridViewCharts.GridColor))
                {
                    e.Graphics.DrawLine(p, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
                    e.Graphics.DrawLine(p, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);
                }

                if (e.ColumnIndex == this.IsReadOnlyColumn.Index)
                {
                    if (CoreShared.GetDataBool(((DataRowView)this.DataGridViewCharts.Rows[e.RowIndex].DataBoundItem).Row, "IsReadOnly"))
                    {
                        // The lock icon is drawn one pixel further right than the publish icon.
                        e.Graphics.DrawImage(Resources.Lock16x16, e.CellBounds.Left + positionX + 1, e.CellBounds.Top + positionY);
                    }
                }
                else if (e.ColumnIndex == this.IsPublishColumn.Index)
                {
                    if (CoreShared.GetDataBool(((DataRowView)this.DataGridViewCharts.Rows[e.RowIndex].DataBoundItem).Row, "IsPublish"))
                    {
                        e.Graphics.DrawImage(Resources.Publish16x16, e.CellBounds.Left + positionX, e.CellBounds.Top + positionY);
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Update the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ctxMenuCharts_Opening(object sender, CancelEventArgs e)
        {
            // Each item is checked when any selected row has the flag, even if others do not.
            bool readOnly = HasSelectedRowsReadOnly();
            this.CtxMenuReadOnlyChart.Checked = readOnly;

            bool publish = HasSelectedRowsPublished();
            this.CtxMenuPublishChart.Checked = publish;
        }

        #endregion

        /// <summary>
        /// Looks the sheet up by name each time rather than caching it.
        /// </summary>
        private DataSheet GetDataSheet()
        {
            return this.Project.GetDataSheet("core_Chart");
        }

        private DataTable GetDataTable()
        {
            return this.GetDataSheet().GetData();
        }

        /// <summary>
        /// Find the row
        /// </summary>
        /// <param name="chartId"></param>
        /// <remarks></remarks>
        private void SelectChartRow(int chartId)
        {

            // Clears the selection first; if no row has the id, nothing ends up selected.
            this.DataGridViewCharts.ClearSelection();

            foreach (DataGridViewRow gridRow in this.DataGridViewCharts.Rows)
            {

                var row = ((DataRowView)gridRow.DataBoundItem).Row;
                int rowChartId = Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture);

                if (rowChartId == chartId)
                {
                    gridRow.Selected = true;
                    // Scrolls the found row to the top of the view and gives the grid focus.
                    this.DataGridViewCharts.FirstDisplayedScrollingRowIndex = gridRow.Index;
                    this.ActiveControl = this.DataGridViewCharts;
                    return;
                }
            }
        }

        /// <summary>
        /// Check whether or not chart name exists
        /// </summary>
        /// <param name="chartName"></param>
        /// <returns></returns>
        internal bool ChartNameExists(string chartName)
        {
            // Searches the whole table rather than the grid so rows the DataView filters out are
            // still considered, except deleted ones.
            var chartTable = this.GetDataTable();

            foreach (DataRow row in chartTable.Rows)
            {
                // Deleted rows are skipped because reading a field of a deleted DataRow throws.
                if (row.RowState != DataRowState.Deleted)
                {

                    // Ordinal comparison is case-sensitive, so "Chart" and "chart" count as
                    // different names.
                    if (string.Compare(Convert.ToString(row["Name"], CultureInfo.InvariantCulture), chartName, StringComparison.Ordinal) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Get the next available chart name
        /// </summary>
        /// <param name="chartName"></param>
        /// <returns></returns>
        internal string GetNextChartName(string chartName, bool isCopy)
        {
            // Counting starts at 2 on the first clash. Example: with "Sales" and "Sales (2)"
            // taken, a copy tries "Sales (2)", then returns "Sales (3)"; a new chart tries
            // "Sales2" and returns it if free.
            int num = 1;
            string testName = chartName;

            while (this.ChartNameExists(testName))
            {
                num++;
                if (isCopy == true)
                {
                    testName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", chartName, num);
                }
                else
                {
                    testName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", chartName, num);
                }
            }

            // Returns the name unchanged when it is not already used.
            return testName;
        }

        /// <summary>
        /// Returns True if any selected rows are read only, otherwise false
        /// </summary>
        /// <returns></returns>
        private bool HasSelectedRowsReadOnly()
        {
            // Stops at the first read-only row; an empty selection returns false.
            foreach (DataGridViewRow gridRow in this.DataGridViewCharts.SelectedRows)
            {
                if (CoreShared.GetDataBool(((DataRowView)gridRow.DataBoundItem).Row, "IsReadOnly"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns True if any selected rows are published, otherwise false
        /// </summary>
        /// <returns></returns>
        private bool HasSelectedRowsPublished()
        {
            // Stops at the first published row; an empty selection returns false.
            foreach (DataGridViewRow gridRow in this.DataGridViewCharts.SelectedRows)
            {
                if (CoreShared.GetDataBool(((DataRowView)gridRow.DataBoundItem).Row, "IsPublish"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the controls and their designer settings, several of which the constructor then
        /// overrides; DebuggerStepThrough makes the debugger step over this method.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new Container();
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowsCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle isReadOnlyCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle isPublishCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle nameCellStyle = new DataGridViewCellStyle();
            this.CtxMenuCharts = new ContextMenuStrip(this.components);
            this.CtxMenuOpenChart = new ToolStripMenuItem();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.CtxMenuNewChart = new ToolStripMenuItem();
            this.CtxMenuCopyChart = new ToolStripMenuItem();
            this.CtxMenuDeleteChart = new ToolStripMenuItem();
            this.CtxMenuRenameChart = new ToolStripMenuItem();
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.CtxMenuReadOnlyChart = new ToolStripMenuItem();
            this.CtxMenuPublishChart = new ToolStripMenuItem();
            this.PanelMain = new BasePanel();
            this.PanelGrid = new BasePanel();
            this.DataGridViewCharts = new BaseDataGridView();
            this.IsReadOnlyColumn = new DataGridViewTextBoxColumn();
            this.IsPublishColumn = new DataGridViewTextBoxColumn();
            this.NameColumn = new DataGridViewTextBoxColumn();
            this.ToolStripCharts = new ToolStrip();
            this.ChartsToolstripLabel = new ToolStripLabel();
            this.ToolStripButtonNewChart = new ToolStripButton();
            this.ToolStripButtonCopyChart = new ToolStripButton();
            this.ToolStripButtonDeleteChart = new ToolStripButton();
            this.ToolStripButtonRenameChart = new ToolStripButton();
            this.ToolStripButtonOpenChart = new ToolStripButton();
            this.ToolStripButtonReadOnlyChart = new ToolStripButton();
            this.ToolStripButtonPublishChart = new ToolStripButton();
            this.CtxMenuCharts.SuspendLayout();
            this.PanelMain.SuspendLayout();
            this.PanelGrid.SuspendLayout();
            ((ISupportInitialize)this.DataGridViewCharts).BeginInit();
            this.ToolStripCharts.SuspendLayout();
            this.SuspendLayout();
            //
            // CtxMenuCharts
            //
            this.CtxMenuCharts.ImageScalingSize = new Size(20, 20);
            this.CtxMenuCharts.Items.AddRange(new ToolStripItem[] { this.CtxMenuOpenChart, this.ToolStripSeparator1, this.CtxMenuNewChart, this.CtxMenuCopyChart, this.CtxMenuDeleteChart, this.CtxMenuRenameChart, this.ToolStripSeparator2, this.CtxMenuReadOnlyChart, this.CtxMenuPublishChart });
            this.CtxMenuCharts.Name = "CtxMenuCharts";
            this.CtxMenuCharts.Size = new Size(133, 198);
            //
            // CtxMenuOpenChart
            //
            this.CtxMenuOpenChart.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            this.CtxMenuOpenChart.Image = Resources.Open16x16;
            this.CtxMenuOpenChart.Name = "CtxMenuOpenChart";
            this.CtxMenuOpenChart.Size = new Size(132, 26);
            this.CtxMenuOpenChart.Text = "Open";
            //
            // ToolStripSeparator1
            //
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new Size(129, 6);
            //
            // CtxMenuNewChart
            //
            this.CtxMenuNewChart.Image = Resources.New16x16;
            this.CtxMenuNewChart.Name = "CtxMenuNewChart";
            this.CtxMenuNewChart.Size = new Size(132, 26);
            this.CtxMenuNewChart.Text = "New...";
            //
            // CtxMenuCopyChart
            //
            this.CtxMenuCopyChart.Image = Resources.Copy16x16;
            this.CtxMenuCopyChart.Name = "CtxMenuCopyChart";
            this.CtxMenuCopyChart.Size = new Size(132, 26);
            this.CtxMenuCopyChart.Text = "Copy";
            //
            // CtxMenuDeleteChart
            //
            this.CtxMenuDeleteChart.Image = Resources.Delete16x16;
            this.CtxMenuDeleteChart.Name = "CtxMenuDeleteChart";
            this.CtxMenuDeleteChart.Size = new Size(132, 26);
            this.CtxMenuDeleteChart.Text = "Delete";
            //
            // CtxMenuRenameChart
            //
            this.CtxMenuRenameChart.Image = Resources.Edit16x16;
            this.CtxMenuRenameChart.Name = "CtxMenuRenameChart";
            this.CtxMenuRenameChart.Size = new Size(132, 26);
            this.CtxMenuRenameChart.Text = "Rename...";
            //
            // ToolStripSeparator2
            //
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new Size(129, 6);
            //
            // CtxMenuReadOnlyChart
            //
            this.CtxMenuReadOnlyChart.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuReadOnlyChart.Name = "CtxMenuReadOnlyChart";
            this.CtxMenuReadOnlyChart.Size = new Size(132, 26);
            this.CtxMenuReadOnlyChart.Text = "Read Only";
            //
            // CtxMenuPublishChart
            //
            this.CtxMenuPublishChart.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuPublishChart.Name = "CtxMenuPublishChart";
            this.CtxMenuPublishChart.Size = new Size(132, 26);
            this.CtxMenuPublishChart.Text = "Publish";
            //
            // PanelMain
            //
            this.PanelMain.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelMain.Controls.Add(this.PanelGrid);
            this.PanelMain.Controls.Add(this.ToolStripCharts);
            this.PanelMain.Dock = DockStyle.Fill;
            this.PanelMain.Location = new Point(0, 0);
            this.PanelMain.Margin = new Padding(0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.PaintBottomBorder = false;
            this.PanelMain.PaintLeftBorder = false;
            this.PanelMain.PaintRightBorder = false;
            this.PanelMain.PaintTopBorder = false;
            this.PanelMain.Size = new Size(469, 304);
            this.PanelMain.TabIndex = 2;
            //
            // PanelGrid
            //
            this.PanelGrid.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelGrid.Controls.Add(this.DataGridViewCharts);
            this.PanelGrid.Dock = DockStyle.Fill;
            this.PanelGrid.Location = new Point(0, 27);
            this.PanelGrid.Margin = new Padding(0);
            this.PanelGrid.Name = "PanelGrid";
            this.PanelGrid.PaintBottomBorder = false;
            this.PanelGrid.PaintLeftBorder = false;
            this.PanelGrid.PaintRightBorder = false;
            this.PanelGrid.PaintTopBorder = false;
            this.PanelGrid.Size = new Size(469, 277);
            this.PanelGrid.TabIndex = 2;
            //
            // DataGridViewCharts
            //
            this.DataGridViewCharts.AllowUserToAddRows = false;
            this.DataGridViewCharts.AllowUserToDeleteRows = false;
            this.DataGridViewCharts.AllowUserToResizeRows = false;
            this.DataGridViewCharts.ApplyFocusColors = true;
            this.DataGridViewCharts.BackgroundColor = Color.FromArgb(230, 231, 232);
            this.DataGridViewCharts.BorderStyle = BorderStyle.None;
            this.DataGridViewCharts.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.False;
            this.DataGridViewCharts.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.DataGridViewCharts.ColumnHeadersHeight = 22;
            this.DataGridViewCharts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.DataGridViewCharts.Columns.AddRange(new DataGridViewColumn[] { this.IsReadOnlyColumn, this.IsPublishColumn, this.NameColumn });
            this.DataGridViewCharts.ContextMenuStrip = this.CtxMenuCharts;
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            defaultCellStyle.ForeColor = Color.Black;
            defaultCellStyle.SelectionBackColor = Color.FromArgb(232, 232, 232);
            defaultCellStyle.SelectionForeColor = Color.Black;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.DataGridViewCharts.DefaultCellStyle = defaultCellStyle;
            this.DataGridViewCharts.Dock = DockStyle.Fill;
            this.DataGridViewCharts.EditMode = DataGridViewEditMode.EditOnKeystroke;
            this.DataGridViewCharts.GridColor = Color.FromArgb(208, 215, 229);
            this.DataGridViewCharts.IsReadOnly = false;
            this.DataGridViewCharts.Location = new Point(0, 0);
            this.DataGridViewCharts.Margin = new Padding(2);
            this.DataGridViewCharts.MultiSelect = false;
            this.DataGridViewCharts.Name = "DataGridViewCharts";
            this.DataGridViewCharts.RowHeadersVisible = false;
            this.DataGridViewCharts.RowHeadersWidth = 40;
            rowsCellStyle.ForeColor = Color.Black;
            rowsCellStyle.SelectionBackColor = Color.FromArgb(232, 232, 232);
            rowsCellStyle.SelectionForeColor = Color.Black;
            this.DataGridViewCharts.RowsDefaultCellStyle = rowsCellStyle;
            this.DataGridViewCharts.RowTemplate.Height = 20;
            this.DataGridViewCharts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewCharts.Size = new Size(469, 277);
            this.DataGridViewCharts.StandardTab = true;
            this.DataGridViewCharts.TabIndex = 0;
            //
            // IsReadOnlyColumn
            //
            isReadOnlyCellStyle.ForeColor = Color.Black;
            isReadOnlyCellStyle.SelectionForeColor = Color.Black;
            this.IsReadOnlyColumn.DefaultCellStyle = isReadOnlyCellStyle;
            this.IsReadOnlyColumn.HeaderText = "";
            this.IsReadOnlyColumn.MinimumWidth = 22;
            this.IsReadOnlyColumn.Name = "IsReadOnlyColumn";
            this.IsReadOnlyColumn.ReadOnly = true;
            this.IsReadOnlyColumn.Resizable = DataGridViewTriState.False;
            this.IsReadOnlyColumn.Width = 22;
            //
            // IsPublishColumn
            //
            isPublishCellStyle.ForeColor = Color.Black;
            isPublishCellStyle.SelectionForeColor = Color.Black;
            this.IsPublishColumn.DefaultCellStyle = isPublishCellStyle;
            this.IsPublishColumn.HeaderText = "";
            this.IsPublishColumn.MinimumWidth = 22;
            this.IsPublishColumn.Name = "IsPublishColumn";
            this.IsPublishColumn.ReadOnly = true;
            this.IsPublishColumn.Resizable = DataGridViewTriState.False;
            this.IsPublishColumn.Width = 22;
            //
            // NameColumn
            //
            this.NameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NameColumn.DataPropertyName = "Name";
            nameCellStyle.ForeColor = Color.Black;
            nameCellStyle.SelectionForeColor = Color.Black;
            this.NameColumn.DefaultCellStyle = nameCellStyle;
            this.NameColumn.HeaderText = "Name";
            this.NameColumn.MinimumWidth = 6;
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.ReadOnly = true;
            this.NameColumn.Resizable = DataGridViewTriState.True;
            //
            // ToolStripCharts
            //
            this.ToolStripCharts.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolStripCharts.ImageScalingSize = new Size(20, 20);
            this.ToolStripCharts.Items.AddRange(new ToolStripItem[] { this.ChartsToolstripLabel, this.ToolStripButtonNewChart, this.ToolStripButtonCopyChart, this.ToolStripButtonDeleteChart, this.ToolStripButtonRenameChart, this.ToolStripButtonOpenChart, this.ToolStripButtonReadOnlyChart, this.ToolStripButtonPublishChart });
            this.ToolStripCharts.Location = new Point(0, 0);
            this.ToolStripCharts.Name = "ToolStripCharts";
            this.ToolStripCharts.RenderMode = ToolStripRenderMode.System;
            this.ToolStripCharts.Size = new Size(469, 27);
            this.ToolStripCharts.TabIndex = 1;
            this.ToolStripCharts.TabStop = true;
            //
            // ChartsToolstripLabel
            //
            this.ChartsToolstripLabel.BackColor = SystemColors.Control;
            this.ChartsToolstripLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            this.ChartsToolstripLabel.Name = "ChartsToolstripLabel";
            this.ChartsToolstripLabel.Size = new Size(42, 24);
            this.ChartsToolstripLabel.Text = "Charts";
            //
            // ToolStripButtonNewChart
            //
            this.ToolStripButtonNewChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonNewChart.Image = Resources.New16x16;
            this.ToolStripButtonNewChart.ImageTransparentColor = Color.White;
            this.ToolStripButtonNewChart.Name = "ToolStripButtonNewChart";
            this.ToolStripButtonNewChart.Size = new Size(24, 24);
            this.ToolStripButtonNewChart.Text = "New";
            //
            // ToolStripButtonCopyChart
            //
            this.ToolStripButtonCopyChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonCopyChart.Image = Resources.Copy16x16;
            this.ToolStripButtonCopyChart.ImageTransparentColor = Color.White;
            this.ToolStripButtonCopyChart.Name = "ToolStripButtonCopyChart";
            this.ToolStripButtonCopyChart.Size = new Size(24, 24);
            this.ToolStripButtonCopyChart.Text = "Copy";
            //
            // ToolStripButtonDeleteChart
            //
            this.ToolStripButtonDeleteChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonDeleteChart.Image = Resources.Delete16x16Viewer;
            this.ToolStripButtonDeleteChart.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonDeleteChart.Name = "ToolStripButtonDeleteChart";
            this.ToolStripButtonDeleteChart.Size = new Size(24, 24);
            this.ToolStripButtonDeleteChart.Text = "Delete";
            //
            // ToolStripButtonRenameChart
            //
            this.ToolStripButtonRenameChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonRenameChart.Image = Resources.Edit16x16;
            this.ToolStripButtonRenameChart.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonRenameChart.Name = "ToolStripButtonRenameChart";
            this.ToolStripButtonRenameChart.Size = new Size(24, 24);
            this.ToolStripButtonRenameChart.Text = "Rename";
            //
            // ToolStripButtonOpenChart
            //
            this.ToolStripButtonOpenChart.Alignment = ToolStripItemAlignment.Right;
            this.ToolStripButtonOpenChart.Image = Resources.Open16x16;
            this.ToolStripButtonOpenChart.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonOpenChart.Name = "ToolStripButtonOpenChart";
            this.ToolStripButtonOpenChart.Size = new Size(60, 24);
            this.ToolStripButtonOpenChart.Text = "Open";
            //
            // ToolStripButtonReadOnlyChart
            //
            this.ToolStripButtonReadOnlyChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonReadOnlyChart.Image = Resources.Lock16x16;
            this.ToolStripButtonReadOnlyChart.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonReadOnlyChart.Name = "ToolStripButtonReadOnlyChart";
            this.ToolStripButtonReadOnlyChart.Size = new Size(24, 24);
            this.ToolStripButtonReadOnlyChart.Text = "Read Only";
            //
            // ToolStripButtonPublishChart
            //
            this.ToolStripButtonPublishChart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ToolStripButtonPublishChart.Image = Resources.Publish16x16;
            this.ToolStripButtonPublishChart.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonPublishChart.Name = "ToolStripButtonPublishChart";
            this.ToolStripButtonPublishChart.Size = new Size(24, 24);
            this.ToolStripButtonPublishChart.Text = "Publish";
            //
            // ChartTransformerView
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.PanelMain);
            this.Margin = new Padding(2);
            this.Name = "ChartTransformerView";
            this.Size = new Size(469, 304);
            this.CtxMenuCharts.ResumeLayout(false);
            this.PanelMain.ResumeLayout(false);
            this.PanelMain.PerformLayout();
            this.PanelGrid.ResumeLayout(false);
            ((ISupportInitialize)this.DataGridViewCharts).EndInit();
            this.ToolStripCharts.ResumeLayout(false);
            this.ToolStripCharts.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
