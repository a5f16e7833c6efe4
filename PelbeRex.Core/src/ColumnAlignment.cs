namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the column alignment
    /// </summary>
    public enum ColumnAlignment
    {
        /// <summary>
        /// The data is left aligned in the column
        /// </summary>
        Left,

        /// <summary>
        /// The data is right aligned in the column
        /// </summary>
        Right,

        /// <summary>
        /// The data is centered in the column
        /// </summary>
        Center
    }
}
