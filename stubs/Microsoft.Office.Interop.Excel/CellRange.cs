// Stand-in: Excel's Range, Borders and Interior over a rectangle of cells of a ClosedXML worksheet
// kept in memory (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Acts as Excel's Range, Borders and Interior at once over a ClosedXML worksheet. An instance
    /// holds only the sheet, its 1-based corner coordinates and a shape, and every read or write
    /// goes straight to the worksheet, so a range never goes stale. Indexers, Cells, Rows,
    /// EntireRow and the like return new instances. Every format setter funnels through ApplyStyle,
    /// which gives whole rows, whole columns or the whole sheet their own style so that cells
    /// written later inherit it, and Font and Validation wrap a range the same way. Unlike Excel's,
    /// each instance covers one rectangle only.
    /// </summary>
    internal sealed class CellRange : Range, Borders, Interior
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        /// <summary>
        /// Whether the range stands for its cells, its rows (Rows, EntireRow) or its columns
        /// (Columns, EntireColumn): Count and AutoFit follow it.
        /// </summary>
        private enum Shape
        {
            Cells,
            Rows,
            Columns
        }

        private readonly Worksheet m_Sheet;
        private readonly int m_Row1;
        private readonly int m_Col1;
        private readonly int m_Row2;
        private readonly int m_Col2;
        private readonly Shape m_Shape;

        internal CellRange(Worksheet sheet, int row1, int col1, int row2, int col2)
            : this(sheet, row1, col1, row2, col2, Shape.Cells)
        {
        }

        private CellRange(Worksheet sheet, int row1, int col1, int row2, int col2, Shape shape)
        {
            if (row1 < 1 || col1 < 1 || row2 > MaxRows || col2 > MaxColumns || row2 < row1 || col2 < col1)
            {
                throw new ArgumentOutOfRangeException(nameof(row1), string.Format(CultureInfo.InvariantCulture, "Not a valid range: R{0}C{1}:R{2}C{3}", row1, col1, row2, col2));
            }

            m_Sheet = sheet;
            m_Row1 = row1;
            m_Col1 = col1;
            m_Row2 = row2;
            m_Col2 = col2;
            m_Shape = shape;
        }

        internal static CellRange From(Worksheet sheet, IXLRangeBase range)
        {
            if (range == null)
            {
                return null;
            }

            IXLRangeAddress address = range.RangeAddress;
            return new CellRange(sheet.Parent.Wrap(range.Worksheet), address.FirstAddress.RowNumber, address.FirstAddress.ColumnNumber, address.LastAddress.RowNumber, address.LastAddress.ColumnNumber);
        }

        internal int LastRow => m_Row2;

        internal int LastColumn => m_Col2;

        private int RowCount => m_Row2 - m_Row1 + 1;

        private int ColumnCount => m_Col2 - m_Col1 + 1;

        private bool AllRows => m_Row1 == 1 && m_Row2 == MaxRows;

        private bool AllColumns => m_Col1 == 1 && m_Col2 == MaxColumns;

        internal IXLRange XL => m_Sheet.XL.Range(m_Row1, m_Col1, m_Row2, m_Col2);

        internal bool Contains(IXLRangeAddress address)
        {
            return address.FirstAddress.RowNumber >= m_Row1 && address.LastAddress.RowNumber <= m_Row2 && address.FirstAddress.ColumnNumber >= m_Col1 && address.LastAddress.ColumnNumber <= m_Col2;
        }

        internal bool Intersects(IXLRangeAddress address)
        {
            return address.FirstAddress.RowNumber <= m_Row2 && address.LastAddress.RowNumber >= m_Row1 && address.FirstAddress.ColumnNumber <= m_Col2 && address.LastAddress.ColumnNumber >= m_Col1;
        }

        #region Position and shape

        public int Row => m_Row1;

        public int Column => m_Col1;

        public int Count
        {
            get
            {
                switch (m_Shape)
                {
                    case Shape.Rows:
                        return this.RowCount;
                    case Shape.Columns:
                        return this.ColumnCount;
                    default:
                        return this.RowCount * this.ColumnCount;
                }
            }
        }

        public Range Cells => new CellRange(m_Sheet, m_Row1, m_Col1, m_Row2, m_Col2, Shape.Cells);

        public Range Rows => new CellRange(m_Sheet, m_Row1, m_Col1, m_Row2, m_Col2, Shape.Rows);

        public Range Columns => new CellRange(m_Sheet, m_Row1, m_Col1, m_Row2, m_Col2, Shape.Columns);

        public Range EntireColumn => new CellRange(m_Sheet, 1, m_Col1, MaxRows, m_Col2, Shape.Columns);

        public Range EntireRow => new CellRange(m_Sheet, m_Row1, 1, m_Row2, MaxColumns, Shape.Rows);

        public Worksheet Worksheet => m_Sheet;

        /// <summary>
        /// Cells[row, column] counts from the range's top-left cell, 1-based; with one index the
        /// cells are counted across the rows of the range.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return this.CellAt(RowIndex, ColumnIndex); }
            set { this.CellAt(RowIndex, ColumnIndex).Value = value; }
        }

        private CellRange CellAt(object rowIndex, object columnIndex)
        {
            int row;
            int column;

            if (columnIndex == null || columnIndex is Missing)
            {
                int index = Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture) - 1;
                row = m_Row1 + index / this.ColumnCount;
                column = m_Col1 + index % this.ColumnCount;
            }
            else
            {
                row = m_Row1 + Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture) - 1;
                column = m_Col1 + Convert.ToInt32(columnIndex, CultureInfo.InvariantCulture) - 1;
            }

            return new CellRange(m_Sheet, row, column, row, column);
        }

        public IEnumerator GetEnumerator()
        {
            for (int row = m_Row1; row <= m_Row2; row++)
            {
                for (int column = m_Col1; column <= m_Col2; column++)
                {
                    yield return new CellRange(m_Sheet, row, column, row, column);
                }
            }
        }

        public object Select()
        {
            if (m_Sheet.Parent.ActiveSheet != m_Sheet)
            {
                throw new InvalidOperationException("A range can only be selected on the active sheet.");
            }

            m_Sheet.SelectedRow = m_Row1;
            m_Sheet.SelectedColumn = m_Col1;
            return true;
        }

        #endregion

        #region Values

        public object Value
        {
            get { return this.GetValue(); }
            set { this.SetValue(value); }
        }

        public object get_Value(object RangeValueDataType)
        {
            return this.GetValue();
        }

        public void set_Value(object RangeValueDataType, object p1)
        {
            this.SetValue(p1);
        }

        /// <summary>
        /// One cell gives its value; several give a 1-based object[rows, columns], as Excel does.
        /// </summary>
        private object GetValue()
        {
            IXLWorksheet ws = m_Sheet.XL;

            if (this.RowCount == 1 && this.ColumnCount == 1)
            {
                return CellValue(ws.Cell(m_Row1, m_Col1));
            }

            object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { this.RowCount, this.ColumnCount }, new int[] { 1, 1 });

            foreach (IXLCell cell in this.XL.CellsUsed(XLCellsUsedOptions.Contents))
            {
                values[cell.Address.RowNumber - m_Row1 + 1, cell.Address.ColumnNumber - m_Col1 + 1] = CellValue(cell);
            }

            return values;
        }

        /// <summary>
        /// A two-dimensional array fills the range from its top-left cell, one array row a sheet
        /// row; a one-dimensional array fills each row of the range; any other value fills every
        /// cell.
        /// </summary>
        private void SetValue(object value)
        {
            IXLWorksheet ws = m_Sheet.XL;
            Array array = value as Array;

            if (array != null && array.Rank == 2)
            {
                // Range cells beyond the array's rows or columns keep their old values here. Excel
                // instead writes #N/A into them, except that it repeats an array that is one row
                // high or one column wide.
                int rows = Math.Min(array.GetLength(0), this.RowCount);
                int columns = Math.Min(array.GetLength(1), this.ColumnCount);
                int row0 = array.GetLowerBound(0);
                int column0 = array.GetLowerBound(1);

                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        SetCellValue(ws.Cell(m_Row1 + i, m_Col1 + j), array.GetValue(row0 + i, column0 + j));
                    }
                }
            }
            else if (array != null && array.Rank == 1)
            {
                int columns = Math.Min(array.Length, this.ColumnCount);
                int column0 = array.GetLowerBound(0);

                for (int row = m_Row1; row <= m_Row2; row++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        SetCellValue(ws.Cell(row, m_Col1 + j), array.GetValue(column0 + j));
                    }
                }
            }
            else
            {
                for (int row = m_Row1; row <= m_Row2; row++)
                {
                    for (int column = m_Col1; column <= m_Col2; column++)
                    {
                        SetCellValue(ws.Cell(row, column), value);
                    }
                }
            }
        }

        private static object CellValue(IXLCell cell)
        {
            XLCellValue value = cell.Value;

            switch (value.Type)
            {
                case XLDataType.Blank:
                    return null;
                case XLDataType.Boolean:
                    return value.GetBoolean();
                case XLDataType.Number:
                    return value.GetNumber();
                case XLDataType.DateTime:
                    return value.GetDateTime();
                case XLDataType.TimeSpan:
                    // Excel gives a time of day as a fraction of a day.
                    return value.GetTimeSpan().TotalDays;
                // Error cells come back as their text here, while Excel gives them as an Int32
                // error code.
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Numbers are kept as doubles, as Excel keeps them. A leading apostrophe marks text and
        /// is not part of the value.
        /// </summary>
        private static void SetCellValue(IXLCell cell, object value)
        {
            if (value == null || value is DBNull)
            {
                cell.Value = Blank.Value;
            }
            else if (value is string text)
            {
                // A string starting with = is stored as plain text, whereas Excel would enter it
                // as a formula.
                cell.Value = text.StartsWith("'", StringComparison.Ordinal) ? text.Substring(1) : text;
            }
            else if (value is bool flag)
            {
                cell.Value = flag;
            }
            else if (value is DateTime date)
            {
                cell.Value = date;
            }
            else if (value is TimeSpan time)
            {
                cell.Value = time;
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else
            {
                cell.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public object Clear()
        {
            this.XL.Clear(XLClearOptions.All);
            return true;
        }

        /// <summary>
        /// Finds the next (or previous) cell after After whose text matches What, where * and ?
        /// are wildcards and a match may be part of the text; the search wraps around the range.
        /// Gives null when no cell matches.
        /// </summary>
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder, XlSearchDirection SearchDirection)
        {
            // LookIn and LookAt are never read, so every search is a partial match against the
            // displayed text. Excel, given xlWhole, would require the whole cell to match.
            Regex pattern = new Regex(Regex.Escape(Convert.ToString(What, CultureInfo.InvariantCulture)).Replace(@"\*", ".*").Replace(@"\?", "."), RegexOptions.IgnoreCase);
            bool byColumns = !(SearchOrder == null || SearchOrder is Missing) && Convert.ToInt32(SearchOrder, CultureInfo.InvariantCulture) == (int)XlSearchOrder.xlByColumns;

            Func<int, int, long> key = (row, column) => byColumns ? ((long)column * (MaxRows + 1)) + row : ((long)row * (MaxColumns + 1)) + column;

            CellRange after = After as CellRange;
            long start = after == null ? key(m_Row1, m_Col1) : key(after.Row, after.Column);

            List<IXLCell> matches = this.XL.CellsUsed(XLCellsUsedOptions.Contents).Where(c => pattern.IsMatch(c.GetFormattedString())).OrderBy(c => key(c.Address.RowNumber, c.Address.ColumnNumber)).ToList();

            if (matches.Count == 0)
            {
                return null;
            }

            IXLCell found;

            if (SearchDirection == XlSearchDirection.xlPrevious)
            {
                found = matches.LastOrDefault(c => key(c.Address.RowNumber, c.Address.ColumnNumber) < start) ?? matches.Last();
            }
            else
            {
                found = matches.FirstOrDefault(c => key(c.Address.RowNumber, c.Address.ColumnNumber) > start) ?? matches.First();
            }

            return new CellRange(m_Sheet, found.Address.RowNumber, found.Address.ColumnNumber, found.Address.RowNumber, found.Address.ColumnNumber);
        }

        #endregion

        #region Formats

        /// <summary>
        /// Applies a format to the cells; whole columns, whole rows and the whole sheet take it
        /// as their own format, so cells written later get it too.
        /// </summary>
        internal void ApplyStyle(Action<IXLStyle> apply)
        {
            IXLWorksheet ws = m_Sheet.XL;

            if (this.AllRows && this.AllColumns)
            {
                apply(ws.Style);
            }
            else if (this.AllRows)
            {
                apply(ws.Columns(m_Col1, m_Col2).Style);
            }
            else if (this.AllColumns)
            {
                apply(ws.Rows(m_Row1, m_Row2).Style);
            }
            else
            {
                apply(this.XL.Style);
            }
        }

        /// <summary>
        /// The format of the top-left cell.
        /// </summary>
        internal IXLStyle FirstStyle => m_Sheet.XL.Cell(m_Row1, m_Col1).Style;

        internal static XLColor ToColor(object value)
        {
            int rgb = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return XLColor.FromArgb(rgb & 0xFF, (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF);
        }

        internal static double FromColor(XLColor color)
        {
            if (color.ColorType == XLColorType.Theme)
            {
                throw new NotSupportedException("The colour is a theme colour, which this stand-in does not resolve.");
            }

            System.Drawing.Color c = color.Color;
            return c.R + (c.G * 256) + (c.B * 65536);
        }

        public Borders Borders => this;

        public Interior Interior => this;

        public Font Font => new Font(this);

        public Validation Validation => new Validation(this);

        /// <summary>
        /// Interior.Color: the fill colour, an RGB value (red + green * 256 + blue * 65536).
        /// </summary>
        object Interior.Color
        {
            // Excel gives null when the cells' fill colours differ; this reads the top-left cell
            // only.
            get { return FromColor(this.FirstStyle.Fill.BackgroundColor); }
            set
            {
                XLColor color = ToColor(value);
                this.ApplyStyle(s => s.Fill.BackgroundColor = color);
            }
        }

        /// <summary>
        /// Borders.Color: every edge of every cell gets a thin line of this colour.
        /// </summary>
        object Borders.Color
        {
            get { return FromColor(this.FirstStyle.Border.TopBorderColor); }
            set
            {
                XLColor color = ToColor(value);
                this.ApplyStyle(s =>
                {
                    s.Border.LeftBorder = XLBorderStyleValues.Thin;
                    s.Border.LeftBorderColor = color;
                    s.Border.RightBorder = XLBorderStyleValues.Thin;
                    s.Border.RightBorderColor = color;
                    s.Border.TopBorder = XLBorderStyleValues.Thin;
                    s.Border.TopBorderColor = color;
                    s.Border.BottomBorder = XLBorderStyleValues.Thin;
                    s.Border.BottomBorderColor = color;
                });
            }
        }

        public object HorizontalAlignment
        {
            get
            {
                switch (this.FirstStyle.Alignment.Horizontal)
                {
                    case XLAlignmentHorizontalValues.Left:
                        return (int)XlHAlign.xlHAlignLeft;
                    case XLAlignmentHorizontalValues.Right:
                        return (int)XlHAlign.xlHAlignRight;
                    case XLAlignmentHorizontalValues.Center:
                        return (int)XlHAlign.xlHAlignCenter;
                    case XLAlignmentHorizontalValues.CenterContinuous:
                        return (int)XlHAlign.xlHAlignCenterAcrossSelection;
                    case XLAlignmentHorizontalValues.Distributed:
                        return (int)XlHAlign.xlHAlignDistributed;
                    case XLAlignmentHorizontalValues.Fill:
                        return (int)XlHAlign.xlHAlignFill;
                    case XLAlignmentHorizontalValues.Justify:
                        return (int)XlHAlign.xlHAlignJustify;
                    default:
                        return (int)XlHAlign.xlHAlignGeneral;
                }
            }
            set
            {
                XLAlignmentHorizontalValues alignment;

                switch ((XlHAlign)Convert.ToInt32(value, CultureInfo.InvariantCulture))
                {
                    case XlHAlign.xlHAlignLeft:
                        alignment = XLAlignmentHorizontalValues.Left;
                        break;
                    case XlHAlign.xlHAlignRight:
                        alignment = XLAlignmentHorizontalValues.Right;
                        break;
                    case XlHAlign.xlHAlignCenter:
                        alignment = XLAlignmentHorizontalValues.Center;
                        break;
                    case XlHAlign.xlHAlignCenterAcrossSelection:
                        alignment = XLAlignmentHorizontalValues.CenterContinuous;
                        break;
                    case XlHAlign.xlHAlignDistributed:
                        alignment = XLAlignmentHorizontalValues.Distributed;
                        break;
                    case XlHAlign.xlHAlignFill:
                        alignment = XLAlignmentHorizontalValues.Fill;
                        break;
                    case XlHAlign.xlHAlignJustify:
                        alignment = XLAlignmentHorizontalValues.Justify;
                        break;
                    case XlHAlign.xlHAlignGeneral:
                        alignment = XLAlignmentHorizontalValues.General;
                        break;
                    default:
                        throw new ArgumentException("Not an Excel horizontal alignment: " + value);
                }

                this.ApplyStyle(s => s.Alignment.Horizontal = alignment);
            }
        }

        public object NumberFormat
        {
            get { return this.FirstStyle.NumberFormat.Format; }
            set
            {
                string format = Convert.ToString(value, CultureInfo.InvariantCulture);
                this.ApplyStyle(s => s.NumberFormat.Format = format);
            }
        }

        /// <summary>
        /// The width of the first column, in characters.
        /// </summary>
        public object ColumnWidth
        {
            // Excel gives null when the columns differ in width; this gives the first column's
            // width.
            get { return m_Sheet.XL.Column(m_Col1).Width; }
            set { m_Sheet.XL.Columns(m_Col1, m_Col2).Width = Convert.ToDouble(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Hides or shows whole columns or whole rows.
        /// </summary>
        public object Hidden
        {
            get { return this.AllRows ? m_Sheet.XL.Column(m_Col1).IsHidden : m_Sheet.XL.Row(m_Row1).IsHidden; }
            set
            {
                bool hidden = Convert.ToBoolean(value, CultureInfo.InvariantCulture);

                if (this.AllRows)
                {
                    IXLColumns columns = m_Sheet.XL.Columns(m_Col1, m_Col2);
                    if (hidden) columns.Hide(); else columns.Unhide();
                }
                else if (this.AllColumns)
                {
                    IXLRows rows = m_Sheet.XL.Rows(m_Row1, m_Row2);
                    if (hidden) rows.Hide(); else rows.Unhide();
                }
                else
                {
                    throw new InvalidOperationException("Only whole rows or whole columns can be hidden.");
                }
            }
        }

        /// <summary>
        /// Fits column widths (Columns, EntireColumn) or row heights (Rows, EntireRow) to the
        /// text of the cells in the range.
        /// </summary>
        public object AutoFit()
        {
            if (m_Shape == Shape.Columns)
            {
                IXLColumns columns = m_Sheet.XL.Columns(m_Col1, m_Col2);

                if (this.AllRows)
                {
                    columns.AdjustToContents();
                }
                else
                {
                    columns.AdjustToContents(m_Row1, m_Row2);
                }
            }
            else if (m_Shape == Shape.Rows)
            {
                m_Sheet.XL.Rows(m_Row1, m_Row2).AdjustToContents();
            }
            else
            {
                throw new InvalidOperationException("AutoFit needs the rows or the columns of a range.");
            }

            return true;
        }

        /// <summary>
        /// Turns the filter arrows on for the range (a table's own filter when the range is
        /// inside a table). Filtering by criteria is not part of this stand-in.
        /// </summary>
        public object AutoFilter(object Field, object Criteria1, XlAutoFilterOperator Operator, object Criteria2, object VisibleDropDown)
        {
            // Field, Operator and VisibleDropDown are never read, so a call that asks Excel to
            // hide a drop-down arrow still shows every arrow here.
            if (!(Criteria1 == null || Criteria1 is Missing) || !(Criteria2 == null || Criteria2 is Missing))
            {
                throw new NotSupportedException("The Excel stand-in does not filter by criteria.");
            }

            IXLTable table = m_Sheet.XL.Tables.FirstOrDefault(t => new CellRange(m_Sheet, t.RangeAddress.FirstAddress.RowNumber, t.RangeAddress.FirstAddress.ColumnNumber, t.RangeAddress.LastAddress.RowNumber, t.RangeAddress.LastAddress.ColumnNumber).Contains(this.XL.RangeAddress));

            if (table != null)
            {
                table.ShowAutoFilter = true;
            }
            else
            {
                // As in Excel, a header row alone takes in the filled rows below it.
                int lastRow = m_Row2;

                while (this.RowCount == 1 && lastRow < MaxRows && !m_Sheet.XL.Range(lastRow + 1, m_Col1, lastRow + 1, m_Col2).IsEmpty())
                {
                    lastRow++;
                }

                m_Sheet.XL.Range(m_Row1, m_Col1, lastRow, m_Col2).SetAutoFilter();
            }

            return true;
        }

        #endregion
    }

    public class Font
    {
        private readonly CellRange m_Range;

        internal Font(CellRange range)
        {
            m_Range = range;
        }

        public object Bold
        {
            // Excel gives null when the cells differ in boldness; this reads the top-left cell
            // only.
            get { return m_Range.FirstStyle.Font.Bold; }
            set
            {
                bool bold = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                m_Range.ApplyStyle(s => s.Font.Bold = bold);
            }
        }

        /// <summary>
        /// The text colour, an RGB value (red + green * 256 + blue * 65536).
        /// </summary>
        public object Color
        {
            get { return CellRange.FromColor(m_Range.FirstStyle.Font.FontColor); }
            set
            {
                XLColor color = CellRange.ToColor(value);
                m_Range.ApplyStyle(s => s.Font.FontColor = color);
            }
        }
    }
}
