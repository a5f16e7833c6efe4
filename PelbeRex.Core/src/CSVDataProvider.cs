using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace PelbeRex.Core
{
    // Read and write CSV data files, as specified in RFC 4180.

    internal class CSVDataProvider : DataProvider
    {
        private static string csvEmptyColumnHeaderError = "The CSV header contains an empty column name.";
        private static string csvTooManyColumnsError = "The CSV header references a column that does not belong to the datasheet: {0}";
        private static string csvColumnCountError = "The CSV column count is not correct. Line {0}";
        private static string csvNoDataError = "No data was found in the specified CSV file: {0}";
        private static string errorAbsolutePathExpected = "Expecting a fully qualified path for 'externalFileAbsolute': {0}";
        private static string errorRelativePathExpected = "Expecting a non-rooted path for 'isExternalFile': {0}";
        private static string errorCsvExportDataTypeNotSupported = "The data type is not supported for a CSV export: {0}";

        // Import a CSV data file
        // --
        // The first CSV row must contain the column headers as defined in RFC 4180.
        // Each header must match the name of a data sheet column.  The remaining
        // rows must conform to the CSV format and the column type must match the
        // datasheet type.

        public override void Import(string fileName, DataSheet dataSheet, DataTransferMethod transferMethod)
        {
            int lineCount = 0;
            // True until the first record is read; that record is taken as the header.
            bool afterHeader = true;
            string[] headers = null;
            DataTable proposedData = CreateTransferDataTable(dataSheet);

            // Create the transfer table

            using (TextFieldParser csvParser = new TextFieldParser(fileName))
            {
                string[] values = null;

                // ReadFields returns null at end of file. Quoted fields that contain commas or
                // line breaks come back as a single value.
                while ((values = csvParser.ReadFields()) != null)
                {
                    // Save off the headers

                    if (afterHeader == true)
                    {
                        headers = values;

                        foreach (string header in headers)
                        {
                            if (string.IsNullOrWhiteSpace(header))
                            {
                                CoreShared.ThrowArgumentException(csvEmptyColumnHeaderError);
                            }
                            // Header names are checked against the transfer table, so an unknown
                            // column stops the import before any rows are read.
                            if (!(proposedData.Columns.Contains(header)))
                            {
                                CoreShared.ThrowArgumentException(
                                    csvTooManyColumnsError, header);
                            }
                        }

                        afterHeader = false;
                    }
                    else
                    {
                        // Validate the column count

                        if (values.Length != headers.Length)
                            CoreShared.ThrowArgumentException(csvColumnCountError, lineCount);

                        // Add a row to the data table

                        DataRow row = proposedData.NewRow();

                        for (int i = 0; i < values.Length; i++)
                        {
                            // Columns that do not appear in the header keep the transfer table's
                            // default values.
                            row[headers[i]] = CoerceProposedValue(values[i]);
                        }

                        proposedData.Rows.Add(row);
                    }

                    lineCount++;
                }
            }

            // A file that has only a header, or is empty, is an error, so an import never turns
            // into a silent no-op.
            if (proposedData.Rows.Count == 0)
            {
                CoreShared.ThrowDataException(csvNoDataError, fileName);
            }

            TransferToDataSheet(proposedData, dataSheet, transferMethod, fileName);
        }

        // Export a CSV data file
        // --
        // The CSV header matches the datasheet's column names.

        public override void Export(string fileName, DataSheet dataSheet)
        {
            // Exports can cascade to validation sheets

            List<DataSheet> sheetList = new List<DataSheet> { dataSheet };

            if (ExportValidationSheets == true)
            {
                GetChildSheets(dataSheet, sheetList);
            }

            if (ExportValidationSheetsOnly == true)
            {
                // With ExportValidationSheetsOnly, only the child sheets are written.
                sheetList.Remove(dataSheet);
            }

            // Export one or more datasheets

            foreach (DataSheet exportSheet in sheetList)
            {
                string exportFileName = fileName;

                if (exportSheet != dataSheet)
                {
                    // Child sheets are written next to the main file and named after the sheet.
                    // Example: for C:\out\a.csv, a sheet X goes to C:\out\X.csv.
                    exportFileName = Path.Combine(Path.GetDirectoryName(fileName), exportSheet.Name + ".csv");
                }

                DeleteFileRespectForceFlag(exportFileName);

                DataTable exportData = exportSheet.GetData();

                // Export schema only

                if (ExportSchemaOnly == true)
                {
                    // Clone copies the schema but no rows, so only the header line is written.
                    exportData = exportData.Clone();
                    dataSheet.UpdateSystemColumns(exportData);
                }

                ExportTableToFile(exportData, exportFileName, exportSheet);
            }
        }

        // Overridden to export an in-memory data file.

        public override void Export(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows)
        {
            // A null file name means the output goes to standard output, so there is no file to
            // delete.
            if (fileName != null)
            {
                DeleteFileRespectForceFlag(fileName);
            }

            DataTable data = CoreShared.CreateDataTableFromRowCollection(rows, dataSheet);

            dataSheet.UpdateSystemColumns(data);

            ExportTableToFile(data, fileName, dataSheet);
        }

        // Exports the contents of the given DataTable to the specified outfile.

        private void ExportTableToFile(DataTable data, string fileName, DataSheet sheet)
        {
            string filter = null;

            if (ExportValidationSheets == false)
            {
                filter = sheet.CreateFilterSpec();
            }

            string userFilter = ColumnFilter;

            // Ignore the user filter if doesn't apply to this datasheet

            if (userFilter != null && sheet.Columns.Contains(userFilter.Split('=')[0]) == false)
            {
                userFilter = null;
            }

            // Add user filter specified by the user

            if (filter != null && userFilter != null)
            {
                // Example: the filter "A=1" combined with ColumnFilter "B=2" becomes "((A=1) AND
                // (B=2))", so an OR inside the sheet's filter stays within it.
                filter = string.Format("(({0}) AND ({1}))", filter, userFilter);
            }
            else if (userFilter != null)
            {
                filter = userFilter;
            }

            // Create the sorted view based upon the filter

            sheet.UpdateSystemColumns(data);
            DataView view = new DataView(data, filter, sheet.CreateSortSpec(), DataViewRowState.CurrentRows);

            // Using internal values

            using (DataStore store = sheet.Library.CreateDataStore())
            {
                // Build the export column collection

                DataSheetColumnCollection exportColumns = GetExportColumnCollection(sheet, store);

                // Open the outfile

                if (fileName == null)
                {
                    // Disposing this writer also closes the standard output stream.
                    using (StreamWriter writer = new StreamWriter(Console.OpenStandardOutput()))
                    {
                        ExportDataView(writer, view, sheet, exportColumns, null);
                    }
                }
                else
                {
                    using (StreamWriter writer = new StreamWriter(fileName))
                    {
                        ExportDataView(writer, view, sheet, exportColumns, fileName);
                    }
                }
            }
        }

        // Use the given StreamWriter to export the given DataView.

        private void ExportDataView(StreamWriter writer, DataView view, DataSheet dataSheet, DataSheetColumnCollection exportColumns, string fileName)
        {
            // Write field headers to the first line

            for (int i = 0; i < exportColumns.Count; i++)
            {
                DataSheetColumn column = exportColumns[i];
                // The header uses the export column names. Import matches the header against data
                // sheet column names, so these names must stay the same for a round trip to work.
                writer.Write(CoreShared.CSVFormatString(column.Name));

                if (i < exportColumns.Count - 1)
                {
                    writer.Write(",");
                }
            }

            writer.WriteLine();

            // Write field data

            string folder = dataSheet.Library.GetFolderName(LibraryFolderType.Data, dataSheet, false);

            foreach (DataRowView rowView in view)
            {
                DataRow row = rowView.Row;

                for (int i = 0; i < exportColumns.Count; i++)
                {
                    DataSheetColumn dataSheetCol = exportColumns[i];
                    object value = row[exportColumns[i].Name];

                    // The column might belong to our data sheet, or be a hidden foreign key in
                    // the underlying data

                    if (value != DBNull.Value)
                    {
                        if (dataSheetCol.ValidationTable != null)
                        {
                            // Columns with a validation table hold integer keys. These are written
                            // as display names, or as raw keys when ExportRawValues is set.
                            int iValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);

                            if (ExportRawValues == true)
                            {
                                writer.Write(CoreShared.CSVFormatString(Convert.ToString(iValue, CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                // GetDisplayName throws when a key has no matching row, which
                                // stops the export part way through the file.
                                writer.Write(CoreShared.CSVFormatString(dataSheetCol.ValidationTable.GetDisplayName(iValue)));
                            }
                        }
                        else if (dataSheetCol.DataType == typeof(int))
                        {
                            writer.Write(CoreShared.CSVFormatInteger(Convert.ToInt32(value, CultureInfo.InvariantCulture)));
                        }
                        else if (dataSheetCol.DataType == typeof(double))
                        {
                            writer.Write(CoreShared.CSVFormatDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture), null));
                        }
                        else if (dataSheetCol.DataType == typeof(string))
                        {
                            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
                            WriteOrRelocateExternalFile(writer, dataSheetCol, s, folder, fileName);
                        }
                        else if (dataSheetCol.DataType == typeof(DateTime))
                        {
                            DateTime dt = Convert.ToDateTime(value);
                            // The default format is ISO date only, so any time of day is lost
                            // unless the column defines its own format.
                            string format = "yyyy-MM-dd";

                            if (dataSheetCol.Format != null)
                            {
                                format = dataSheetCol.Format;
                            }

                            WriteOrRelocateExternalFile(writer, dataSheetCol, dt.ToString(format), folder, fileName);
                        }
                        else
                        {
                            CoreShared.ThrowDataException(errorCsvExportDataTypeNotSupported, dataSheetCol.DataType.ToString());
                        }
                    }

                    if (i < exportColumns.Count - 1)
                    {
                        writer.Write(",");
                    }
                }

                writer.WriteLine();
            }
        }

        // Writes out the contents of the given string.  If the given string is a file path, and IsBulk is true (as it would
        // be in a temp directory) then it copies that file into a subdirectory where it will be surfaced when the folder is
        // imported.  Otherwise, it checks to see if the given string is a renamed external file and if so it adjusts the
        // external file extension accordingly.

        private void WriteOrRelocateExternalFile(StreamWriter writer, DataSheetColumn dataSheetCol, string s, string folder, string exportFileName)
        {
            string fileName = s;

            // Relocate the external file if necessary

            if (dataSheetCol.IsExternalFile == true && string.IsNullOrWhiteSpace(s) == false)
            {
                string sourceFileName;

                if (dataSheetCol.IsExternalFileAbsolute == true)
                {
                    if (Path.IsPathRooted(s) == false)
                    {
                        CoreShared.ThrowDataException(errorAbsolutePathExpected, s);
                    }

                    sourceFileName = s;
                }
                else
                {
                    if (Path.IsPathRooted(s) == true)
                    {
                        CoreShared.ThrowDataException(errorRelativePathExpected, s);
                    }

                    // A relative path is resolved against the library data folder for this sheet.
                    sourceFileName = Path.Combine(folder, s);
                    sourceFileName = CoreShared.GetFileCheckExternalDataReference(sourceFileName, dataSheetCol.DataSheet.Library);

                    if (File.Exists(sourceFileName) == true && RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true)
                    {
                        // Separators are normalized only on Windows, and only when the file
                        // exists.
                        sourceFileName = sourceFileName.Replace('/', '\\');
                    }
                }

                if (ExportExternalFilePaths == true)
                {
                    fileName = sourceFileName;
                }

                // In bulk exports, relative files are copied into "<csv file>.external", keeping
                // their relative path, so a later import of the folder can find them again.
                if (IsBulk == true && dataSheetCol.IsExternalFileAbsolute == false && File.Exists(sourceFileName) == true)
                {
                    string dir = exportFileName + ".external";
                    string destFileName = Path.Combine(dir, s);
                    CoreShared.CreateDirectoryIfRequired(dir, true);
                    if (File.Exists(destFileName) == true)
                    {
                        // File.Copy does not overwrite by default, so an existing copy is deleted
                        // first.
                        File.Delete(destFileName);
                    }
                    File.Copy(sourceFileName, destFileName);
                }
            }

            writer.Write(CoreShared.CSVFormatString(fileName));
        }
    }
}
