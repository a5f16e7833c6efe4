/*
 * Builds a tree node named "(All)" with its IsCheckBox flag set to true.
 */
namespace PelbeRex.Core.Forms
{
    class ChartCriteriaAllCriteriaNode : BaseTreeNode
    {
        public ChartCriteriaAllCriteriaNode() : base("(All)")
        {
            this.Name = "(All)";
            IsCheckBox = true;
        }
    }
}
