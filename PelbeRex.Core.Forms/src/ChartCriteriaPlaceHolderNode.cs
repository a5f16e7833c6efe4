/*
 * A plain tree node holding only display text and no criteria data.
 */
namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaPlaceHolderNode : BaseTreeNode
    {
        public ChartCriteriaPlaceHolderNode(string text) : base(text)
        {
        }
    }
}
