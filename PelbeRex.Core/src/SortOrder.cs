namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the sort order
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Is not sorted
        /// </summary>
        None = 0,

        /// <summary>
        /// Is sorted in ascending order
        /// </summary>
        Ascending = 1,

        /// <summary>
        /// Is sorted in descending order
        /// </summary>
        Descending = 2
    }
}
