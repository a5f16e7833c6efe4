// Stand-in: the Chart control of System.Windows.Forms.DataVisualization (see Elements.cs and the
// README, stubs/). It lays the visible chart areas out in a grid and draws each one's titles,
// axes, grid lines, labels, strip lines and its line or column series, then the legend.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control
    {
        private static readonly Color[] Palette = { Color.SteelBlue, Color.DarkOrange, Color.ForestGreen, Color.Firebrick, Color.MediumPurple, Color.SaddleBrown, Color.HotPink, Color.Gray };

        public Chart()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.BackColor = Color.White;
        }

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public LegendCollection Legends { get; } = new LegendCollection();

        public HitTestResult HitTest(int x, int y)
        {
            // Bounds is set only while drawing, so before the first paint no area is found. The
            // result is only PlottingArea or Nothing, whereas the real Chart also reports data
            // points, titles, axes and legends.
            ChartArea area = this.ChartAreas.FirstOrDefault(a => a.Visible && a.Bounds.Contains(x, y));
            return new HitTestResult { ChartArea = area, ChartElementType = area == null ? ChartElementType.Nothing : ChartElementType.PlottingArea };
        }

        public void SaveImage(Stream stream, ImageFormat format)
        {
            using (Bitmap b = new Bitmap(Math.Max(1, this.Width), Math.Max(1, this.Height)))
            {
                using (Graphics g = Graphics.FromImage(b)) { this.Draw(g, new Rectangle(0, 0, b.Width, b.Height)); }
                b.Save(stream, format);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.Draw(e.Graphics, this.ClientRectangle);
            base.OnPaint(e);
        }

        private void Draw(Graphics g, Rectangle bounds)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Brush back = new SolidBrush(this.BackColor)) { g.FillRectangle(back, bounds); }
            Rectangle rect = Rectangle.Inflate(bounds, -4, -4);

            // Only top-docked chart titles are drawn, and Bottom, Left and Right ones are skipped.
            // Area titles below are all stacked at the cell's top. The real Chart docks each title
            // at the side it names.
            foreach (Title t in this.Titles.Where(t => t.Visible && t.DockedToChartArea == "NotSet" && t.Docking == Docking.Top))
            {
                rect = DrawTitle(g, t, rect);
            }

            foreach (Legend legend in this.Legends.Where(l => l.Enabled))
            {
                rect = this.DrawLegend(g, legend, rect);
            }

            List<ChartArea> areas = this.ChartAreas.Where(a => a.Visible).ToList();
            if (areas.Count == 0) { return; }
            int cols = (int)Math.Ceiling(Math.Sqrt(areas.Count));
            int rows = (int)Math.Ceiling(areas.Count / (double)cols);

            for (int i = 0; i < areas.Count; i++)
            {
                int w = rect.Width / cols, h = rect.Height / rows;
                Rectangle cell = new Rectangle(rect.X + (i % cols) * w, rect.Y + (i / cols) * h, w, h);
                areas[i].Bounds = cell;

                foreach (Title t in this.Titles.Where(t => t.Visible && t.DockedToChartArea == areas[i].Name))
                {
                    cell = DrawTitle(g, t, cell);
                }

                this.DrawArea(g, areas[i], cell);
            }
        }

        private static Rectangle DrawTitle(Graphics g, Title t, Rectangle rect)
        {
            int h = (int)Math.Ceiling(g.MeasureString(t.Text ?? "", t.Font, rect.Width).Height) + 2;
            using (Brush b = new SolidBrush(t.ForeColor))
            using (StringFormat f = new StringFormat { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            {
                g.DrawString(t.Text ?? "", t.Font, b, new RectangleF(rect.X, rect.Y, rect.Width, h), f);
            }
            return new Rectangle(rect.X, rect.Y + h, rect.Width, Math.Max(0, rect.Height - h));
        }

        private Color SeriesColor(Series s)
        {
            return s.Color.IsEmpty ? Palette[this.Series.IndexOf(s) % Palette.Length] : s.Color;
        }

        // The legend's entries (its custom items and the series shown in it) in rows at the bottom
        // (or a column at the right); returns what is left of the rectangle.
        private Rectangle DrawLegend(Graphics g, Legend legend, Rectangle rect)
        {
            List<Tuple<string, Color>> items = legend.CustomItems.Select(i => Tuple.Create(i.Name, i.Color))
                .Concat(this.Series.Where(s => s.IsVisibleInLegend && !string.IsNullOrEmpty(s.LegendText)).Select(s => Tuple.Create(s.LegendText, this.SeriesColor(s)))).ToList();
            if (items.Count == 0) { return rect; }
            int lineHeight = (int)Math.Ceiling(legend.Font.GetHeight(g)) + 4;
            List<int> widths = items.Select(i => (int)g.MeasureString(i.Item1, legend.Font).Width + 24).ToList();
            // Left is treated as Right and Top as Bottom, and Alignment is not read, unlike the
            // real Chart, which docks the legend at the side it names.
            bool right = legend.Docking == Docking.Right || legend.Docking == Docking.Left;
            int perRow = right ? 1 : Math.Max(1, rect.Width / Math.Max(1, widths.Max()));
            int lines = (items.Count + perRow - 1) / perRow;
            int height = lines * lineHeight, width = right ? widths.Max() : rect.Width;
            int x0 = right ? rect.Right - width : rect.X + (rect.Width - Math.Min(items.Count, perRow) * widths.Max()) / 2;
            int y0 = right ? rect.Y : rect.Bottom - height;

            for (int i = 0; i < items.Count; i++)
            {
                int x = x0 + (i % perRow) * widths.Max(), y = y0 + (i / perRow) * lineHeight;
                using (Brush b = new SolidBrush(items[i].Item2)) { g.FillRectangle(b, x, y + lineHeight / 2 - 4, 14, 8); }
                g.DrawString(items[i].Item1, legend.Font, Brushes.Black, x + 18, y + 1);
            }

            return right ? new Rectangle(rect.X, rect.Y, rect.Width - width, rect.Height) : new Rectangle(rect.X, rect.Y, rect.Width, rect.Height - height);
        }

        // A step of 1, 2 or 5 times a power of ten that splits the span into about five parts.
        private static double NiceStep(double span)
        {
            if (span <= 0 || double.IsNaN(span)) { return 1; }
            double raw = span / 5, p = Math.Pow(10, Math.Floor(Math.Log10(raw))), m = raw / p;
            return (m <= 1 ? 1 : m <= 2 ? 2 : m <= 5 ? 5 : 10) * p;
        }

        private static string Label(double v, string format, bool date)
        {
            if (date) { return DateTime.FromOADate(v).ToString(string.IsNullOrEmpty(format) ? "yyyy-MM-dd" : format, CultureInfo.CurrentCulture); }
            return string.IsNullOrEmpty(format) ? v.ToString("G6", CultureInfo.CurrentCulture) : v.ToString(format, CultureInfo.CurrentCulture);
        }

        private static Pen NewPen(Color c, float width, ChartDashStyle style)
        {
            Pen p = new Pen(c, width);
            p.DashStyle = style == ChartDashStyle.Dash ? DashStyle.Dash : style == ChartDashStyle.Dot ? DashStyle.Dot : style == ChartDashStyle.DashDot ? DashStyle.DashDot : style == ChartDashStyle.DashDotDot ? DashStyle.DashDotDot : DashStyle.Solid;
            return p;
        }

        private void DrawArea(Graphics g, ChartArea area, Rectangle cell)
        {
            List<Series> series = this.Series.Where(s => s.ChartArea == area.Name).ToList();
            List<DataPoint> points = series.SelectMany(s => s.Points).Where(p => !p.IsEmpty && p.YValues.Length > 0).ToList();
            Font font = this.Font;
            Rectangle plot = new Rectangle(cell.X + 56, cell.Y + 6, Math.Max(1, cell.Width - 70), Math.Max(1, cell.Height - 30));
            if (area.BackColor.A > 0) { using (Brush b = new SolidBrush(area.BackColor)) { g.FillRectangle(b, plot); } }
            g.DrawRectangle(Pens.DimGray, plot);
            if (points.Count == 0) { return; }

            bool columns = series.Any(s => s.ChartType == SeriesChartType.Column);
            bool date = series.Any(s => s.XValueType == ChartValueType.DateTime || s.XValueType == ChartValueType.Date);
            List<double> xs = points.Select(p => p.XValue).Distinct().OrderBy(v => v).ToList();
            double xMin = !double.IsNaN(area.AxisX.Minimum) ? area.AxisX.Minimum : xs.First();
            double xMax = !double.IsNaN(area.AxisX.Maximum) ? area.AxisX.Maximum : xs.Last();
            double xPad = (columns || area.AxisX.IsMarginVisible && xs.Count > 1) ? (xs.Count > 1 ? (xs.Last() - xs.First()) / (xs.Count - 1) / 2 : 0.5) : (xMax == xMin ? 0.5 : 0);
            xMin -= xPad; xMax += xPad;
            double yMin = !double.IsNaN(area.AxisY.Minimum) ? area.AxisY.Minimum : points.Min(p => p.YValues.Min());
            double yMax = !double.IsNaN(area.AxisY.Maximum) ? area.AxisY.Maximum : points.Max(p => p.YValues.Max());
            if (area.AxisY.IsStartedFromZero && double.IsNaN(area.AxisY.Minimum)) { yMin = Math.Min(0, yMin); yMax = Math.Max(0, yMax); }
            // The step always comes from NiceStep. AxisY.Interval, IntervalType and
            // IntervalAutoMode are never read, whereas the real Chart uses an Interval that has
            // been set.
            double step = NiceStep(yMax - yMin);
            if (double.IsNaN(area.AxisY.Minimum)) { yMin = Math.Floor(yMin / step) * step; }
            if (double.IsNaN(area.AxisY.Maximum)) { yMax = Math.Ceiling(yMax / step) * step; }
            if (yMax <= yMin) { yMax = yMin + 1; }

            Func<double, float> X = v => plot.X + (float)((v - xMin) / (xMax - xMin) * plot.Width);
            Func<double, float> Y = v => plot.Bottom - (float)((v - yMin) / (yMax - yMin) * plot.Height);

            using (Pen grid = NewPen(area.AxisY.MajorGrid.LineColor, 1, area.AxisY.MajorGrid.LineDashStyle))
            {
                for (double v = yMin; v <= yMax + step / 1000; v += step)
                {
                    if (area.AxisY.MajorGrid.Enabled) { g.DrawLine(grid, plot.X, Y(v), plot.Right, Y(v)); }
                    if (area.AxisY.LabelStyle.Enabled)
                    {
                        string s = Label(v, area.AxisY.LabelStyle.Format, false);
                        SizeF size = g.MeasureString(s, font);
                        g.DrawString(s, font, Brushes.Black, plot.X - size.Width - 3, Y(v) - size.Height / 2);
                    }
                }
            }

            List<double> xTicks = xs.Count <= 12 ? xs : Enumerable.Range(0, 11).Select(i => xs.First() + i * (xs.Last() - xs.First()) / 10).ToList();
            using (Pen grid = NewPen(area.AxisX.MajorGrid.LineColor, 1, area.AxisX.MajorGrid.LineDashStyle))
            {
                foreach (double v in xTicks)
                {
                    if (area.AxisX.MajorGrid.Enabled && !columns) { g.DrawLine(grid, X(v), plot.Y, X(v), plot.Bottom); }
                    if (area.AxisX.LabelStyle.Enabled && area.AxisX.CustomLabels.Count == 0)
                    {
                        string s = Label(v, area.AxisX.LabelStyle.Format, date);
                        g.DrawString(s, font, Brushes.Black, X(v) - g.MeasureString(s, font).Width / 2, plot.Bottom + 3);
                    }
                }
            }

            foreach (CustomLabel l in area.AxisX.CustomLabels)
            {
                double v = (l.FromPosition + l.ToPosition) / 2;
                g.DrawString(l.Text ?? "", font, Brushes.Black, X(v) - g.MeasureString(l.Text ?? "", font).Width / 2, plot.Bottom + 3);
            }

            // Each strip line is drawn once, as a line at IntervalOffset, and Interval and
            // StripWidth are ignored, whereas the real Chart repeats a strip every Interval and
            // fills StripWidth.
            foreach (StripLine line in area.AxisY.StripLines)
            {
                using (Pen p = NewPen(line.BorderColor.IsEmpty ? Color.Black : line.BorderColor, Math.Max(1, line.BorderWidth), line.BorderDashStyle))
                {
                    g.DrawLine(p, plot.X, Y(line.IntervalOffset), plot.Right, Y(line.IntervalOffset));
                }
            }

            g.SetClip(plot);
            List<Series> columnSeries = series.Where(s => s.ChartType == SeriesChartType.Column).ToList();
            float slot = (float)(plot.Width / (double)Math.Max(1, xs.Count)) * 0.8f;

            foreach (Series s in series)
            {
                Color c = this.SeriesColor(s);
                List<DataPoint> ps = s.Points.Where(p => !p.IsEmpty && p.YValues.Length > 0).OrderBy(p => p.XValue).ToList();

                if (s.ChartType == SeriesChartType.Column)
                {
                    float w = slot / Math.Max(1, columnSeries.Count);
                    int k = columnSeries.IndexOf(s);
                    using (Brush b = new SolidBrush(c))
                    {
                        foreach (DataPoint p in ps)
                        {
                            float left = X(p.XValue) - slot / 2 + k * w, top = Math.Min(Y(p.YValues[0]), Y(Math.Max(0, yMin))), bottom = Math.Max(Y(p.YValues[0]), Y(Math.Max(0, yMin)));
                            g.FillRectangle(b, left, top, Math.Max(1, w - 1), Math.Max(1, bottom - top));
                        }
                    }
                    continue;
                }

                // Any type other than Column, including Point, Bar, Area and Spline, is drawn here
                // as a straight line, unlike the real Chart.
                using (Pen pen = NewPen(c, Math.Max(1, s.BorderWidth), s.BorderDashStyle))
                {
                    PointF[] line = ps.Select(p => new PointF(X(p.XValue), Y(p.YValues[0]))).ToArray();
                    if (line.Length > 1) { g.DrawLines(pen, line); }
                    if (s.MarkerStyle != MarkerStyle.None || line.Length == 1)
                    {
                        using (Brush b = new SolidBrush(c))
                        {
                            // Every marker style is drawn as a filled circle.
                            foreach (PointF p in line) { g.FillEllipse(b, p.X - s.MarkerSize / 2f, p.Y - s.MarkerSize / 2f, s.MarkerSize, s.MarkerSize); }
                        }
                    }
                }
            }

            g.ResetClip();
        }
    }
}
