/*
 * A tree node for a column whose data can be included. It stores whether null database values are
 * allowed, plus a settable flag that marks the node as a publish-filter source.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaIncludeDataNode : ChartCriteriaNode
    {
        private bool m_allowDbNull;
        private bool m_isPublishFilterSource;

        public bool AllowDbNull
        {
            get { return m_allowDbNull; }
        }

        /// <summary>
        /// This flag is the only value in this class that can change after construction.
        /// AllowDbNull is fixed by the constructor.
        /// </summary>
        public bool IsPublishFilterSource
        {
            get { return m_isPublishFilterSource; }
            set { m_isPublishFilterSource = value; }
        }

        #region Constructors

        public ChartCriteriaIncludeDataNode(string dataSheetName, string variableName, string columnName, string displayName, bool allowDbNull) : base(dataSheetName, variableName, columnName, displayName)
        {
            // Unlike item nodes, this node's Name is set to the column name.
            this.Name = columnName;
            m_allowDbNull = allowDbNull;
        }

        #endregion
    }
}
