/*
 * Tree node type that only passes a display name to BaseTreeNode and adds nothing else.
 */
namespace PelbeRex.Core.Forms
{
    internal class GroupTreeNode : BaseTreeNode
    {
        #region Constructors

        public GroupTreeNode(string displayName) : base(displayName) { }

        #endregion
    }
}
