/*
 * Holds a raster grid in memory as one flat array of int, double or float cells, together with the
 * georeferencing needed to read it from a GeoTIFF and write it back. The file-based constructor
 * reads size, geotransform, projection, units and no-data value through GDAL and hands them to
 * Initialize, which stores them and can call LoadData at once; the other constructors take the
 * same values from a template raster or from arguments. LoadData and Save do the actual reading
 * and writing through Spatial, and each first checks whether the cell array for the data type is
 * already set. The remaining methods fill, count, scale or add cells in place, each on one
 * specific array.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using OSGeo.GDAL;

namespace PelbeRex.Core
{
    /// <summary>
    /// Only one of the three cell arrays is expected to be in use, the one matching DataType.
    /// LoadData, Save and the validation helpers pick it with the same three-way test, in which any
    /// type other than integer or double falls to the float array.
    /// </summary>
    public class PelbeRexRaster : IDisposable
    {
        private string m_FileName;
        private RasterDataType m_DataType;
        private int m_TotalBands;
        private int m_Width;
        private int m_Height;
        /// <summary>
        /// Width times Height. This is the length every cell array is expected to have, and the
        /// loops in the Init, Scale and Add methods run to this count.
        /// </summary>
        private int m_TotalCells;
        /// <summary>
        /// Lower-left corner in map units. For a file, YllCorner is derived from the top edge in
        /// the geotransform.
        /// </summary>
        private double m_XllCorner;
        private double m_YllCorner;
        private double m_CellSize;
        private string m_Projection;
        /// <summary>
        /// The six GDAL affine coefficients. Save writes this array back, and the template
        /// constructor passes this same array instance to the new raster.
        /// </summary>
        private double[] m_GeoTransform;
        private int[] m_IntCells;
        private double[] m_DblCells;
        private float[] m_FloatCells;
        private bool m_Disposed;

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so
        /// Spatial.Init has run before any GDAL call in this class.
        /// </summary>
        static PelbeRexRaster()
        {
            Spatial.Init();
        }

        public PelbeRexRaster(string fileName, RasterDataType loadAsType) : this(fileName, loadAsType, true, 1)
        {
        }

        /// <summary>
        /// These initial values are overwritten by Initialize in every constructor.
        /// </summary>
        private string m_CellSizeUnits = "Undefined";
        private double m_NoDataValue = Spatial.DefaultNoDataValue;
        /// <summary>
        /// Int form of the no-data value, used by the integer cell count. It is always set through
        /// ToNoDataValueInt.
        /// </summary>
        private int m_NoDataValueInt = Spatial.DefaultNoDataValue;

        /// <summary>
        /// With loadData true, the file must have exactly one band, because Initialize throws for
        /// any other band count. A multi-band file must be opened with loadData false and then read
        /// with LoadData(band).
        /// </summary>
        public PelbeRexRaster(string fileName, RasterDataType loadAsType, bool loadData, int band)
        {
            // The dataset is closed at the end of the using block. LoadData later reopens the file
            // by name through Spatial.
            using (Dataset dataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                ValidateDriver(dataset, "GTiff", fileName);
                double[] geoTransform = GetGeoTransform(dataset);
                // GDAL gives the top-left corner, so the lower-left Y is the top Y minus rows
                // times the absolute pixel height. Example: top Y 1000, 200 rows and
                // geotransform[5] of -5 give 1000 - 200*5 = 0. Cell size is taken from
                // geotransform[1] alone.
                Initialize(fileName, loadAsType, dataset.RasterCount, dataset.RasterXSize, dataset.RasterYSize, geoTransform[0], geoTransform[3] - (((double)dataset.RasterYSize) * Math.Abs(geoTransform[5])), geoTransform[1], GetCellSizeUnits(dataset), dataset.GetProjectionRef(), geoTransform, Spatial.GetNoDataValue(dataset), loadData, band);
            }
        }

        public PelbeRexRaster(string fileName, PelbeRexRaster template)
        {
            // Copies the template's geometry, type and no-data value into a new single-band raster
            // that starts with no cell data. An Init method or an array setter must supply cells
            // before Save, or Save throws.
            Initialize(fileName, template.DataType, 1, template.Width, template.Height, template.XllCorner, template.YllCorner, template.CellSize, template.CellSizeUnits, template.Projection, template.GeoTransform, template.NoDataValue, false, 0);
        }

        public PelbeRexRaster(string fileName, RasterDataType dataType, int totalBands, int width, int height, double xllCorner, double yllCorner, double cellSize, string cellSizeUnits, string projection, double[] geoTransform, double noDataValueRaw, bool loadDataNow, int loadFromBand)
        {
            Initialize(fileName, dataType, totalBands, width, height, xllCorner, yllCorner, cellSize, cellSizeUnits, projection, geoTransform, noDataValueRaw, loadDataNow, loadFromBand);
        }

        /// <summary>
        /// Shared setup for every constructor. The band number is only used when loadDataNow is
        /// true.
        /// </summary>
        private void Initialize(string fileName, RasterDataType dataType, int totalBands, int width, int height, double xllCorner, double yllCorner, double cellSize, string cellSizeUnits, string projection, double[] geoTransform, double noDataValue, bool loadDataNow, int loadFromBand)
        {
            m_FileName = fileName;
            m_DataType = dataType;
            m_TotalBands = totalBands;
            m_Width = width;
            m_Height = height;
            m_TotalCells = width * height;
            m_XllCorner = xllCorner;
            m_YllCorner = yllCorner;
            m_CellSize = cellSize;
            m_CellSizeUnits = cellSizeUnits;
            m_Projection = projection;
            m_GeoTransform = geoTransform;
            m_NoDataValue = noDataValue;
            // Computed once here so the integer cell count does not convert the no-data value for
            // every cell.
            m_NoDataValueInt = ToNoDataValueInt(noDataValue);
            if (loadDataNow)
            {
                if (m_TotalBands != 1)
                {
                    CoreShared.ThrowInvalidOperationException("Not expecting to load multi-banded data in constructor.  Use LoadData() instead.");
                }

                LoadData(loadFromBand);
            }
        }

        /// <summary>
        /// Only drops the references to the cell arrays so they can be collected. No GDAL handle is
        /// held between calls, and the flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                m_IntCells = null;
                m_DblCells = null;
                m_FloatCells = null;
                m_Disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
        }

        public RasterDataType DataType
        {
            get
            {
                return m_DataType;
            }
        }

        public int TotalBands
        {
            get
            {
                return m_TotalBands;
            }
        }

        public int Width
        {
            get
            {
                return m_Width;
            }
        }

        public int Height
        {
            get
            {
                return m_Height;
            }
        }

        public int TotalCells
        {
            get
            {
                return m_TotalCells;
            }
        }

        public double XllCorner
        {
            get
            {
                return m_XllCorner;
            }
        }

        public double YllCorner
        {
            get
            {
                return m_YllCorner;
            }
        }

        public double CellSize
        {
            get
            {
                return m_CellSize;
            }
        }

        public string CellSizeUnits
        {
            get
            {
                return m_CellSizeUnits;
            }
        }

        public string Projection
        {
            get
            {
                return m_Projection;
            }
        }

        public double[] GeoTransform
        {
            get
            {
                return m_GeoTransform;
            }
        }

        public double NoDataValue
        {
            get
            {
                return m_NoDataValue;
            }
        }

        internal int NoDataValueInt
        {
            get
            {
                return m_NoDataValueInt;
            }
        }

        public int[] IntCells
        {
            get
            {
                return m_IntCells;
            }
            set
            {
                m_IntCells = value;
            }
        }

        public double[] DblCells
        {
            get
            {
                return m_DblCells;
            }
            set
            {
                m_DblCells = value;
            }
        }

        public float[] FloatCells
        {
            get
            {
                return m_FloatCells;
            }
            set
            {
                m_FloatCells = value;
            }
        }

        public void LoadData()
        {
            // GDAL numbers bands from 1, so this reads the first band.
            LoadData(1);
        }

        public void LoadData(int band)
        {
            // Throws if the array for DataType is already set. A second load, or a load after an
            // Init method or a setter, therefore fails rather than replacing the cells.
            ValidateDataNotLoaded();
            if (m_DataType == RasterDataType.DTInteger)
            {
                // Each read opens the file at m_FileName again, so that path must still hold the
                // source raster.
                m_IntCells = Spatial.ReadSingleBandInt32(m_FileName, band);
            }
            else if (m_DataType == RasterDataType.DTDouble)
            {
                m_DblCells = Spatial.ReadSingleBandFloat64(m_FileName, band);
            }
            else
            {
                m_FloatCells = Spatial.ReadSingleBandFloat32(m_FileName, band);
            }
        }

        public void Save(GeoTiffCompressionType compressionType)
        {
            ValidateDataLoaded();
            // The chosen compression is turned into GDAL creation options and applied to whichever
            // array is written below.
            string[] options = Spatial.GetStandardCompressionOptions(compressionType);
            if (m_DataType == RasterDataType.DTInteger)
            {
                // Overwrites the file at m_FileName. The double no-data value is passed even for
                // integer cells.
                Spatial.WriteSingleBandInt32(m_FileName, m_IntCells, m_Width, m_Height, m_GeoTransform, m_Projection, m_NoDataValue, options);
            }
            else if (m_DataType == RasterDataType.DTDouble)
            {
                Spatial.WriteSingleBandFloat64(m_FileName, m_DblCells, m_Width, m_Height, m_GeoTransform, m_Projection, m_NoDataValue, options);
            }
            else
            {
                Spatial.WriteSingleBandFloat32(m_FileName, m_FloatCells, m_Width, m_Height, m_GeoTransform, m_Projection, m_NoDataValue, options);
            }
        }

        /// <summary>
        /// Only the array that matches DataType is examined. The double and float branches treat a
        /// cell as no-data only when it is within the smallest positive double of NoDataValue,
        /// which is effectively exact equality, or when both the cell and NoDataValue are NaN.
        /// </summary>
        public int GetNumberValidCells()
        {
            ValidateDataLoaded();
            int num = 0;
            if (DataType == RasterDataType.DTInteger)
            {
                // Integer cells are compared exactly against the int form of NoDataValue. With a
                // NaN no-data value, that int form is Spatial.DefaultNoDataValue.
                int[] intCells = IntCells;
                foreach (int num2 in intCells)
                {
                    if (num2 != m_NoDataValueInt)
                    {
                        num++;
                    }
                }

                return num;
            }

            if (DataType == RasterDataType.DTDouble)
            {
                double[] dblCells = DblCells;
                foreach (double num3 in dblCells)
                {
                    if (double.IsNaN(m_NoDataValue) ? !double.IsNaN(num3) : Math.Abs(num3 - m_NoDataValue) > double.Epsilon)
                    {
                        num++;
                    }
                }

                return num;
            }

            // A data type other than the three tested here leaves the count at 0.
            if (DataType == RasterDataType.DTFloat)
            {
                float[] floatCells = FloatCells;
                foreach (float num4 in floatCells)
                {
                    if (double.IsNaN(m_NoDataValue) ? !float.IsNaN(num4) : (double)Math.Abs(num4 - m_NoDataValue) > 1.401298464324817E-45)
                    {
                        num++;
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// An existing array is reused and must hold at least TotalCells elements, or the loop
        /// throws IndexOutOfRangeException. Every cell is reset to Spatial.DefaultNoDataValue, not
        /// to this raster's NoDataValue.
        /// </summary>
        public void InitIntCells()
        {
            if (m_IntCells == null)
            {
                m_IntCells = new int[TotalCells];
            }

            for (int i = 0; i < TotalCells; i++)
            {
                m_IntCells[i] = Spatial.DefaultNoDataValue;
            }
        }

        /// <summary>
        /// Same reuse and fill rules as InitIntCells, applied to the double array.
        /// </summary>
        public void InitDblCells()
        {
            if (m_DblCells == null)
            {
                m_DblCells = new double[TotalCells];
            }

            for (int i = 0; i < TotalCells; i++)
            {
                m_DblCells[i] = Spatial.DefaultNoDataValue;
            }
        }

        /// <summary>
        /// Same reuse and fill rules as InitIntCells, applied to the float array.
        /// </summary>
        public void InitFloatCells()
        {
            if (m_FloatCells == null)
            {
                m_FloatCells = new float[TotalCells];
            }

            for (int i = 0; i < TotalCells; i++)
            {
                m_FloatCells[i] = Spatial.DefaultNoDataValue;
            }
        }

        /// <summary>
        /// Cells equal to Spatial.DefaultNoDataValue are skipped, so they stay no-data; the test
        /// uses that default, not NoDataValue. DblCells must already be set, or the loop throws
        /// NullReferenceException. Example: a multiplier of 2 turns 4.5 into 9.0.
        /// </summary>
        public void ScaleDblCells(double multiplier)
        {
            for (int i = 0; i < TotalCells; i++)
            {
                if (!MathUtilities.CompareDoublesEqual(m_DblCells[i], Spatial.DefaultNoDataValue, double.Epsilon))
                {
                    m_DblCells[i] *= multiplier;
                }
            }
        }

        /// <summary>
        /// Float version of ScaleDblCells, with the same skip rule for Spatial.DefaultNoDataValue.
        /// </summary>
        public void ScaleFloatCells(float multiplier)
        {
            for (int i = 0; i < TotalCells; i++)
            {
                if (!MathUtilities.CompareFloatsEqual(m_FloatCells[i], Spatial.DefaultNoDataValue, float.Epsilon))
                {
                    m_FloatCells[i] *= multiplier;
                }
            }
        }

        /// <summary>
        /// Adds in place, cell by cell, treating Spatial.DefaultNoDataValue as missing. Both
        /// missing stays missing, one missing yields the other value, and neither missing yields
        /// the sum. Example: 3 and no-data give 3, while 3 and 4 give 7. The other raster's
        /// DblCells must hold at least this raster's TotalCells elements.
        /// </summary>
        public void AddDblCells(PelbeRexRaster rasterAdd)
        {
            for (int i = 0; i < TotalCells; i++)
            {
                double value = m_DblCells[i];
                double addValue = rasterAdd.m_DblCells[i];
                if (MathUtilities.CompareDoublesEqual(value, Spatial.DefaultNoDataValue, double.Epsilon))
                {
                    if (!MathUtilities.CompareDoublesEqual(addValue, Spatial.DefaultNoDataValue, double.Epsilon))
                    {
                        value = addValue;
                    }
                }
                else if (!MathUtilities.CompareDoublesEqual(addValue, Spatial.DefaultNoDataValue, double.Epsilon))
                {
                    value += addValue;
                }

                m_DblCells[i] = value;
            }
        }

        /// <summary>
        /// Same combination rules as AddDblCells, applied to FloatCells.
        /// </summary>
        public void AddFloatCells(PelbeRexRaster rasterAdd)
        {
            for (int i = 0; i < TotalCells; i++)
            {
                float num = m_FloatCells[i];
                float num2 = rasterAdd.m_FloatCells[i];
                if (MathUtilities.CompareFloatsEqual(num, Spatial.DefaultNoDataValue, float.Epsilon))
                {
                    if (!MathUtilities.CompareFloatsEqual(num2, Spatial.DefaultNoDataValue, float.Epsilon))
                    {
                        num = num2;
                    }
                }
                else if (!MathUtilities.CompareFloatsEqual(num2, Spatial.DefaultNoDataValue, float.Epsilon))
                {
                    num += num2;
                }

                m_FloatCells[i] = num;
            }
        }

        /// <summary>
        /// Indexes 0 and 3 are the top-left X and Y, 1 and 5 are the pixel width and height, and 2
        /// and 4 are the rotation terms.
        /// </summary>
        private static double[] GetGeoTransform(Dataset dataset)
        {
            double[] array = new double[6];
            dataset.GetGeoTransform(array);
            return array;
        }

        /// <summary>
        /// NaN, infinity and values outside the int range fall back to Spatial.DefaultNoDataValue.
        /// Values in range are rounded to nearest with ties to even, so 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        private static int ToNoDataValueInt(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return Spatial.DefaultNoDataValue;
            }

            if (value < -2147483648.0 || value > 2147483647.0)
            {
                return Spatial.DefaultNoDataValue;
            }

            return Convert.ToInt32(value);
        }

        private static string GetCellSizeUnits(Dataset dataset)
        {
            // Used when the dataset has no projection text or no unit matches.
            string result = RasterCellSizeUnit.Undetermined.ToString();
            string projectionRef = dataset.GetProjectionRef();
            if (!string.IsNullOrWhiteSpace(projectionRef))
            {
                // Captures the quoted name after each ",UNIT[" when the name contains only
                // letters, digits, underscores and whitespace. A unit whose name has any other
                // character gives no match for that unit.
                MatchCollection matchCollection = Regex.Matches(projectionRef, ",UNIT\\[\"([\\w\\s]*)\"[,\\[]*");
                if (matchCollection.Count > 0)
                {
                    // Takes the last match. In projected WKT the angular unit sits inside the
                    // nested GEOGCS and the linear unit comes after it, so a PROJCS ending in
                    // UNIT["metre",1] yields "metre".
                    result = matchCollection[matchCollection.Count - 1].Groups[1].Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only the array that matches DataType and throws InvalidOperationException through
        /// CoreShared when it is null.
        /// </summary>
        private void ValidateDataLoaded()
        {
            if (m_DataType == RasterDataType.DTInteger)
            {
                if (m_IntCells == null)
                {
                    CoreShared.ThrowInvalidOperationException("The data has not been loaded.");
                }
            }
            else if (m_DataType == RasterDataType.DTDouble)
            {
                if (m_DblCells == null)
                {
                    CoreShared.ThrowInvalidOperationException("The data has not been loaded.");
                }
            }
            else if (m_FloatCells == null)
            {
                CoreShared.ThrowInvalidOperationException("The data has not been loaded.");
            }
        }

        /// <summary>
        /// Mirror of ValidateDataLoaded: throws when the array for DataType is already set.
        /// </summary>
        private void ValidateDataNotLoaded()
        {
            if (m_DataType == RasterDataType.DTInteger)
            {
                if (m_IntCells != null)
                {
                    CoreShared.ThrowInvalidOperationException("The data has already been loaded.");
                }
            }
            else if (m_DataType == RasterDataType.DTDouble)
            {
                if (m_DblCells != null)
                {
                    CoreShared.ThrowInvalidOperationException("The data has already been loaded.");
                }
            }
            else if (m_FloatCells != null)
            {
                CoreShared.ThrowInvalidOperationException("The data has already been loaded.");
            }
        }

        private static void ValidateDriver(Dataset dataset, string expectedDriver, string fileName)
        {
            // The driver short name is compared exactly and case-sensitively. The error message
            // shows the full path of the file.
            string shortName = dataset.GetDriver().ShortName;
            if (shortName != expectedDriver)
            {
                CoreShared.ThrowArgumentException(string.Format(CultureInfo.InvariantCulture, "Expecting driver '{0}' instead of '{1}' for file: {2}", expectedDriver, shortName, System.IO.Path.GetFullPath(fileName)));
            }
        }
    }
}
