namespace PelbeRex.Core
{
    /// <summary>
    /// Color map descriptor applied to a file.
    /// </summary>
    class ColorMapDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileHash">The file hash.</param>
        /// <param name="datasheetName">The color map datasheet name.</param>
        public ColorMapDescriptor(string fileHash, string datasheetName)
        {
            // Both values are stored as given, without checks.
            this.FileHash = fileHash;
            this.DatasheetName = datasheetName;
        }

        /// <summary>
        /// The file hash.
        /// </summary>
        public string FileHash;

        /// <summary>
        /// The color map datasheet name.
        /// </summary>
        public string DatasheetName;
    }
}
