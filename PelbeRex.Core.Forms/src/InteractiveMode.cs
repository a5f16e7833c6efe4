namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates the different modes the user can switch between
    /// </summary>
    internal enum InteractiveMode
    {
        /// <summary>
        /// Panning mode
        /// </summary>
        Pan,

        /// <summary>
        /// Informational mode (display information about features)
        /// </summary>
        Info
    }
}
