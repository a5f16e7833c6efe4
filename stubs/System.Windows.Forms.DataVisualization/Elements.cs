// Stand-in: the charting types of System.Windows.Forms.DataVisualization that PelbeRex.Core.Forms uses
// (see README, stubs/). Mono ships that assembly only as a shell (Chart.Titles and Legends are null,
// adding to its collections throws NotImplementedException); this one keeps the same members and
// draws line and column charts itself with System.Drawing (Chart.cs).
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum Docking { Top, Right, Bottom, Left }

    public enum ChartValueType { Auto, Double, Single, Int32, Int64, UInt32, UInt64, String, Int16, UInt16, DateTime, Date, Time, DateTimeOffset }

    public enum SeriesChartType { Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100, Column, StackedColumn, StackedColumn100, Area }

    public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }

    public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6, Star10 }

    public enum DateTimeIntervalType { Auto, Number, Years, Months, Weeks, Days, Hours, Minutes, Seconds, Milliseconds, NotSet }

    public enum IntervalAutoMode { FixedCount, VariableCount }

    public enum ChartElementType { Nothing, PlottingArea, DataPoint, Title, LegendArea }

    /// <summary>The base of the named chart elements; the name finds them in their collection.</summary>
    public abstract class ChartNamedElement
    {
        public virtual string Name { get; set; }
    }

    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        /// <summary>
        /// A missing name gives null here, unlike the real collection, whose indexer throws
        /// ArgumentException. Duplicate names are not checked on Add either, which the real
        /// collection rejects.
        /// </summary>
        public T this[string name]
        {
            get { return this.FirstOrDefault(e => e.Name == name); }
        }

        public T FindByName(string name)
        {
            return this[name];
        }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea> { }

    public class SeriesCollection : ChartNamedElementCollection<Series> { }

    public class TitleCollection : ChartNamedElementCollection<Title> { }

    public class LegendCollection : ChartNamedElementCollection<Legend> { }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
    }

    public class TickMark
    {
        public bool Enabled { get; set; } = true;
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;
        public string Format { get; set; } = "";
    }

    public class CustomLabel
    {
        public string Text { get; set; }
        public double FromPosition { get; set; }
        public double ToPosition { get; set; }
    }

    public class StripLine
    {
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public double StripWidth { get; set; }
        public int BorderWidth { get; set; } = 1;
        public Color BorderColor { get; set; } = Color.Empty;
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
    }

    /// <summary>
    /// Chart never reads ScaleView, so no zooming follows from it, unlike the real control.
    /// </summary>
    public class AxisScaleView
    {
        public bool Zoomable { get; set; } = true;
    }

    /// <summary>
    /// Chart never reads these flags, so the user gets no cursor or range selection, unlike the
    /// real control.
    /// </summary>
    public class Cursor
    {
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
    }

    /// <summary>An axis: its scale (NaN minimum, maximum and interval are worked out from the data), grids, labels and strip lines.</summary>
    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; } = DateTimeIntervalType.Auto;
        public IntervalAutoMode IntervalAutoMode { get; set; } = IntervalAutoMode.FixedCount;
        public bool IsStartedFromZero { get; set; } = true;
        public bool IsMarginVisible { get; set; } = true;
        public Grid MajorGrid { get; } = new Grid();
        public Grid MinorGrid { get; } = new Grid { Enabled = false };
        public TickMark MajorTickMark { get; } = new TickMark();
        public TickMark MinorTickMark { get; } = new TickMark { Enabled = false };
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Collection<CustomLabel> CustomLabels { get; } = new Collection<CustomLabel>();
        public Collection<StripLine> StripLines { get; } = new Collection<StripLine>();
        public AxisScaleView ScaleView { get; } = new AxisScaleView();
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea() { }

        public ChartArea(string name) { this.Name = name; }

        public bool Visible { get; set; } = true;
        public Color BackColor { get; set; } = Color.Transparent;
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();

        /// <summary>Where the area was last drawn (chart coordinates), for HitTest.</summary>
        internal Rectangle Bounds { get; set; }
    }

    public class DataPoint
    {
        public DataPoint() { this.YValues = new double[1]; }

        public DataPoint(double xValue, double yValue) { this.XValue = xValue; this.YValues = new[] { yValue }; }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public bool IsEmpty { get; set; }
        /// <summary>
        /// Tooltips are stored but never shown, whereas the real Chart shows them when the pointer
        /// rests on a point.
        /// </summary>
        public string ToolTip { get; set; }

        public DataPoint Clone()
        {
            return new DataPoint { XValue = this.XValue, YValues = (double[])this.YValues.Clone(), IsEmpty = this.IsEmpty, ToolTip = this.ToolTip };
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series m_Series;

        internal DataPointCollection(Series series) { m_Series = series; }

        /// <summary>Adds a point; a DateTime X is kept as its OLE automation date, as in the real chart.</summary>
        public int AddXY(object xValue, params object[] yValue)
        {
            DataPoint p = new DataPoint();
            // A string that is not a number throws FormatException here, whereas the real chart
            // accepts non-numeric X values as axis labels.
            p.XValue = (xValue is DateTime) ? ((DateTime)xValue).ToOADate() : Convert.ToDouble(xValue, Globalization.CultureInfo.InvariantCulture);
            p.YValues = yValue.Select(y => Convert.ToDouble(y, Globalization.CultureInfo.InvariantCulture)).ToArray();
            this.Add(p);
            return this.Count - 1;
        }
    }

    public class Series : ChartNamedElement
    {
        private readonly Dictionary<string, string> m_CustomProperties = new Dictionary<string, string>();

        public Series() { this.Points = new DataPointCollection(this); }

        public Series(string name) : this() { this.Name = name; }

        public string ChartArea { get; set; } = "";
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public int BorderWidth { get; set; } = 1;
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
        public ChartValueType XValueType { get; set; } = ChartValueType.Auto;
        public string LegendText { get; set; } = "";
        public bool IsVisibleInLegend { get; set; } = true;
        public Color Color { get; set; } = Color.Empty;
        public string ToolTip { get; set; } = "";
        public int YValuesPerPoint { get; set; } = 1;
        public int MarkerSize { get; set; } = 5;
        public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;
        public DataPointCollection Points { get; }

        /// <summary>
        /// Values are only stored and Chart reads none of them, so custom properties such as
        /// PointWidth have no effect, unlike the real Chart.
        /// </summary>
        public string this[string name]
        {
            get { string v; return m_CustomProperties.TryGetValue(name, out v) ? v : null; }
            set { m_CustomProperties[name] = value; }
        }
    }

    public class Title : ChartNamedElement
    {
        public Title() { }

        public Title(string text) { this.Text = text; }

        public Title(string text, Docking docking) : this(text) { this.Docking = docking; }

        public Title(string text, Docking docking, Font font, Color color) : this(text, docking) { this.Font = font; this.ForeColor = color; }

        public string Text { get; set; } = "";
        public Docking Docking { get; set; } = Docking.Top;
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8F);
        public Color ForeColor { get; set; } = Color.Black;
        public string DockedToChartArea { get; set; } = "NotSet";
        public bool IsDockedInsideChartArea { get; set; } = true;
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
        public bool Visible { get; set; } = true;
    }

    public class LegendItem
    {
        public string Name { get; set; } = "";
        public Color Color { get; set; } = Color.Empty;
    }

    public class Legend : ChartNamedElement
    {
        public Legend() { }

        public Legend(string name) { this.Name = name; }

        public Docking Docking { get; set; } = Docking.Right;
        public StringAlignment Alignment { get; set; } = StringAlignment.Near;
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8F);
        public bool Enabled { get; set; } = true;
        public Collection<LegendItem> CustomItems { get; } = new Collection<LegendItem>();
    }

    public class HitTestResult
    {
        public ChartArea ChartArea { get; internal set; }
        public ChartElementType ChartElementType { get; internal set; }
    }

    public enum ChartImageFormat { Png, Jpeg, Bmp, Gif }
}
