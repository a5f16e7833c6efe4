/*
 * A tree node for a layout group: its text is the group's display name, and it keeps that layout
 * item.
 */
namespace PelbeRex.Core.Forms
{
    internal class DataFeedGroupTreeNode : BaseTreeNode
    {
        private readonly LayoutItem m_LayoutItem;

        public LayoutItem LayoutItem
        {
            get { return m_LayoutItem; }
        }

        public DataFeedGroupTreeNode(LayoutItem item) : base(item.DisplayName)
        {
            m_LayoutItem = item;
        }
    }
}
