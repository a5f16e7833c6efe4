namespace PelbeRex.Core
{
    /// <summary>
    /// The file found for one scenario, descriptor and timestep of a map or image.
    /// </summary>
    internal class FileVizRecord
    {
        private readonly string m_FileName;
        private readonly ExternalFileType m_FileType;
        private readonly int m_DescriptorIndex;
        private readonly DataSearchResult m_SearchResult;

        /// <summary>
        /// Full path of the file, or null when no file was found.
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
        }

        public ExternalFileType FileType
        {
            get { return m_FileType; }
        }

        /// <summary>
        /// Index of the descriptor in the descriptor collection the record was made for.
        /// </summary>
        public int DescriptorIndex
        {
            get { return m_DescriptorIndex; }
        }

        public DataSearchResult SearchResult
        {
            get { return m_SearchResult; }
        }

        public FileVizRecord(string fileName, ExternalFileType fileType, int descriptorIndex, DataSearchResult searchResult)
        {
            m_FileName = fileName;
            m_FileType = fileType;
            m_DescriptorIndex = descriptorIndex;
            m_SearchResult = searchResult;
        }
    }
}
