// Stand-in: OSGeo.GDAL.Dataset over Debian's libgdal (see GdalNative.cs). Dispose closes the
// dataset (GDALClose), which completes a file being written.
using System;

namespace OSGeo.GDAL
{
    public class Dataset : IDisposable
    {
        private IntPtr m_Handle;

        internal Dataset(IntPtr handle)
        {
            m_Handle = handle;
        }

        ~Dataset()
        {
            Close();
        }

        internal IntPtr Handle
        {
            get
            {
                if (m_Handle == IntPtr.Zero) { throw new ObjectDisposedException("Dataset"); }
                return m_Handle;
            }
        }

        public int RasterCount
        {
            get { return GdalNative.GDALGetRasterCount(Handle); }
        }

        public int RasterXSize
        {
            get { return GdalNative.GDALGetRasterXSize(Handle); }
        }

        public int RasterYSize
        {
            get { return GdalNative.GDALGetRasterYSize(Handle); }
        }

        public Band GetRasterBand(int nBand)
        {
            GdalNative.CPLErrorReset();
            IntPtr h = GdalNative.NotNull(GdalNative.GDALGetRasterBand(Handle, nBand), "GDALGetRasterBand");
            return new Band(h, this);
        }

        public Driver GetDriver()
        {
            return new Driver(GdalNative.GDALGetDatasetDriver(Handle));
        }

        // A dataset without a geotransform gives GDAL's default (0,1,0,0,0,1).
        public void GetGeoTransform(double[] argout)
        {
            GdalNative.GDALGetGeoTransform(Handle, argout);
        }

        /// <summary>
        /// SetGeoTransform and SetProjection return nothing and throw on failure, unlike the
        /// binding's, which return a CPLErr.
        /// </summary>
        public void SetGeoTransform(double[] argin)
        {
            GdalNative.CPLErrorReset();
            GdalNative.Check(GdalNative.GDALSetGeoTransform(Handle, argin), "GDALSetGeoTransform");
        }

        public string GetProjectionRef()
        {
            return GdalNative.FromUtf8(GdalNative.GDALGetProjectionRef(Handle));
        }

        public void SetProjection(string prj)
        {
            GdalNative.CPLErrorReset();
            GdalNative.Check(GdalNative.GDALSetProjection(Handle, GdalNative.Utf8(prj)), "GDALSetProjection");
        }

        public void FlushCache()
        {
            GdalNative.GDALFlushCache(Handle);
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        private void Close()
        {
            if (m_Handle != IntPtr.Zero)
            {
                GdalNative.GDALClose(m_Handle);
                m_Handle = IntPtr.Zero;
            }
        }
    }
}
