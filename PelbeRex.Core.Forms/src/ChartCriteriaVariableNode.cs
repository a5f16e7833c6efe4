/*
 * A checkbox tree node for one chart variable. Beyond the inherited sheet, variable and column
 * names, it holds read-only display and filtering settings: whether timestep zero is skipped, a
 * custom title, whether the folder name is prefixed, filter columns, a source column with an
 * optional value, and a subset filter. All of these are set once in the constructor and exposed
 * only through getters.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaVariableNode : ChartCriteriaNode
    {
        #region Private Fields

        private bool m_skipTimestepZero;
        private string m_customTitle;
        /// <summary>
        /// Defaults to true, but the constructor always overwrites it with the value passed in, so
        /// this default never survives construction.
        /// </summary>
        private bool m_prefixFolderName = true;
        private string m_filterColumns;
        private string m_variableSourceColumnName;
        private int? m_variableSourceValue;
        private string m_subsetFilter;

        #endregion

        #region Properties

        public bool SkipTimestepZero
        {
            get { return m_skipTimestepZero; }
        }

        public string CustomTitle
        {
            get { return m_customTitle; }
        }

        public bool PrefixFolderName
        {
            get { return m_prefixFolderName; }
        }

        public string FilterColumns
        {
            get { return m_filterColumns; }
        }

        public string VariableSourceColumnName
        {
            get { return m_variableSourceColumnName; }
        }

        public int? VariableSourceValue
        {
            get { return m_variableSourceValue; }
        }

        public string SubsetFilter
        {
            get { return m_subsetFilter; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// There are no setters, so any change to these settings means building a new node. The
        /// variable source value may be null when there is no source value.
        /// </summary>
        public ChartCriteriaVariableNode(
            string dataSheetName,
            string variableName,
            string columnName,
            string displayName,
            bool skipTimestepZero,
            string customTitle,
            bool prefixFolderName,
            string filterColumns,
            string variableSourceColumnName,
            int? variableSourceValue,
            string subsetFilter)
            : base(dataSheetName, variableName, columnName, displayName)
        {
            m_skipTimestepZero = skipTimestepZero;
            m_customTitle = customTitle;
            m_prefixFolderName = prefixFolderName;
            m_filterColumns = filterColumns;
            m_variableSourceColumnName = variableSourceColumnName;
            m_variableSourceValue = variableSourceValue;
            m_subsetFilter = subsetFilter;
            this.IsCheckBox = true;
        }

        #endregion
    }
}
