namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates the types of export to use with DataSheetExporter
    /// </summary>
    public enum ExportType
    {
        /// <summary>
        /// Export to Excel file
        /// </summary>
        ExcelFile,

        /// <summary>
        /// Export to CSV file
        /// </summary>
        CSVFile,

        /// <summary>
        /// Export to folder
        /// </summary>
        Folder

    }
}
