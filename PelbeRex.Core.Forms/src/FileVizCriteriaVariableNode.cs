/*
 * A checkbox tree node describing one selectable variable: the datasheet, variable and column it
 * reads, an item id and source, a subset filter, an extended identifier, a color map source with a
 * flag for whether its data is required, a title override, and the names of a custom-id raster
 * datasheet and lookup datasheet with their columns. Every value is passed once to the constructor
 * and exposed through a read-only property; none is checked or derived.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class FileVizCriteriaVariableNode : BaseTreeNode
    {
        #region Private members

        private readonly string m_DataSheetName;
        private readonly string m_VariableName;
        private readonly string m_ColumnName;
        private readonly int m_ItemId;
        private readonly string m_ItemSource;
        private readonly string m_SubsetFilter;
        private readonly string m_ExtendedIdentifier;
        private readonly string m_ColorMapSource;
        private readonly bool m_ColorMapSourceDataRequired;
        private readonly string m_TitleOverride;
        private readonly string m_CustomIdRasterDatasheetName;
        private readonly string m_CustomIdRasterDatasheetColumnName;
        private readonly string m_CustomIdLookupDatasheetName;
        private readonly string m_CustomIdLookupDatasheetIdColumnName;
        private readonly string m_CustomIdLookupDatasheetNameColumnName;
        private readonly string m_CustomIdLookupDatasheetName2ColumnName;

        #endregion

        #region Public properties

        public string DataSheetName { get { return m_DataSheetName; } }

        public string VariableName { get { return m_VariableName; } }

        public string ColumnName { get { return m_ColumnName; } }

        /// <summary>
        /// Reads Text at call time instead of keeping its own copy of displayName, so it follows
        /// any later change to the node's Text.
        /// </summary>
        public string DisplayName { get { return this.Text; } }

        public int ItemId { get { return m_ItemId; } }

        public string ItemSource { get { return m_ItemSource; } }

        public string SubsetFilter { get { return m_SubsetFilter; } }

        public string ExtendedIdentifier { get { return m_ExtendedIdentifier; } }

        public string ColorMapSource { get { return m_ColorMapSource; } }

        public bool ColorMapSourceDataRequired { get { return m_ColorMapSourceDataRequired; } }

        public string TitleOverride { get { return m_TitleOverride; } }

        public string CustomIdRasterDatasheetName { get { return m_CustomIdRasterDatasheetName; } }
        
        public string CustomIdRasterDatasheetColumnName { get { return m_CustomIdRasterDatasheetColumnName; } }
        
        public string CustomIdLookupDatasheetName { get { return m_CustomIdLookupDatasheetName; } }
        
        public string CustomIdLookupDatasheetIdColumnName { get { return m_CustomIdLookupDatasheetIdColumnName; } }
        
        public string CustomIdLookupDatasheetNameColumnName { get { return m_CustomIdLookupDatasheetNameColumnName; } }
        
        public string CustomIdLookupDatasheetName2ColumnName { get { return m_CustomIdLookupDatasheetName2ColumnName; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Seventeen arguments, fifteen of them strings, in an order that differs from the field
        /// list: displayName is fourth and subsetFilter comes after titleOverride. Positional
        /// callers must follow this signature, since two swapped strings still compile.
        /// </summary>
        public FileVizCriteriaVariableNode(string dataSheetName, string variableName, string columnName, string displayName, int itemId, string itemSource, string extendedIdentifier, string colorMapSource, bool colorMapSourceDataRequired, string titleOverride, string subsetFilter, string customIdRasterDatasheetName, string customIdRasterDatasheetColumnName, string customIdLookupDatasheetName, string customIdLookupDatasheetIdColumnName, string customIdLookupDatasheetNameColumnName, string customIdLookupDatasheetName2ColumnName) : base(displayName)
        {
            // Null strings are stored as null; no value is defaulted or trimmed.
            m_DataSheetName = dataSheetName;
            m_VariableName = variableName;
            m_ColumnName = columnName;
            m_ItemId = itemId;
            m_ItemSource = itemSource;
            m_SubsetFilter = subsetFilter;
            m_ExtendedIdentifier = extendedIdentifier;
            m_ColorMapSource = colorMapSource;
            m_ColorMapSourceDataRequired = colorMapSourceDataRequired;
            m_TitleOverride = titleOverride;
            // The six custom-id values form two groups: a raster datasheet with one column name,
            // and a lookup datasheet with its id, name and second name column names.
            m_CustomIdRasterDatasheetName = customIdRasterDatasheetName;
            m_CustomIdRasterDatasheetColumnName = customIdRasterDatasheetColumnName;
            m_CustomIdLookupDatasheetName = customIdLookupDatasheetName;
            m_CustomIdLookupDatasheetIdColumnName = customIdLookupDatasheetIdColumnName;
            m_CustomIdLookupDatasheetNameColumnName = customIdLookupDatasheetNameColumnName;
            m_CustomIdLookupDatasheetName2ColumnName = customIdLookupDatasheetName2ColumnName;

            // No argument controls this: every node of this type is created with IsCheckBox set.
            this.IsCheckBox = true;
        }

        #endregion
    }
}
