// Stand-in: OSGeo.GDAL.Band over Debian's libgdal (see GdalNative.cs). A band belongs to its
// dataset, which it keeps alive; Dispose releases nothing.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    public class Band : IDisposable
    {
        private const int GF_Read = 0;
        private const int GF_Write = 1;

        private readonly IntPtr m_Handle;
        private readonly Dataset m_Dataset;

        internal Band(IntPtr handle, Dataset dataset)
        {
            m_Handle = handle;
            m_Dataset = dataset;
        }

        public int XSize
        {
            get { return GdalNative.GDALGetRasterBandXSize(m_Handle); }
        }

        public int YSize
        {
            get { return GdalNative.GDALGetRasterBandYSize(m_Handle); }
        }

        public DataType DataType
        {
            get { return (DataType)GdalNative.GDALGetRasterDataType(m_Handle); }
        }

        public void GetNoDataValue(out double val, out int hasval)
        {
            val = GdalNative.GDALGetRasterNoDataValue(m_Handle, out hasval);
        }

        public void SetNoDataValue(double d)
        {
            GdalNative.CPLErrorReset();
            GdalNative.Check(GdalNative.GDALSetRasterNoDataValue(m_Handle, d), "GDALSetRasterNoDataValue");
        }

        public void ComputeRasterMinMax(double[] argout, int approx_ok)
        {
            GdalNative.GDALComputeRasterMinMax(m_Handle, approx_ok, argout);
        }

        /// <summary>
        /// Only int, float and double buffers have overloads here; the GDAL bindings also read into
        /// and write from byte and short arrays.
        /// </summary>
        public void ReadRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Read, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Int32, pixelSpace, lineSpace);
        }

        public void ReadRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Read, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Float32, pixelSpace, lineSpace);
        }

        public void ReadRaster(int xOff, int yOff, int xSize, int ySize, double[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Read, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Float64, pixelSpace, lineSpace);
        }

        public void WriteRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Write, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Int32, pixelSpace, lineSpace);
        }

        public void WriteRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Write, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Float32, pixelSpace, lineSpace);
        }

        public void WriteRaster(int xOff, int yOff, int xSize, int ySize, double[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            IO(GF_Write, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, DataType.GDT_Float64, pixelSpace, lineSpace);
        }

        public void Dispose()
        {
        }

        // The buffer is pinned for the call; GDAL converts between the band's type and the buffer's.
        private void IO(int rw, int xOff, int yOff, int xSize, int ySize, Array buffer, int buf_xSize, int buf_ySize, DataType bufType, int pixelSpace, int lineSpace)
        {
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                GdalNative.CPLErrorReset();
                int err = GdalNative.GDALRasterIO(m_Handle, rw, xOff, yOff, xSize, ySize, pin.AddrOfPinnedObject(), buf_xSize, buf_ySize, (int)bufType, pixelSpace, lineSpace);
                GdalNative.Check(err, "GDALRasterIO");
            }
            finally
            {
                pin.Free();
            }
            GC.KeepAlive(m_Dataset);
        }
    }
}
