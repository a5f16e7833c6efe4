/*
 * Records a file name, which is fixed at construction, together with a job count that can be
 * changed afterwards.
 */
namespace PelbeRex.Core
{
    internal class FileJobEntry
    {
        // ------------------------------------------------------------
        // Private members
        // ------------------------------------------------------------
        private readonly string m_fileName;
        /// <summary>
        /// Starts at 0 and changes only through NumJobs.
        /// </summary>
        private int m_numJobs;

        // ------------------------------------------------------------
        // Public Properties
        // ------------------------------------------------------------
        public string FileName => m_fileName;
        public int NumJobs
        {
            get => m_numJobs; 
            set => m_numJobs = value;
        }

        // ------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------
        public FileJobEntry(string fileName)
        {
            m_fileName = fileName;
        }
    }
}
