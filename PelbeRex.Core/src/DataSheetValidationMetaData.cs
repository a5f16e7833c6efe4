/*
 * Pairs a DataSheetValidationType, fixed at construction, with the columns that validation applies
 * to, kept in its own case-insensitive keyed column list created per instance. The outer
 * collection is an ordered, unkeyed list, so a sheet may hold several entries of the same type.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    internal class DataSheetValidationMetaData
    {
        public DataSheetColumnMetaDataCollection Columns { get { return ColumnsField; } }
        private readonly DataSheetColumnMetaDataCollection ColumnsField = new DataSheetColumnMetaDataCollection();
        private readonly DataSheetValidationType ValidationTypeField;
        public DataSheetValidationType ValidationType { get { return ValidationTypeField; } }
        public DataSheetValidationMetaData(DataSheetValidationType validationType)
        {
            this.ValidationTypeField = validationType;
        }
    }
    internal class DataSheetValidationMetaDataCollection : System.Collections.ObjectModel.Collection<DataSheetValidationMetaData>
    {
        public DataSheetValidationMetaDataCollection()
        {
        }
    }
}
