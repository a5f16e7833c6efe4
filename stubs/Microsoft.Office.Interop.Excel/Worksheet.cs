// Stand-in: an Excel worksheet over a ClosedXML worksheet kept in memory (see README, stubs/).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook workbook, IXLWorksheet xl)
        {
            this.Parent = workbook;
            this.XL = xl;
            this.SelectedRow = 1;
            this.SelectedColumn = 1;
        }

        internal Workbook Parent { get; }

        internal IXLWorksheet XL { get; }

        /// <summary>
        /// Top-left cell of the last selection; the window freezes panes there.
        /// </summary>
        internal int SelectedRow { get; set; }

        internal int SelectedColumn { get; set; }

        public string Name
        {
            get { return this.XL.Name; }
            set { this.XL.Name = value; }
        }

        public void Delete()
        {
            // Deletes at once, where Excel with alerts shown first asks the user to confirm.
            this.Parent.DeleteSheet(this);
        }

        public void Select([Optional] object Replace)
        {
            // Replace is ignored, so the sheet always becomes the only selected sheet; in Excel,
            // Replace set to false adds this sheet to the current selection.
            this.Parent.ActiveSheet = this;
        }

        public void Activate()
        {
            this.Parent.ActiveSheet = this;
        }

        /// <summary>
        /// Every cell of the sheet.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Range Cells
        {
            get { return new CellRange(this, 1, 1, CellRange.MaxRows, CellRange.MaxColumns); }
        }

        /// <summary>
        /// Every row of the sheet; Rows.Count is the sheet's row count.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Range Rows
        {
            get { return this.Cells.EntireRow; }
        }

        /// <summary>
        /// Range["A1"], Range["A1:C3"], Range["Name"] or Range[cell1, cell2], as in Excel.
        /// </summary>
        public RangeAccessor Range
        {
            get { return new RangeAccessor(this); }
        }

        Microsoft.Office.Interop.Excel.Range _Worksheet.this[object Cell1, object Cell2]
        {
            get { return this.GetRange(Cell1, Cell2); }
        }

        public ListObjects ListObjects
        {
            get { return new ListObjects(this); }
        }

        public XlSheetVisibility Visible
        {
            get
            {
                switch (this.XL.Visibility)
                {
                    case XLWorksheetVisibility.Hidden:
                        return XlSheetVisibility.xlSheetHidden;
                    case XLWorksheetVisibility.VeryHidden:
                        return XlSheetVisibility.xlSheetVeryHidden;
                    default:
                        return XlSheetVisibility.xlSheetVisible;
                }
            }
            set
            {
                if (value == XlSheetVisibility.xlSheetVisible)
                {
                    this.XL.Visibility = XLWorksheetVisibility.Visible;
                    return;
                }

                if (!this.Parent.SheetList().Any(ws => ws != this && ws.XL.Visibility == XLWorksheetVisibility.Visible))
                {
                    throw new InvalidOperationException("A workbook must keep at least one visible worksheet.");
                }

                this.XL.Visibility = value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden : XLWorksheetVisibility.VeryHidden;

                // A hidden sheet cannot stay the active one.
                if (this.Parent.ActiveSheet == this)
                {
                    this.Parent.ActivateFirstVisible();
                }
            }
        }

        public void Protect([Optional] object Password, [Optional] object DrawingObjects, [Optional] object Contents, [Optional] object Scenarios, [Optional] object UserInterfaceOnly, [Optional] object AllowFormattingCells, [Optional] object AllowFormattingColumns, [Optional] object AllowFormattingRows, [Optional] object AllowInsertingColumns, [Optional] object AllowInsertingRows, [Optional] object AllowInsertingHyperlinks, [Optional] object AllowDeletingColumns, [Optional] object AllowDeletingRows, [Optional] object AllowSorting, [Optional] object AllowFiltering, [Optional] object AllowUsingPivotTables)
        {
            // Only the password is applied; DrawingObjects, Contents, Scenarios, UserInterfaceOnly
            // and every Allow option are ignored here, whereas Excel sets each of them on the
            // protection.
            if (Password is string password)
            {
                this.XL.Protect(password);
            }
            else
            {
                this.XL.Protect();
            }
        }

        public void Unprotect([Optional] object Password)
        {
            if (this.XL.IsProtected)
            {
                if (Password is string password)
                {
                    this.XL.Unprotect(password);
                }
                else
                {
                    this.XL.Unprotect();
                }
            }
        }

        /// <summary>
        /// True while the sheet shows filter arrows; only false can be set, which removes them.
        /// </summary>
        public bool AutoFilterMode
        {
            get { return this.XL.AutoFilter.IsEnabled; }
            set
            {
                if (value)
                {
                    throw new InvalidOperationException("AutoFilterMode can only be set to false; use Range.AutoFilter.");
                }

                if (this.XL.AutoFilter.IsEnabled)
                {
                    this.XL.AutoFilter.Clear();
                }
            }
        }

        /// <summary>
        /// True when the sheet's filter hides rows.
        /// </summary>
        public bool FilterMode
        {
            get { return this.XL.AutoFilter.IsEnabled && this.XL.AutoFilter.HiddenRows.Any(); }
        }

        public AutoFilter AutoFilter
        {
            get { return this.XL.AutoFilter.IsEnabled ? new AutoFilter(this) : null; }
        }

        /// <summary>
        /// Moves the sheet before one sheet or after another of the same workbook.
        /// </summary>
        public void Move([Optional] object Before, [Optional] object After)
        {
            Worksheet target = (Before as Worksheet) ?? (After as Worksheet);

            // Given neither Before nor After, Excel moves the sheet into a new workbook, and given
            // a sheet of another workbook it moves the sheet there; this stub throws in both
            // cases.
            if (target == null || target.Parent != this.Parent)
            {
                throw new NotSupportedException("A sheet can only be moved within its workbook.");
            }

            if (target == this)
            {
                return;
            }

            int position = target.XL.Position;

            if (Before is Worksheet)
            {
                this.XL.Position = this.XL.Position < position ? position - 1 : position;
            }
            else
            {
                this.XL.Position = this.XL.Position < position ? position : position + 1;
            }
        }

        internal Microsoft.Office.Interop.Excel.Range GetRange(object cell1, object cell2)
        {
            CellRange first = this.ToRange(cell1);

            if (cell2 == null || cell2 is Missing)
            {
                return first;
            }

            CellRange second = this.ToRange(cell2);

            if (first == null || second == null)
            {
                return null;
            }

            return new CellRange(this, Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column), Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn));
        }

        private CellRange ToRange(object cell)
        {
            if (cell is CellRange range)
            {
                if (range.Worksheet != this)
                {
                    throw new ArgumentException("The range belongs to another worksheet.");
                }

                return range;
            }

            string reference = Convert.ToString(cell).TrimStart('=');
            IXLRange xl = this.XL.Range(reference);

            // A reference that yields no range gives null here, whereas Excel raises an error for
            // an address it cannot read.
            if (xl == null)
            {
                return null;
            }

            IXLRangeAddress address = xl.RangeAddress;
            return new CellRange(this.Parent.Wrap(xl.Worksheet), address.FirstAddress.RowNumber, address.FirstAddress.ColumnNumber, address.LastAddress.RowNumber, address.LastAddress.ColumnNumber);
        }
    }

    /// <summary>
    /// Gives Worksheet.Range its indexed form: Range[Cell1] and Range[Cell1, Cell2].
    /// </summary>
    public sealed class RangeAccessor
    {
        private readonly Worksheet m_Worksheet;

        internal RangeAccessor(Worksheet worksheet)
        {
            m_Worksheet = worksheet;
        }

        public Microsoft.Office.Interop.Excel.Range this[object Cell1, [Optional] object Cell2]
        {
            get { return m_Worksheet.GetRange(Cell1, Cell2); }
        }
    }

    public class AutoFilter
    {
        private readonly Worksheet m_Worksheet;

        internal AutoFilter(Worksheet worksheet)
        {
            m_Worksheet = worksheet;
        }

        /// <summary>
        /// The filtered range, header row included.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Range Range
        {
            get { return CellRange.From(m_Worksheet, m_Worksheet.XL.AutoFilter.Range); }
        }
    }
}
