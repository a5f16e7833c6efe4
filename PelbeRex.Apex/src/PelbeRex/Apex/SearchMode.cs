namespace PelbeRex.Apex
{
    /// <summary>
    /// How a key map finds the slot for a key that it does not hold exactly.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Only the exact key (then the wildcard null key) matches.
        /// </summary>
        ExactIgnoreCase,

        /// <summary>
        /// The nearest key at or before the key matches (then the wildcard null key).
        /// </summary>
        Backward
    }
}
