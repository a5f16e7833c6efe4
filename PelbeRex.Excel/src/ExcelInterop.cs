using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace PelbeRex.Excel
{
    /// <summary>
    /// Wraps a single Excel Application instance. Initialize must run before any instance member is
    /// used, or they will dereference null.
    /// </summary>
    internal class ExcelInterop
    {
        #region Private Fields

        private Application _baseApplication;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Returns the base Excel application object
        /// </summary>
        internal Application Application
        {
            get { return _baseApplication; }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Releases the base Excel COM object references
        /// </summary>
        /// <remarks>This does not quit Excel.  Use the Close method for that purpose.</remarks>
        internal void Release()
        {
            // If we have a base application then release it
            if (_baseApplication != null)
            {
                // Only drops this process's COM reference; Excel keeps running unless Close was
                // called first.
                Marshal.ReleaseComObject(_baseApplication);
                _baseApplication = null;
            }
        }

        /// <summary>
        /// Quits the base Excel application without prompting
        /// </summary>
        internal void Close()
        {
            if (_baseApplication != null)
            {
                // Alerts are turned off first so that unsaved workbooks cannot block Quit with a
                // prompt.
                _baseApplication.DisplayAlerts = false;
                // Quit does not release the COM reference; call Release afterwards so the
                // reference is dropped.
                _baseApplication.Quit();
            }
        }

        /// <summary>
        /// created a new excel application
        /// </summary>
        internal void Initialize()
        {
            _baseApplication = new Application();
            // Alerts stay off during automated work so that dialogs cannot stall it; Show turns
            // them back on.
            _baseApplication.DisplayAlerts = false;
        }

        /// <summary>
        /// Makes the base application visible to the user, giving the illusion
        /// that they are running Excel.
        /// </summary>
        internal void Show()
        {
            // Show the application
            _baseApplication.Visible = true;

            // Give user control
            _baseApplication.UserControl = true;

            // Turn on notifications
            _baseApplication.DisplayAlerts = true;

            // Maximize the Excel window
            _baseApplication.WindowState = XlWindowState.xlMaximized;

            // Activate it
            _baseApplication.ActiveWindow.Activate();
        }

        /// <summary>
        /// Open an existing workbook
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <returns>A workbook</returns>
        internal Workbook OpenWorkbook(string fileName)
        {
            // The fourteen Type.Missing values let Excel use its default for every optional Open
            // argument.
            return _baseApplication.Workbooks.Open(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Creates a new default workbook
        /// </summary>
        internal Workbook CreateWorkbook()
        {
            return _baseApplication.Workbooks.Add(Type.Missing);
        }

        /// <summary>
        /// Creates a new worksheet
        /// </summary>
        /// <param name="worksheetName">The name of the new sheet</param>
        /// <param name="workbook">A Workbook object</param>
        /// <returns>A Worksheet object</returns>
        internal static Worksheet CreateWorksheet(string worksheetName, Workbook workbook)
        {
            // With every argument missing, Excel adds the sheet before the active sheet. Renaming
            // it throws if the name is already taken or longer than MAX_EXCEL_WKS_NAME (31)
            // characters.
            Worksheet newWorksheet = (Worksheet)workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            newWorksheet.Name = worksheetName;
            return newWorksheet;
        }

        /// <summary>
        /// Deletes the specified worksheet
        /// </summary>
        /// <param name="worksheetName">The name of the worksheet to delete</param>
        /// <param name="workbook">A Workbook object</param>
        internal static void DeleteWorksheet(string worksheetName, Workbook workbook)
        {
            // A missing sheet returns null and is silently ignored.
            Worksheet delSheet = GetWorksheet(worksheetName, workbook);
            if (delSheet != null)
            {
                // Delete runs without a prompt only while DisplayAlerts is false.
                delSheet.Delete();
                Marshal.ReleaseComObject(delSheet);
            }
        }

        /// <summary>
        /// Returns the specified worksheet
        /// </summary>
        /// <param name="worksheetName">The name of the worksheet</param>
        /// <param name="workbook">A Workbook object</param>
        /// <returns>A Worksheet object</returns>
        internal static Worksheet GetWorksheet(string worksheetName, Workbook workbook)
        {
            // Checked first because indexing Worksheets by an unknown name throws rather than
            // returning null.
            if (WorksheetExists(worksheetName, workbook))
            {
                Sheets sheets = workbook.Worksheets;
                try
                {
                    // The collection is released in finally, but the returned sheet is not; the
                    // caller owns it and must release it.
                    return (Worksheet)sheets[worksheetName];
                }
                finally
                {
                    if (sheets != null)
                        Marshal.ReleaseComObject(sheets);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determines if the worksheet requested exists
        /// </summary>
        /// <param name="worksheetName">Name of the worksheet to check</param>
        /// <param name="workbook">A workbook object</param>
        /// <returns>True if the worksheet exists, otherwise false</returns>
        internal static bool WorksheetExists(string worksheetName, Workbook workbook)
        {
            Sheets sheets = workbook.Worksheets;
            try
            {
                // The comparison is ordinal and case-sensitive, while Excel sheet names are
                // case-insensitive, so differing case returns false.
                foreach (Worksheet wkst in sheets)
                {
                    try
                    {
                        if (wkst.Name == worksheetName)
                        {
                            return true;
                        }
                    }
                    finally
                    {
                        // Each enumerated sheet is released even on the early return, so no stray
                        // references keep Excel alive.
                        Marshal.ReleaseComObject(wkst);
                    }
                }
            }
            finally
            {
                if (sheets != null)
                    Marshal.ReleaseComObject(sheets);
            }

            return false;
        }

        /// <summary>
        /// Makes the target worksheet visible
        /// </summary>
        /// <param name="worksheet">The worksheet to be shown</param>
        internal static void ShowWorksheet(Worksheet worksheet)
        {
            worksheet.Visible = XlSheetVisibility.xlSheetVisible;
        }

        /// <summary>
        /// Hides the target worksheet
        /// </summary>
        /// <param name="worksheet">The worksheet to be hidden</param>
        internal static void HideWorksheet(Worksheet worksheet)
        {
            worksheet.Visible = XlSheetVisibility.xlSheetHidden;
        }

        /// <summary>
        /// Freezes the worksheet panes at the specified cell.
        /// </summary>
        /// <param name="worksheet">A valid worksheet</param>
        /// <param name="row">The row to freeze</param>
        /// <param name="col">The column to freeze</param>
        internal void FreezeWorksheet(Worksheet worksheet, int row, int col)
        {
            // Select the worksheet
            worksheet.Select(Type.Missing);

            // Select the range, uses the top left corner and top right corner of the rectangle to freeze
            Range range = GetRange(worksheet, row, col, row, col);
            // Selecting a cell only works on the active sheet, which is why the worksheet is
            // selected first.
            range.Select();

            // Select the freeze panes option
            Window win = _baseApplication.ActiveWindow;
            // Freezes above and to the left of the selected cell; for example, row 2, column 1
            // freezes only the top row.
            win.FreezePanes = true;
            Marshal.ReleaseComObject(range);
            Marshal.ReleaseComObject(win);
        }

        /// <summary>
        /// Sorts the worksheets based on the display order
        /// </summary>
        /// <param name="worksheetNames">List of worksheets</param>
        /// <param name="workbook">The workbook</param>
        internal static void SetWorksheetOrder(IEnumerable<string> worksheetNames, Workbook workbook)
        {
            // Start from the end of the enumerable, if we start from the beginning
            // we lose controll of the worksheet ordering
            for (int i = worksheetNames.Count() - 1; i >= 0; i--)
            {
                // Moving each named sheet to the front, from last to first, leaves them in list
                // order, ahead of sheets that are not listed. Names that are missing are skipped.
                if (WorksheetExists(worksheetNames.ElementAtOrDefault(i), workbook))
                {
                    Sheets sheets = workbook.Worksheets;
                    Worksheet wkst = (Worksheet)sheets[worksheetNames.ElementAtOrDefault(i)];
                    // The collection returned by workbook.Worksheets[1] here is not released.
                    wkst.Move(workbook.Worksheets[1], Type.Missing);
                    Marshal.ReleaseComObject(wkst);
                    Marshal.ReleaseComObject(sheets);
                }
            }
        }

        /// <summary>
        /// Returns the specified range
        /// </summary>
        /// <param name="worksheet">A worksheet object</param>
        /// <param name="rangeSpecification">The specification of the range that we want returned</param>
        /// <returns>A Range object</returns>
        internal static Range GetRange(Worksheet worksheet, string rangeSpecification)
        {
            return (Range)worksheet.Range[rangeSpecification];
        }

        /// <summary>
        /// Returns the specified range
        /// </summary>
        /// <param name="worksheet">A worksheet object</param>
        /// <param name="startingRow">The row where the range starts</param>
        /// <param name="startingCol">The column where the range starts</param>
        /// <param name="endingRow">The row where the range ends</param>
        /// <param name="endingCol">The column where the range ends</param>
        /// <returns>A Range object</returns>
        /// <remarks>
        /// This method provides a numeric overload for the existing string version  
        /// </remarks>
        internal static Range GetRange(Worksheet worksheet, int startingRow, int startingCol, int endingRow, int endingCol)
        {
            // Rows and columns are 1-based. Zero or negative values make Excel throw.
            return (Range)worksheet.Range[worksheet.Cells[startingRow, startingCol],
                                          worksheet.Cells[endingRow, endingCol]];
        }

        /// <summary>
        /// Returns the range for the column
        /// </summary>
        /// <param name="columnIndex">Column number, 1..16384</param>
        /// <returns>A range object that defines the header</returns>
        internal static Range GetColumnRange(Worksheet worksheet, int columnIndex)
        {
            // Covers only the row-1 cell of the column, that is, the header cell, not the whole
            // column.
            return (Range)worksheet.Range[worksheet.Cells[1, columnIndex],
                                          worksheet.Cells[1, columnIndex]];
        }

        /// <summary>
        /// Creates a named range in the workbook
        /// </summary>
        /// <param name="rangeName">The name of the range</param>
        /// <param name="range">A range</param>
        internal void CreateNamedRange(string rangeName, Range range)
        {
            // Names.Add replaces an existing name with the same text instead of adding a second
            // one.
            _baseApplication.Names.Add(rangeName, range, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                  Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Deletes the specified named range
        /// </summary>
        /// <param name="rangeName">The name of the named range</param>
        internal void DeleteNamedRange(string rangeName)
        {
            Names names = _baseApplication.Names;
            try
            {
                foreach (Name xlName in names)
                {
                    try
                    {
                        // The match is exact and case-sensitive; an unknown name is a no-op.
                        if (xlName.Name == rangeName)
                        {
                            Name namedRange = names.Item(rangeName, Type.Missing, Type.Missing);
                            namedRange.Delete();
                            Marshal.ReleaseComObject(namedRange);
                            return;
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(xlName);
                    }
                }
            }
            finally
            {
                if (names != null)
                    Marshal.ReleaseComObject(names);
            }
        }

        /// <summary>
        /// Creates a ListObject (Excel Table)  
        /// </summary>
        /// <param name="listObjectName">The name of the ListObject</param>
        /// <param name="worksheet">The worksheet on which to add the ListObject</param>
        /// <param name="Range">A valid range</param>
        /// <param name="showHeaders">Whether to show headers</param>
        /// <param name="showAutoFilter">Whether to show auto filters</param>
        /// <returns>A ListObject</returns>
        internal static ListObject CreateListObject(string listObjectName, Worksheet worksheet, Range Range, bool showHeaders, bool showAutoFilter)
        {
            // xlYes treats the range's first row as headers, so the range must include the header
            // row.
            ListObject lob = worksheet.ListObjects.AddEx(Microsoft.Office.Interop.Excel.XlListObjectSourceType.xlSrcRange, Range, null, Microsoft.Office.Interop.Excel.XlYesNoGuess.xlYes, null, Type.Missing);
            lob.Name = listObjectName;
            lob.ShowHeaders = showHeaders;
            lob.ShowAutoFilter = showAutoFilter;
            return lob;
        }

        /// <summary>
        /// Gets the range of the object (named range or Excel Table)
        /// </summary>
        /// <param name="objectName">The name of the object to retrieve</param>
        /// <returns>A range that represents the workbook object</returns>
        internal Range GetObjectRange(string objectName)
        {
            Names names = _baseApplication.Names;
            try
            {
                foreach (Name namedRange in names)
                {
                    try
                    {
                        if (namedRange.Name == objectName)
                        {
                            // Returns on the first match. The caller owns the returned Range, and
                            // a name that does not refer to a range makes RefersToRange throw.
                            return namedRange.RefersToRange;
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(namedRange);
                    }
                }
            }
            finally
            {
                if (names != null)
                    Marshal.ReleaseComObject(names);
            }

            return null;
        }

        /// <summary>
        /// Returns the list object with the defined name
        /// </summary>
        /// <param name="tableName">The table to retrieve</param>
        /// <param name="workbook">The workbook object</param>
        /// <returns>A ListObject object</returns>
        internal static ListObject GetTableObject(string tableName, Workbook workbook)
        {
            Sheets sheets = workbook.Worksheets;
            try
            {
                foreach (Worksheet wkst in sheets)
                {
                    try
                    {
                        ListObjects wkstListObjects = wkst.ListObjects;
                        try
                        {
                            foreach (ListObject lst in wkstListObjects)
                            {
                                if (lst.Name == tableName)
                                {
                                    // The table found is returned unreleased for the caller to
                                    // release; sheets and tables that did not match are released.
                                    return lst;
                                }
                                Marshal.ReleaseComObject(lst);
                            }
                        }
                        finally
                        {
                            if (wkstListObjects != null)
                                Marshal.ReleaseComObject(wkstListObjects);
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(wkst);
                    }
                }
            }
            finally
            {
                if (sheets != null)
                    Marshal.ReleaseComObject(sheets);
            }
            return null;
        }

        /// <summary>
        /// Autfits the entire range or the columns only
        /// </summary>
        /// <param name="range">The range to autofit</param>
        /// <param name="entireRange">Whether to autofit the entire range</param>
        internal static void ColumnAutofitRange(Range range, bool entireRange)
        {
            if (entireRange)
            {
                Range entireColumn = range.EntireColumn;
                // Autofits whole columns and rows, so cells outside the range also affect the
                // resulting widths.
                entireColumn.EntireColumn.AutoFit();
                Marshal.ReleaseComObject(entireColumn);

                Range entireRow = range.EntireRow;
                entireRow.EntireRow.AutoFit();
                Marshal.ReleaseComObject(entireRow);
            }
            else
            {
                Range columns = range.Columns;
                // Fits column widths to the range's own cells only, but the row heights that
                // follow still use entire rows.
                columns.Columns.AutoFit();
                Marshal.ReleaseComObject(columns);

                Range rows = range.Rows;
                rows.EntireRow.AutoFit();
                Marshal.ReleaseComObject(rows);
            }
        }

        /// <summary>
        /// Puts a range in AutoFilter mode
        /// </summary>
        /// <param name="range">The range to be placed in AutoFilter mode</param>
        internal static void AutoFilterRange(Range range)
        {
            // Field 1 with no criteria only turns the filter arrows on; the final true keeps the
            // dropdowns visible.
            range.AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, true);
        }

        /// <summary>
        /// Places a horizontal array (meaning that each element in the array becomes 
        /// a column).  Only one-dimensional arrays are supported.
        /// </summary>
        /// <param name="worksheet">The worksheet in which to place the array</param>
        /// <param name="data">An array with the data</param>
        /// <param name="startingRow">The starting row for the data placement</param>
        /// <param name="startingCol">The starting column for the data placement</param>
        /// <example>The array should be zero based, so use code similar to the following: dim x(0 to 2) 
        /// or like this: dim x(2).  In those situations the array has three elements that will
        /// be exported in three consecutive columns</example>
        internal static void ExportRowToWorksheet(Worksheet worksheet, object[] data, int startingRow, int startingCol)
        {
            // Get the range where we want to place the column
            Range range = GetRange(worksheet, startingRow, startingCol, startingRow, startingCol + (data.Length) - 1);

            // Place the column
            range.Value = data;

            // Cleanup
            Marshal.ReleaseComObject(range);
        }

        #endregion
    }
}
