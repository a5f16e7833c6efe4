/*
 * Holds a sheet's default records as pairs of a column string and a value string, both fixed at
 * construction. The collection is not keyed, so it keeps records in insertion order and accepts
 * duplicates.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    internal class DataSheetDefaultRecordMetaData
    {
        private readonly string ColumnsField;
        public string Columns { get { return ColumnsField; } }
        private readonly string ValuesField;
        public string Values { get { return ValuesField; } }
        public DataSheetDefaultRecordMetaData(string columns, string values)
        {
            ColumnsField = columns;
            ValuesField = values;
        }
    }
    internal class DataSheetDefaultRecordMetaDataCollection : System.Collections.ObjectModel.Collection<DataSheetDefaultRecordMetaData>
    { 
        public DataSheetDefaultRecordMetaDataCollection() 
        {
        }
    }
}
