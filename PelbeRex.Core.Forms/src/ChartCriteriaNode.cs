/*
 * The abstract base for the chart-criteria tree nodes that carry sheet, variable and column names.
 * It can also hold references to two group nodes, one for disaggregation and one for included
 * data, so child groups can be reached from their owner.
 */
namespace PelbeRex.Core.Forms
{
    internal abstract class ChartCriteriaNode : BaseTreeNode
    {
        private string m_dataSheetName;
        private string m_variableName;
        private string m_columnName;
        /// <summary>
        /// Stays null until a caller assigns it. Nothing in this class creates the group.
        /// </summary>
        private ChartCriteriaGroupNode m_disaggregateNode;
        private ChartCriteriaGroupNode m_includeDataNode;

        public string DataSheetName
        {
            get { return m_dataSheetName; }
            set { m_dataSheetName = value; }
        }

        public string VariableName
        {
            get { return m_variableName; }
            set { m_variableName = value; }
        }

        public string ColumnName
        {
            get { return m_columnName; }
            set { m_columnName = value; }
        }

        public ChartCriteriaGroupNode DisaggregateNode
        {
            get { return m_disaggregateNode; }
            set { m_disaggregateNode = value; }
        }

        public ChartCriteriaGroupNode IncludeDataNode
        {
            get { return m_includeDataNode; }
            set { m_includeDataNode = value; }
        }

        /// <summary>
        /// Values are stored through the public setters, so any of them can be replaced after
        /// construction.
        /// </summary>
        public ChartCriteriaNode(string dataSheetName, string variableName, string columnName, string displayName) : base(displayName)
        {
            this.DataSheetName = dataSheetName;
            this.VariableName = variableName;
            this.ColumnName = columnName;
        }
    }
}
