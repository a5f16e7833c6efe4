/*
 * Carries the settings of one map or image variable chosen for display, and keeps such descriptors
 * in an ordered collection. The four shared names go to DescriptorBase, and this class adds an
 * item filter, a title override, a subset filter and the names that point to custom ID raster and
 * lookup datasheets. Every value is fixed when the descriptor is built and can only be read
 * afterwards.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    /// <summary>
    /// Describes one map or image variable selected for display.
    /// </summary>
    public class FileVizDescriptor : DescriptorBase
    {
        /// <summary>
        /// Each field is readonly and is set only in the constructor. To change a value, build a
        /// new descriptor.
        /// </summary>
        private readonly int m_ItemId;
        private readonly string m_ItemSource;
        private readonly string m_ExtendedIdentifier;
        private readonly string m_TitleOverride;
        private readonly string m_SubsetFilter;
        /// <summary>
        /// These custom ID names are stored exactly as given. Nothing checks that they are filled
        /// in together, so any of them may be null or empty.
        /// </summary>
        private readonly string m_CustomIdRasterDatasheetName;
        private readonly string m_CustomIdRasterDatasheetColumnName;
        private readonly string m_CustomIdLookupDatasheetName;
        private readonly string m_CustomIdLookupDatasheetIdColumnName;
        private readonly string m_CustomIdLookupDatasheetNameColumnName;
        private readonly string m_CustomIdLookupDatasheetName2ColumnName;

        /// <summary>
        /// The item ID of a filtered variable; 0 when the variable has no item source.
        /// </summary>
        public int ItemId
        {
            get { return m_ItemId; }
        }

        /// <summary>
        /// The datasheet the item ID belongs to, or null for a plain variable.
        /// </summary>
        public string ItemSource
        {
            get { return m_ItemSource; }
        }

        public string ExtendedIdentifier
        {
            get { return m_ExtendedIdentifier; }
        }

        public string TitleOverride
        {
            get { return m_TitleOverride; }
        }

        public string SubsetFilter
        {
            get { return m_SubsetFilter; }
        }

        public string CustomIdRasterDatasheetName
        {
            get { return m_CustomIdRasterDatasheetName; }
        }

        public string CustomIdRasterDatasheetColumnName
        {
            get { return m_CustomIdRasterDatasheetColumnName; }
        }

        public string CustomIdLookupDatasheetName
        {
            get { return m_CustomIdLookupDatasheetName; }
        }

        public string CustomIdLookupDatasheetIdColumnName
        {
            get { return m_CustomIdLookupDatasheetIdColumnName; }
        }

        public string CustomIdLookupDatasheetNameColumnName
        {
            get { return m_CustomIdLookupDatasheetNameColumnName; }
        }

        public string CustomIdLookupDatasheetName2ColumnName
        {
            get { return m_CustomIdLookupDatasheetName2ColumnName; }
        }

        /// <summary>
        /// The first four arguments go to DescriptorBase, and the rest are copied without
        /// validation. For example, itemId 0 with itemSource null describes a plain variable, while
        /// a positive itemId with a datasheet name describes one filtered row.
        /// </summary>
        public FileVizDescriptor(
            string variableName,
            string variableDisplayName,
            string datasheetName,
            string columnName,
            int itemId,
            string itemSource,
            string extendedIdentifier,
            string titleOverride,
            string subsetFilter,
            string customIdRasterDatasheetName,
            string customIdRasterDatasheetColumnName,
            string customIdLookupDatasheetName,
            string customIdLookupDatasheetIdColumnName,
            string customIdLookupDatasheetNameColumnName,
            string customIdLookupDatasheetName2ColumnName)
            : base(variableName, variableDisplayName, datasheetName, columnName)
        {
            m_ItemId = itemId;
            m_ItemSource = itemSource;
            m_ExtendedIdentifier = extendedIdentifier;
            m_TitleOverride = titleOverride;
            m_SubsetFilter = subsetFilter;
            m_CustomIdRasterDatasheetName = customIdRasterDatasheetName;
            m_CustomIdRasterDatasheetColumnName = customIdRasterDatasheetColumnName;
            m_CustomIdLookupDatasheetName = customIdLookupDatasheetName;
            m_CustomIdLookupDatasheetIdColumnName = customIdLookupDatasheetIdColumnName;
            m_CustomIdLookupDatasheetNameColumnName = customIdLookupDatasheetNameColumnName;
            m_CustomIdLookupDatasheetName2ColumnName = customIdLookupDatasheetName2ColumnName;
        }

        /// <summary>
        /// Only VariableName is returned. Because ItemId and TitleOverride are not passed to the
        /// base, two descriptors that differ only in item ID or title print the same text.
        /// </summary>
        public override string ToString()
        {
            return this.VariableName;
        }
    }

    /// <summary>
    /// The inherited Collection behaviour keeps items in insertion order and accepts duplicates and
    /// nulls. This class adds no checks of its own.
    /// </summary>
    public class FileVizDescriptorCollection : Collection<FileVizDescriptor>
    {
        public FileVizDescriptorCollection()
        {
        }
    }
}
