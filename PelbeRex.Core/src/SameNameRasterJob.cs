using System.Collections.Generic;
using System.IO;

namespace PelbeRex.Core
{
    /// <summary>
    /// The merge of one group of same-name rasters into one file in the result scenario's data
    /// folder for their datasheet, the folder that MergeExternalFiles moves the other job files
    /// to. The cell type is taken from the first raster in the group.
    /// </summary>
    internal class SameNameRasterJob
    {
        private readonly List<SameNameRaster> m_SameNameRasters;
        private readonly RasterDataType m_DataType;
        private readonly string m_TargetFileName;

        public SameNameRasterJob(List<SameNameRaster> sameNameRasters, Scenario resultScenario)
        {
            this.m_SameNameRasters = sameNameRasters;

            SameNameRaster first = sameNameRasters[0];
            this.m_DataType = Spatial.OSGeoDataTypeToSSim(Spatial.GetRasterDataType(first.FileName));

            string targetDir = resultScenario.Library.GetFolderName(LibraryFolderType.Data, resultScenario, false);
            string dataSheetTargetFolder = Path.Combine(targetDir, first.DataSheetName);

            if (!Directory.Exists(dataSheetTargetFolder)) Directory.CreateDirectory(dataSheetTargetFolder);

            this.m_TargetFileName = Path.Combine(dataSheetTargetFolder, Path.GetFileName(first.FileName));
        }

        public List<SameNameRaster> SameNameRasters
        {
            get { return this.m_SameNameRasters; }
        }

        public RasterDataType DataType
        {
            get { return this.m_DataType; }
        }

        public string TargetFileName
        {
            get { return this.m_TargetFileName; }
        }
    }
}
