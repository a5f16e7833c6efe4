using System;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A node of the library explorer: the library, a project, a scenario, a folder of results or
    /// dependencies, or a result or dependency scenario.
    /// </summary>
    [Serializable]
    internal class LibraryTreeNode : BaseTreeNode
    {
        public LibraryTreeNode(string text, LibraryTreeNodeType nodeType, object nodeObject)
            : base(text)
        {
            this.NodeType = nodeType;
            this.NodeObject = nodeObject;
        }

        /// <summary>
        /// Gets the kind of node.
        /// </summary>
        public LibraryTreeNodeType NodeType { get; private set; }

        /// <summary>
        /// Gets the library object the node shows (null for folders).
        /// </summary>
        public object NodeObject { get; private set; }
    }
}
