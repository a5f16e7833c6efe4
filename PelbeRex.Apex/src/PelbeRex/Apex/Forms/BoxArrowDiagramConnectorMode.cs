namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// How a connector line between two box shapes is routed
    /// </summary>
    public enum BoxArrowDiagramConnectorMode
    {
        /// <summary>
        /// Routed through horizontal lines
        /// </summary>
        Horizontal,

        /// <summary>
        /// Routed through vertical lines
        /// </summary>
        Vertical
    }
}
