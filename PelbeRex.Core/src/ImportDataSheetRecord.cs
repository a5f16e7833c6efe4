/*
 * Pairs a data sheet name with a file name, and carries a completion flag that the caller sets.
 */
namespace PelbeRex.Core
{
    internal class ImportDataSheetRecord
    {
        public ImportDataSheetRecord(string dataSheetName, string fileName)
        {
            m_dataSheetName = dataSheetName;
            m_fileName = fileName;
        }

        // ------------------------------------------------------------
        // Private members
        // ------------------------------------------------------------
        private readonly string m_dataSheetName;
        private readonly string m_fileName;
        /// <summary>
        /// Defaults to false and changes only through ImportComplete.
        /// </summary>
        private bool m_importComplete;

        // ------------------------------------------------------------
        // Public Properties
        // ------------------------------------------------------------
        public string DataSheetName => m_dataSheetName;
        public string FileName => m_fileName;
        public bool ImportComplete { get => m_importComplete; set => m_importComplete = value; }
    }
}
