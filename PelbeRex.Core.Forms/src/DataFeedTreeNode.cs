/*
 * A tree node for one data feed in a layout: its text is the given display name, and the feed
 * name, view and layout item are fixed at construction.
 */
namespace PelbeRex.Core.Forms
{
    internal class DataFeedTreeNode : BaseTreeNode
    {
        private readonly string m_DataFeedName;
        private readonly DataFeedView m_DataFeedView;
        private readonly LayoutItem m_LayoutItem;
        /// <summary>
        /// The only mutable state here; it starts false and changes only when a caller sets
        /// DataFeedLoaded.
        /// </summary>
        private bool m_DataFeedLoaded;

        public string DataFeedName
        {
            get { return m_DataFeedName; }
        }

        public DataFeedView DataFeedView
        {
            get { return m_DataFeedView; }
        }

        public LayoutItem LayoutItem
        {
            get { return m_LayoutItem; }
        }

        public bool DataFeedLoaded
        {
            get { return m_DataFeedLoaded; }
            set { m_DataFeedLoaded = value; }
        }

        public DataFeedTreeNode(string displayName, string dataFeedName, DataFeedView dataFeedView, LayoutItem item) : base(displayName)
        {
            m_DataFeedName = dataFeedName;
            m_DataFeedView = dataFeedView;
            m_LayoutItem = item;
        }
    }
}
