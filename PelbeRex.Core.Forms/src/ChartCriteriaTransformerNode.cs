/*
 * A checkbox tree node for a transformer. It keeps an id and name that are fixed at construction
 * and separate from its display text.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class ChartCriteriaTransformerNode : BaseTreeNode
    {
        #region Private Fields

        /// <summary>
        /// Nullable, so a node can exist with no transformer id. Callers must check HasValue before
        /// reading the value.
        /// </summary>
        private int? m_transformerId;
        private string m_transformerName;

        #endregion

        #region Properties

        public int? TransformerId
        {
            get { return m_transformerId; }
        }

        public string TransformerName
        {
            get { return m_transformerName; }
        }

        #endregion

        #region Constructors

        public ChartCriteriaTransformerNode(int? transformerId, string transformerName, string displayName) : base(displayName)
        {
            m_transformerId = transformerId;
            m_transformerName = transformerName;
            this.IsCheckBox = true;
        }

        #endregion
    }
}
