/*
 * Pairs a name string with a DataSheetColumn, held in public fields that the constructor sets
 * without null checks.
 */
using PelbeRex.Core;

namespace ColumnBindings
{
    class ColumnBinding
    {
        public string ColumnName;
        public DataSheetColumn Column;

        public ColumnBinding(string columnName, DataSheetColumn column)
        {
            ColumnName = columnName;
            Column = column;
        }
    }
}
