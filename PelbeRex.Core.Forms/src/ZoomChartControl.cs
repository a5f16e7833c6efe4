/*
 * Rebuilds one panel of a chart as a standalone chart with X-axis zoom, and lets the user copy it
 * to the clipboard as a PNG. Initialize first clones the source fonts. It then copies the area,
 * its series, the chart-wide titles and the legends into a new chart whose single area is named
 * SingleArea. Next it resets the Y limits if that area has no data, and last it adds the chart to
 * the control. The cloned fonts belong to this control and are freed in Dispose, while the source
 * chart's fonts are left alone.
 */
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System;
using System.Drawing.Imaging;

namespace PelbeRex.Core.Forms
{
    partial class ZoomChartControl : PelbeRexView
    {
        private PelbeRexChart m_chart;
        private Font m_titleFont;
        private Font m_legendFont;
        private Font m_panelTitleFont;
        private IContainer m_components = null;
        private ContextMenuStrip CtxMenuStripMain = null;
        private ToolStripMenuItem CtxMenuItemCopy = null;

        public ZoomChartControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (!this.IsDisposed))
            {
                // Relies on Initialize having run, since the fonts are set only there.
                m_titleFont.Dispose();
                m_legendFont.Dispose();
                m_panelTitleFont.Dispose();
                if (m_components != null)
                    m_components.Dispose();
            }

            base.Dispose(disposing);
        }

        public void Initialize(PelbeRexChartArea sourceArea, ChartControl sourceChart)
        {
            m_chart = new PelbeRexChart();
            m_chart.Dock = DockStyle.Fill;
            // The fonts are cloned first because the area, title and legend steps below assign
            // them. Cloning also lets Dispose free them without touching the source chart.
            m_titleFont = (Font)sourceChart.ChartTitleFont.Clone();
            m_legendFont = (Font)sourceChart.GetChartLegendFont().Clone();
            m_panelTitleFont = (Font)sourceChart.PanelTitleFont.Clone();

            // Order matters. The area must exist under the name SingleArea before the series that
            // point to it are added, and ApplyAutoScale needs the series in place to tell whether
            // the area has any non-empty point.
            CreateChartArea(sourceArea, sourceChart);
            CreateSeries(sourceArea, sourceChart);
            CreateTitles(sourceChart);
            CreateLegends(sourceChart);
            ApplyAutoScale();

            this.Controls.Add(m_chart);
        }

        // Private methods

        private void CreateChartArea(PelbeRexChartArea sourceArea, ChartControl sourceChart)
        {
            PelbeRexChartArea newArea = new PelbeRexChartArea();
            newArea.Name = "SingleArea";
            m_chart.ChartAreas.Add(newArea);

            // Only a visible panel title is copied. The new title docks above the area, outside it
            // and centred, and the area's ChartTitle is pointed at it.
            if (sourceArea.ChartTitle.Visible)
            {
                Title chartTitle = new Title(sourceArea.ChartTitle.Text, Docking.Top);
                m_chart.Titles.Add(chartTitle);
                newArea.ChartTitle = chartTitle;
                chartTitle.DockedToChartArea = newArea.Name;
                chartTitle.IsDockedInsideChartArea = false;
                chartTitle.Alignment = ContentAlignment.MiddleCenter;
                chartTitle.Font = m_panelTitleFont;
            }

            // X Axis
            newArea.AxisX.MajorGrid.LineColor = Color.LightGray;
            newArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            newArea.AxisX.MinorGrid.LineColor = Color.LightGray;
            newArea.AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
            // Range, interval and label format come from the source axis, so the zoomed chart
            // starts with the same X extent and labelling.
            newArea.AxisX.Minimum = sourceArea.AxisX.Minimum;
            newArea.AxisX.Maximum = sourceArea.AxisX.Maximum;
            newArea.AxisX.Interval = sourceArea.AxisX.Interval;
            newArea.AxisX.IntervalType = sourceArea.AxisX.IntervalType;
            newArea.AxisX.LabelStyle.Format = sourceArea.AxisX.LabelStyle.Format;
            newArea.AxisX.MajorGrid.Enabled = sourceArea.AxisX.MajorGrid.Enabled;
            newArea.AxisX.MajorTickMark.Enabled = sourceArea.AxisX.MajorTickMark.Enabled;
            newArea.AxisX.MinorGrid.Enabled = sourceArea.AxisX.MinorGrid.Enabled;
            newArea.AxisX.MinorTickMark.Enabled = sourceArea.AxisX.MinorTickMark.Enabled;

            // Custom labels are rebuilt from their text and positions only, so any other label
            // styling keeps the library defaults.
            foreach (CustomLabel oldLabel in sourceArea.AxisX.CustomLabels)
            {
                CustomLabel newLabel = new CustomLabel
                {
                    Text = oldLabel.Text,
                    FromPosition = oldLabel.FromPosition,
                    ToPosition = oldLabel.ToPosition
                };

                newArea.AxisX.CustomLabels.Add(newLabel);
            }

            if (sourceChart.AreaXAxisValueType == ChartValueType.DateTime)
            {
                // For a DateTime X axis with no custom labels, the axis labels are hidden
                // altogether.
                if (newArea.AxisX.CustomLabels.Count == 0)
                {
                    newArea.AxisX.LabelStyle.Enabled = false;
                }
            }

            // Y Axis

            newArea.AxisY.MajorGrid.LineColor = Color.LightGray;
            newArea.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            newArea.AxisY.MinorGrid.LineColor = Color.LightGray;
            newArea.AxisY.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
            newArea.AxisY.IsStartedFromZero = sourceArea.AxisY.IsStartedFromZero;
            // FixedCount keeps the number of Y intervals fixed while the range is worked out. Only
            // the Minimum is copied from the source, and ApplyAutoScale may reset it.
            newArea.AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
            newArea.AxisY.LabelStyle.Format = sourceArea.AxisY.LabelStyle.Format;
            newArea.AxisY.LabelStyle.Format = sourceArea.AxisY.LabelStyle.Format;
            newArea.AxisY.MajorGrid.Enabled = sourceArea.AxisY.MajorGrid.Enabled;
            newArea.AxisY.MajorTickMark.Enabled = sourceArea.AxisY.MajorTickMark.Enabled;
            newArea.AxisY.MinorGrid.Enabled = sourceArea.AxisY.MinorGrid.Enabled;
            newArea.AxisY.MinorTickMark.Enabled = sourceArea.AxisY.MinorTickMark.Enabled;
            newArea.AxisY.Minimum = sourceArea.AxisY.Minimum;

            // Strip lines are rebuilt from their interval, offset, width and border settings.
            foreach (StripLine line in sourceArea.AxisY.StripLines)
            {
                StripLine newLine = new StripLine
                {
                    Interval = line.Interval,
                    IntervalOffset = line.IntervalOffset,
                    StripWidth = line.StripWidth,
                    BorderWidth = line.BorderWidth,
                    BorderColor = line.BorderColor,
                    BorderDashStyle = line.BorderDashStyle
                };

                newArea.AxisY.StripLines.Add(newLine);
            }

            // Zoom

            newArea.CursorX.IsUserEnabled = true;
            // With the X cursor and its user selection turned on and the X scale view zoomable,
            // dragging across the plot selects an X range to zoom into.
            newArea.CursorX.IsUserSelectionEnabled = true;
            newArea.AxisX.ScaleView.Zoomable = true;
        }

        private void CreateSeries(PelbeRexChartArea sourceArea, ChartControl sourceChart)
        {
            // The foreach casts each series, so every series in the source chart must be a
            // PelbeRexChartSeries. Only the series in the source area are copied, and each is
            // moved onto SingleArea.
            foreach (PelbeRexChartSeries series in sourceChart.Chart.Series)
            {
                if (series.ChartArea == sourceArea.Name)
                {
                    // The copy's ToolTip is filled from the source's ToolTipInternal rather than
                    // from its ToolTip.
                    PelbeRexChartSeries newSeries = new PelbeRexChartSeries
                    {
                        Name = series.Name,
                        ChartArea = "SingleArea",
                        ChartType = series.ChartType,
                        Color = series.Color,
                        IsVisibleInLegend = series.IsVisibleInLegend,
                        Scenario = series.Scenario,
                        ToolTip = series.ToolTipInternal,
                        YValuesPerPoint = series.YValuesPerPoint,
                        MarkerSize = series.MarkerSize,
                        MarkerStyle = series.MarkerStyle,
                        XValueType = series.XValueType, 
                        BorderWidth = series.BorderWidth
                    };

                    if (newSeries.YValuesPerPoint == 3)
                        newSeries["DrawSideBySide"] = "True";

                    // Add in data points

                    foreach (DataPoint point in series.Points)
                    {
                        // Points are cloned so the source series keeps its own DataPoint objects.
                        newSeries.Points.Add(point.Clone());
                    }

                    m_chart.Series.Add(newSeries);
                }
            }
        }

        private void CreateTitles(ChartControl sourceChart)
        {
            foreach (Title title in sourceChart.Chart.Titles)
            {
                // Only chart-wide titles, those with DockedToChartArea set to NotSet, are copied.
                // The panel's own title was added in CreateChartArea, and titles of other panels
                // are left out.
                if (title.DockedToChartArea == "NotSet")
                {
                    m_chart.Titles.Add(new Title(title.Text, title.Docking, m_titleFont, Color.Black));
                }
            }
        }

        private void CreateLegends(ChartControl sourceChart)
        {
            foreach (Legend sourceLegend in sourceChart.Chart.Legends)
            {
                // Each source legend yields a legend named ScenarioLegend with the same docking
                // and the cloned legend font.
                Legend currentLegend = new Legend("ScenarioLegend");
                currentLegend.Docking = sourceLegend.Docking;
                currentLegend.Font = m_legendFont;

                // Custom items carry over their name and colour only.
                foreach (LegendItem item in sourceLegend.CustomItems)
                {
                    LegendItem newItem = new LegendItem
                    {
                        Name = item.Name,
                        Color = item.Color
                    };

                    currentLegend.CustomItems.Add(newItem);
                }

                m_chart.Legends.Add(currentLegend);
            }
        }

        private void ApplyAutoScale()
        {
            // Perform autoscale that typically happens when storing/rendering a chart

            foreach (PelbeRexChartArea area in m_chart.ChartAreas)
            {
                // The chart holds only the SingleArea area, so this check runs once.
                if (CoreFormsShared.AreaHasAtLeastOneNonEmptyPoint(area, m_chart.Series) == false)
                {
                    // We need to prevent empty area from using inherited chart Y limits. This doesn't affect areas with data.
                    area.AxisY.Minimum = double.NaN;
                    // NaN lets the chart choose the limit itself. This also undoes the Y Minimum
                    // copied from the source area.
                    area.AxisY.Maximum = double.NaN;
                }
            }
        }

        private void CtxMenuItemCopy_Click(object sender, EventArgs e)
        {
            using (MemoryStream s = new MemoryStream())
            {
                m_chart.SaveImage(s, ImageFormat.Png);
                // The stream is rewound so Image.FromStream reads the PNG from its start.
                s.Position = 0;
                // The clipboard may keep the image it is given until a paste, so it gets a copy
                // that does not depend on the stream.
                using (Image image = Image.FromStream(s))
                    Clipboard.SetImage(new Bitmap(image));
            }
        }
    }
}
