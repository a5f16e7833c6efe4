/*
 * Describes one data sheet: its scope, key, sorting, filtering, display options and flags, plus
 * nested lists of columns, validations and default records. Name and display naming come from
 * MetaDataBase, and class names and a Properties collection come from MetaDataClass. The nested
 * lists are created with each instance and exposed read-only, so callers fill them in place rather
 * than replacing them. DataSheetMetaDataCollection then finds sheets by Name with case ignored.
 */
using System;

namespace PelbeRex.Core
{
    internal class DataSheetMetaData : MetaDataClass
    {
        /// <summary>
        /// Stored as a plain column name; nothing here checks that a column with this name exists
        /// in DataSheetColumnMetaData or has IsPrimaryKey set.
        /// </summary>
        private string PrimaryKeyColumnNameField;
        public string PrimaryKeyColumnName { get { return PrimaryKeyColumnNameField; } set { PrimaryKeyColumnNameField = value; } }
        /// <summary>
        /// Sheets default to Scenario scope unless set otherwise.
        /// </summary>
        private DataScope DataScopeField = DataScope.Scenario;
        public DataScope DataScope { get { return DataScopeField; } set { DataScopeField = value; } }
        private Type DataTypeField;
        public Type DataType { get { return DataTypeField; } set { DataTypeField = value; } }
        private string ValueMemberField;
        public string ValueMember { get { return ValueMemberField; } set { ValueMemberField = value; } }
        private string DisplayMemberField;
        public string DisplayMember { get { return DisplayMemberField; } set { DisplayMemberField = value; } }
        private ValidationTable ValidationTableField;
        public ValidationTable ValidationTable { get { return ValidationTableField; } set { ValidationTableField = value; } }
        private bool IsSingleRowField;
        public bool IsSingleRow { get { return IsSingleRowField; } set { IsSingleRowField = value; } }
        private string ShortNameField;
        public string ShortName { get { return ShortNameField; } set { ShortNameField = value; } }
        private bool CanValidateField;
        public bool CanValidate { get { return CanValidateField; } set { CanValidateField = value; } }
        private string FilterField;
        public string Filter { get { return FilterField; } set { FilterField = value; } }
        private string SortColumnsField;
        public string SortColumns { get { return SortColumnsField; } set { SortColumnsField = value; } }
        private string FilterColumnsField;
        public string FilterColumns { get { return FilterColumnsField; } set { FilterColumnsField = value; } }
        private SortOrder SortOrderField = SortOrder.Ascending;
        public SortOrder SortOrder { get { return SortOrderField; } set { SortOrderField = value; } }
        /// <summary>
        /// Defaults to true and is read and written through AllowSpecialColumns.
        /// </summary>
        private bool ShowSpecialColumnsField = true;
        public bool AllowSpecialColumns { get { return ShowSpecialColumnsField; } set { ShowSpecialColumnsField = value; } }
        private bool NoRowLimitField;
        public bool NoRowLimit { get { return NoRowLimitField; } set { NoRowLimitField = value; } }
        private bool AllowTextWrapField;
        public bool AllowTextWrap { get { return AllowTextWrapField; } set { AllowTextWrapField = value; } }
        private bool HasTransformerIdField;
        public bool HasTransformerId { get { return HasTransformerIdField; } set { HasTransformerIdField = value; } }
        private bool HasIterationField;
        public bool HasIteration { get { return HasIterationField; } set { HasIterationField = value; } }
        private bool HasTimestepField;
        public bool HasTimestep { get { return HasTimestepField; } set { HasTimestepField = value; } }
        private bool HasDistributionsField; 
        public bool HasDistributions { get { return HasDistributionsField; } set { HasDistributionsField = value; } }
        private bool DistributionsGreaterEqualZeroField;
        public bool DistributionsGreaterEqualZero { get { return DistributionsGreaterEqualZeroField; } set { DistributionsGreaterEqualZeroField = value; } }
        private string ClipboardDataFormatField;
        public string ClipboardDataFormat { get { return ClipboardDataFormatField; } set { ClipboardDataFormatField = value; } }
        /// <summary>
        /// Getter-only over a readonly field, so each sheet keeps the same validation list for its
        /// lifetime; entries are added through the returned collection.
        /// </summary>
        public DataSheetValidationMetaDataCollection ValidationMetaData { get { return ValidationMetaDataField; } }
        private readonly DataSheetValidationMetaDataCollection ValidationMetaDataField = new DataSheetValidationMetaDataCollection();
        public DataSheetDefaultRecordMetaDataCollection DefaultRecordMetaData { get { return DefaultRecordMetaDataField; } }
        private readonly DataSheetDefaultRecordMetaDataCollection DefaultRecordMetaDataField = new DataSheetDefaultRecordMetaDataCollection();
        /// <summary>
        /// Unlike the three collections, the data feed reference is settable and starts null.
        /// </summary>
        private DataFeedMetaData DataFeedMetaDataField;
        public DataFeedMetaData DataFeedMetaData { get { return DataFeedMetaDataField; } set { DataFeedMetaDataField = value; } }
        /// <summary>
        /// Column list keyed by Name with case ignored. A column's back-reference to its sheet is
        /// set by the column's constructor, not by adding it here, so the two can disagree if a
        /// column was built with another sheet.
        /// </summary>
        public DataSheetColumnMetaDataCollection DataSheetColumnMetaData { get { return DataSheetColumnMetaDataField; } }
        private readonly DataSheetColumnMetaDataCollection DataSheetColumnMetaDataField = new DataSheetColumnMetaDataCollection();
    }
    /// <summary>
    /// Sheets are keyed by Name with case ignored, so sheets named "Stock" and "stock" cannot both
    /// be added.
    /// </summary>
    internal class DataSheetMetaDataCollection : System.Collections.ObjectModel.KeyedCollection<string, DataSheetMetaData>
    {
        public DataSheetMetaDataCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        protected override string GetKeyForItem(DataSheetMetaData item)
        {
            // Name is read when a sheet is added, and later renames do not update the key.
            return item.Name;
        }
    }
}
