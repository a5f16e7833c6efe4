namespace PelbeRex.Core
{
    /// <summary>
    /// Data transer methods for copying objects between one
    /// library and another
    /// </summary>
    public enum DataTransferMethod
    {
        /// <summary>
        /// Append data to the target library
        /// </summary>
        Append = 0,

        /// <summary>
        /// Append data to the target library, overwritting 
        /// data present in both libraries for "Append Data"
        /// DataSheets.
        /// </summary>
        Overwrite = 1,

        /// <summary>
        /// Do not transfer data
        /// </summary>
        None = 2,

        /// <summary>
        /// Adds the incoming rows; only the incoming rows are checked against each other.
        /// </summary>
        Merge = 3
    }
}
