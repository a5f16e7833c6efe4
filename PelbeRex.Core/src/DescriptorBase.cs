namespace PelbeRex.Core
{
    /// <summary>
    /// Base class that describes a chart variable for select and display.
    /// </summary>
    public class DescriptorBase
    {
        /// <summary>
        /// All four values are fixed at construction and exposed read-only.
        /// </summary>
        private readonly string m_VariableName;
        private readonly string m_DisplayName;
        private readonly string m_DatasheetName;
        private readonly string m_ColumnName;

        /// <summary>
        /// Name of the variable.
        /// </summary>
        /// <remarks>This name must be unique across all datasheet variables for the result scenario.</remarks>
        public string VariableName { get { return m_VariableName; } }

        /// <summary>
        /// Display name of the variable.
        /// </summary>
        public string DisplayName { get { return m_DisplayName; } }

        /// <summary>
        /// Daasheet name of the variable.
        /// </summary>
        public string DatasheetName { get { return m_DatasheetName; } }

        /// <summary>
        /// Column name of the variable.
        /// </summary>
        public string ColumnName { get { return m_ColumnName; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="variableDisplayName">Display name of the variable.</param>
        /// <param name="datasheetName">Daasheet name of the variable.</param>
        /// <param name="columnName">Column name of the variable.</param>
        protected DescriptorBase(string variableName, string variableDisplayName, string datasheetName, string columnName)
        {
            // Values are stored unchecked; uniqueness of the variable name across datasheets is up
            // to the caller.
            m_VariableName = variableName;
            m_DisplayName = variableDisplayName;
            m_DatasheetName = datasheetName;
            m_ColumnName = columnName;
        }
    }
}
