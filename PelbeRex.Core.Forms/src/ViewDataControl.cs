/*
 * Shows a chart's export table in a read-only grid and lets the user send it to Excel. Initialize
 * must run after construction: it stores the table, the scenarios and the source chart, builds one
 * formatted grid column per table column, and binds the grid to a sorted view of the table. The
 * Export handler later uses those stored values to write the data and a scenario-names table to
 * Excel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    partial class ViewDataControl : PelbeRexView
    {
        private ChartExportTable m_data;
        private ChartControl m_chartControl;
        private ScenarioResultCollection m_scenarios;

        private bool disposed = false;
        private IContainer components;

        internal BasePanel PanelMain;
        internal BaseDataGridView DataGridViewMain;
        internal Button ButtonExport;
        internal Label LabelChartName;

        public ViewDataControl()
        {
            this.InitializeComponent();
            ButtonExport.Click += ButtonExport_Click;
        }

        public void Initialize(ChartExportTable data, string chartTitle, ChartControl chartControl, ScenarioResultCollection scenarios)
        {
            m_data = data;
            m_scenarios = scenarios;
            m_chartControl = chartControl;
            LabelChartName.Text = chartTitle;
            // Export needs Excel, so the button stays disabled when the session reports that Excel
            // is not installed.
            ButtonExport.Enabled = (this.Session.ExcelInstalled);

            // Number formats

            string valueNumFormat = CoreShared.GetDotNetNumberFormat(chartControl.PanelYAxisNumberStyle, chartControl.PanelYAxisDecimalPlaces, chartControl.PanelYAxisThousandsSep);
            // Value columns follow the panel's Y-axis style, decimal places and thousands
            // separator, while the X-axis column takes the chart's own X-axis format.
            string xAxisNumFormat = chartControl.GetXAxisNumberFormat();

            // Create the columns

            for (int i = 0; i < data.Columns.Count; i++)
            {
                DataColumn dataCol = data.Columns[i];

                // DataPropertyName matches the table column name, so the DataView bound at the end
                // fills this column.
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn
                {
                    Name = dataCol.ColumnName,
                    HeaderText = dataCol.Caption,
                    DataPropertyName = dataCol.ColumnName
                };

                col.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
                col.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
                col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                // Formats are chosen by column name. Iteration shows as a whole number, XAxisValue
                // uses the X-axis format, and Transformer is left-aligned text with no format.
                // Every other column is treated as a value, so any new non-numeric column would
                // also get the value format.
                if (dataCol.ColumnName == "Iteration")
                {
                    col.DefaultCellStyle.Format = "d";
                }
                else if (dataCol.ColumnName == "XAxisValue")
                {
                    col.DefaultCellStyle.Format = xAxisNumFormat;
                }
                else if (dataCol.ColumnName == "Transformer")
                {
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                }
                else
                {
                    col.DefaultCellStyle.Format = valueNumFormat;
                }

                this.DataGridViewMain.Columns.Add(col);
            }

            this.DataGridViewMain.ReadOnly = true;
            this.DataGridViewMain.RowHeadersVisible = false;
            this.DataGridViewMain.BackgroundColor = CoreFormsConstants.COLOR_CHILD_WINDOW_BACKGROUND;
            // Columns are added before the data source is set. The view keeps only current rows,
            // sorted by the spec built from the table, and applies no row filter.
            this.DataGridViewMain.DataSource = new DataView(m_data, null, CoreFormsShared.ChartExportCreateSortSpec(m_data), DataViewRowState.CurrentRows);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag stops a second Dispose call from disposing the container again.
            // base.Dispose runs in every case.
            if (disposing && !disposed)
            {
                if (components != null) 
                {
                    components.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }

        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // The workbook gets two tables: the grid's data and a table of scenario names built
            // from the stored scenarios.
            List<ChartExportTable> tables = new List<ChartExportTable>() { m_data, CoreFormsShared.CreateScenarioNamesTable(m_scenarios) };

            try
            {
                // The chart's X value type and X-versus-Y flag are passed along with a date
                // format. Any failure is shown in a message box rather than thrown on.
                CoreFormsShared.ExportTablesToExcel(tables, 1, 1, m_chartControl.AreaXAxisValueType, m_chartControl.IsXVersusYChart, "yyyy-MM-dd");
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
            }
        }
    }
}
