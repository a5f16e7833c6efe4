/*
 * Tree node pairing a layout item with a transformer; its label is a display name supplied by the
 * caller rather than read from the item.
 */
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    internal class TransformerTreeNode : BaseTreeNode
    {
        #region Private Fields

        private readonly LayoutItem myLayoutItem;
        private readonly Transformer myTransformer;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Both values are stored as given and cannot be changed after construction.
        /// </summary>
        public TransformerTreeNode(LayoutItem item, string displayName, Transformer transformer)
            : base(displayName)
        {
            myLayoutItem = item;
            myTransformer = transformer;
        }

        #endregion // Constructors

        #region Public Properties

        public LayoutItem LayoutItem
        {
            get { return myLayoutItem; }
        }

        public Transformer Transformer
        {
            get { return myTransformer; }
        }

        #endregion // Public Properties
    }
}
