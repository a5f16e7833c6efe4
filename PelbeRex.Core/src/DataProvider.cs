/*
 * Serves as the base for providers that move a DataSheet's rows to and from files: subclasses
 * implement Import and both Export overloads, and the public flags shape export and file deletion.
 * Initialize must run before Name, DisplayName or ToString, which read the stored metadata.
 * CreateTransferDataTable builds an untyped staging table, and TransferToDataSheet moves a filled
 * table into a sheet. GetExportColumnCollection and GetChildSheets choose the columns and
 * referenced validation sheets to export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides an abstract class for a data provider.
    /// </summary>
    internal abstract class DataProvider
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected DataProvider()
        {
        }

        /// <summary>
        /// Error format used when a column's Formula1 names a sheet found in neither the project
        /// nor the library; {0} is that name.
        /// </summary>
        private const string kInvalidValidationSheetRef = "Cannot find validation data sheet: {0}";

        /// <summary>
        /// When true, DeleteFileRespectForceFlag removes an existing target file instead of
        /// rejecting it.
        /// </summary>
        public bool Force { get; set; }

        public abstract void Import(string fileName, DataSheet dataSheet, DataTransferMethod transferMethod);

        public abstract void Export(string fileName, DataSheet dataSheet);

        public abstract void Export(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows);

        public bool ExportPrimaryKeys { get; set; }

        public bool ExportColumnsWithData { get; set; }

        public bool ExportSchemaOnly { get; set; }

        public bool ExportValidationSheets { get; set; }

        public bool ExportValidationSheetsOnly { get; set; }

        public bool ExportExternalFilePaths { get; set; }

        public bool ExportRawValues { get; set; }

        /// <summary>
        /// In bulk mode a forced delete also removes the companion directory named after the file
        /// plus ".external".
        /// </summary>
        public bool IsBulk { get; set; }

        public string ColumnFilter { get; set; }

        public bool Pretty { get; set; }

        #region Internal Methods

        /// <summary>
        /// Set only by Initialize; Name and DisplayName dereference it, so they fail until then.
        /// </summary>
        private DataProviderMetaData mMetaData;

        /// <summary>
        /// Initializes the data-provider.
        /// </summary>
        /// <param name="metaData"></param>
        internal void Initialize(DataProviderMetaData metaData)
        {
            mMetaData = metaData;
        }

        /// <summary>
        /// Converts to String.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => mMetaData.Name;

        /// <summary>
        /// Gets the display-name.
        /// </summary>
        public string DisplayName => mMetaData.DisplayName;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates a data-table to transfer data.
        /// </summary>
        /// <param name="dataSheet"></param>
        /// <returns></returns>
        protected DataTable CreateTransferDataTable(DataSheet dataSheet)
        {
            var dt = new DataTable("xfer");
            dt.Locale = CultureInfo.InvariantCulture;

            // Do not enable constraint checking.

            for (int i = 0; i < dataSheet.Columns.Count; i++)
            {
                DataSheetColumn column = dataSheet.Columns[i];
                // Every column is typed object, so any raw file value fits. Names and order mirror
                // the sheet's columns, which later lookups by name rely on.
                dt.Columns.Add(new DataColumn(column.Name, typeof(object)));
            }

            return dt;
        }

        /// <summary>
        /// Deletes the specified file if the force flag is set to true.
        /// </summary>
        /// <param name="fileName"></param>
        protected void DeleteFileRespectForceFlag(string fileName)
        {
            // A missing file needs no action; an existing one is deleted only under Force and is
            // otherwise rejected.
            if (File.Exists(fileName))
            {
                if (Force)
                {
                    File.Delete(fileName);

                    if (IsBulk)
                    {
                        CoreShared.DeleteDirectoryIfExists(fileName + ".external");
                    }
                }
                else
                {
                    CoreShared.ThrowArgumentException("The file exists: {0}", fileName);
                }
            }
        }

        /// <summary>
        /// Gets the value to propose for a cell value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected object CoerceProposedValue(object value)
        {
            // Null, blank or whitespace strings and the literal text "DBNull.Value" become DBNull;
            // for example "  " gives DBNull while "0" stays "0". Non-strings pass through
            // unchanged.
            if (value == null) return DBNull.Value;

            if (value is string sValue)
            {
                if (string.IsNullOrWhiteSpace(sValue)) return DBNull.Value;

                if (sValue == "DBNull.Value") return DBNull.Value;

                return sValue;
            }

            return value;
        }

        /// <summary>
        /// Gets child sheets.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="sheets"></param>
        protected void GetChildSheets(DataSheet parent, List<DataSheet> sheets)
        {
            // Walks depth-first through columns that are validated by another sheet, looking up
            // the referenced name in the project first and then in the library.
            foreach (DataSheetColumnMetaData scMetaData in parent.MetaData.DataSheetColumnMetaData)
            {
                if (scMetaData.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    DataSheet sheet = parent.Project.GetDataSheet(scMetaData.Formula1) ?? parent.Library.GetDataSheet(scMetaData.Formula1);

                    if (sheet == null) CoreShared.ThrowArgumentException(kInvalidValidationSheetRef, scMetaData.Formula1);

                    // The list doubles as the visited set, so shared or cyclic references (A to B
                    // to A) add each sheet once and the recursion ends.
                    if (!sheets.Contains(sheet))
                    {
                        sheets.Add(sheet);
                        GetChildSheets(sheet, sheets);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a data-sheet column collection for export.
        /// </summary>
        /// <param name="dataSheet"></param>
        /// <param name="store"></param>
        /// <returns></returns>
        protected DataSheetColumnCollection GetExportColumnCollection(DataSheet dataSheet, DataStore store)
        {
            var columns = new DataSheetColumnCollection();

            foreach (DataSheetColumn column in dataSheet.Columns)
            {
                // Key columns are included whenever ExportPrimaryKeys is set. Otherwise they are
                // included only when exporting validation sheets from a sheet that is not
                // scenario-scoped, and then still subject to the data check.
                if (column.IsPrimaryKey)
                {
                    if (ExportPrimaryKeys)
                    {
                        columns.Add(column);
                    }
                    else if (ExportValidationSheets)
                    {
                        if (dataSheet.DataScope != DataScope.Scenario)
                        {
                            if (IncludeColumn(column, store)) columns.Add(column);
                        }
                    }
                }
                else
                {
                    if (IncludeColumn(column, store)) columns.Add(column);
                }
            }

            return columns;
        }

        #endregion

        #region Private Methods

        private bool IncludeColumn(DataSheetColumn column, DataStore store)
        {
            // With ExportColumnsWithData off, every candidate column is kept; with it on, a column
            // is kept only if the store reports data for it.
            if (!ExportColumnsWithData) return true;

            return store.ColumnHasData(column.DataSheet, column.Name);
        }

        private static void TransformValidationSheetColumns(DataTable dt, DataSheet sheet)
        {
            // Each staging column must exist in the sheet, because the name lookup is unguarded;
            // the sheet's DisplayMember column is never translated.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string columnName = dt.Columns[i].ColumnName;
                DataSheetColumn column = sheet.Columns[columnName];

                if (column.ValidationTable != null)
                {
                    if (columnName != sheet.DisplayMember)
                    {
                        TransformValidationSheetColumn(dt, columnName, column.ValidationTable);
                    }
                }
            }
        }

        /// <summary>
        /// Transforms Value (ID) columns to Name columns for validation sheets.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="columnName"></param>
        /// <param name="table"></param>
        private static void TransformValidationSheetColumn(DataTable dt, string columnName, ValidationTable table)
        {
            // Whether the whole column is translated depends only on its first non-null value.
            if (!IncludeColumn(dt, columnName, table)) return;

            foreach (DataRow dr in dt.Rows)
            {
                if (dr[columnName] != DBNull.Value)
                {
                    // Once translation is chosen, every non-null cell must parse as an integer
                    // known to the table. For example, IDs 7 and 12 become their GetDisplayName
                    // results, while a later "abc" fails.
                    if (!int.TryParse(Convert.ToString(dr[columnName], CultureInfo.InvariantCulture), out int value))
                        CoreShared.ThrowDataException("The column contains inconsistent data types: '{0}'", columnName);

                    if (!table.ContainsDisplayName(value))
                        CoreShared.ThrowDataException("Cannot translate ID value for column '{0}': {1}", columnName, value);

                    dr[columnName] = table.GetDisplayName(value);
                }
            }
        }

        private static bool IncludeColumn(DataTable dataTable, string columnName, ValidationTable table)
        {
            // Translation is chosen when the first non-null value parses as an integer whose
            // string form the table does not already hold as a value. For example, a first value
            // of 7 with "7" absent translates, but "Forest" or an all-null column does not.
            object value = FirstValue(dataTable, columnName);

            if (value == DBNull.Value) return false;

            // Must be a number if we are going to translate it.

            if (!int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out int x)) return false;

            string id = Convert.ToString(value, CultureInfo.InvariantCulture);

            // If the end user explicitly supplied a name, do not transform.

            return !table.ContainsValue(id);
        }

        /// <summary>
        /// Returns the first non-DBNull cell in row order, or DBNull when there are no rows or all
        /// are empty.
        /// </summary>
        private static object FirstValue(DataTable dataTable, string columnName)
        {
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                object value = dataTable.Rows[i][columnName];

                if (value != DBNull.Value)
                {
                    return value;
                }
            }

            return DBNull.Value;
        }

        protected void TransferToDataSheet(DataTable dt, DataSheet dataSheet, DataTransferMethod transferMethod, string fileName)
        {
            // Translation runs before ValidateForDBNull, so the null check sees the translated
            // values.
            TransformValidationSheetColumns(dt, dataSheet);
            CoreShared.ValidateForDBNull(dt, dataSheet);

            // AfterImportData is in finally, so it runs even if BeforeImportData or the paste
            // throws.
            try
            {
                dataSheet.BeforeImportData(dt, fileName);

                // Project-scoped sheets use their own paste path; every other scope goes through
                // PasteNonProjectScopedData with two null arguments.
                if (dataSheet.DataScope == DataScope.Project)
                {
                    dataSheet.PasteProjectScopedData(dt, transferMethod);
                }
                else
                {
                    dataSheet.PasteNonProjectScopedData(dt, null, null, transferMethod);
                }
            }
            finally
            {
                dataSheet.AfterImportData(dt, fileName);
            }
        }

        #endregion
    }
}
