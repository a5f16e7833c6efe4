/*
 * Moves DataTable contents into and out of Excel workbooks through COM interop. It works from a
 * collection of transfer adapters and a manifest table stored in the workbook. Export opens the
 * template, or creates a workbook, and saves it under the transfer file name. It then runs each
 * selected adapter through a fixed WriteTransferWorkbook step sequence and writes the manifest
 * itself as a hidden table. Import opens the transfer file, reads its manifest and fills each
 * matching adapter's TransferDataSource from a table, named range or worksheet. The interop
 * instance, open workbook, loaded manifests and set of written validation tables are fields shared
 * by every step and released by cleanup and Dispose.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PelbeRex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal partial class AdapterProcessor : IDisposable
    {
        /// <summary>
        /// Created on first use by WriteTransferWorkbookInitInteropInstance and set back to null by
        /// WriteTransferWorkbookCleanup after Release, so a later call builds a fresh instance.
        /// </summary>
        private ExcelInterop m_Interop;
        /// <summary>
        /// The workbook being exported or imported. LoadImportWorkbook and LoadExportWorkbook only
        /// open or create one while this is null, so every step after the first load works on the
        /// same COM object.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Workbook m_TransferWorkbook;
        private TransferAdapterCollection m_TransferAdapters;
        private string m_TransferFileName;
        /// <summary>
        /// Once true, ReadTransferWorkbookReadManifestFromWorkbook keeps the entries already read
        /// instead of reading the manifest table again.
        /// </summary>
        private bool m_IsTransferManifestLoaded;
        private List<ExcelManifestEntry> m_TransferManifestEntries;
        private string m_TemplateFileName;
        /// <summary>
        /// True when a template's manifest has been read. Export then takes adapter selection,
        /// column lists and locations from the template and skips writing its own manifest.
        /// </summary>
        private bool m_IsTemplateManifestLoaded;
        private List<ExcelManifestEntry> m_TemplateManifestEntries;
        /// <summary>
        /// Applied by Edit only when non-null; otherwise the workbook keeps its sheet order as
        /// created.
        /// </summary>
        private IEnumerable<string> m_WorksheetOrder;
        private bool m_InactiveListBorderVisible;
        /// <summary>
        /// Worksheet activated by Edit. When unset and a template is opened, LoadExportWorkbook
        /// fills it with the template's active sheet name.
        /// </summary>
        private string m_ActiveWorksheetName;
        /// <summary>
        /// Keys of validation tables already written into the workbook, checked so that a lookup
        /// table shared by several columns or adapters gets one hidden sheet and one named range.
        /// </summary>
        private Dictionary<string, bool> m_ValidationTables;
        /// <summary>
        /// Makes DeallocateResources do its work at most once, however many times Dispose is
        /// called.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Creates the collections up front so that adapter registration and the manifest
        /// properties start from empty lists rather than null.
        /// </summary>
        public AdapterProcessor()
            : base()
        {
            this.m_TransferAdapters = new TransferAdapterCollection();
            this.m_TransferManifestEntries = new List<ExcelManifestEntry>();
            this.m_TemplateManifestEntries = new List<ExcelManifestEntry>();
            this.m_ValidationTables = new Dictionary<string, bool>();
        }

        /// <summary>
        /// With disposing false, DeallocateResources does nothing, so only an explicit Dispose
        /// closes the workbook and releases the interop objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DeallocateResources(disposing);
        }

        /// <summary>
        /// Standard dispose pattern: releases the COM resources, then tells the GC no finalization
        /// is needed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal ExcelInterop Interop
        {
            get
            {
                return m_Interop;
            }
        }

        internal Microsoft.Office.Interop.Excel.Workbook TransferWorkbook
        {
            get
            {
                return m_TransferWorkbook;
            }
        }

        public TransferAdapterCollection TransferAdapters
        {
            get
            {
                return m_TransferAdapters;
            }
        }

        internal IEnumerable<ExcelManifestEntry> TransferManifestEntries
        {
            get
            {
                return m_TransferManifestEntries;
            }
        }

        internal IEnumerable<ExcelManifestEntry> TemplateManifestEntries
        {
            get
            {
                return m_TemplateManifestEntries;
            }
        }

        /// <summary>
        /// Empty strings are stored as null, so every later "!= null" check treats an empty name as
        /// unset. Each assignment re-runs VerifyFileNames, so choosing the same path as the
        /// template throws DataException immediately.
        /// </summary>
        public string TransferFileName
        {
            get
            {
                return m_TransferFileName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }

                m_TransferFileName = value;
                this.VerifyFileNames();
            }
        }

        /// <summary>
        /// Same normalisation and cross-check as TransferFileName. A non-null template also
        /// switches many formatting steps off, because they run only when m_TemplateFileName is
        /// null.
        /// </summary>
        internal string TemplateFileName
        {
            get
            {
                return m_TemplateFileName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }

                m_TemplateFileName = value;
                this.VerifyFileNames();
            }
        }

        /// <summary>
        /// Set by ReadTransferWorkbookReadManifestFromWorkbook after a successful read. Setting it
        /// true from outside makes the reader keep m_TransferManifestEntries as they are.
        /// </summary>
        internal bool TransferManifestLoaded
        {
            get
            {
                return m_IsTransferManifestLoaded;
            }
            set
            {
                m_IsTransferManifestLoaded = value;
            }
        }

        /// <summary>
        /// Set by WriteTransferWorkbookGetManifestFromWorkbook after reading the template. It
        /// drives RunTransferWorkbookInitializeFromManifest, WriteTransferWorkbookInit and the
        /// choice between header and data-only writes.
        /// </summary>
        internal bool TemplateManifestLoaded
        {
            get
            {
                return m_IsTemplateManifestLoaded;
            }
            set
            {
                m_IsTemplateManifestLoaded = value;
            }
        }

        /// <summary>
        /// Copied onto the workbook's InactiveListBorderVisible at the end of LoadExport, just
        /// before the save.
        /// </summary>
        internal bool InactiveListBorderVisible
        {
            get
            {
                return m_InactiveListBorderVisible;
            }
            set
            {
                m_InactiveListBorderVisible = value;
            }
        }

        /// <summary>
        /// Compares only when both names are set, as plain strings with ordinal case-insensitive
        /// matching. "C:\Out\a.xlsx" and "c:\out\A.XLSX" are rejected, but paths spelled
        /// differently for the same file are not.
        /// </summary>
        private void VerifyFileNames()
        {
            if (this.TemplateFileName != null && this.TransferFileName != null)
            {
                if (this.TemplateFileName != null && string.Compare(this.TemplateFileName, this.TransferFileName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    throw new DataException("The export file name cannot be the same as the template file name.");
                }
            }
        }

        /// <summary>
        /// Prefix match, ignoring case: with prefix "tmp" the column "TmpKey" is excluded and
        /// "KeyTmp" is not. An empty prefix list excludes nothing.
        /// </summary>
        private static bool IsInExcludeList(string columnName, List<string> excludePrefixes)
        {
            foreach (string item in excludePrefixes)
            {
                if (columnName.StartsWith(item, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Activates the stored sheet only if a name was recorded and the workbook contains that
        /// sheet; an unknown name is silently ignored.
        /// </summary>
        private void SetActiveWorksheet()
        {
            if (m_ActiveWorksheetName != null)
            {
                var worksheet = ExcelInterop.GetWorksheet(m_ActiveWorksheetName, m_TransferWorkbook);
                if (worksheet != null)
                {
                    worksheet.Activate();
                }
            }
        }

        /// <summary>
        /// Adds a default ColumnDescriptor for each DataSource column that has none, skipping
        /// excluded prefixes. Existing descriptors are left untouched, so their custom settings
        /// survive. A null prefix list means every column is added.
        /// </summary>
        private static void AddMissingColumnDescriptors(TransferAdapter adapter, List<string> excludePrefixes)
        {
            foreach (DataColumn col in adapter.DataSource.Columns)
            {
                if (excludePrefixes == null || !AdapterProcessor.IsInExcludeList(col.ColumnName, excludePrefixes))
                {
                    if (!adapter.ColumnDescriptors.Contains(col.ColumnName))
                    {
                        adapter.ColumnDescriptors.Add(new ColumnDescriptor(col.ColumnName));
                    }
                }
            }
        }

        /// <summary>
        /// Writes each distinct validation table used by the adapter's transfer columns to its own
        /// protected, hidden worksheet, then names the display column so that
        /// WriteTransferWorkbookEnableDecisionCells can point list validation at "=name". It must
        /// run after WriteTransferWorkbookInit has filled TransferColumnDescriptors. The inner step
        /// sequence mirrors WriteTransferWorkbook but omits location parsing, column selection,
        /// nested validation tables, decision cells, autofilter, width caps, freeze panes and
        /// column hiding.
        /// </summary>
        private void WriteValidationTables(TransferAdapter adapter)
        {
            foreach (ColumnDescriptor columnDescriptor in adapter.TransferColumnDescriptors)
            {
                if (columnDescriptor.ValidationTable != null)
                {
                    ValidationTable validationTable = columnDescriptor.ValidationTable;
                    if (!this.m_ValidationTables.ContainsKey(validationTable.Name))
                    {
                        TransferAdapter transferAdapter = new TransferAdapter(validationTable.DataSource);

                        // Excel worksheet names are limited to 31 characters, so a longer table
                        // name is cut to its first 31; shorter names leave the adapter's
                        // WorksheetName as constructed.
                        if (validationTable.Name.Length > 31)
                        {
                            transferAdapter.WorksheetName = validationTable.Name.Substring(0, 31);
                        }

                        transferAdapter.IsProtected = true;
                        transferAdapter.IsVisible = false;

                        AddMissingColumnDescriptors(transferAdapter, validationTable.ExcludeColumnPrefixes);

                        // Every column that survives the exclude list is transferred, in
                        // descriptor order, which is what FindColumnOffset searches below.
                        foreach (ColumnDescriptor copyFromCd in transferAdapter.ColumnDescriptors)
                        {
                            transferAdapter.TransferColumnDescriptors.Add(copyFromCd);
                        }

                        // Sorting by the display column makes the dropdown built from the named
                        // range list its values in that column's order.
                        transferAdapter.SortSpecification = validationTable.DisplayMember;

                        // Order matters: the worksheet must exist before the starting range can be
                        // resolved, and the DataView must exist before InitReferenceData sizes and
                        // writes the data. InitReferenceData sets FullRange, DataRange and
                        // HeaderRowRange, which every styling step after it uses.
                        WriteTransferWorkbookInitializeWorkbook(transferAdapter);
                        WriteTransferWorkbookResolveStartingRange(transferAdapter);
                        WriteTransferWorkbookCreateDataSourceView(transferAdapter);
                        WriteTransferWorkbookInitReferenceData(transferAdapter);
                        WriteTransferWorkbookApplyStylesToDataArea(transferAdapter);
                        WriteTransferWorkbookUseCustomHeaderStyle(transferAdapter);
                        WriteTransferWorkbookAdjustAlignmentForColumns(transferAdapter);
                        WriteTransferWorkbookCenterHeaders(transferAdapter);
                        WriteTransferWorkbookAutofitColumns(transferAdapter);
                        WriteTransferWorkbookApplyWorksheetProtection(transferAdapter);
                        WriteTransferWorkbookHideWorksheetAsNeeded(transferAdapter);

                        // Built with the same Utilities call on the same Name as in
                        // WriteTransferWorkbookEnableDecisionCells, which is what lets the
                        // validation formula find this range.
                        string rangeName = Utilities.CreateExcelRangeName(validationTable.Name);

                        // The offset among the written columns is 0-based and worksheet columns
                        // are 1-based, hence + 1. The named range starts at row 2 to skip the
                        // header.
                        int col = AdapterProcessor.FindColumnOffset(transferAdapter, validationTable.DisplayMember) + 1;
                        // The header sits on row 1, so data ends on row Count + 1. For example, 5
                        // lookup rows give rows 2..6. With no rows the end is raised to 2, so the
                        // named range covers the single blank row written for an empty table.
                        int rows = validationTable.DataSource.Rows.Count + 1;
                        if (rows < 2)
                        {
                            rows = 2;
                        }

                        // Covers only the display column from row 2 to the last data row, so the
                        // dropdown offers display values and never the header text.
                        Excel.Range range = ExcelInterop.GetRange(transferAdapter.Worksheet, 2, col, rows, col);

                        m_Interop.CreateNamedRange(rangeName, range);

                        // Stores the data source's TableName in the dictionary whose keys are
                        // checked by the ContainsKey test above.
                        this.m_ValidationTables.Add(validationTable.DataSource.TableName, true);

                        // Only this wrapper is released; the workbook name created over the range
                        // stays in the workbook.
                        Marshal.ReleaseComObject(range);
                    }
                }
            }
        }

        /// <summary>
        /// Zero-based position of the column in TransferColumnDescriptors, matched with ==
        /// (ordinal, case-sensitive); -1 when no descriptor has that name. With columns Id, Name,
        /// Code, "Code" gives 2.
        /// </summary>
        private static int FindColumnOffset(TransferAdapter adapter, string columnName)
        {
            int i = 0;
            foreach (ColumnDescriptor cd in adapter.TransferColumnDescriptors)
            {
                if (cd.ColumnName == columnName)
                {
                    return i;
                }

                i += 1;
            }

            return -1;
        }

        /// <summary>
        /// Maps a column name to its worksheet column by adding its offset to FullRange's first
        /// column: FullRange starting at C (3) plus offset 2 gives column 5 (E). FullRange and
        /// DataRange must already be set by one of the FinalizeRanges methods.
        /// </summary>
        private static Excel.Range GetColumn(TransferAdapter adapter, string columnName)
        {
            Excel.Range result;

            int col = adapter.FullRange.Column + AdapterProcessor.FindColumnOffset(adapter, columnName);

            // Worksheet references take the whole sheet column so later rows are covered. Tables
            // and named ranges get only the DataRange rows of that column, so the header cell is
            // left out.
            if ((int)adapter.ReferenceType == (int)ReferenceType.Worksheet)
            {
                result = ExcelInterop.GetColumnRange(adapter.Worksheet, col);
            }
            else
            {
                // Rows of DataRange: starting at row 4 with 10 rows, the range runs from 4 to 13.
                int start = adapter.DataRange.Row;
                int end = start + adapter.DataRange.Rows.Count - 1;
                result = ExcelInterop.GetRange(adapter.Worksheet, start, col, end, col);
            }

            return result;
        }

        /// <summary>
        /// Fills the array one view row at a time, starting at row and moving across
        /// TransferColumnDescriptors in order, so the array's column order matches the header row.
        /// The view's filter and sort decide which rows appear and in what order. row is a local
        /// copy; the caller's value is not advanced.
        /// </summary>
        private static void TransferData(Object[,] data, DataView dataView, int row, TransferAdapter transferAdapter)
        {
            // traverse all the columns of a single row at a time.

            IEnumerator drvEnum = dataView.GetEnumerator();
            // Reset for every data row, because col indexes descriptors within the current row
            // only.
            int col = 0;
            while (drvEnum.MoveNext())
            {
                col = 0;
                DataRow dr = ((DataRowView)drvEnum.Current).Row;

                foreach (ColumnDescriptor transferColumnDescriptor in transferAdapter.TransferColumnDescriptors)
                {
                    // Raw values are used when the column has no lookup, the lookup has no
                    // ValueDictionary, or the cell is DBNull; otherwise the stored key is replaced
                    // by its display text.
                    if (transferColumnDescriptor.ValidationTable == null || transferColumnDescriptor.ValidationTable.ValueDictionary == null || dr[transferColumnDescriptor.ColumnName] == System.DBNull.Value)
                    {
                        // handle dates and other data types

                        Object value = dr[transferColumnDescriptor.ColumnName];

                        // Only non-null string columns are checked; numeric and date columns are
                        // written as their native values.
                        if (dr[transferColumnDescriptor.ColumnName] != System.DBNull.Value && dataView.Table.Columns[transferColumnDescriptor.ColumnName].DataType == typeof(string))
                        {
                            // to handle strings that look like numbers, pre-pend the cell with an apostrophe

                            Double dvalue = 0;
                            // Double.TryParse without a provider uses the current culture. A
                            // string such as "00123" parses, so it is written as "'00123" and
                            // Excel keeps it as text with its leading zeros.
                            if (Double.TryParse(Convert.ToString(dr[transferColumnDescriptor.ColumnName]), out dvalue))
                            {
                                value = String.Format(CultureInfo.InvariantCulture, "'{0}", dr[transferColumnDescriptor.ColumnName]);
                            }
                        }

                        data[row, col] = value;
                    }
                    else
                    {
                        // handle validation table lookups

                        Double dvalue = 0;
                        // The cell is converted with Convert.ToInt32 and used as the dictionary
                        // key, so the column must hold values convertible to int. The display text
                        // then gets the same apostrophe treatment as plain strings.
                        String stringValue = transferColumnDescriptor.ValidationTable.ValueDictionary[Convert.ToInt32(dr[transferColumnDescriptor.ColumnName])];
                        if (Double.TryParse(stringValue, out dvalue))
                        {
                            stringValue = String.Format(CultureInfo.InvariantCulture, "'{0}", stringValue);
                        }

                        data[row, col] = stringValue;
                    }

                    col += 1;
                }

                row += 1;
            }
        }

        /// <summary>
        /// Header texts go in array row 0, in descriptor order, so they line up with the data
        /// columns TransferData writes.
        /// </summary>
        private static void WriteTransferWorkbookUseCustomHeaders(object[,] data, TransferAdapter transferAdapter)
        {
            int i = 0;
            foreach (ColumnDescriptor columnDescriptor in transferAdapter.TransferColumnDescriptors)
            {
                data[0, i] = columnDescriptor.HeaderText;
                i += 1;
            }
        }

        /// <summary>
        /// Writes DBNull across one array row so that an empty data source still produces a blank
        /// data row for the ranges computed by the FinalizeRanges methods.
        /// </summary>
        private static void WriteTransferWorkbookClearDataToBottomOfRange(object[,] data, TransferAdapter transferAdapter, int row)
        {
            for (int col = 0; col <= transferAdapter.TransferColumnDescriptors.Count - 1; col += 1)
            {
                data[row, col] = System.DBNull.Value;
            }
        }

        /// <summary>
        /// Sizes the array to match exactly the range the FinalizeRanges methods compute, since
        /// set_Value writes it cell for cell. With 3 rows, 4 columns and a header, the array is
        /// 4x4: header in row 0, data in rows 1 to 3. With no rows it is 2x4 (header plus blank
        /// row) or, without a header, 1x4 blank.
        /// </summary>
        private static object[,] WriteTransferWorkbookWriteDataToData(TransferAdapter transferAdapter, bool includeHeader)
        {
            object[,] result;
            int rowCount = transferAdapter.DataSourceView.Count;
            int colCount = transferAdapter.TransferColumnDescriptors.Count;

            if (rowCount == 0)
            {
                if (includeHeader)
                {
                    object[,] data = new object[2, colCount];
                    WriteTransferWorkbookUseCustomHeaders(data, transferAdapter);
                    WriteTransferWorkbookClearDataToBottomOfRange(data, transferAdapter, 1);
                    result = data;
                }
                else
                {
                    object[,] data = new object[1, colCount];
                    WriteTransferWorkbookClearDataToBottomOfRange(data, transferAdapter, 0);
                    result = data;
                }
            }
            else
            {
                int startRow = 0;
                if (includeHeader)
                {
                    rowCount += 1;
                    startRow = 1;
                }

                object[,] data = new object[rowCount, colCount];
                if (includeHeader)
                {
                    WriteTransferWorkbookUseCustomHeaders(data, transferAdapter);
                }

                TransferData(data, transferAdapter.DataSourceView, startRow, transferAdapter);
                result = data;
            }

            return result;
        }

        /// <summary>
        /// Derives FullRange, DataRange and HeaderRowRange from the top-left cell of range. With
        /// range at B3, 4 columns and 10 rows plus a header, FullRange is B3:E13, DataRange B4:E13
        /// and HeaderRowRange B3:E3. Without a header, FullRange is B3:E12, DataRange is the same
        /// object and HeaderRowRange is null. With no rows, a single data row is still reserved.
        /// </summary>
        private void WriteTransferWorkbookFinalizeRanges(Microsoft.Office.Interop.Excel.Range range, TransferAdapter transferAdapter, bool includeHeader)
        {
            int rowCount = transferAdapter.DataSourceView.Count;
            int colCount = transferAdapter.TransferColumnDescriptors.Count;

            if (rowCount == 0)
            {
                if (includeHeader)
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, range.Row, range.Column, range.Row + 1, range.Column + colCount - 1);
                    transferAdapter.DataRange = ExcelInterop.GetRange(transferAdapter.Worksheet, range.Row + 1, range.Column, range.Row + 1, range.Column + colCount - 1);
                    transferAdapter.HeaderRowRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column + colCount - 1);
                }
                else
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, range.Row, range.Column, range.Row, range.Column + colCount - 1);
                    transferAdapter.DataRange = transferAdapter.FullRange;
                    transferAdapter.HeaderRowRange = null;
                }
            }
            else
            {
                if (includeHeader)
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, range.Row, range.Column, range.Row + rowCount, range.Column + colCount - 1);
                    transferAdapter.DataRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.FullRange.Row + 1, transferAdapter.FullRange.Column, transferAdapter.FullRange.Row + rowCount, transferAdapter.FullRange.Column + colCount - 1);
                    transferAdapter.HeaderRowRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column + colCount - 1);
                }
                else
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, range.Row, range.Column, range.Row + rowCount - 1, range.Column + colCount - 1);
                    transferAdapter.DataRange = transferAdapter.FullRange;
                    transferAdapter.HeaderRowRange = null;
                }
            }
        }

        /// <summary>
        /// Same layout rules as WriteTransferWorkbookFinalizeRanges, but anchored on the existing
        /// table's top-left cell, with the header decided by the table's ShowHeaders setting
        /// instead of a parameter.
        /// </summary>
        private void WriteTransferWorkbookFinalizeRangesFromTable(TransferAdapter transferAdapter)
        {
            int numberOfRows = transferAdapter.DataSourceView.Count;
            int numberOfColumns = transferAdapter.TransferColumnDescriptors.Count;

            if (numberOfRows == 0)
            {
                if (transferAdapter.TableObject.ShowHeaders)
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row + 1, transferAdapter.TableObject.Range.Column + numberOfColumns - 1);
                    transferAdapter.DataRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row + 1, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row + 1, transferAdapter.TableObject.Range.Column + numberOfColumns - 1);
                    transferAdapter.HeaderRowRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column + numberOfColumns - 1);
                }
                else
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row, transferAdapter.TableObject.Range.Column + numberOfColumns - 1);
                    transferAdapter.DataRange = transferAdapter.FullRange;
                    transferAdapter.HeaderRowRange = null;
                }
            }
            else
            {
                int rowCount = transferAdapter.DataSourceView.Count;
                int colCount = transferAdapter.TransferColumnDescriptors.Count;

                if (transferAdapter.TableObject.ShowHeaders)
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row + rowCount, transferAdapter.TableObject.Range.Column + colCount - 1);
                    transferAdapter.DataRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row + 1, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row + rowCount, transferAdapter.TableObject.Range.Column + colCount - 1);
                    transferAdapter.HeaderRowRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column, transferAdapter.FullRange.Row, transferAdapter.FullRange.Column + numberOfColumns - 1);
                }
                else
                {
                    transferAdapter.FullRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.TableObject.Range.Row, transferAdapter.TableObject.Range.Column, transferAdapter.TableObject.Range.Row + rowCount - 1, transferAdapter.TableObject.Range.Column + colCount - 1);
                    transferAdapter.DataRange = transferAdapter.FullRange;
                    transferAdapter.HeaderRowRange = null;
                }
            }
        }

        /// <summary>
        /// Handles Table references. If the workbook has no table named DataLocation, header and
        /// data are written at StartingRange and a list object is created over FullRange. Otherwise
        /// the old body is cleared, only data rows are written under the existing header, and the
        /// table is resized to the new FullRange so it grows or shrinks with the row count.
        /// </summary>
        private void WriteTransferWorkbookWriteData(TransferAdapter adapter)
        {
            adapter.TableObject = ExcelInterop.GetTableObject(adapter.DataLocation, m_TransferWorkbook);
            Object[,] values;
            if (adapter.TableObject == null)
            {
                this.WriteTransferWorkbookFinalizeRanges(adapter.StartingRange, adapter, true);
                values = WriteTransferWorkbookWriteDataToData(adapter, true);
                adapter.FullRange.set_Value(Missing.Value, values);
                adapter.TableObject = ExcelInterop.CreateListObject(adapter.DataLocation, adapter.Worksheet, adapter.FullRange, true, true);
            }
            else
            {
                if (adapter.TableObject.DataBodyRange != null)
                {
                    // An existing table with no body rows has a null DataBodyRange, hence the
                    // check before clearing.
                    adapter.TableObject.DataBodyRange.Clear();
                }

                this.WriteTransferWorkbookFinalizeRangesFromTable(adapter);

                values = WriteTransferWorkbookWriteDataToData(adapter, false);
                adapter.DataRange.set_Value(Missing.Value, values);

                // Resizing after the write makes the table cover exactly the rows just written,
                // including the single blank row left for an empty source.
                adapter.TableObject.Resize(adapter.FullRange);
            }
        }

        /// <summary>
        /// Handles NamedRange references. With a template manifest, data only is written starting
        /// at the existing named range's first cell. Without one, header and data go to
        /// StartingRange. In both cases the name is then deleted and recreated over DataRange, so
        /// it covers exactly the new data rows and excludes the header.
        /// </summary>
        private void WriteTransferWorkbookWriteDataForLinkedData(TransferAdapter adapter)
        {
            if (this.m_IsTemplateManifestLoaded)
            {
                this.WriteTransferWorkbookFinalizeRanges(m_Interop.GetObjectRange(adapter.DataLocation), adapter, false);
                Object[,] values = WriteTransferWorkbookWriteDataToData(adapter, false);
                adapter.DataRange.set_Value(Missing.Value, values);
            }
            else
            {
                this.WriteTransferWorkbookFinalizeRanges(adapter.StartingRange, adapter, true);
                Object[,] values = WriteTransferWorkbookWriteDataToData(adapter, true);
                adapter.FullRange.set_Value(Missing.Value, values);
            }

            m_Interop.DeleteNamedRange(adapter.DataLocation);

            m_Interop.CreateNamedRange(adapter.DataLocation, adapter.DataRange);
        }

        /// <summary>
        /// Handles Worksheet references. Ranges are always laid out with a header row at
        /// StartingRange. With a template, only DataRange is written, keeping the template's header
        /// cells; otherwise the generated header is written as well.
        /// </summary>
        private void WriteTransferWorkbookWriteDataForPastedData(TransferAdapter adapter)
        {
            this.WriteTransferWorkbookFinalizeRanges(adapter.StartingRange, adapter, true);
            Object[,] values;

            if (this.m_IsTemplateManifestLoaded)
            {
                values = WriteTransferWorkbookWriteDataToData(adapter, false);
                adapter.DataRange.set_Value(Missing.Value, values);
            }
            else
            {
                values = WriteTransferWorkbookWriteDataToData(adapter, true);
                adapter.FullRange.set_Value(Missing.Value, values);
            }
        }

        /// <summary>
        /// The row limit is checked against DataSource.DefaultView, not the filtered
        /// DataSourceView, and a view above 1048575 rows throws before any cell is written. Any
        /// reference type other than Table or NamedRange is handled as a worksheet.
        /// </summary>
        private void WriteTransferWorkbookInitReferenceData(TransferAdapter adapter)
        {
            if (adapter.DataSource.DefaultView.Count > 1048575)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "'{0}' has too many rows for the currently installed version of Excel.", adapter.DisplayName));
            }

            if (adapter.ReferenceType == ReferenceType.Table)
            {
                this.WriteTransferWorkbookWriteData(adapter);
            }
            else if (adapter.ReferenceType == ReferenceType.NamedRange)
            {
                this.WriteTransferWorkbookWriteDataForLinkedData(adapter);
            }
            else
            {
                this.WriteTransferWorkbookWriteDataForPastedData(adapter);
            }
        }

        /// <summary>
        /// For each column with a validation table or condition, replaces any existing cell
        /// validation with a stop-style rule that rejects invalid entries. Lookup columns get a
        /// list rule pointing at the named range made by WriteValidationTables, so that method must
        /// run first. Other columns get the descriptor's type, operator and formulas.
        /// </summary>
        private static void WriteTransferWorkbookEnableDecisionCells(TransferAdapter adapter)
        {
            foreach (ColumnDescriptor columnDescriptor in adapter.TransferColumnDescriptors)
            {
                if (columnDescriptor.ValidationTable != null || columnDescriptor.HasValidationCondition)
                {
                    // For worksheet references this is the whole sheet column, which includes the
                    // header cell; that is why header validation is removed after the loop.
                    Excel.Range range = GetColumn(adapter, columnDescriptor.ColumnName);

                    if (adapter.ReferenceType == ReferenceType.Worksheet)
                    {
                        // delete validation info from all worksheet cells.

                        range.EntireColumn.Validation.Delete();
                    }
                    else
                    {
                        // delete validation info from cells associated with columnDescriptor

                        range.Validation.Delete();
                    }

                    // The list formula "=name" makes Excel read the dropdown values from the
                    // hidden lookup sheet at edit time.
                    if (columnDescriptor.ValidationTable != null)
                    {
                        // validation table is specified, use it for decision cell.

                        string rangeName = Utilities.CreateExcelRangeName(columnDescriptor.ValidationTable.Name);
                        if (adapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            // set the validation on the columns
                            range.EntireColumn.Validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop, Excel.XlFormatConditionOperator.xlBetween, "=" + rangeName, Missing.Value);
                        }
                        else
                        {
                            // set the validation on the cells
                            range.Validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop, Excel.XlFormatConditionOperator.xlBetween, "=" + rangeName, Missing.Value);
                        }
                    }
                    else
                    {
                        // validation table is not specified.  Use the column descriptor's validation condition

                        // add the validation for all cells of the column
                        if (adapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            // set the validation on the columns
                            range.EntireColumn.Validation.Add((Excel.XlDVType)columnDescriptor.ValidationType, Excel.XlDVAlertStyle.xlValidAlertStop, columnDescriptor.ValidationCondition, columnDescriptor.ValidationFormula1, columnDescriptor.ValidationFormula2);
                        }
                        else
                        {
                            // set the validation on the cells
                            range.Validation.Add((Excel.XlDVType)columnDescriptor.ValidationType, Excel.XlDVAlertStyle.xlValidAlertStop, columnDescriptor.ValidationCondition, columnDescriptor.ValidationFormula1, columnDescriptor.ValidationFormula2);
                        }
                    }

                    // When no message is set, the rule keeps Excel's default error text.
                    if (columnDescriptor.ErrorMessage != null)
                    {
                        if (adapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            // set the error message on the columns
                            range.EntireColumn.Validation.ErrorMessage = columnDescriptor.ErrorMessage;
                        }
                        else
                        {
                            // set the error message on the cells
                            range.Validation.ErrorMessage = columnDescriptor.ErrorMessage;
                        }
                    }

                    // Each column's range wrapper is released inside the loop so COM references do
                    // not pile up across many columns.
                    Marshal.ReleaseComObject(range);
                }
            }

            // get rid of validation rules in header cells.  Works on the whole range.

            if (adapter.ReferenceType == ReferenceType.Worksheet)
            {
                // Entire-column rules for worksheet references also reached the header cells, so
                // they are removed from the header row. Other reference types never put rules on
                // the header.
                adapter.HeaderRowRange.Validation.Delete();
            }
        }

        /// <summary>
        /// Template exports keep the template's own formatting, so header colours come from
        /// Constants only for workbooks created from scratch. HeaderRowRange must be non-null here.
        /// </summary>
        private void WriteTransferWorkbookUseCustomHeaderStyle(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null)
            {
                transferAdapter.HeaderRowRange.Font.Bold = true;
                transferAdapter.HeaderRowRange.Cells.Font.Color = Utilities.RGBFromColor(Constants.XLTRANSFER_DEFAULT_HEADER_TEXT_COLOR);
                transferAdapter.HeaderRowRange.Cells.Interior.Color = Utilities.RGBFromColor(Constants.XLTRANSFER_DEFAULT_HEADER_BACKGROUND_COLOR);
                transferAdapter.HeaderRowRange.Cells.Borders.Color = Utilities.RGBFromColor(Constants.XLTRANSFER_DEFAULT_HEADER_BORDER_COLOR);
            }
        }

        /// <summary>
        /// Only applied when no template is used, matching the other styling steps.
        /// </summary>
        private void WriteTransferWorkbookCenterHeaders(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null)
            {
                transferAdapter.HeaderRowRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            }
        }

        /// <summary>
        /// Only protected adapters, such as the hidden lookup sheets, get the grey read-only look.
        /// Worksheet references colour entire columns; tables and named ranges colour only the data
        /// cells.
        /// </summary>
        private void WriteTransferWorkbookApplyStylesToDataArea(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null)
            {
                if (transferAdapter.IsProtected)
                {
                    if ((int)transferAdapter.ReferenceType == (int)ReferenceType.Worksheet)
                    {
                        // for worksheets, format the entire column
                        transferAdapter.DataRange.EntireColumn.Interior.Color = Utilities.RGBFromColor(Color.LightGray);
                        transferAdapter.DataRange.EntireColumn.Font.Color = Utilities.RGBFromColor(Color.Black);
                        transferAdapter.DataRange.EntireColumn.Borders.Color = Utilities.RGBFromColor(Color.DarkGray);
                    }
                    else
                    {
                        // for tables and named ranges, just format the data area
                        transferAdapter.DataRange.Interior.Color = Utilities.RGBFromColor(Color.LightGray);
                        transferAdapter.DataRange.Font.Color = Utilities.RGBFromColor(Color.Black);
                        transferAdapter.DataRange.Borders.Color = Utilities.RGBFromColor(Color.DarkGray);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the width of one adapter column, then optionally runs the adapter's autofit over
        /// FullRange after it. Requires the adapter's ranges to have been resolved by a write.
        /// </summary>
        internal void SetColumnWidth(string columnName, int width, TransferAdapter adapter, bool autoFit)
        {
            Excel.Range range = AdapterProcessor.GetColumn(adapter, columnName);
            range.ColumnWidth = width;
            if (autoFit)
            {
                this.WriteTransferWorkbookAutofitColumns(adapter);
            }

            Marshal.ReleaseComObject(range);
        }

        /// <summary>
        /// Autofits over FullRange, so header texts as well as data influence the widths. It runs
        /// only without a template.
        /// </summary>
        private void WriteTransferWorkbookAutofitColumns(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null && this.m_TemplateFileName == null)
            {
                ExcelInterop.ColumnAutofitRange(transferAdapter.FullRange, false);
            }
        }

        /// <summary>
        /// Copies each descriptor's ColumnAlignment to its column, or to the data cells only for
        /// non-worksheet references. Without a template this comes after styling and before autofit
        /// in the write sequence.
        /// </summary>
        private void WriteTransferWorkbookAdjustAlignmentForColumns(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null)
            {
                foreach (ColumnDescriptor cd in transferAdapter.TransferColumnDescriptors)
                {
                    Excel.Range colRange = AdapterProcessor.GetColumn(transferAdapter, cd.ColumnName);
                    if (transferAdapter.ReferenceType == ReferenceType.Worksheet)
                    {
                        colRange.EntireColumn.HorizontalAlignment = cd.ColumnAlignment;
                    }
                    else
                    {
                        colRange.HorizontalAlignment = cd.ColumnAlignment;
                    }
                    Marshal.ReleaseComObject(colRange);
                }

            }
        }

        /// <summary>
        /// Only runs when no template is used and the adapter asks for a filter. An empty source
        /// gets a temporary placeholder value in the row under the header so the filter can be
        /// applied to the header range. The placeholder is cleared straight after, leaving a blank
        /// row under the filtered headers.
        /// </summary>
        private void WriteTransferWorkbookApplyAutofilter(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null && transferAdapter.IsAutoFilter)
            {
                if (transferAdapter.DataSource.DefaultView.Count == 0)
                {
                    // empty data source.  Put a placeholder value below the headers so that the autofilter can be applied.
                    Excel.Range headerRange = transferAdapter.HeaderRowRange;
                    Excel.Range placeholderRange = ExcelInterop.GetRange(transferAdapter.Worksheet, headerRange.Row + 1, headerRange.Column, headerRange.Row + 1, headerRange.Column + headerRange.Columns.Count - 1);
                    placeholderRange.set_Value(Missing.Value, "xltransfer");

                    ExcelInterop.AutoFilterRange(headerRange);

                    placeholderRange.set_Value(Missing.Value, null);

                    Marshal.ReleaseComObject(placeholderRange);
                }
                else
                {
                    ExcelInterop.AutoFilterRange(transferAdapter.FullRange);
                }
            }
        }

        /// <summary>
        /// Protects the sheet with every argument omitted, so Excel's defaults apply, including no
        /// password. It comes after the formatting steps in both write sequences, since those steps
        /// change cells on the sheet.
        /// </summary>
        private void WriteTransferWorkbookApplyWorksheetProtection(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null && transferAdapter.IsProtected)
            {
                transferAdapter.Worksheet.Protect(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
        }

        /// <summary>
        /// Hidden sheets, such as lookup tables and the manifest, stay in the workbook and can
        /// still be referenced by names and validation formulas.
        /// </summary>
        private void WriteTransferWorkbookHideWorksheetAsNeeded(TransferAdapter transferAdapter)
        {
            if (this.m_TemplateFileName == null && !transferAdapter.IsVisible)
            {
                ExcelInterop.HideWorksheet(transferAdapter.Worksheet);
            }
        }

        /// <summary>
        /// Passes the first data row and column 1 to FreezeWorksheet, so the freeze position
        /// follows wherever the data starts.
        /// </summary>
        private void WriteTransferWorkbookApplyFreezePanes(TransferAdapter transferAdapter)
        {
            if (m_TemplateFileName == null)
            {
                // freeze panes at the adapter's data range

                m_Interop.FreezeWorksheet(transferAdapter.Worksheet, transferAdapter.DataRange.Row, 1);
            }
        }

        /// <summary>
        /// Runs after autofit in WriteTransferWorkbook, so the 70-character cap limits widths
        /// autofit made too large. It also applies per-column colours and number formats.
        /// </summary>
        private void WriteTransferWorkbookApplyColumnWidth(TransferAdapter transferAdapter)
        {
            if (m_TemplateFileName == null)
            {
                foreach (ColumnDescriptor transferColumnDescriptor in transferAdapter.TransferColumnDescriptors)
                {
                    Excel.Range range = AdapterProcessor.GetColumn(transferAdapter, transferColumnDescriptor.ColumnName);

                    // restrict the maximum column width to 70 characters.

                    if (Convert.ToInt32(range.ColumnWidth) > 70)
                    {
                        // The width comes back as an object and is rounded by Convert.ToInt32, so
                        // 70.4 is left alone while 70.6 is cut to 70.
                        range.ColumnWidth = 70;
                    }

                    // set colors

                    if (transferColumnDescriptor.UseCustomColors)
                    {
                        // Borders are chosen to contrast with the background: a LightGray
                        // background gets DarkGray borders, any other colour gets LightGray
                        // borders.
                        Color borderColor = Color.LightGray;
                        if (transferColumnDescriptor.CustomBackgroundColor == Color.LightGray)
                        {
                            borderColor = Color.DarkGray;
                        }

                        if (transferAdapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            range.EntireColumn.Font.Color = Utilities.RGBFromColor(transferColumnDescriptor.CustomTextColor);
                            range.EntireColumn.Borders.Color = Utilities.RGBFromColor(borderColor);
                            range.EntireColumn.Interior.Color = Utilities.RGBFromColor(transferColumnDescriptor.CustomBackgroundColor);
                        }
                        else
                        {
                            range.Font.Color = Utilities.RGBFromColor(transferColumnDescriptor.CustomTextColor);
                            range.Borders.Color = Utilities.RGBFromColor(borderColor);
                            range.Interior.Color = Utilities.RGBFromColor(transferColumnDescriptor.CustomBackgroundColor);
                        }
                    }

                    // apply custom number formats
                    if (!string.IsNullOrEmpty(transferColumnDescriptor.NumberFormat))
                    {
                        // Both branches format the entire sheet column, so the format also reaches
                        // the header cell and rows below the data, whatever the reference type.
                        if (transferAdapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            range.EntireColumn.NumberFormat = transferColumnDescriptor.NumberFormat;
                        }
                        else
                        {
                            range.EntireColumn.NumberFormat = transferColumnDescriptor.NumberFormat;
                        }
                    }
                    else if (transferAdapter.DataSource.Columns[transferColumnDescriptor.ColumnName].DataType == typeof(DateTime))
                    {
                        // DateTime columns without a custom format get "DD/MM/YYYY", overriding
                        // the "@" text format set on every cell by
                        // WriteTransferWorkbookInitializeWorkbook.
                        if (transferAdapter.ReferenceType == ReferenceType.Worksheet)
                        {
                            range.EntireColumn.NumberFormat = "DD/MM/YYYY";
                        }
                        else
                        {
                            range.EntireColumn.NumberFormat = "DD/MM/YYYY";
                        }
                    }

                    Marshal.ReleaseComObject(range);
                }
            }
        }

        /// <summary>
        /// Hides the whole sheet column of each descriptor marked not visible. The data stays in
        /// the cells and is still written to and read from them.
        /// </summary>
        private void WriteTransferWorkbookApplyColumnStyles(TransferAdapter transferAdapter)
        {
            if (m_TemplateFileName == null)
            {
                foreach (ColumnDescriptor transferColumnDescriptor in transferAdapter.TransferColumnDescriptors)
                {
                    Excel.Range range = AdapterProcessor.GetColumn(transferAdapter, transferColumnDescriptor.ColumnName);

                    // hide the column if needed.
                    if (!transferColumnDescriptor.IsVisible)
                    {
                        range.EntireColumn.Hidden = true;
                    }

                    Marshal.ReleaseComObject(range);
                }
            }
        }

        /// <summary>
        /// Joins the transfer column names with commas for the manifest's Column Names field: Id,
        /// Name, Code becomes "Id,Name,Code". With no descriptors it returns null. Names are not
        /// quoted.
        /// </summary>
        private static string GetCSV(TransferAdapter transferAdapter)
        {
            string s = null;
            foreach (ColumnDescriptor transferColumnDescriptor in transferAdapter.TransferColumnDescriptors)
            {
                s += transferColumnDescriptor.ColumnName + ",";
            }

            if (!string.IsNullOrEmpty(s))
            {
                s = s.TrimEnd(new char[1] { ',' });
            }

            return s;
        }

        /// <summary>
        /// With a template manifest, only adapters named there are written, in manifest order, each
        /// taking the manifest's reference type and location. A missing adapter throws before any
        /// adapter is written. Without one, every registered adapter is written with its own
        /// settings.
        /// </summary>
        private void RunTransferWorkbookInitializeFromManifest()
        {
            List<TransferAdapter> adapters = new List<TransferAdapter>();

            if (this.TemplateManifestLoaded)
            {
                // just process transfers in the template manifest

                foreach (ExcelManifestEntry entry in m_TemplateManifestEntries)
                {
                    if (!this.TransferAdapters.Contains(entry.Name))
                    {
                        throw new DataException (string.Format(CultureInfo.InvariantCulture, "There is no transfer adapter for the manifest entry '{0}'", entry.DisplayName));
                    }

                    TransferAdapter adapter = this.TransferAdapters[entry.Name];
                    adapters.Add(adapter);

                    adapter.ReferenceType = entry.TransferReferenceType;
                    adapter.DataLocation = entry.Location;
                }
            }
            else
            {
                // no template manifest, use everything

                foreach (TransferAdapter adapter in this.m_TransferAdapters)
                {
                    adapters.Add(adapter);
                }
            }

            // write all the selected adapters to the workbook

            foreach (TransferAdapter adapter in adapters)
            {
                WriteTransferWorkbook(adapter);
            }
        }

        /// <summary>
        /// Rebuilds TransferColumnDescriptors from scratch so that repeated exports do not
        /// duplicate columns. With a template manifest the columns and their order come from the
        /// manifest entry, and an unknown name throws. Otherwise all descriptors are used. An
        /// adapter ending up with no columns throws DataException.
        /// </summary>
        private void WriteTransferWorkbookInit(TransferAdapter transferAdapter)
        {
            transferAdapter.TransferColumnDescriptors.Clear();

            if (this.TemplateManifestLoaded)
            {
                ExcelManifestEntry entry = this.GetTemplateManifestEntry(transferAdapter.Name);
                foreach (string columnName in entry.ColumnNames)
                {
                    ColumnDescriptor columnDescriptor = transferAdapter.ColumnDescriptors[columnName];
                    if (columnDescriptor == null)
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "The transfer adapter '{0}' has no column descriptor for '{1}'", transferAdapter.DisplayName, columnName));
                    }

                    transferAdapter.TransferColumnDescriptors.Add(columnDescriptor);
                }
            }
            else
            {
                // add all the columns
                foreach (ColumnDescriptor columnDescriptor in transferAdapter.ColumnDescriptors)
                {
                    transferAdapter.TransferColumnDescriptors.Add(columnDescriptor);
                }
            }

            if (transferAdapter.TransferColumnDescriptors.Count == 0)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "The transfer adapter '{0}' has no transferrable column descriptors.", transferAdapter.DisplayName));
            }
        }

        /// <summary>
        /// Import counterpart of WriteTransferWorkbookInit: the transfer file's manifest decides
        /// which columns are read and in which order, and ReadTransferWorkbookReadData maps cells
        /// to columns by that position. Unlike the export version, an empty column list is accepted
        /// here.
        /// </summary>
        private void WriteTransferWorkbookInitializeFromImport(TransferAdapter transferAdapter)
        {
            transferAdapter.TransferColumnDescriptors.Clear();

            if (this.TransferManifestLoaded)
            {
                ExcelManifestEntry entry = GetTransferManifestEntry(transferAdapter.Name);
                List<string> columnNames = new List<string>();
                foreach (string columnName in entry.ColumnNames)
                {
                    columnNames.Add(columnName);
                }

                foreach (string columnName in columnNames)
                {
                    if (!transferAdapter.ColumnDescriptors.Contains(columnName))
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "The adapter '{0}' does not have a column descriptor for '{1}'", transferAdapter.DisplayName, columnName));
                    }

                    transferAdapter.TransferColumnDescriptors.Add(transferAdapter.ColumnDescriptors[columnName]);
                }
            }
            else
            {
                // add all the columns
                foreach (ColumnDescriptor columnDescriptor in transferAdapter.ColumnDescriptors)
                {
                    transferAdapter.TransferColumnDescriptors.Add(columnDescriptor);
                }
            }
        }

        /// <summary>
        /// Finds or creates the sheet the adapter writes to. With a template manifest the sheet
        /// must already exist: the one holding the table, the one holding the named range, or the
        /// one named by DataLocation, and a missing one throws. Without a template, a new sheet
        /// named WorksheetName is created. WorksheetName must already be parsed.
        /// </summary>
        private void WriteTransferWorkbookInitializeWorkbook(TransferAdapter transferAdapter)
        {
            Excel.Worksheet worksheet = null;

            if (transferAdapter.ReferenceType == ReferenceType.Table)
            {
                if (this.TemplateManifestLoaded)
                {
                    Excel.ListObject tableObject = ExcelInterop.GetTableObject(transferAdapter.DataLocation, m_TransferWorkbook);
                    if (tableObject == null)
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "Cannot find the table '{0}'", transferAdapter.DataLocation));
                    }

                    Excel.Range range = tableObject.Range;
                    worksheet = range.Worksheet;

                    Marshal.ReleaseComObject(range);
                    Marshal.ReleaseComObject(tableObject);
                }
                else
                {
                    worksheet = ExcelInterop.CreateWorksheet(transferAdapter.WorksheetName, m_TransferWorkbook);
                }
            }
            else if (transferAdapter.ReferenceType == ReferenceType.NamedRange)
            {
                if (this.TemplateManifestLoaded)
                {
                    Excel.Range namedRange = m_Interop.GetObjectRange(transferAdapter.DataLocation);
                    if (namedRange == null)
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "Cannot find the named range '{0}'", transferAdapter.DataLocation));
                    }

                    worksheet = namedRange.Worksheet;

                    Marshal.ReleaseComObject(namedRange);
                }
                else
                {
                    worksheet = ExcelInterop.CreateWorksheet(transferAdapter.WorksheetName, m_TransferWorkbook);
                }
            }
            else
            {
                if (this.TemplateManifestLoaded)
                {
                    worksheet = ExcelInterop.GetWorksheet(transferAdapter.DataLocation, m_TransferWorkbook);
                    if (worksheet == null)
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "Cannot find the worksheet '{0}'", transferAdapter.DataLocation));
                    }
                }
                else
                {
                    worksheet = ExcelInterop.CreateWorksheet(transferAdapter.WorksheetName, m_TransferWorkbook);
                }
            }

            if (worksheet != null)
            {
                // Protection is removed so the following writes can change cells;
                // WriteTransferWorkbookApplyWorksheetProtection puts it back later when the
                // adapter asks for it.
                worksheet.Unprotect(Missing.Value);
                worksheet.Activate();

                // Any existing autofilter is removed so WriteTransferWorkbookApplyAutofilter can
                // apply a fresh one over the new range.
                if (worksheet.AutoFilterMode)
                {
                    worksheet.AutoFilterMode = false;
                }
            }

            // format all cells as if they are strings

            Excel.Range cell = worksheet.Cells;
            // The text format is set before data is written, so values land as text. Later steps
            // may give individual columns other formats, such as dates or custom number formats.
            cell.NumberFormat = "@";
            Marshal.ReleaseComObject(cell);

            transferAdapter.Worksheet = worksheet;
        }

        /// <summary>
        /// FilterSpecification and SortSpecification become the view's row filter and sort; only
        /// current rows are included. The view's Count drives array sizes and range layout in every
        /// later step.
        /// </summary>
        private static void WriteTransferWorkbookCreateDataSourceView(TransferAdapter transferAdapter)
        {
            transferAdapter.DataSourceView = new DataView(transferAdapter.DataSource, transferAdapter.FilterSpecification, transferAdapter.SortSpecification, DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Leading '=' characters are trimmed, then the text is split on '!'. "=Orders!B1" gives
        /// WorksheetName "Orders" and StartingRangeSpecifier "B1". Text without '!' leaves both
        /// properties as they were. Two or more '!' throws, and a sheet prefix is accepted only for
        /// worksheet references.
        /// </summary>
        private static void WriteTransferWorkbookParseDataLocation(TransferAdapter transferAdapter)
        {
            string[] splitDataLocation = transferAdapter.DataLocation.TrimStart(new char[1] { '=' }).Split(new char[1] { '!' });

            if (splitDataLocation.Length > 2)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "The data location '{0}' is not valid", transferAdapter.DataLocation));
            }
            else if (splitDataLocation.Length == 2)
            {
                if (transferAdapter.ReferenceType != ReferenceType.Worksheet)
                {
                    throw new DataException(string.Format(CultureInfo.InvariantCulture, "Data Location '{0}':  Not expecting worksheet range specifier unless the reference type is 'worksheet'", transferAdapter.DataLocation));
                }

                transferAdapter.WorksheetName = splitDataLocation[0];
                transferAdapter.StartingRangeSpecifier = splitDataLocation[1];
            }
        }

        /// <summary>
        /// Needs Worksheet to be set by WriteTransferWorkbookInitializeWorkbook, or directly on
        /// import. A specifier that does not resolve to a range throws.
        /// </summary>
        private static void WriteTransferWorkbookResolveStartingRange(TransferAdapter transferAdapter)
        {
            transferAdapter.StartingRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.StartingRangeSpecifier);

            if (transferAdapter.StartingRange == null)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "The starting range '{0}' is not valid", transferAdapter.StartingRangeSpecifier));
            }

            // For sanity reasons, the starting range for reference types of "worksheet" must be on row 1.
            // Rationale:  if we allowed people to specify lower starting rows, we would not be able to overwrite existing data.

            if ((int)transferAdapter.ReferenceType == (int)ReferenceType.Worksheet && transferAdapter.StartingRange.Row != 1)
            {
                throw new DataException (string.Format(CultureInfo.InvariantCulture, "The transfer adapter '{0}' must have a 'starting range' row value of 1 because its reference type is 'worksheet'", transferAdapter.DisplayName));
            }
        }

        /// <summary>
        /// The order of these steps matters. Parsing sets WorksheetName before the sheet is
        /// created, and the sheet must exist before the starting range is resolved.
        /// InitReferenceData sets the ranges every later step uses. Validation tables must exist
        /// before decision cells reference them. Autofit runs before the width cap, and protection
        /// comes last.
        /// </summary>
        private void WriteTransferWorkbook(TransferAdapter transferAdapter)
        {
            WriteTransferWorkbookParseDataLocation(transferAdapter);
            WriteTransferWorkbookInitializeWorkbook(transferAdapter);
            WriteTransferWorkbookResolveStartingRange(transferAdapter);
            WriteTransferWorkbookCreateDataSourceView(transferAdapter);
            WriteTransferWorkbookInit(transferAdapter);
            WriteTransferWorkbookInitReferenceData(transferAdapter);
            WriteValidationTables(transferAdapter);
            WriteTransferWorkbookApplyStylesToDataArea(transferAdapter);
            WriteTransferWorkbookUseCustomHeaderStyle(transferAdapter);
            WriteTransferWorkbookEnableDecisionCells(transferAdapter);
            WriteTransferWorkbookAdjustAlignmentForColumns(transferAdapter);
            WriteTransferWorkbookCenterHeaders(transferAdapter);
            WriteTransferWorkbookApplyAutofilter(transferAdapter);
            WriteTransferWorkbookAutofitColumns(transferAdapter);
            WriteTransferWorkbookApplyColumnWidth(transferAdapter);
            WriteTransferWorkbookApplyFreezePanes(transferAdapter);
            WriteTransferWorkbookHideWorksheetAsNeeded(transferAdapter);
            WriteTransferWorkbookApplyColumnStyles(transferAdapter);
            WriteTransferWorkbookApplyWorksheetProtection(transferAdapter);
        }

        /// <summary>
        /// Reads the table named DataLocation from the given workbook. An empty table has a null
        /// DataBodyRange, which ReadTransferWorkbookReadData turns into a table with columns and no
        /// rows. Only body rows are read, never the header.
        /// </summary>
        private static void ReadTransferWorkbookReadLinkedData(TransferAdapter transferAdapter, Excel.Workbook transferWorkbook)
        {
            Excel.ListObject tableObject = ExcelInterop.GetTableObject(transferAdapter.DataLocation, transferWorkbook);
            if (tableObject == null)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "A table named '{0}' does not exist.", transferAdapter.DataLocation));
            }

            Excel.Range data = tableObject.DataBodyRange;
            ReadTransferWorkbookReadData(transferAdapter, data);

            if (data != null)
            {
                Marshal.ReleaseComObject(data);
            }
            Marshal.ReleaseComObject(tableObject);
        }

        /// <summary>
        /// Reads every cell of the named range as data, so the first row of the range is treated as
        /// a data row. Names created on export cover DataRange only.
        /// </summary>
        private void ReadTransferWorkbookReadNamedRange(TransferAdapter transferAdapter)
        {
            Excel.Range range = m_Interop.GetObjectRange(transferAdapter.DataLocation);

            if (range == null)
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "The named range '{0}' does not exist.", transferAdapter.DataLocation));
            }
            else
            {
                ReadTransferWorkbookReadData(transferAdapter, range);
            }
        }

        /// <summary>
        /// Builds a fresh invariant-culture DataTable with one object-typed column per transfer
        /// descriptor, in descriptor order, and fills it by position: range column j goes to
        /// descriptor j. A null range leaves the table with columns and no rows.
        /// </summary>
        private static void ReadTransferWorkbookReadData(TransferAdapter transferAdapter, Excel.Range range)
        {
            transferAdapter.TransferDataSource = new DataTable();
            transferAdapter.TransferDataSource.Locale = CultureInfo.InvariantCulture;

            foreach (ColumnDescriptor transferColumnDescriptor in transferAdapter.TransferColumnDescriptors)
            {
                System.Data.DataColumn c = new System.Data.DataColumn(transferColumnDescriptor.ColumnName, typeof(object));
                transferAdapter.TransferDataSource.Columns.Add(c);
            }

            if (range != null)
            {
                // get last row of data
                int lastRow = range.Rows.Count - 1;
                int lastCol = transferAdapter.TransferDataSource.Columns.Count - 1;

                // A multi-cell range returns a 1-based two-dimensional array, hence the +1 on both
                // indexes below; a single cell returns a plain value.
                if (range.get_Value(Missing.Value) is Object[,])
                {
                    // is an array

                    Object[] row = new Object[lastCol + 1];
                    Object[,] data = (Object[,])range.get_Value(Missing.Value);

                    for (int i = 0; i <= lastRow; i += 1)
                    {
                        for (int j = 0; j <= lastCol; j += 1)
                        {
                            // Only the first lastCol + 1 range columns are read; extra columns in
                            // the range are ignored.
                            Object cell = data[i + 1, j + 1];

                            // add value if not DBNull

                            if (cell == null)
                            {
                                row[j] = System.DBNull.Value;
                            }
                            else
                            {
                                row[j] = cell;
                            }
                        }
                        // Rows.Add copies the values into a new row, which is why the same buffer
                        // array can be reused for every row.
                        transferAdapter.TransferDataSource.Rows.Add(row);
                    }
                }
                else
                {
                    // only one item in the range. Not an array

                    transferAdapter.TransferDataSource.Rows.Add(new object[] { range.get_Value(Missing.Value) });
                }
            }
        }

        /// <summary>
        /// Handles Worksheet references on import. The last used row is found by searching each of
        /// the first colCount columns backwards from the sheet's bottom row for any value and
        /// keeping the largest row. Columns ending at rows 10, 12 and 7 give 12, so A2:C12 is read.
        /// When the sheet is in filter mode, the autofilter range's row count is the starting value
        /// for that maximum.
        /// </summary>
        private void ReadTransferWorkbookReadDataForAllOpenWorksheets(TransferAdapter transferAdapter)
        {
            WriteTransferWorkbookParseDataLocation(transferAdapter);

            // get worksheet info based off the DataLocation

            transferAdapter.Worksheet = ExcelInterop.GetWorksheet(transferAdapter.DataLocation, m_TransferWorkbook);

            WriteTransferWorkbookResolveStartingRange(transferAdapter);

            int lastRow = int.MinValue;

            if (transferAdapter.Worksheet.FilterMode)
            {
                lastRow = transferAdapter.Worksheet.AutoFilter.Range.Rows.Count;
            }

            int colCount = transferAdapter.TransferColumnDescriptors.Count;
            for (int col = 1; col <= colCount; col += 1)
            {
                Excel.Range range = ExcelInterop.GetRange(transferAdapter.Worksheet, 1, col, transferAdapter.Worksheet.Rows.Count, col);
                Excel.Range initialRange = ExcelInterop.GetRange(transferAdapter.Worksheet, transferAdapter.Worksheet.Rows.Count, col, transferAdapter.Worksheet.Rows.Count, col);
                int testRow = range.Cells.Find("*", initialRange, Missing.Value, Missing.Value, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious).Row;

                if (testRow > lastRow)
                {
                    lastRow = testRow;
                }

                Marshal.ReleaseComObject(range);
                Marshal.ReleaseComObject(initialRange);
            }

            // A last row of 1 means only the header row holds values. Otherwise reading starts at
            // row 2 and column 1, spanning one column per transfer descriptor.
            if (lastRow == 1)
            {
                // no data in worksheet

                ReadTransferWorkbookReadData(transferAdapter, null);
            }
            else
            {
                // get dimensions as specified.  We need to restrict to the columns.

                Excel.Range range = ExcelInterop.GetRange(transferAdapter.Worksheet, 2, 1, lastRow, transferAdapter.TransferColumnDescriptors.Count);
                ReadTransferWorkbookReadData(transferAdapter, range);
                Marshal.ReleaseComObject(range);
            }
        }

        /// <summary>
        /// Requires at least one manifest entry. Entries without a registered adapter of the same
        /// name are skipped without error. Columns are chosen from the manifest before reading,
        /// because reading maps cells to columns by position. An unknown reference type throws.
        /// </summary>
        private void ReadTransferWorkbookAdapterRead()
        {
            if (m_TransferManifestEntries.Count == 0)
            {
                throw new DataException("There are no manifest entries in the specified file.  Cannot continue.");
            }

            foreach (ExcelManifestEntry entry in m_TransferManifestEntries)
            {
                if (this.TransferAdapters.Contains(entry.Name))
                {
                    TransferAdapter adapter = this.TransferAdapters[entry.Name];
                    WriteTransferWorkbookInitializeFromImport(adapter);
                    adapter.DataLocation = entry.Location;

                    // read data from Excel for each adapter into that adapter's TransferDataSource

                    if (entry.TransferReferenceType == ReferenceType.Worksheet)
                    {
                        ReadTransferWorkbookReadDataForAllOpenWorksheets(adapter);
                    }
                    else if (entry.TransferReferenceType == ReferenceType.NamedRange)
                    {
                        ReadTransferWorkbookReadNamedRange(adapter);
                    }
                    else if (entry.TransferReferenceType == ReferenceType.Table)
                    {
                        ReadTransferWorkbookReadLinkedData(adapter, m_TransferWorkbook);
                    }
                    else
                    {
                        throw new DataException("The reference type is not valid.");
                    }
                }
            }
        }

        /// <summary>
        /// The three reference-type strings offered as the dropdown for the manifest's Reference
        /// Type column.
        /// </summary>
        private static DataTable WriteTransferWorkbookGetRTD()
        {
            // build the data source

            DataTable dt = new DataTable("ManifestReferenceTypes");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("ReferenceType", typeof(string));

            dt.Rows.Add(new object[1] { "Table" });
            dt.Rows.Add(new object[1] { "Named Range" });
            dt.Rows.Add(new object[1] { "Worksheet" });

            return dt;
        }

        /// <summary>
        /// Shared by manifest writing and reading. Reading maps cells by position, so the column
        /// order here, not the header texts, decides which manifest field each cell fills.
        /// </summary>
        private static DataTable WriteTransferWorkbookGetManifestDataTable()
        {
            DataTable dt = new DataTable("WorkbookManifest");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Display Name", typeof(string));
            dt.Columns.Add("Reference Type", typeof(string));
            dt.Columns.Add("Data Location", typeof(string));
            dt.Columns.Add("Column Names", typeof(string));

            return dt;
        }

        /// <summary>
        /// Reads the transfer workbook's manifest once; later calls reuse
        /// m_TransferManifestEntries.
        /// </summary>
        private void ReadTransferWorkbookReadManifestFromWorkbook()
        {
            if (!this.TransferManifestLoaded)
            {
                m_TransferManifestEntries = ReadTransferWorkbookGetManifestFromWorkbook(m_TransferWorkbook);
                this.TransferManifestLoaded = true;
            }
        }

        /// <summary>
        /// Opens the template only to read its manifest and sets the loaded flag. LoadExport calls
        /// this before LoadExportWorkbook, so the flag is known before any adapter is written.
        /// Without a template file nothing happens.
        /// </summary>
        private void WriteTransferWorkbookGetManifestFromWorkbook()
        {
            if (!this.TemplateManifestLoaded && m_TemplateFileName != null)
            {
                Excel.Workbook workbook = m_Interop.OpenWorkbook(m_TemplateFileName);
                m_TemplateManifestEntries = ReadTransferWorkbookGetManifestFromWorkbook(workbook);

                // preload template manifest so that it doesn't have to be loaded again in this Excel session.

                this.TemplateManifestLoaded = true;
            }
        }

        /// <summary>
        /// Reads the manifest through the normal table import path by building an adapter over the
        /// five manifest columns. Every field is required, and values other than Reference Type are
        /// trimmed. A repeated Name (ordinal match) throws. For example, the row Orders / Orders /
        /// Table / OrdersTable / "Id,Total" yields an entry whose column list is Id and Total.
        /// </summary>
        private static List<ExcelManifestEntry> ReadTransferWorkbookGetManifestFromWorkbook(Excel.Workbook workbook)
        {
            // set up all the necessary elements to use a TransferAdapter to read the Manifest from the Workbook
            
            DataTable dt = WriteTransferWorkbookGetManifestDataTable();

            TransferAdapter transferAdapter = new TransferAdapter(dt);
            transferAdapter.ReferenceType = ReferenceType.Table;

            foreach (System.Data.DataColumn dc in dt.Columns)
            {
                ColumnDescriptor cd = new ColumnDescriptor(dc.ColumnName);
                transferAdapter.TransferColumnDescriptors.Add(cd);
                transferAdapter.ColumnDescriptors.Add(cd);
            }

            ReadTransferWorkbookReadLinkedData(transferAdapter, workbook);

            List<ExcelManifestEntry> manifestEntries = new List<ExcelManifestEntry>();

            foreach (DataRow dr in transferAdapter.TransferDataSource.Rows)
            {
                if (dr["Name"] == System.DBNull.Value)
                {
                    throw new DataException("The manifest entry 'Name' is required.");
                }

                if (dr["Display Name"] == System.DBNull.Value)
                {
                    throw new DataException("The manifest entry 'Display Name' is required.");
                }

                if (dr["Reference Type"] == System.DBNull.Value)
                {
                    throw new DataException("The manifest entry 'Reference Type' is required.");
                }

                if (dr["Data Location"] == System.DBNull.Value)
                {
                    throw new DataException("The manifest entry 'Data Location' is required.");
                }

                if (dr["Column Names"] == System.DBNull.Value)
                {
                    throw new DataException("The manifest entry 'Column Names' is required.");
                }

                string name = Convert.ToString(dr["Name"]).Trim();
                string displayName = Convert.ToString(dr["Display Name"]).Trim();
                ReferenceType referenceType = Utilities.ReferenceTypeFromString(Convert.ToString(dr["Reference Type"]));
                string dataLocation = Convert.ToString(dr["Data Location"]).Trim();
                string columnNames = Convert.ToString(dr["Column Names"]).Trim();

                // make sure it's not a duplicate

                foreach (ExcelManifestEntry x in manifestEntries)
                {
                    if (x.Name == name)
                    {
                        throw new DataException(string.Format(CultureInfo.InvariantCulture, "Duplicate manifest entry found for '{0}'.", name));
                    }
                }

                List<string> columnNamesList = Utilities.ListFromCSVString(columnNames);
                ExcelManifestEntry entry = new ExcelManifestEntry(name, displayName, referenceType, dataLocation, columnNamesList);
                manifestEntries.Add(entry);
            }

            return manifestEntries;
        }

        /// <summary>
        /// Writes the manifest only when no template manifest was loaded; a template already
        /// carries its own. It adds one row per registered adapter and writes the rows as a hidden
        /// table through WriteTransferWorkbook. The Reference Type column gets a dropdown of the
        /// three type names, so the manifest can be edited in Excel and read back.
        /// </summary>
        private void WriteTransferWorkbookWriteManifestToWorkbook()
        {
            if (!this.TemplateManifestLoaded)
            {
                // get information in a simple data table

                DataTable dt = WriteTransferWorkbookGetManifestDataTable();

                foreach (TransferAdapter transferAdapter in m_TransferAdapters)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = transferAdapter.Name;
                    dr["Display Name"] = transferAdapter.DisplayName;
                    dr["Reference Type"] = Utilities.StringFromReferenceType(transferAdapter.ReferenceType);
                    dr["Data Location"] = transferAdapter.DataLocation;
                    dr["Column Names"] = GetCSV(transferAdapter);
                    dt.Rows.Add(dr);
                }

                // apply the data table to the workbook

                TransferAdapter adapter = new TransferAdapter(dt);
                adapter.WorksheetName = "Workbook Manifest";
                adapter.ReferenceType = ReferenceType.Table;

                adapter.IsVisible = false;

                AddMissingColumnDescriptors(adapter, null);

                ColumnDescriptor columnDescriptor = adapter.ColumnDescriptors["Reference Type"];
                ValidationTable referenceTypeValidationTable = new ValidationTable(WriteTransferWorkbookGetRTD(), "ReferenceType", null);
                referenceTypeValidationTable.IsVisible = false;
                columnDescriptor.ValidationTable = referenceTypeValidationTable;
                WriteTransferWorkbook(adapter);
            }
        }

        /// <summary>
        /// Creates and initialises the interop instance only once; later calls reuse it until
        /// cleanup sets it back to null.
        /// </summary>
        private void WriteTransferWorkbookInitInteropInstance()
        {
            if (m_Interop == null)
            {
                m_Interop = new ExcelInterop();
                m_Interop.Initialize();
            }
        }

        /// <summary>
        /// Closes the interop instance but keeps the reference; WriteTransferWorkbookCleanup
        /// releases it afterwards.
        /// </summary>
        private void WriteTransferWorkbookCloseInteropInstance()
        {
            if (m_Interop != null)
            {
                m_Interop.Close();
            }
        }
        
        /// <summary>
        /// Releases the COM wrappers held by every registered adapter and the workbook, then
        /// releases the interop instance and clears the field, so a later operation starts a new
        /// one. GC.Collect runs even when there was nothing to release, collecting wrappers still
        /// waiting for the GC.
        /// </summary>
        private void WriteTransferWorkbookCleanup()
        {
            if (this.m_Interop != null)
            {
                foreach (TransferAdapter transferAdapter in this.m_TransferAdapters)
                {
                    if (transferAdapter.Worksheet != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.Worksheet);
                        transferAdapter.Worksheet = null;
                    }

                    if (transferAdapter.HeaderRowRange != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.HeaderRowRange);
                        transferAdapter.HeaderRowRange = null;
                    }

                    if (transferAdapter.StartingRange != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.StartingRange);
                        transferAdapter.StartingRange = null;
                    }

                    if (transferAdapter.DataRange != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.DataRange);
                        transferAdapter.DataRange = null;
                    }

                    if (transferAdapter.FullRange != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.FullRange);
                        transferAdapter.FullRange = null;
                    }

                    if (transferAdapter.TableObject != null)
                    {
                        Marshal.ReleaseComObject(transferAdapter.TableObject);
                        transferAdapter.TableObject = null;
                    }
                }

                if (m_TransferWorkbook != null)
                {
                    Marshal.ReleaseComObject(m_TransferWorkbook);
                    m_TransferWorkbook = null;
                }

                m_Interop.Release();
                m_Interop = null;
            }

            GC.Collect();
        }
        
        /// <summary>
        /// The transfer file must exist. The workbook is opened only if none is loaded yet, so
        /// calling this repeatedly is harmless.
        /// </summary>
        internal void LoadImportWorkbook()
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TransferFileName), "The transfer file name is not valid.");

            this.WriteTransferWorkbookInitInteropInstance();

            if (m_TransferWorkbook == null)
            {
                this.m_TransferWorkbook = m_Interop.OpenWorkbook(this.TransferFileName);
            }
        }

        /// <summary>
        /// Import sequence: interop, then the workbook, then its manifest, then one read per
        /// manifest entry. The manifest must be read before the adapters, since it supplies their
        /// locations and columns.
        /// </summary>
        internal void LoadImport()
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TransferFileName), "The transfer file name is not valid.");
            Utilities.VALIDATE_CONDITION(m_TransferAdapters.Count > 0, "There are no registered transfer adapters.");

            this.WriteTransferWorkbookInitInteropInstance();
            this.LoadImportWorkbook();
            this.ReadTransferWorkbookReadManifestFromWorkbook();
            this.ReadTransferWorkbookAdapterRead();
        }

        /// <summary>
        /// Opens the template or creates a new workbook, then saves it under the transfer file
        /// name, replacing an existing file. After SaveAs every later Save writes to the transfer
        /// file, not the template. Only runs when no workbook is loaded.
        /// </summary>
        internal void LoadExportWorkbook()
        {
            Utilities.VALIDATE_STRING(this.TransferFileName, "The transfer file name is not valid.");

            if (this.TemplateFileName != null)
            {
                Utilities.VALIDATE_CONDITION(File.Exists(this.TemplateFileName), "The template file name is not valid.");
            }
            
            this.WriteTransferWorkbookInitInteropInstance();

            if (m_TransferWorkbook == null)
            {
                // create an empty workbook

                if (this.TemplateFileName == null)
                {
                    m_TransferWorkbook = m_Interop.CreateWorkbook();
                }
                else
                {
                    m_TransferWorkbook = m_Interop.OpenWorkbook(this.TemplateFileName);

                    // When no active sheet was chosen, the template's active sheet is remembered
                    // so that Edit can activate it again after the new sheets are added.
                    if (string.IsNullOrEmpty(m_ActiveWorksheetName))
                    {
                        // active worksheet was not specified

                        Excel.Worksheet activeWorksheet = (Excel.Worksheet)m_Interop.Application.ActiveSheet;
                        if (activeWorksheet != null)
                        {
                            m_ActiveWorksheetName = activeWorksheet.Name;
                        }
                    }
                }

                // delete the file if it already exists.

                if (File.Exists(this.TransferFileName))
                {
                    File.Delete(this.TransferFileName);
                }

                m_TransferWorkbook.SaveAs(this.TransferFileName, Excel.XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Export sequence: the template manifest is read first so the write steps know whether a
        /// template drives them. Next come the workbook, the adapter sheets and, without a
        /// template, the manifest. The default sheets named "Sheet1" to "Sheet3" are then deleted
        /// and the workbook saved.
        /// </summary>
        internal void LoadExport()
        {
            Utilities.VALIDATE_STRING(this.TransferFileName, "The transfer file name is not valid.");

            if (this.TemplateFileName != null)
            {
                Utilities.VALIDATE_CONDITION(File.Exists(this.TemplateFileName), "The template file name is not valid.");
            }

            Utilities.VALIDATE_CONDITION(m_TransferAdapters.Count > 0, "There are no registered transfer adapters.");

            this.WriteTransferWorkbookInitInteropInstance();
            this.WriteTransferWorkbookGetManifestFromWorkbook();
            this.LoadExportWorkbook();
            this.RunTransferWorkbookInitializeFromManifest();
            this.WriteTransferWorkbookWriteManifestToWorkbook();

            // delete empty worksheets that come with the Excel workbook

            ExcelInterop.DeleteWorksheet("Sheet1", m_TransferWorkbook);
            ExcelInterop.DeleteWorksheet("Sheet2", m_TransferWorkbook);
            ExcelInterop.DeleteWorksheet("Sheet3", m_TransferWorkbook);

            m_TransferWorkbook.InactiveListBorderVisible = InactiveListBorderVisible;

            m_TransferWorkbook.Save();
        }

        /// <summary>
        /// Runs LoadExport and Edit. Edit already cleans up, so the final cleanup here finds the
        /// interop field null and only runs the GC.
        /// </summary>
        public void Export()
        {
            Utilities.VALIDATE_STRING(this.TransferFileName, "The transfer file name is not valid.");
            Utilities.VALIDATE_CONDITION(m_TransferAdapters.Count > 0, "There are no registered transfer adapters.");

            this.LoadExport();
            this.Edit();

            this.WriteTransferWorkbookCleanup();
        }

        /// <summary>
        /// Activates the chosen sheet, applies any stored sheet order, shows Excel, saves and
        /// releases everything. After this the workbook and interop fields are null.
        /// </summary>
        internal void Edit()
        {
            this.SetActiveWorksheet();

            if (m_WorksheetOrder != null)
            {
                ExcelInterop.SetWorksheetOrder(m_WorksheetOrder, m_TransferWorkbook);
            }

            m_Interop.Show();
            m_TransferWorkbook.Save();

            this.WriteTransferWorkbookCleanup();
        }

        /// <summary>
        /// Loads the transfer workbook and its manifest if needed, then finds the entry by exact
        /// ordinal, case-sensitive name; returns null when none matches.
        /// </summary>
        internal ExcelManifestEntry GetTransferManifestEntry(string name)
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TransferFileName), "The transfer file name is not valid.");

            this.WriteTransferWorkbookInitInteropInstance();
            this.LoadImportWorkbook();
            this.ReadTransferWorkbookReadManifestFromWorkbook();

            foreach (ExcelManifestEntry e in m_TransferManifestEntries)
            {
                if (string.Compare(e.Name, name, StringComparison.Ordinal) == 0)
                {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Same loading as GetTransferManifestEntry; returns the stored list itself, not a copy.
        /// </summary>
        internal IEnumerable<ExcelManifestEntry> GetTransferManifestEntries()
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TransferFileName), "The transfer file name is not valid.");

            this.WriteTransferWorkbookInitInteropInstance();
            this.LoadImportWorkbook();
            this.ReadTransferWorkbookReadManifestFromWorkbook();

            return m_TransferManifestEntries;
        }

        /// <summary>
        /// The template file must exist. Its manifest is read once, then the entry is found by
        /// exact ordinal name; returns null when none matches.
        /// </summary>
        internal ExcelManifestEntry GetTemplateManifestEntry(string name)
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TemplateFileName), "The template file name is not valid.");

            this.WriteTransferWorkbookInitInteropInstance();

            this.WriteTransferWorkbookGetManifestFromWorkbook();

            foreach (ExcelManifestEntry e in m_TemplateManifestEntries)
            {
                if (string.Compare(e.Name, name, StringComparison.Ordinal) == 0)
                {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Same loading as GetTemplateManifestEntry; returns the stored list itself.
        /// </summary>
        internal IEnumerable<ExcelManifestEntry> GetTemplateManifestEntries()
        {
            Utilities.VALIDATE_CONDITION(File.Exists(this.TemplateFileName), "The template file name is not valid.");

            this.WriteTransferWorkbookInitInteropInstance();

            this.WriteTransferWorkbookGetManifestFromWorkbook();

            return m_TemplateManifestEntries;
        }

        /// <summary>
        /// Only stored; Edit applies it to the workbook.
        /// </summary>
        internal void SetWorksheetOrder(IEnumerable<string> worksheetOrder)
        {
            m_WorksheetOrder = worksheetOrder;
        }

        /// <summary>
        /// Only stored; Edit activates the sheet. An empty name counts as unset when a template is
        /// opened.
        /// </summary>
        internal void SetActiveWorksheet(string worksheetName)
        {
            m_ActiveWorksheetName = worksheetName;
        }

        /// <summary>
        /// Passes the adapter's DataLocation as the worksheet name, so it finds a sheet only when
        /// the location is a plain sheet name.
        /// </summary>
        internal void SetActiveWorksheet(TransferAdapter adapter)
        {
            this.SetActiveWorksheet(adapter.DataLocation);
        }

        /// <summary>
        /// Runs only on explicit disposal and only once. It closes the workbook if it is still
        /// open, closes the interop instance, then releases every COM reference. After Export or
        /// Edit both fields are already null, so only the cleanup's GC call has anything left to
        /// do.
        /// </summary>
        private void DeallocateResources(bool disposing)
        {
            if (disposing && !m_IsDisposed)
            {
                if (m_TransferWorkbook != null)
                {
                    m_TransferWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
                }

                this.WriteTransferWorkbookCloseInteropInstance();
                this.WriteTransferWorkbookCleanup();

                m_IsDisposed = true;
            }
        }
    }
}
