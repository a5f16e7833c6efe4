namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the message type for new status information that
    /// will be presented to the main thread via <see cref="ProgressInfo"/>.
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// Fatal error
        /// </summary>
        Failure,

        /// <summary>
        /// Non-fatal warning
        /// </summary>
        Warning,

        /// <summary>
        /// Supplementary information to added to the log.
        /// </summary>
        Information,

        /// <summary>
        /// Main-status information updating the main log, progress bar, etc.
        /// </summary>
        Status
    }
}
