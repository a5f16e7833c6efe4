namespace PelbeRex.Core
{
    /// <summary>
    /// One job's copy of a raster that several spatial multiprocessing jobs wrote under the same
    /// file name, with the datasheet it belongs to and the masking raster id of the job that
    /// wrote it.
    /// </summary>
    internal class SameNameRaster
    {
        private readonly string m_FileName;
        private readonly string m_DataSheetName;
        private readonly int m_MaskingRasterId;

        public SameNameRaster(string fileName, string dataSheetName, int maskingRasterId)
        {
            this.m_FileName = fileName;
            this.m_DataSheetName = dataSheetName;
            this.m_MaskingRasterId = maskingRasterId;
        }

        public string FileName
        {
            get { return this.m_FileName; }
        }

        public string DataSheetName
        {
            get { return this.m_DataSheetName; }
        }

        public int MaskingRasterId
        {
            get { return this.m_MaskingRasterId; }
        }
    }
}
