namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Creates a transformer view
    /// </summary>
    public class TransformerView : PelbeRexView
    {
        /// <summary>
        /// The transformer
        /// </summary>
        public Transformer Transformer { get; private set; }

        /// <summary>
        /// Loads the transformer
        /// </summary>
        /// <param name="transformer">The transformer</param>
        public virtual void LoadTransformer(Transformer transformer)
        {
            // Subclasses that override this should call the base method so that Transformer is
            // set.
            this.Transformer = transformer;
        }

        /// <summary>
        /// Post configure the view
        /// </summary>
        /// <param name="isTabPage">True if view is the tab page</param>
        public virtual void PostConfigure(bool isTabPage)
        {
        }
    }
}
