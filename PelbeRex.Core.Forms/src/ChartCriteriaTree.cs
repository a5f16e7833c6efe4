/*
 * A tree view type for chart criteria that adds nothing to its base.
 */
namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaTree : BaseTreeView
    {
    }
}
