/*
 * Describes one data sheet column as a bag of settable layout, typing, validation and storage
 * options. Each column is tied for life to the DataSheetMetaData passed to its constructor.
 * Columns live in DataSheetColumnMetaDataCollection, which finds them by their inherited Name with
 * case ignored. Both a sheet's column list and a validation entry's column list use that
 * collection. The Properties collection stays null until InitProperties is called.
 */
using System;

namespace PelbeRex.Core
{
    internal class DataSheetColumnMetaData : MetaDataBase
    {
        /// <summary>
        /// The owning sheet is set once in the constructor and never reassigned, so a column object
        /// cannot be moved to another sheet's metadata.
        /// </summary>
        private readonly DataSheetMetaData DataSheetMetaDataField;
        public DataSheetMetaData DataSheetMetaData { get { return DataSheetMetaDataField; } }
        /// <summary>
        /// Unlike MetaDataClass, which builds its Properties in its constructor, this stays null
        /// until InitProperties runs; the private setter means only that method fills it.
        /// </summary>
        private MetaDataPropertyCollection PropertiesField;
        public MetaDataPropertyCollection Properties { get { return PropertiesField; } private set { PropertiesField = value; } }
        private bool VisibleField = true;
        private Type DataTypeField;
        public Type DataType { get { return DataTypeField; } set { DataTypeField = value; } }
        /// <summary>
        /// Null means no size was given, which the code keeps apart from an explicit 0.
        /// </summary>
        private int? DataSizeField;
        public int? DataSize { get { return DataSizeField; } set { DataSizeField = value; } }
        private string FormatField;
        public string Format { get { return FormatField; } set { FormatField = value; } }
        private string Formula1Field;
        public string Formula1 { get { return Formula1Field; } set { Formula1Field = value; } }
        private string Formula2Field;
        public string Formula2 { get { return Formula2Field; } set { Formula2Field = value; } }
        private ValidationTable ValidationTableField;
        public ValidationTable ValidationTable { get { return ValidationTableField; } set { ValidationTableField = value; } }
        private ColumnValidationType ValidationTypeField;
        public ColumnValidationType ValidationType { get { return ValidationTypeField; } set { ValidationTypeField = value; } }
        private ColumnValidationCondition ValidationConditionField;
        public ColumnValidationCondition ValidationCondition { get { return ValidationConditionField; } set { ValidationConditionField = value; } }
        private bool OptionalField;
        public bool IsOptional { get { return OptionalField; } set { OptionalField = value; } }
        private bool InitOptionalVisibleField;
        public bool InitOptionalVisible { get { return InitOptionalVisibleField; } set { InitOptionalVisibleField = value; } }
        public bool IsVisible { get { return VisibleField; } set { VisibleField = value; } }
        private ColumnAlignment ColumnAlignmentField;
        public ColumnAlignment ColumnAlignment { get { return ColumnAlignmentField; } set { ColumnAlignmentField = value; } }
        private ColumnAlignment HeaderAlignmentField = ColumnAlignment.Center;
        public ColumnAlignment HeaderAlignment { get { return HeaderAlignmentField; } set { HeaderAlignmentField = value; } }
        /// <summary>
        /// These defaults apply until a setter overrides them: fill weight 100, Fill sizing, width
        /// 100 and minimum width 5. The setters do no range checks, so a width below MinimumWidth
        /// or a zero weight is stored as given.
        /// </summary>
        private int FillWeightField = 100;
        public int FillWeight { get { return FillWeightField; } set { FillWeightField = value; } }
        private object DefaultValueField;
        public object DefaultValue { get { return DefaultValueField; } set { DefaultValueField = value; } }
        private bool IndexField;
        public bool IsIndex { get { return IndexField; } set { IndexField = value; } }
        private bool ReadOnlyField;
        public bool IsReadOnly { get { return ReadOnlyField; } set { ReadOnlyField = value; } }
        private bool PrimaryKeyField;
        public bool IsPrimaryKey { get { return PrimaryKeyField; } set { PrimaryKeyField = value; } }
        private bool AutoNumField;
        public bool IsAutoNum { get { return AutoNumField; } set { AutoNumField = value; } }
        /// <summary>
        /// Nulls are allowed by default; apart from this and IsVisible, every flag in this class
        /// starts false.
        /// </summary>
        private bool AllowDBNullField = true;
        public bool AllowDBNull { get { return AllowDBNullField; } set { AllowDBNullField = value; } }
        private bool ExternalFileField;
        public bool IsExternalFile { get { return ExternalFileField; } set { ExternalFileField = value; } }
        private bool ExternalFileAbsolutePathField;
        public bool IsExternalFileAbsolute { get { return ExternalFileAbsolutePathField; } set { ExternalFileAbsolutePathField = value; } }
        private string ExternalFileFilterField;
        public string ExternalFileFilter { get { return ExternalFileFilterField; } set { ExternalFileFilterField = value; } }
        private AutoSizeMode AutoSizeModeField = AutoSizeMode.Fill;
        public AutoSizeMode AutoSizeMode { get { return AutoSizeModeField; } set { AutoSizeModeField = value; } }
        private int WidthField = 100;
        public int Width { get { return WidthField; } set { WidthField = value; } }
        private int MinimumWidthField = 5;
        public int MinimumWidth { get { return MinimumWidthField; } set { MinimumWidthField = value; } }
        private string ComboSortColumnNameField;
        public string ComboSortColumnName { get { return ComboSortColumnNameField; } set { ComboSortColumnNameField = value; } }
        private bool IsFilterColumnField;
        public bool IsFilterColumn { get { return IsFilterColumnField; } set { IsFilterColumnField = value; } }
        /// <summary>
        /// Only stores the owner and does not add the column to the owner's DataSheetColumnMetaData
        /// collection, so the caller must do that. Name must be set before adding, because the
        /// collection keys on it.
        /// </summary>
        internal DataSheetColumnMetaData(DataSheetMetaData m)
        {
            this.DataSheetMetaDataField = m;
        }
        /// <summary>
        /// Replaces Properties with a new empty collection, discarding any entries already added,
        /// so call it once before filling the properties.
        /// </summary>
        internal void InitProperties()
        {
            this.Properties = new MetaDataPropertyCollection();
        }
    }
    /// <summary>
    /// Adding two columns whose names differ only in case throws, and lookups ignore case:
    /// this["amount"] finds a column named "Amount".
    /// </summary>
    internal class DataSheetColumnMetaDataCollection : System.Collections.ObjectModel.KeyedCollection<string, DataSheetColumnMetaData>
    {
        public DataSheetColumnMetaDataCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        protected override string GetKeyForItem(DataSheetColumnMetaData item)
        {
            // The key is taken when the item is added, so renaming a column afterwards leaves it
            // filed under the old name.
            return item.Name;
        }
    }
}
