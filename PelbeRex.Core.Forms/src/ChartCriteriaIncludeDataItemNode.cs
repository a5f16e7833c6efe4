/*
 * A checkbox tree node for a single data item to include. It records the item's id and source
 * string alongside the inherited sheet, variable and column names.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaIncludeDataItemNode : ChartCriteriaNode
    {
        private int m_itemId;
        private string m_itemSource;

        public int ItemId
        {
            get { return m_itemId; }
        }

        public string ItemSource
        {
            get { return m_itemSource; }
        }

        /// <summary>
        /// The item id and source are fixed here, because neither property has a setter.
        /// </summary>
        public ChartCriteriaIncludeDataItemNode(string dataSheetName, string variableName, string columnName, string displayName, int itemId, string itemSource) : base(dataSheetName, variableName, columnName, displayName)
        {
            m_itemId = itemId;
            m_itemSource = itemSource;
            this.IsCheckBox = true;
        }
    }
}
