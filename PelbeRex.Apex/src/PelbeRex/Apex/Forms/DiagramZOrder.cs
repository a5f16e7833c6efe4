namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Where a shape added to a diagram goes in the painting order
    /// </summary>
    public enum DiagramZOrder
    {
        /// <summary>
        /// On top of the other shapes (painted last)
        /// </summary>
        First,

        /// <summary>
        /// Beneath the other shapes (painted first)
        /// </summary>
        Last
    }
}
