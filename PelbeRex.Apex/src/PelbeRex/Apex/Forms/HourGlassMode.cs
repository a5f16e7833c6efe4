namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Enumerates the different modes for working the hour glass
    /// </summary>
    public enum HourGlassMode
    {
        /// <summary>
        /// Click occurred on the form
        /// </summary>
        Form,

        /// <summary>
        /// Click occurred in the application area (outside Form)
        /// </summary>
        Application
    }
}
