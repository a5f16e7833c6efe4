/*
 * Tree node for a layout group, labeled with the item's DisplayName and keeping the item so
 * handlers can read the group back from the node.
 */
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    internal class TransformerGroupTreeNode : BaseTreeNode
    {
        #region Private Fields

        private readonly LayoutItem myLayoutItem;

        #endregion // Private Fields

        #region Constructors

        public TransformerGroupTreeNode(LayoutItem item)
            : base(item.DisplayName)
        {
            myLayoutItem = item;
        }

        #endregion // Constructors

        #region Public Properties

        public LayoutItem LayoutItem
        {
            get { return myLayoutItem; }
        }

        #endregion // Public Properties
    }
}
