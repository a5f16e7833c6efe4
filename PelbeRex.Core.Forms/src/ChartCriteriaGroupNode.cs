/*
 * A tree node that only groups other nodes. Its sheet, variable and column names are all null.
 */
namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaGroupNode : ChartCriteriaNode
    {
        #region Constructors

        public ChartCriteriaGroupNode(string displayName) : base(null, null, null, displayName)
        {
        }

        #endregion
    }
}
