using System.Collections.Generic;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The tree of the library explorer. It remembers which node paths are expanded, so that a
    /// rebuilt tree opens the same nodes again, and lets several nodes be selected: Ctrl+click adds
    /// or removes a node, Shift+click selects the nodes between the last one clicked and this one
    /// (among nodes of one parent). The tree's SelectedNode is the one clicked last.
    /// </summary>
    internal class LibraryExplorerTreeView : BaseTreeView
    {
        private readonly Dictionary<string, bool> m_ExpandedNodes = new Dictionary<string, bool>();
        private readonly List<TreeNode> m_SelectedNodes = new List<TreeNode>();

        /// <summary>
        /// Gets the paths of the expanded nodes.
        /// </summary>
        public Dictionary<string, bool> ExpandedNodes
        {
            get { return m_ExpandedNodes; }
        }

        /// <summary>
        /// Gets the selected nodes, the tree's SelectedNode first.
        /// </summary>
        public List<TreeNode> SelectedNodes
        {
            get
            {
                List<TreeNode> nodes = new List<TreeNode>();

                if (this.SelectedNode != null)
                {
                    nodes.Add(this.SelectedNode);
                }

                foreach (TreeNode n in m_SelectedNodes)
                {
                    if (n != this.SelectedNode && n.TreeView == this)
                    {
                        nodes.Add(n);
                    }
                }

                return nodes;
            }
        }

        /// <summary>
        /// Adds the node to the selection.
        /// </summary>
        public void AddToSelection(TreeNode node)
        {
            if (!m_SelectedNodes.Contains(node))
            {
                m_SelectedNodes.Add(node);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Removes every node from the selection but the tree's SelectedNode.
        /// </summary>
        public void ClearSelection()
        {
            m_SelectedNodes.Clear();
            this.Invalidate();
        }

        /// <summary>
        /// Gets the paths of the selected nodes.
        /// </summary>
        public List<string> GetSelectedPaths()
        {
            List<string> paths = new List<string>();

            foreach (TreeNode n in this.SelectedNodes)
            {
                paths.Add(n.FullPath);
            }

            return paths;
        }

        protected override bool IsNodeSelected(TreeNode node)
        {
            return (node == this.SelectedNode || m_SelectedNodes.Contains(node));
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            // Ctrl+click on a selected node other than the current one takes it out of the selection.
            if (e.Action == TreeViewAction.ByMouse && (Control.ModifierKeys & Keys.Control) != 0 &&
                e.Node != this.SelectedNode && m_SelectedNodes.Contains(e.Node))
            {
                m_SelectedNodes.Remove(e.Node);
                this.Invalidate();
                e.Cancel = true;
                return;
            }

            base.OnBeforeSelect(e);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            Keys keys = Control.ModifierKeys;
            TreeNode previous = (m_SelectedNodes.Count > 0) ? m_SelectedNodes[m_SelectedNodes.Count - 1] : null;

            if (e.Action == TreeViewAction.ByMouse && (keys & Keys.Control) != 0)
            {
                this.AddToSelection(e.Node);
            }
            else if (e.Action == TreeViewAction.ByMouse && (keys & Keys.Shift) != 0 && previous != null && previous.Parent == e.Node.Parent)
            {
                TreeNodeCollection siblings = (e.Node.Parent == null) ? this.Nodes : e.Node.Parent.Nodes;
                int from = System.Math.Min(previous.Index, e.Node.Index);
                int to = System.Math.Max(previous.Index, e.Node.Index);

                for (int i = from; i <= to; i++)
                {
                    this.AddToSelection(siblings[i]);
                }
            }
            else
            {
                m_SelectedNodes.Clear();
                m_SelectedNodes.Add(e.Node);
                this.Invalidate();
            }

            base.OnAfterSelect(e);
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
