/*
 * A tree node for one disaggregation column. It shows a checkbox, and its Name is set to the
 * column name passed in.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaDisaggregateNode : ChartCriteriaNode
    {
        #region Constructors

        public ChartCriteriaDisaggregateNode(string dataSheetName, string variableName, string columnName, string displayName) : base(dataSheetName, variableName, columnName, displayName)
        {
            this.Name = columnName;
            this.IsCheckBox = true;
        }

        #endregion
    }
}
