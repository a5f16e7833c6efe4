namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// The direction an arrow head points in
    /// </summary>
    public enum BoxArrowDiagramArrowDirection
    {
        /// <summary>
        /// Pointing right
        /// </summary>
        LeftToRight,

        /// <summary>
        /// Pointing left
        /// </summary>
        RightToLeft,

        /// <summary>
        /// Pointing down
        /// </summary>
        TopToBottom,

        /// <summary>
        /// Pointing up
        /// </summary>
        BottomToTop,

        /// <summary>
        /// Pointing down and right
        /// </summary>
        Southeast,

        /// <summary>
        /// Pointing up and right
        /// </summary>
        Northeast
    }
}
