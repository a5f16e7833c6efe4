using System;
using System.Xml;
using System.Xml.Serialization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A collection of data sheet column objects.
    /// </summary>
    public sealed class DataSheetColumnCollection : System.Collections.ObjectModel.KeyedCollection<string, DataSheetColumn>
    {
        /// <summary>
        /// Creates a new collection.
        /// </summary>
        /// <remarks>
        /// The constructor is internal to prevent direct instantiation.
        /// </remarks>
        internal DataSheetColumnCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Gets the unique identifier (key) for a data sheet column.
        /// </summary>
        /// <param name="item">The column to get the key from.</param>
        /// <returns>
        /// The unique identifier (key) for a data sheet column.
        /// </returns>
        protected override string GetKeyForItem(DataSheetColumn item)
        {
            // Column names compare without regard to case, matching the database field names they
            // stand for.
            return item.Name;
        }

        /// <summary>
        /// Inserts a column into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The DataSheetColumn object to insert.</param>
        protected override void InsertItem(int index, DataSheetColumn item)
        {
            // A null column is refused before the base class asks it for its name.
            if (item == null)
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_COLUMN_NOT_VALID);
            }

            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// A structutal template for a row in the data sheet.
    /// </summary>
    public sealed class DataSheetColumn
    {
        /// <summary>
        /// Creates a new column.
        /// </summary>
        /// <remarks>
        /// The constructor is internal to prevent direct instantiation.
        /// </remarks>
        internal DataSheetColumn() { }

        /// <summary>
        /// Returns the display name for the column.
        /// </summary>
        /// <returns>The display name for the column.</returns>
        public override string ToString()
        {
            // The display name comes from the meta data at initialization and can be changed later
            // without touching the meta data.
            return m_DisplayName;
        }

        /// <summary>
        /// Gets the name for the data sheet column (the database field name).
        /// </summary>        
        public string Name
        {
            get
            {
                // The name lives in the shared meta data and is read-only here; it is also the key
                // used by the column collection.
                return m_MetaData.Name;
            }
        }

        /// <summary>
        /// Gets or sets the display name for the data sheet column (fieldName)
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
            set
            {
                // Setting this changes only this column's display name; Name and the meta data
                // keep their values.
                m_DisplayName = value;
            }
        }

        internal DataSheetColumnMetaData MetaData
        {
            get
            {
                return m_MetaData;
            }
        }

        /// <summary>
        /// Gets the data sheet containing the column.
        /// </summary>
        public DataSheet DataSheet
        {
            get
            {
                return m_Sheet;
            }
        }

        /// <summary>
        /// Gets the CLR Data Type for the column.
        /// </summary>
        public Type DataType
        {
            get
            {
                return m_MetaData.DataType;
            }
        }

        /// <summary>
        /// Gets the size of the column.
        /// </summary>
        /// <remarks>
        /// Zero indicates maximum size.
        /// </remarks>
        public int? DataSize
        {
            // Null and zero are different values here; zero means the largest size allowed.
            get
            {
                return m_MetaData.DataSize;
            }
        }

        /// <summary>
        /// Gets the type of validation for the column.
        /// </summary>
        public ColumnValidationType ValidationType
        {
            get
            {
                return m_MetaData.ValidationType;
            }
        }

        /// <summary>
        /// Gets the condition of validation for the column.
        /// </summary>
        public ColumnValidationCondition ValidationCondition
        {
            get
            {
                return m_MetaData.ValidationCondition;
            }
        }

        /// <summary>
        /// Gets or sets the validation table for the column.
        /// </summary>
        /// <remarks>
        /// Get is valid after any value members are set (this is checked lazily).
        /// </remarks>
        public ValidationTable ValidationTable
        {
            get
            {
                // The table is resolved on first read, so any error about a missing or
                // non-validating parent sheet appears here rather than at construction.
                this.EnsureValidationTable();
                return m_ValidationTable;
            }
            set
            {
                // A value set here is kept and never replaced by the lazy lookup, which runs only
                // while the field is null.
                m_ValidationTable = value;
            }
        }

        /// <summary>
        /// Gets the alignment for the column.
        /// </summary>
        public ColumnAlignment ColumnAlignment
        {
            get
            {
                return m_MetaData.ColumnAlignment;
            }
        }

        /// <summary>
        /// Gets the header alignment for the column.
        /// </summary>
        public ColumnAlignment HeaderAlignment
        {
            get
            {
                return m_MetaData.HeaderAlignment;
            }
        }

        /// <summary>
        /// Gets the fill weight for the column.
        /// </summary>
        public int FillWeight
        {
            get
            {
                return m_MetaData.FillWeight;
            }
        }

        /// <summary>
        /// Gets the auto size mode for the column.
        /// </summary>
        public AutoSizeMode AutoSizeMode
        {
            get
            {
                return m_MetaData.AutoSizeMode;
            }
        }

        /// <summary>
        /// Gets the width for the column.
        /// </summary>
        public int Width
        {
            get
            {
                return m_MetaData.Width;
            }
        }

        /// <summary>
        /// Gets the minimum width for the column.
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                return m_MetaData.MinimumWidth;
            }
        }

        /// <summary>
        /// Gets the value of the first element of the validation condition.
        /// </summary>
        public string Formula1
        {
            get
            {
                return m_MetaData.Formula1;
            }
        }

        /// <summary>
        /// Gets the value of the second element of the validation condition.
        /// </summary>
        public string Formula2
        {
            get
            {
                return m_MetaData.Formula2;
            }
        }

        /// <summary>
        /// Gets the display format for the column.
        /// </summary>
        public string Format
        {
            get
            {
                return m_MetaData.Format;
            }
        }

        /// <summary>
        /// Returns true if the default value is set.
        /// </summary>
        public bool HasDefaultValue
        {
            get
            {
                // A default of null cannot be told apart from no default; both give false.
                return m_MetaData.DefaultValue != null;
            }
        }

        /// <summary>
        /// Gets the default value for the column.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return m_MetaData.DefaultValue;
            }
        }

        /// <summary>
        /// Returns true if the column is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return m_MetaData.IsReadOnly;
            }
        }

        /// <summary>
        /// Returns true if the column is part of the column's primary key.
        /// </summary>
        public bool IsPrimaryKey
        {
            get
            {
                return m_MetaData.IsPrimaryKey;
            }
        }

        /// <summary>
        /// Returns true if the column is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // Visibility is held per column and not in the shared meta data, so it starts as
                // true and changes only through SetIsVisible.
                return m_IsVisible;
            }
        }

        /// <summary>
        /// Returns true if DbNull is allowed in the column.
        /// </summary>
        public bool AllowDBNull
        {
            get
            {
                return m_MetaData.AllowDBNull;
            }
        }

        /// <summary>
        /// Indicates whether the column is optional.
        /// </summary>
        public bool IsOptional
        {
            get
            {
                return m_MetaData.IsOptional;
            }
        }

        /// <summary>
        /// Indicates whether an optional column is initially visible.
        /// </summary>
        public bool InitOptionalVisible
        {
            get
            {
                return m_MetaData.InitOptionalVisible;
            }
        }

        /// <summary>
        /// Returns true if the column is an index column.
        /// </summary>
        public bool IsIndex
        {
            get
            {
                return m_MetaData.IsIndex;
            }
        }

        /// <summary>
        /// Returns true if the column has unique auto-number data.
        /// </summary>
        public bool IsAutoNum
        {
            get
            {
                return m_MetaData.IsAutoNum;
            }
        }

        /// <summary>
        /// Returns true if the column is an external file.
        /// </summary>
        public bool IsExternalFile
        {
            get
            {
                return m_MetaData.IsExternalFile;
            }
        }

        /// <summary>
        /// Returns true if the column is an absolute path to an external file.
        /// </summary>
        public bool IsExternalFileAbsolute
        {
            get
            {
                return m_MetaData.IsExternalFileAbsolute;
            }
        }

        /// <summary>
        /// Gets the tag collection for the data sheet column.
        /// </summary>
        public TagCollection Tags
        {
            get
            {
                // The tag collection is created on first use, so a column that never reads its
                // tags never allocates one.
                if (m_Tags == null)
                {
                    m_Tags = new TagCollection();
                }

                return m_Tags;
            }
        }

        /// <summary>
        /// Must run before any other member is used, since almost every property reads the meta
        /// data set here.
        /// </summary>
        internal void InternalInitialize(DataSheet sheet, DataSheetColumnMetaData metaData)
        {
            m_Sheet = sheet;
            m_MetaData = metaData;                    
            // The display name is copied once, so later changes to the meta data's display name do
            // not reach this column.
            m_DisplayName = metaData.DisplayName;
        }
        
        private void EnsureValidationTable()
        {
            // Once set, the table is never looked up again, even if the parent sheet changes
            // later.
            if (m_ValidationTable == null)
            {
                //If a validation table exists in the meta data then set our validation table to that
                if (m_MetaData.ValidationTable != null)
                {
                    // A table held in the meta data wins over one built from a parent data sheet.
                    m_ValidationTable = m_MetaData.ValidationTable;
                    return;
                }

                //Otherwise, if the formula is a data sheet, create a validation table from that data sheet.
                //This creates a validation table using the parent data sheet's validation criteria.
                if (m_MetaData.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    // For an IsDataSheet column, Formula1 holds the name of the parent data sheet.
                    DataSheet parent = this.DataSheet.Project.GetDataSheet(m_MetaData.Formula1);

                    //If the parent is null then we could be dealing with a deleted package
                    //in which case the parent data sheet may be in the library scope
                    if (parent == null)
                    { 
                        // The project is searched first and the library second, so a project sheet
                        // hides a library sheet of the same name.
                        parent = this.DataSheet.Library.GetDataSheet(m_MetaData.Formula1);
                    }

                    if (parent == null)
                    {
                        CoreShared.ThrowArgumentException("Cannot create a validation table because the data sheet '{0}' was not found.", Formula1);
                    }

                    // A parent that exists but cannot validate is an error and not a silent
                    // fall-back to no table.
                    if (!parent.CanValidate)
                    {
                        CoreShared.ThrowArgumentException("Cannot create a validation table because the data sheet '{0}' cannot validate.", Formula1);
                    }

                    // The parent's table is shared, not copied, so this column sees every change
                    // made to it.
                    m_ValidationTable = parent.ValidationTable;                    
                }
            }
        }

        internal void SetIsVisible(bool value)
        {
            m_IsVisible = value;
        }

        private DataSheetColumnMetaData m_MetaData;
        private DataSheet m_Sheet;
        private string m_DisplayName;
        private ValidationTable m_ValidationTable;
        private TagCollection m_Tags;
        private bool m_IsVisible = true;
    }
}
