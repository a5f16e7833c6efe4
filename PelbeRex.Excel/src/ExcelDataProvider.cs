using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using PelbeRex.Core;

namespace PelbeRex.Excel
{
    // Import and export Excel workbooks (.xlsx): the data provider named core_excel.
    // --
    // Each data sheet is written as an Excel table on a worksheet of its own and listed in the
    // workbook's manifest, which an import reads to find it again. Columns with a validation
    // table show names and get a drop-down list of them.

    internal class ExcelDataProvider : DataProvider
    {
        private static string excelNoDataError = "No data was found in the specified Excel file: {0}";
        private static string excelNoSheetError = "The Excel file has no data for the data sheet '{0}': {1}";

        // Import an Excel workbook
        // --
        // The workbook must have been exported by this provider: its manifest names the table
        // that holds the data sheet and the columns in it.

        public override void Import(string fileName, DataSheet dataSheet, DataTransferMethod transferMethod)
        {
            DataTable proposedData = CreateTransferDataTable(dataSheet);

            using (AdapterProcessor processor = new AdapterProcessor())
            {
                processor.TransferFileName = Path.GetFullPath(fileName);

                TransferAdapter adapter = new TransferAdapter(dataSheet.Name, dataSheet.DisplayName, proposedData);

                foreach (DataSheetColumn column in dataSheet.Columns)
                {
                    adapter.ColumnDescriptors.Add(new ColumnDescriptor(column.Name));
                }

                processor.TransferAdapters.Add(adapter);
                processor.LoadImport();

                if (adapter.TransferDataSource == null)
                {
                    CoreShared.ThrowDataException(excelNoSheetError, dataSheet.Name, fileName);
                }

                foreach (DataRow source in adapter.TransferDataSource.Rows)
                {
                    DataRow row = proposedData.NewRow();
                    bool hasValue = false;

                    foreach (DataColumn column in adapter.TransferDataSource.Columns)
                    {
                        object value = CoerceProposedValue(source[column.ColumnName]);
                        row[column.ColumnName] = value;
                        hasValue |= (value != DBNull.Value);
                    }

                    // An empty table is written with one blank row, which is not data.
                    if (hasValue)
                    {
                        proposedData.Rows.Add(row);
                    }
                }
            }

            if (proposedData.Rows.Count == 0)
            {
                CoreShared.ThrowDataException(excelNoDataError, fileName);
            }

            TransferToDataSheet(proposedData, dataSheet, transferMethod, fileName);
        }

        // Export an Excel workbook
        // --
        // The validation sheets, when asked for, go into the same workbook, each on its own
        // worksheet.

        public override void Export(string fileName, DataSheet dataSheet)
        {
            List<DataSheet> sheetList = new List<DataSheet> { dataSheet };

            if (ExportValidationSheets == true)
            {
                GetChildSheets(dataSheet, sheetList);
            }

            if (ExportValidationSheetsOnly == true)
            {
                sheetList.Remove(dataSheet);
            }

            DeleteFileRespectForceFlag(fileName);

            using (AdapterProcessor processor = new AdapterProcessor())
            {
                processor.TransferFileName = Path.GetFullPath(fileName);

                foreach (DataSheet exportSheet in sheetList)
                {
                    DataTable exportData = exportSheet.GetData();

                    if (ExportSchemaOnly == true)
                    {
                        exportData = exportData.Clone();
                        dataSheet.UpdateSystemColumns(exportData);
                    }

                    processor.TransferAdapters.Add(CreateAdapter(exportData, exportSheet));
                }

                processor.LoadExport();
            }
        }

        // Overridden to export the given rows.

        public override void Export(string fileName, DataSheet dataSheet, IEnumerable<DataRow> rows)
        {
            DeleteFileRespectForceFlag(fileName);

            DataTable data = CoreShared.CreateDataTableFromRowCollection(rows, dataSheet);

            using (AdapterProcessor processor = new AdapterProcessor())
            {
                processor.TransferFileName = Path.GetFullPath(fileName);
                processor.TransferAdapters.Add(CreateAdapter(data, dataSheet));
                processor.LoadExport();
            }
        }

        // Builds the transfer adapter for one data sheet: its export columns, in the sheet's
        // filter and sort order, headed by their display names.

        private TransferAdapter CreateAdapter(DataTable data, DataSheet sheet)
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

            if (filter != null && userFilter != null)
            {
                filter = string.Format("(({0}) AND ({1}))", filter, userFilter);
            }
            else if (userFilter != null)
            {
                filter = userFilter;
            }

            sheet.UpdateSystemColumns(data);
            DataView view = new DataView(data, filter, sheet.CreateSortSpec(), DataViewRowState.CurrentRows);

            DataSheetColumnCollection exportColumns;

            using (DataStore store = sheet.Library.CreateDataStore())
            {
                exportColumns = GetExportColumnCollection(sheet, store);
            }

            DataTable table = new DataTable(sheet.Name);
            table.Locale = CultureInfo.InvariantCulture;

            foreach (DataSheetColumn column in exportColumns)
            {
                // Columns with a validation table hold integer keys.
                table.Columns.Add(column.Name, column.ValidationTable != null ? typeof(int) : column.DataType);
            }

            foreach (DataRowView rowView in view)
            {
                DataRow row = table.NewRow();

                foreach (DataSheetColumn column in exportColumns)
                {
                    row[column.Name] = rowView.Row[column.Name];
                }

                table.Rows.Add(row);
            }

            TransferAdapter adapter = new TransferAdapter(sheet.Name, sheet.DisplayName, table);

            // Excel sheet names are at most 31 characters long.
            if (sheet.Name.Length > Constants.MAX_EXCEL_WKS_NAME)
            {
                adapter.WorksheetName = sheet.Name.Substring(0, Constants.MAX_EXCEL_WKS_NAME);
            }

            adapter.ReferenceType = ReferenceType.Table;

            foreach (DataSheetColumn column in exportColumns)
            {
                adapter.ColumnDescriptors.Add(CreateColumnDescriptor(column));
            }

            return adapter;
        }

        private ColumnDescriptor CreateColumnDescriptor(DataSheetColumn column)
        {
            ColumnDescriptor descriptor = new ColumnDescriptor(column.Name, string.IsNullOrEmpty(column.DisplayName) ? column.Name : column.DisplayName);

            descriptor.IsVisible = column.IsVisible;

            if (column.ColumnAlignment == PelbeRex.Core.ColumnAlignment.Right)
            {
                descriptor.ColumnAlignment = ColumnAlignment.Right;
            }
            else if (column.ColumnAlignment == PelbeRex.Core.ColumnAlignment.Center)
            {
                descriptor.ColumnAlignment = ColumnAlignment.Center;
            }

            // Keys are written as names, unless raw values are asked for, and the names are
            // offered in a drop-down list.
            if (column.ValidationTable != null && ExportRawValues == false)
            {
                descriptor.ValidationTable = CreateValidationTable(column);
            }
            else if ((column.ValidationType == ColumnValidationType.IsWholeNumber || column.ValidationType == ColumnValidationType.IsDecimal) && column.ValidationCondition != ColumnValidationCondition.None)
            {
                descriptor.ValidationType = column.ValidationType == ColumnValidationType.IsWholeNumber ? ValidationType.WholeNumber : ValidationType.Decimal;
                descriptor.ValidationCondition = ToValidationCondition(column.ValidationCondition);
                descriptor.ValidationFormula1 = column.Formula1;
                descriptor.ValidationFormula2 = column.Formula2;
            }

            return descriptor;
        }

        // The keys and names of a column's validation table, as a list of its own.

        private static ValidationTable CreateValidationTable(DataSheetColumn column)
        {
            PelbeRex.Core.ValidationTable source = column.ValidationTable;
            string name = string.IsNullOrEmpty(source.DataSource.TableName) ? column.Name : source.DataSource.TableName;

            DataTable list = new DataTable("List_" + name);
            list.Locale = CultureInfo.InvariantCulture;
            list.Columns.Add(source.ValueMember, typeof(int));
            list.Columns.Add(source.DisplayMember, typeof(string));

            foreach (DataRow dr in source.DataSource.Rows)
            {
                if (dr.RowState != DataRowState.Deleted && dr[source.ValueMember] != DBNull.Value)
                {
                    list.Rows.Add(dr[source.ValueMember], dr[source.DisplayMember]);
                }
            }

            return new ValidationTable(list, source.DisplayMember, source.ValueMember);
        }

        private static ValidationCondition ToValidationCondition(ColumnValidationCondition condition)
        {
            switch (condition)
            {
                case ColumnValidationCondition.NotBetween:
                    return ValidationCondition.NotBetween;
                case ColumnValidationCondition.Equal:
                    return ValidationCondition.Equal;
                case ColumnValidationCondition.NotEqual:
                    return ValidationCondition.NotEqual;
                case ColumnValidationCondition.Greater:
                    return ValidationCondition.Greater;
                case ColumnValidationCondition.GreaterEqual:
                    return ValidationCondition.GreaterEqual;
                case ColumnValidationCondition.Less:
                    return ValidationCondition.Less;
                case ColumnValidationCondition.LessEqual:
                    return ValidationCondition.LessEqual;
                default:
                    return ValidationCondition.Between;
            }
        }
    }
}
