/*
 * An immutable holder for a variable's name, display name and data sheet name. All three are
 * read-only once constructed.
 */
namespace PelbeRex.Core.Forms
{
    internal class ColumnChartVariable
    {
        private readonly string m_variableName;
        private readonly string m_variableDisplayName;
        private readonly string m_dataSheetName;

        public string VariableName
        {
            get { return m_variableName; }
        }

        public string VariableDisplayName
        {
            get { return m_variableDisplayName; }
        }

        public string DataSheetName
        {
            get { return m_dataSheetName; }
        }

        /// <summary>
        /// None of the three values is checked, so null strings are stored as given.
        /// </summary>
        public ColumnChartVariable(string variableName, string variableDisplayName, string dataSheetName)
        {
            m_variableName = variableName;
            m_variableDisplayName = variableDisplayName;
            m_dataSheetName = dataSheetName;
        }
    }
}
