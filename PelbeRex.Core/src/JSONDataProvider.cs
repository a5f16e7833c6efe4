/*
 * Imports and exports a single datasheet as JSON. Import deserializes the whole file into a
 * JsonDataSheet and requires its name to match the target sheet, at least one data row, and every
 * listed column to exist on the sheet. Each row's string values are then copied into a transfer
 * table that goes to the base transfer. Export can also write child validation sheets, each to its
 * own file. ExportImpl builds the row filter, filters and sorts through a DataView, and writes to
 * the file, or to standard output when no file name is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.Json;

namespace PelbeRex.Core
{
    internal class JSONDataProvider : DataProvider
    {
        public override void Import(string fileName, DataSheet dataSheet, DataTransferMethod transferMethod)
        {
            string fileText = File.ReadAllText(fileName);
            DataTable table = base.CreateTransferDataTable(dataSheet);

            JsonDataSheet jsonData = JsonSerializer.Deserialize<JsonDataSheet>(fileText);

            // The name match is an exact, case-sensitive string comparison.
            if (jsonData.Name != dataSheet.Name)
            {
                CoreShared.ThrowArgumentException(_ERROR_DATASHEET_MISSING);
            }

            // An empty Data list is rejected here, while a file with rows but no Columns entries
            // passes the column check below.
            if (jsonData.Data.Count == 0)
            {
                CoreShared.ThrowDataException(JSONDataProvider.ERROR_NO_DATA_2, fileName);
            }

            // Only the Columns list is checked against the sheet. Keys inside the row dictionaries
            // are not, so a row key missing from the transfer table makes the assignment below
            // throw.
            foreach (JsonDataSheetColumn jsonSheetColumn in jsonData.Columns)
            {
                if (!dataSheet.Columns.Contains(jsonSheetColumn.Name))
                {
                    CoreShared.ThrowArgumentException(_ERROR_IMPORT_JSON_FILE, jsonSheetColumn.Name);
                }
            }

            foreach (Dictionary<string, string> jsonRow in jsonData.Data)
            {
                DataRow rowToAdd = table.NewRow();

                foreach (KeyValuePair<string, string> colVal in jsonRow)
                {
                    // Values arrive as strings, and the DataRow converts each one to its column's
                    // type, so a value that can't convert throws here.
                    rowToAdd[colVal.Key] = colVal.Value;
                }

                table.Rows.Add(rowToAdd);
            }

            base.TransferToDataSheet(table, dataSheet, transferMethod, fileName);
        }

        public override void Export(string fileName, DataSheet dataSheet)
        {
            // The list starts with the requested sheet. Child sheets are appended when validation
            // sheets are exported, and the requested sheet is dropped again when only validation
            // sheets are wanted.
            List<DataSheet> sheets = new List<DataSheet>(new DataSheet[] { dataSheet });

            if (base.ExportValidationSheets)
            {
                base.GetChildSheets(dataSheet, sheets);
            }

            if (base.ExportValidationSheetsOnly)
            {
                sheets.Remove(dataSheet);
            }

            foreach (DataSheet sheet in sheets)
            {
                string outputFileName = fileName;

                if (sheet != dataSheet)
                {
                    outputFileName = Path.Combine(Path.GetDirectoryName(fileName), sheet.Name + ".json");
                }

                DeleteFileRespectForceFlag(outputFileName);

                DataTable table = sheet.GetData();

                if (ExportSchemaOnly)
                {
                    // Clone copies the schema without rows, so only the columns are exported.
                    table = table.Clone();

                    dataSheet.UpdateSystemColumns(table);
                }

                ExportImpl(table, outputFileName, sheet);
            }
        }

        /// <summary>
        /// Writes only the given rows. A null fileName skips the file delete, and the JSON goes to
        /// standard output.
        /// </summary>
        public override void Export(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows)
        {
            if (fileName != null)
            {
                DeleteFileRespectForceFlag(fileName);
            }

            DataTable rowTable = CoreShared.CreateDataTableFromRowCollection(rows, dataSheet);

            dataSheet.UpdateSystemColumns(rowTable);

            ExportImpl(rowTable, fileName, dataSheet);
        }

        private void ExportImpl(DataTable table, string fileName, DataSheet dataSheet)
        {
            string filterSpec = null;

            // The sheet's own filter spec applies only when validation sheets are not exported.
            if (!ExportValidationSheets)
            {
                filterSpec = dataSheet.CreateFilterSpec();
            }

            string userFilter = ColumnFilter;

            // If the part before the first '=' is not a column of this sheet, the user filter is
            // dropped.
            if (userFilter != null && !dataSheet.Columns.Contains(userFilter.Split(new char[] { '=' })[0]))
            {
                userFilter = null;
            }

            // Example: sheet filter A=1 and user filter B=2 combine to ((A=1) AND (B=2)). When
            // only one of them exists, it is used on its own.
            if (filterSpec != null && userFilter != null)
            {
                filterSpec = string.Format("(({0}) AND ({1}))", filterSpec, userFilter);
            }
            else if (userFilter != null)
            {
                filterSpec = userFilter;
            }

            dataSheet.UpdateSystemColumns(table);

            // CurrentRows leaves out deleted rows, and ToTable below fixes the view's filter and
            // sort into the table that is converted.
            DataView view = new DataView(table, filterSpec, dataSheet.CreateSortSpec(), DataViewRowState.CurrentRows);

            int? scenarioId = null;

            if (dataSheet.Scenario != null)
            {
                scenarioId = dataSheet.Scenario.Id;
            }

            int? projectId = null;

            if (dataSheet.Project != null)
            {
                projectId = dataSheet.Project.Id;
            }

            JsonDataSheet jsonDataSheet = CoreShared.CreateJsonDataSheetFromDataSheet(dataSheet, view.ToTable(), projectId, scenarioId);

            using (DataStore store = dataSheet.Library.CreateDataStore())
            {
                GetExportColumnCollection(dataSheet, store);

                if (fileName == null)
                {
                    // With no file name the JSON goes to standard output, and disposing the writer
                    // also closes that stream.
                    using (StreamWriter writer = new StreamWriter(Console.OpenStandardOutput()))
                    {
                        CoreShared.WriteIndividualDataSheetJson(jsonDataSheet, writer, Pretty);
                    }
                }
                else
                {
                    using (StreamWriter writer = new StreamWriter(fileName))
                    {
                        CoreShared.WriteIndividualDataSheetJson(jsonDataSheet, writer, Pretty);
                    }
                }
            }
        }

        private static string _ERROR_DATASHEET_MISSING = "The JSON file does not contain data for the specified datasheet.";

        internal static string ERROR_NO_DATA_2 = "No data was found in the specified JSON file: {0}";

        private static string _ERROR_IMPORT_JSON_FILE = "The JSON file references a column that does not belong to the datasheet: {0}";
    }
}
