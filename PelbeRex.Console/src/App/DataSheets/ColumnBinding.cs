/*
 * Holds a column name together with a DataSheetColumn in two public, writable fields.
 */
using PelbeRex.Core;

namespace App.DataSheets
{
    internal class ColumnBinding
    {
        public string ColumnName;
        public DataSheetColumn Column;

        /// <summary>
        /// Stores both arguments as given, with no null or name-match check.
        /// </summary>
        public ColumnBinding(string columnName, DataSheetColumn column)
        {
            this.ColumnName = columnName;
            this.Column = column;
        }
    }
}
