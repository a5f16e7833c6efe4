/*
 * Writes small GeoTIFFs through `PelbeRexRaster` and opens them again with only a path and a cell
 * type. Each test builds the same grid with `NewRaster` and calls the matching `Init*Cells` before
 * filling the cells. It then saves with some compression, rereads the file, and checks cells,
 * valid-cell counts, no-data values and georeferencing. Spatial's helpers are checked on the saved
 * file for its stored data type, min/max and recompression.
 */
using System;
using System.IO;
using OSGeo.GDAL;
using PelbeRex.Core;
using Xunit;

namespace PelbeRex.Tests
{
    // Core's raster code (PelbeRexRaster, Spatial) over the GDAL stand-in, which hands the work to
    // Debian's libgdal: GeoTIFFs written by Core are read back by Core with their cells,
    // georeferencing and no-data value.
    public class RasterTests
    {
        /// <summary>
        /// Well-known text for UTM zone 10N; the read-back only checks that "UTM zone 10N"
        /// survives.
        /// </summary>
        private const string Utm10N =
            "PROJCS[\"WGS 84 / UTM zone 10N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]]," +
            "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"]," +
            "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",-123],PARAMETER[\"scale_factor\",0.9996]," +
            "PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"32610\"]]";

        // A 4 x 3 raster of 30 m cells whose lower-left corner is (1000, 2000).
        private static PelbeRexRaster NewRaster(string fileName, RasterDataType type, double noData)
        {
            // `CreateGeoTransform(1000, 2000, 3, 30)` puts the top edge at 2000 + 3 × 30 = 2090.
            // That gives {1000, 30, 0, 2090, 0, -30}.
            return new PelbeRexRaster(fileName, type, 1, 4, 3, 1000, 2000, 30, "metre", Utm10N,
                Spatial.CreateGeoTransform(1000, 2000, 3, 30), noData, false, 0);
        }

        [Fact]
        public void IntegerRasterRoundTrip()
        {
            string file = Path.Combine(TestPaths.NewTempFolder(), "int.tif");
            // Twelve cells, row by row; the two -9999 entries are no-data, leaving 10 valid cells.
            int[] cells = { 1, 2, 3, 4, 5, -9999, 7, 8, -9999, 10, 11, 12 };

            using (PelbeRexRaster raster = NewRaster(file, RasterDataType.DTInteger, -9999))
            {
                // `IntCells` has to be allocated here before the values can be copied into it.
                raster.InitIntCells();
                Array.Copy(cells, raster.IntCells, cells.Length);
                raster.Save(GeoTiffCompressionType.LZW);
            }

            using (PelbeRexRaster read = new PelbeRexRaster(file, RasterDataType.DTInteger))
            {
                Assert.Equal(1, read.TotalBands);
                Assert.Equal(4, read.Width);
                Assert.Equal(3, read.Height);
                // GDAL order: left x, cell width, rotation, top y, rotation, and a negative cell
                // height because rows run downward.
                Assert.Equal(new double[] { 1000, 30, 0, 2090, 0, -30 }, read.GeoTransform);
                Assert.Equal(1000, read.XllCorner);
                // The lower-left corner is derived back from the transform: 2090 − 3 × 30 = 2000.
                Assert.Equal(2000, read.YllCorner);
                Assert.Equal(30, read.CellSize);
                Assert.Equal("metre", read.CellSizeUnits);
                Assert.Contains("UTM zone 10N", read.Projection);
                Assert.Equal(-9999, read.NoDataValue);
                Assert.Equal(cells, read.IntCells);
                Assert.Equal(10, read.GetNumberValidCells());
            }

            // The file's GDAL type must map back to `DTInteger`.
            Assert.Equal(RasterDataType.DTInteger, Spatial.OSGeoDataTypeToSSim(Spatial.GetRasterDataType(file)));
        }

        [Fact]
        public void DoubleRasterRoundTripAndRecompress()
        {
            string file = Path.Combine(TestPaths.NewTempFolder(), "dbl.tif");

            using (PelbeRexRaster raster = NewRaster(file, RasterDataType.DTDouble, -1))
            {
                raster.InitDblCells();

                for (int i = 0; i < raster.TotalCells; i++)
                {
                    // Cell i holds i × 0.25, so cell 3 is 0.75 and cell 11 is 2.75.
                    raster.DblCells[i] = i * 0.25;
                }

                // Cell 5 (1.25) becomes the no-data value -1, leaving 11 valid cells.
                raster.DblCells[5] = -1;
                raster.Save(GeoTiffCompressionType.DEFLATE);
            }

            // Rewrites the DEFLATE file uncompressed; the checks below show values and no-data
            // survive.
            Spatial.CompressRaster(file, GeoTiffCompressionType.None);

            using (PelbeRexRaster read = new PelbeRexRaster(file, RasterDataType.DTDouble))
            {
                Assert.Equal(-1, read.NoDataValue);
                Assert.Equal(2000, read.YllCorner);
                Assert.Equal(0.75, read.DblCells[3]);
                Assert.Equal(-1, read.DblCells[5]);
                Assert.Equal(11, read.GetNumberValidCells());
            }

            // The minimum is 0, not the -1 in cell 5, so the no-data cell is left out of min/max.
            Assert.True(Spatial.GetRasterMinMax(file, out double min, out double max));
            Assert.Equal(0, min);
            Assert.Equal(2.75, max);
            Assert.Equal(RasterDataType.DTDouble, Spatial.OSGeoDataTypeToSSim(Spatial.GetRasterDataType(file)));
        }

        // A float raster whose no-data value is NaN, read as integers: NaN becomes -9999 and the
        // other cells are rounded.
        [Fact]
        public void FloatRasterWithNaNNoDataReadAsIntegers()
        {
            string file = Path.Combine(TestPaths.NewTempFolder(), "flt.tif");

            using (PelbeRexRaster raster = NewRaster(file, RasterDataType.DTFloat, double.NaN))
            {
                raster.InitFloatCells();

                for (int i = 0; i < raster.TotalCells; i++)
                {
                    // Each i + 0.4 rounds down to i.
                    raster.FloatCells[i] = i + 0.4f;
                }

                raster.FloatCells[0] = float.NaN;
                raster.Save(GeoTiffCompressionType.None);
            }

            using (PelbeRexRaster read = new PelbeRexRaster(file, RasterDataType.DTInteger))
            {
                Assert.True(double.IsNaN(read.NoDataValue));
                Assert.Equal(-9999, read.NoDataValueInt);
                // Cell 0 was NaN and becomes -9999; cells 1 to 11 are 1.4 to 11.4, giving 1 to 11.
                Assert.Equal(new[] { -9999, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, read.IntCells);
            }

            // The file is still Float32 on disk; only the read converted to integers.
            Assert.Equal(DataType.GDT_Float32, Spatial.GetRasterDataType(file));
        }
    }
}
