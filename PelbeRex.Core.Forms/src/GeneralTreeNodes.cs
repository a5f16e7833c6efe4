/*
 * Tree node types for GeneralControl: a group node is only a label with no content, and an item
 * node carries the control to show together with an item type used for lookup.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class GeneralItemGroupTreeNode : BaseTreeNode
    {
        public GeneralItemGroupTreeNode(string text) : base(text) { }
    }

    internal class GeneralItemTreeNode : BaseTreeNode
    {
        #region Private Fields

        private readonly Control m_control;
        private readonly GeneralControlItemType m_itemType;

        #endregion

        #region Constructors

        /// <summary>
        /// The control is docked to fill as soon as the node is built, so it must not be null.
        /// Whatever panel later hosts it is filled completely.
        /// </summary>
        public GeneralItemTreeNode(string text, Control control, GeneralControlItemType itemType) : base(text)
        {
            m_control = control;
            m_itemType = itemType;

            Control.Dock = DockStyle.Fill;
        }

        #endregion

        #region Public Methods

        public Control Control { get { return m_control; } }

        #endregion

        #region Internal Methods

        internal GeneralControlItemType ItemType { get { return m_itemType; } }

        #endregion
    }
}
