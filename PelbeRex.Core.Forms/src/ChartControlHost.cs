/*
 * Shows one results chart as a checkbox tree of the chart's variables beside a chart surface with
 * a tool strip. Initialize must run first: it stores the chart id that every later handler uses,
 * and fills the tree. InternalRefreshCharts rebuilds the output table and panel descriptors from
 * the project's results and loads them into the chart control. Checking a variable, switching the
 * chart type or pressing Refresh first saves the change through VizManager or ChartSettingsHelper,
 * then redraws. ViewData pivots the last kept output into a table, and ZoomPanel opens the clicked
 * panel in its own view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The window of a results chart: the chart's variables on the left (checked variables are
    /// the chart's panels) and the chart of the project's results on the right, with tools to
    /// switch between lines and columns, refresh, view the data and zoom into one panel.
    /// </summary>
    [ToolboxItem(false)]
    internal class ChartControlHost : PelbeRexView
    {
        private readonly SplitContainer m_Split;
        private readonly ChartCriteriaTree m_Tree;
        private readonly ToolStrip m_ToolStrip;
        private readonly ToolStripButton m_ButtonLine;
        private readonly ToolStripButton m_ButtonColumn;
        private readonly ChartControl m_ChartControl;
        /// <summary>
        /// Set by Initialize and read by every handler, so the chart must be initialized before any
        /// button, menu or tree event fires.
        /// </summary>
        private int m_ChartId;
        /// <summary>
        /// True only while Initialize builds the tree, so that Tree_AfterCheck ignores the Checked
        /// values set during loading instead of saving criteria and redrawing once for each node.
        /// </summary>
        private bool m_Loading;
        /// <summary>
        /// m_Output and m_Descriptors are set together by the last refresh that got past the
        /// simulator; both stay null until then, and ViewData returns early on a null m_Output.
        /// </summary>
        private DataTable m_Output;
        private ChartDescriptorCollection m_Descriptors;

        public ChartControlHost()
        {
            m_Tree = new ChartCriteriaTree();
            m_Tree.Dock = DockStyle.Fill;
            m_Tree.BorderStyle = BorderStyle.None;
            m_Tree.HasCheckBoxes = true;
            m_Tree.ShowLines = false;
            m_Tree.ItemHeight = 20;
            m_Tree.AfterCheck += this.Tree_AfterCheck;

            m_ToolStrip = new ToolStrip();
            m_ToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            m_ToolStrip.Renderer = new PelbeRexToolStripRender();
            m_ToolStrip.BackColor = Color.White;
            // The Line and Column buttons only call SetChartType; their checked state is set by
            // UpdateChartTypeButtons, which runs after the setting is saved.
            m_ButtonLine = new ToolStripButton("Line", Resources.Chart16x16, (s, e) => this.SetChartType(ChartType.Line));
            m_ButtonColumn = new ToolStripButton("Column", Resources.ColumnChart16x16, (s, e) => this.SetChartType(ChartType.Column));
            m_ToolStrip.Items.Add(m_ButtonLine);
            m_ToolStrip.Items.Add(m_ButtonColumn);
            m_ToolStrip.Items.Add(new ToolStripSeparator());
            m_ToolStrip.Items.Add(new ToolStripButton("Refresh", null, (s, e) => this.InternalRefreshCharts()));
            m_ToolStrip.Items.Add(new ToolStripButton("View Data", Resources.Document16x16, (s, e) => this.ViewData()));

            m_ChartControl = new ChartControl();
            m_ChartControl.Dock = DockStyle.Fill;

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Zoom", Resources.ZoomIn16x16, (s, e) => this.ZoomPanel());
            menu.Items.Add("View Data...", Resources.Document16x16, (s, e) => this.ViewData());
            // The menu is attached to the inner chart, so ZoomPanel finds the panel from the
            // chart's last mouse click position rather than from the menu.
            m_ChartControl.Chart.ContextMenuStrip = menu;

            m_Split = new SplitContainer();
            m_Split.Dock = DockStyle.Fill;
            m_Split.Panel1.Controls.Add(m_Tree);
            m_Split.Panel2.Controls.Add(m_ChartControl);
            // The fill-docked chart is added before the top-docked tool strip so the strip keeps
            // its band and the chart takes the remaining space.
            m_Split.Panel2.Controls.Add(m_ToolStrip);

            this.Image16x16 = Resources.Chart16x16;
            this.BackColor = Color.White;
            this.Controls.Add(m_Split);
        }

        /// <summary>
        /// Loads the chart's variables into the tree.
        /// </summary>
        public void Initialize(int chartId, DataStore store)
        {
            m_ChartId = chartId;

            VizManager vizManager = new VizManager();
            // The tree mirrors this layout's groups; the variables list supplies the data for each
            // variable node.
            Layout layout = CoreShared.GetChartVariableLayoutCheckExists(this.Project, store);
            List<ChartVariable> variables = vizManager.GetChartVariables(layout, this.Project, store);
            ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "Criteria", this.Library);
            ChartSettingsHelper settings = new ChartSettingsHelper(chartId, this.Project);

            // The flag is cleared in a finally block so that a failure while adding nodes cannot
            // leave the tree ignoring every later check.
            m_Loading = true;

            try
            {
                m_Tree.Nodes.Clear();
                this.AddNodes(m_Tree.Nodes, layout.Items, variables, criteria);
                m_Tree.ExpandAll();
            }
            finally
            {
                m_Loading = false;
            }

            // A read-only chart disables the tree so its criteria cannot change; SetChartType
            // checks the same setting.
            m_Tree.Enabled = !settings.GetChartBool("IsReadOnly");
            this.UpdateChartTypeButtons(settings.GetChartType());
        }

        /// <summary>
        /// Computes the chart from the project's results and draws it.
        /// </summary>
        public void InternalRefreshCharts()
        {
            // Any failure while computing or drawing is shown in a message box; if it happens
            // before the simulator's output is kept, m_Output and m_Descriptors hold the previous
            // refresh's values.
            try
            {
                using (new HourGlass())
                {
                    using (DataStore store = this.Library.CreateDataStore())
                    {
                        VizManager vizManager = new VizManager();
                        DataRow chartRow = CoreShared.GetChartRow(m_ChartId, this.Library);
                        Layout layout = CoreShared.GetChartVariableLayoutCheckExists(this.Project, store);
                        // The "Criteria" entry holds the selected variables that become panels,
                        // while "CriteriaXVariable" names an optional X variable; a null X
                        // descriptor is passed to LoadChart as false.
                        ChartCriteria criteriaY = vizManager.GetChartCriteria(m_ChartId, "Criteria", this.Library);
                        ChartCriteria criteriaX = vizManager.GetChartCriteria(m_ChartId, "CriteriaXVariable", this.Library);
                        ChartDescriptor descriptorX = vizManager.GetChartXVariableDescriptor(m_ChartId, criteriaX, this.Project, store);
                        ChartDescriptorCollection descriptors = vizManager.GetChartDescriptors(m_ChartId, criteriaY, this.Project, store);
                        List<int?> transformers = vizManager.GetChartSelectedTransformers(criteriaY, this.Project, store);

                        // The simulator builds the output table from the project's results; its
                        // Output is kept for ViewData and drawn by the chart control.
                        VizManagerChartSimulator simulator = new VizManagerChartSimulator(
                            m_ChartId, chartRow, this.Project, layout, descriptorX, descriptors, transformers, this.Project.Results, store);

                        m_Output = simulator.Output;
                        m_Descriptors = descriptors;

                        m_ChartControl.LoadChart(Convert.ToString(chartRow["Name"], CultureInfo.CurrentCulture),
                            new ChartSettingsHelper(m_ChartId, this.Project), simulator.Output, descriptors,
                            descriptorX != null, CoreShared.IsDateTimeBasedLibrary(this.Library), this.Project.Results);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox("The chart could not be drawn.", ex);
            }
        }

        /// <summary>
        /// Walks the layout recursively. A group node is added only if some descendant produced a
        /// node, so empty groups are dropped. Each variable whose Name equals the item's name gives
        /// one node, checked when the criteria select it; an item with no matching variable gives
        /// none.
        /// </summary>
        private void AddNodes(TreeNodeCollection nodes, LayoutItemCollection items, List<ChartVariable> variables, ChartCriteria criteria)
        {
            foreach (LayoutItem item in items)
            {
                if (item.IsGroup)
                {
                    ChartCriteriaGroupNode group = new ChartCriteriaGroupNode(item.DisplayName);
                    group.IsBold = true;
                    this.AddNodes(group.Nodes, item.Items, variables, criteria);

                    if (group.Nodes.Count > 0)
                    {
                        nodes.Add(group);
                    }

                    continue;
                }

                foreach (ChartVariable v in variables)
                {
                    if (v.Name != item.Name)
                    {
                        continue;
                    }

                    ChartCriteriaVariableNode node = new ChartCriteriaVariableNode(v.DataSheetName, v.Name, v.ColumnName, v.DisplayName,
                        v.SkipTimestepZero, null, false, v.FilterColumns, v.VariableSourceColumnName, v.VariableSourceValue, v.SubsetFilter);

                    node.Checked = criteria.IsVariableSelected(v.Name);
                    nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Group nodes fail the cast and are ignored. The criteria are read again from the library,
        /// so the saved selection is always the one changed, then saved to the project before the
        /// redraw.
        /// </summary>
        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            ChartCriteriaVariableNode node = e.Node as ChartCriteriaVariableNode;

            if (m_Loading || node == null)
            {
                return;
            }

            VizManager vizManager = new VizManager();
            ChartCriteria criteria = vizManager.GetChartCriteria(m_ChartId, "Criteria", this.Library);

            criteria.SelectVariable(node.VariableName, node.Checked);
            vizManager.SetChartCriteria(m_ChartId, criteria, "Criteria", this.Project);
            // Repaints the tree so the changed check mark shows before the slower chart refresh
            // runs.
            m_Tree.Invalidate();

            this.InternalRefreshCharts();
        }

        private void SetChartType(ChartType chartType)
        {
            ChartSettingsHelper settings = new ChartSettingsHelper(m_ChartId, this.Project);

            // On a read-only chart nothing is saved and the buttons keep their state.
            if (settings.GetChartBool("IsReadOnly"))
            {
                return;
            }

            settings.SetChartType(chartType);
            this.UpdateChartTypeButtons(chartType);
            this.InternalRefreshCharts();
        }

        private void UpdateChartTypeButtons(ChartType chartType)
        {
            // At most one button is checked; a chart type other than Line or Column unchecks both.
            m_ButtonLine.Checked = (chartType == ChartType.Line);
            m_ButtonColumn.Checked = (chartType == ChartType.Column);
        }

        /// <summary>
        /// Shows the drawn values in a table: one row for each scenario, iteration and X value,
        /// and one column for each panel.
        /// </summary>
        private void ViewData()
        {
            if (m_Output == null)
            {
                return;
            }

            ChartExportTable table = new ChartExportTable("Chart");
            // The first three columns (Scenario, Iteration, X) stay frozen while panel columns
            // scroll.
            table.NumFrozenColumns = 3;
            table.Columns.Add(new ChartExportColumn("Scenario", typeof(int)) { Caption = "Scenario ID" });
            table.Columns.Add(new ChartExportColumn("Iteration", typeof(int)));
            // The X column is typed DateTime when the chart's X axis holds dates, otherwise
            // double.
            table.Columns.Add(new ChartExportColumn("XAxisValue", (m_ChartControl.AreaXAxisValueType == System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime) ? typeof(DateTime) : typeof(double)) { Caption = "X" });

            foreach (ChartDescriptor d in m_Descriptors)
            {
                // One column per panel, named "Panel-" plus the descriptor's Id, so that each
                // output row's Panel value picks its column.
                table.Columns.Add(new ChartExportColumn("Panel-" + d.Id.ToString(CultureInfo.InvariantCulture), typeof(double)) { Caption = d.DisplayName });
            }

            // Maps a scenario, iteration and X value to its table row, so that the Y values of all
            // panels at the same point share one row.
            Dictionary<string, DataRow> rows = new Dictionary<string, DataRow>();

            foreach (DataRow dr in m_Output.Rows)
            {
                // Keeps only Y-series rows that have both an X and a Y value.
                if (Convert.ToString(dr["SeriesType"], CultureInfo.InvariantCulture) != "Y" || dr["XValue"] == DBNull.Value || dr["YValue"] == DBNull.Value)
                {
                    continue;
                }

                // For scenario 3, iteration 1 and X value 5 the key is "3:1:5"; each Y row with
                // that key fills another panel column of the same table row, and a repeated panel
                // overwrites the earlier value.
                string key = dr["Scenario"] + ":" + dr["Iteration"] + ":" + dr["XValue"];
                DataRow row;

                if (!rows.TryGetValue(key, out row))
                {
                    row = table.NewRow();
                    row["Scenario"] = dr["Scenario"];
                    row["Iteration"] = dr["Iteration"];
                    string x = Convert.ToString(dr["XValue"], CultureInfo.CurrentCulture);
                    // Date X values are parsed with the exact invariant pattern yyyy-MM-dd;
                    // numeric ones with the current culture.
                    row["XAxisValue"] = (table.Columns["XAxisValue"].DataType == typeof(DateTime)) ?
                        (object)DateTime.ParseExact(x, "yyyy-MM-dd", CultureInfo.InvariantCulture) : double.Parse(x, NumberStyles.Any, CultureInfo.CurrentCulture);
                    table.Rows.Add(row);
                    rows.Add(key, row);
                }

                row["Panel-" + Convert.ToString(dr["Panel"], CultureInfo.InvariantCulture)] =
                    double.Parse(Convert.ToString(dr["YValue"], CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture);
            }

            ViewDataControl view = (ViewDataControl)this.Session.CreatePelbeRexView(typeof(ViewDataControl), this.Project);
            // The first chart title names the data view, with "Chart" used when the chart has no
            // title.
            string title = m_ChartControl.Chart.Titles.Count > 0 ? m_ChartControl.Chart.Titles[0].Text : "Chart";

            view.Initialize(table, title, m_ChartControl, this.Project.Results);
            this.Session.Application.HostView(view, title + " (Data)", new object());
        }

        /// <summary>
        /// Shows the panel under the mouse on its own.
        /// </summary>
        private void ZoomPanel()
        {
            // Returns null when the last click was not on a panel, and then no zoom view is
            // opened.
            PelbeRexChartArea area = m_ChartControl.Chart.GetChartAreaFromPoint(m_ChartControl.Chart.LastMouseClickPosition);

            if (area == null)
            {
                return;
            }

            ZoomChartControl view = (ZoomChartControl)this.Session.CreatePelbeRexView(typeof(ZoomChartControl), this.Project);
            view.Initialize(area, m_ChartControl);
            this.Session.Application.HostView(view, area.ChartTitle.Text, new object());
        }
    }
}
