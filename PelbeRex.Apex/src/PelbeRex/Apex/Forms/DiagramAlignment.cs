namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// The horizontal alignment of a diagram text
    /// </summary>
    public enum DiagramAlignment
    {
        /// <summary>
        /// Aligned left
        /// </summary>
        Left,

        /// <summary>
        /// Centered
        /// </summary>
        Center,

        /// <summary>
        /// Aligned right
        /// </summary>
        Right
    }
}
