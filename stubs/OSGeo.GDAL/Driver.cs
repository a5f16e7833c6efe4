// Stand-in: OSGeo.GDAL.Driver over Debian's libgdal (see GdalNative.cs). Drivers belong to GDAL.
using System;

namespace OSGeo.GDAL
{
    public class Driver : IDisposable
    {
        private readonly IntPtr m_Handle;

        internal Driver(IntPtr handle)
        {
            m_Handle = handle;
        }

        public string ShortName
        {
            get { return GdalNative.FromUtf8(GdalNative.GDALGetDriverShortName(m_Handle)); }
        }

        public Dataset Create(string utf8_path, int xsize, int ysize, int bands, DataType eType, string[] options)
        {
            using (NativeStringList opts = new NativeStringList(options))
            {
                GdalNative.CPLErrorReset();
                IntPtr h = GdalNative.NotNull(GdalNative.GDALCreate(m_Handle, GdalNative.Utf8(utf8_path), xsize, ysize, bands, (int)eType, opts.Handle), "GDALCreate");
                return new Dataset(h);
            }
        }

        public void Dispose()
        {
        }
    }
}
