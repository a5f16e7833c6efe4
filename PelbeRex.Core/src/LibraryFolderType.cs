namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies a system folder location for a library
    /// </summary>
    public enum LibraryFolderType
    {
        /// <summary>
        /// Primary data folder
        /// </summary>
        Data = 0,

        /// <summary>
        /// Folder used for storage of external data
        /// </summary>
        ExtData = 4,

        /// <summary>
        /// Temporary folder used for application processessing (data are
        /// temporary)
        /// </summary>
        Temporary = 1,

        /// <summary>
        /// Backup file folder. The library is backed up at startup into
        /// this folder which is used for crash recovery.
        /// </summary>
        Backup = 2,

        /// <summary>
        /// Publishing folder to allow for library interchange
        /// </summary>
        Publish = 3
    }
}
