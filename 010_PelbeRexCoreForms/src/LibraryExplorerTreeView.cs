using System.Collections.Generic;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The tree of the library explorer. It remembers which node paths are expanded, so that a
    /// rebuilt tree opens the same nodes again.
    /// </summary>
    internal class LibraryExplorerTreeView : BaseTreeView
    {
        private readonly Dictionary<string, bool> m_ExpandedNodes = new Dictionary<string, bool>();

        /// <summary>
        /// Gets the paths of the expanded nodes.
        /// </summary>
        public Dictionary<string, bool> ExpandedNodes
        {
            get { return m_ExpandedNodes; }
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            m_ExpandedNodes[e.Node.FullPath] = true;
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            m_ExpandedNodes.Remove(e.Node.FullPath);
        }
    }
}
