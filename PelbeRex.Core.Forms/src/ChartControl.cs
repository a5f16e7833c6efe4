/*
 * Rebuilds the chart from a table of computed rows each time LoadChart runs. LoadChart first
 * stores the formats, chart type and X value type that later steps read, clears every series,
 * area, title and legend, then adds one area and title per Y descriptor. For each area,
 * AddPanelSeries scans all rows, creates a series the first time it sees a scenario, iteration and
 * series-type combination, and appends the row's point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Draws a results chart: one panel (chart area) for each Y variable, and in each panel one
    /// line or column series for each result scenario (and iteration), with its error bar
    /// series (YMin, YMax) when the chart has them. The points come from the chart computation
    /// (the rows Panel, Scenario, Transformer, Iteration, SeriesType, XValue, YValue).
    /// </summary>
    [ToolboxItem(false)]
    internal class ChartControl : UserControl
    {
        /// <summary>
        /// Built once in the constructor and refilled by every LoadChart; it fills the whole
        /// control.
        /// </summary>
        private readonly PelbeRexChart m_Chart;
        private readonly ChartColorPalette m_Palette = new ChartColorPalette();
        private ChartType m_ChartType = ChartType.Line;
        private ChartNumberStyle m_XNumberStyle = ChartNumberStyle.Number;
        /// <summary>
        /// Set by LoadChart and read by GetXAxisNumberFormat, which LoadChart calls for every
        /// panel.
        /// </summary>
        private int m_XDecimalPlaces;

        public ChartControl()
        {
            m_Chart = new PelbeRexChart();
            m_Chart.Dock = DockStyle.Fill;
            m_Chart.BackColor = Color.White;

            // The series colours, handed out in turn by GetNextColor.
            foreach (Color c in new[] { Color.SteelBlue, Color.DarkOrange, Color.ForestGreen, Color.Firebrick, Color.MediumPurple,
                Color.SaddleBrown, Color.HotPink, Color.Gray, Color.Olive, Color.DarkCyan })
            {
                m_Palette.AddColor(c);
            }

            // LoadChart uses these fonts for the chart title and each panel title; their setters
            // are private, so they stay as set here.
            this.ChartTitleFont = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold);
            this.PanelTitleFont = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.Controls.Add(m_Chart);
        }

        /// <summary>
        /// Gets the chart.
        /// </summary>
        public PelbeRexChart Chart
        {
            get { return m_Chart; }
        }

        public Font ChartTitleFont { get; private set; }

        public Font PanelTitleFont { get; private set; }

        /// <summary>
        /// Gets whether the chart draws lines or columns.
        /// </summary>
        public ChartType ChartType
        {
            get { return m_ChartType; }
        }

        public ChartNumberStyle PanelYAxisNumberStyle { get; private set; }

        public int PanelYAxisDecimalPlaces { get; private set; }

        public bool PanelYAxisThousandsSep { get; private set; }

        /// <summary>
        /// Gets the type of the X values: dates in a date-based library, else numbers.
        /// </summary>
        public ChartValueType AreaXAxisValueType { get; private set; }

        /// <summary>
        /// Gets whether the X axis shows a variable rather than time.
        /// </summary>
        public bool IsXVersusYChart { get; private set; }

        public Font GetChartLegendFont()
        {
            // When the chart has no legend, the control's own font stands in.
            return (m_Chart.Legends.Count > 0) ? m_Chart.Legends[0].Font : this.Font;
        }

        /// <summary>
        /// Gets the .NET format of the X values.
        /// </summary>
        public string GetXAxisNumberFormat()
        {
            if (this.AreaXAxisValueType == ChartValueType.DateTime)
            {
                return "yyyy-MM-dd";
            }

            // Numeric X labels never use a thousands separator, unlike the Y axis, which follows
            // its setting.
            return CoreShared.GetDotNetNumberFormat(m_XNumberStyle, m_XDecimalPlaces, false);
        }

        /// <summary>
        /// Draws the chart from the computed rows.
        /// </summary>
        public void LoadChart(string title, ChartSettingsHelper settings, DataTable output, ChartDescriptorCollection yDescriptors,
            bool isXVersusY, bool isDateTimeLibrary, ScenarioResultCollection scenarios)
        {
            // These values must be stored before any panel is built, because GetXAxisNumberFormat
            // and AddPanelSeries read them for each area and series.
            m_ChartType = settings.GetChartType();
            this.PanelYAxisNumberStyle = settings.GetPanelYAxisNumberStyle();
            this.PanelYAxisDecimalPlaces = settings.GetYAxisDecimalPlaces();
            this.PanelYAxisThousandsSep = settings.GetChartBool("PanelYAxisShowThousandsSep");
            m_XNumberStyle = settings.GetPanelXAxisNumberStyle();
            m_XDecimalPlaces = settings.GetXAxisDecimalPlaces();
            this.IsXVersusYChart = isXVersusY;
            this.AreaXAxisValueType = isDateTimeLibrary ? ChartValueType.DateTime : ChartValueType.Double;

            // Clearing everything lets LoadChart run again on the same control without leftover
            // panels or series.
            m_Chart.Series.Clear();
            m_Chart.ChartAreas.Clear();
            m_Chart.Titles.Clear();
            m_Chart.Legends.Clear();

            Title chartTitle = new Title(title, Docking.Top, this.ChartTitleFont, Color.Black);
            m_Chart.Titles.Add(chartTitle);

            Legend legend = new Legend("Legend");
            legend.Docking = Docking.Bottom;
            legend.Alignment = StringAlignment.Center;
            m_Chart.Legends.Add(legend);

            Dictionary<int, Scenario> scenarioLookup = new Dictionary<int, Scenario>();

            foreach (Scenario s in scenarios)
            {
                // Indexed by Id for the per-row lookup; a repeated Id keeps the last scenario.
                scenarioLookup[s.Id] = s;
            }

            string yFormat = CoreShared.GetDotNetNumberFormat(this.PanelYAxisNumberStyle, this.PanelYAxisDecimalPlaces, this.PanelYAxisThousandsSep);
            // A thickness of zero or less becomes 1, so Y lines stay visible.
            int lineThickness = Math.Max(1, settings.GetPanelLineThickness());

            foreach (ChartDescriptor d in yDescriptors)
            {
                PelbeRexChartArea area = new PelbeRexChartArea();
                area.Name = "Panel-" + d.Id.ToString(CultureInfo.InvariantCulture);
                area.VariableName = d.VariableName;
                area.DataSheetName = d.DatasheetName;
                area.AxisX.MajorGrid.LineColor = Color.LightGray;
                area.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
                area.AxisY.MajorGrid.LineColor = Color.LightGray;
                area.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
                area.AxisY.LabelStyle.Format = yFormat;
                area.AxisX.LabelStyle.Format = this.GetXAxisNumberFormat();
                // Columns get axis margins so the outermost columns are not cut at the panel edge;
                // lines run edge to edge.
                area.AxisX.IsMarginVisible = (m_ChartType == ChartType.Column);
                m_Chart.ChartAreas.Add(area);

                string panelTitle = (d.DisaggregateTitle == null) ? d.DisplayName : d.DisplayName + " - " + d.DisaggregateTitle;
                Title t = new Title(panelTitle, Docking.Top, this.PanelTitleFont, Color.Black);
                t.DockedToChartArea = area.Name;
                t.IsDockedInsideChartArea = false;
                m_Chart.Titles.Add(t);
                area.ChartTitle = t;

                // Each panel restarts the palette, so colours follow the order in which series
                // first appear in that panel; a scenario keeps its colour across panels when its
                // rows come in the same order.
                m_Palette.Rewind();
                // Scenario names go into the legend only when there is more than one scenario; a
                // panel with no usable rows gets a message instead.
                area.HasData = this.AddPanelSeries(area, d.Id, output, scenarioLookup, lineThickness, scenarios.Count > 1);

                if (!area.HasData)
                {
                    area.NoDataMessage = "No data for this variable.";
                }
            }

            m_Chart.Invalidate();
        }

        /// <summary>
        /// Each call scans every output row, so building all panels reads the table once per
        /// descriptor. Returns true when at least one point was added.
        /// </summary>
        private bool AddPanelSeries(PelbeRexChartArea area, int panelId, DataTable output, Dictionary<int, Scenario> scenarios, int lineThickness, bool showScenarioNames)
        {
            Dictionary<string, PelbeRexChartSeries> series = new Dictionary<string, PelbeRexChartSeries>();
            bool hasData = false;

            foreach (DataRow dr in output.Rows)
            {
                // Rows for other panels are skipped, as are rows with a null X or Y, so a panel
                // whose rows all lack values shows the no-data message.
                if (Convert.ToInt32(dr["Panel"], CultureInfo.InvariantCulture) != panelId || dr["YValue"] == DBNull.Value || dr["XValue"] == DBNull.Value)
                {
                    continue;
                }

                int scenarioId = Convert.ToInt32(dr["Scenario"], CultureInfo.InvariantCulture);
                int? iteration = (dr["Iteration"] == DBNull.Value) ? (int?)null : Convert.ToInt32(dr["Iteration"], CultureInfo.InvariantCulture);
                string seriesType = Convert.ToString(dr["SeriesType"], CultureInfo.InvariantCulture);
                // A null iteration concatenates as empty text: scenario 3, no iteration, type Y
                // gives "3::Y", and iteration 2 of type YMin gives "3:2:YMin".
                string key = scenarioId.ToString(CultureInfo.InvariantCulture) + ":" + iteration + ":" + seriesType;

                PelbeRexChartSeries s;

                if (!series.TryGetValue(key, out s))
                {
                    Scenario scenario;
                    // A scenario Id not in the collection leaves the series without a scenario,
                    // and its legend text falls back to the Id.
                    scenarios.TryGetValue(scenarioId, out scenario);

                    s = new PelbeRexChartSeries();
                    s.Name = area.Name + ":" + key;
                    s.ChartArea = area.Name;
                    s.Scenario = scenario;
                    s.Iteration = iteration;
                    // Any series type other than "Y" counts as an error bar: thin border and no
                    // legend entry.
                    s.IsErrorBarSeries = (seriesType != "Y");
                    s.ChartType = (m_ChartType == ChartType.Column) ? SeriesChartType.Column : SeriesChartType.Line;
                    s.BorderWidth = s.IsErrorBarSeries ? 1 : lineThickness;
                    s.XValueType = this.AreaXAxisValueType;
                    s.LegendText = (scenario == null) ? scenarioId.ToString(CultureInfo.InvariantCulture) : scenario.DisplayName;
                    // series.Count includes error bar series already made in this panel, so legend
                    // entries stop once 50 series of any kind exist.
                    s.IsVisibleInLegend = (!s.IsErrorBarSeries && showScenarioNames && series.Count < 50);

                    if (iteration.HasValue)
                    {
                        s.LegendText += " (Iteration " + iteration.Value.ToString(CultureInfo.CurrentCulture) + ")";
                    }

                    PelbeRexChartSeries ySeries;

                    // An error bar series follows its Y series' colour only if a Y row for the
                    // same scenario and iteration came earlier in the table; otherwise it takes
                    // the next palette colour like a Y series.
                    if (s.IsErrorBarSeries && series.TryGetValue(scenarioId.ToString(CultureInfo.InvariantCulture) + ":" + iteration + ":Y", out ySeries))
                    {
                        // An alpha of 128 out of 255 draws the bounds about half transparent in
                        // the Y series' colour.
                        s.Color = Color.FromArgb(128, ySeries.Color);
                        s.BorderDashStyle = ChartDashStyle.Dash;
                    }
                    else
                    {
                        s.Color = m_Palette.GetNextColor();
                    }

                    s.ToolTip = s.LegendText + ": #VALY";
                    series.Add(key, s);
                    m_Chart.Series.Add(s);
                }

                // The computation writes the values as text in the current culture.
                double y = double.Parse(Convert.ToString(dr["YValue"], CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture);
                string xText = Convert.ToString(dr["XValue"], CultureInfo.CurrentCulture);

                if (this.AreaXAxisValueType == ChartValueType.DateTime)
                {
                    // In a date library the X text must be exactly yyyy-MM-dd; any other text
                    // throws a FormatException out of LoadChart.
                    s.Points.AddXY(DateTime.ParseExact(xText, "yyyy-MM-dd", CultureInfo.InvariantCulture), y);
                }
                else
                {
                    // NumberStyles.Any accepts signs, exponents, thousands separators and currency
                    // symbols in the current culture, matching how the Y value is read.
                    s.Points.AddXY(double.Parse(xText, NumberStyles.Any, CultureInfo.CurrentCulture), y);
                }

                hasData = true;
            }

            return hasData;
        }
    }
}
