// Stand-in: OSGeo.GDAL (the GDAL C# binding is not served). A thin P/Invoke layer over Debian's
// libgdal (package libgdal32); "gdal" is mapped to libgdal.so.32 by OSGeo.GDAL.dll.config under Mono.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace OSGeo.GDAL
{
    internal static class GdalNative
    {
        private const string Lib = "gdal";

        [DllImport(Lib)] internal static extern void GDALAllRegister();
        [DllImport(Lib)] internal static extern void OGRRegisterAll();
        [DllImport(Lib)] internal static extern IntPtr GDALOpen(byte[] pszFilename, int eAccess);
        [DllImport(Lib)] internal static extern void GDALClose(IntPtr hDS);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDriverByName(byte[] pszName);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDriverShortName(IntPtr hDriver);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDatasetDriver(IntPtr hDS);
        [DllImport(Lib)] internal static extern IntPtr GDALCreate(IntPtr hDriver, byte[] pszFilename, int nXSize, int nYSize, int nBands, int eType, IntPtr papszOptions);
        [DllImport(Lib)] internal static extern IntPtr GDALGetRasterBand(IntPtr hDS, int nBandId);
        [DllImport(Lib)] internal static extern int GDALGetRasterCount(IntPtr hDS);
        [DllImport(Lib)] internal static extern int GDALGetRasterXSize(IntPtr hDS);
        [DllImport(Lib)] internal static extern int GDALGetRasterYSize(IntPtr hDS);
        [DllImport(Lib)] internal static extern int GDALGetGeoTransform(IntPtr hDS, [Out] double[] padfTransform);
        [DllImport(Lib)] internal static extern int GDALSetGeoTransform(IntPtr hDS, double[] padfTransform);
        [DllImport(Lib)] internal static extern IntPtr GDALGetProjectionRef(IntPtr hDS);
        [DllImport(Lib)] internal static extern int GDALSetProjection(IntPtr hDS, byte[] pszProjection);
        [DllImport(Lib)] internal static extern void GDALFlushCache(IntPtr hDS);
        [DllImport(Lib)] internal static extern int GDALGetRasterBandXSize(IntPtr hBand);
        [DllImport(Lib)] internal static extern int GDALGetRasterBandYSize(IntPtr hBand);
        [DllImport(Lib)] internal static extern int GDALGetRasterDataType(IntPtr hBand);
        [DllImport(Lib)] internal static extern double GDALGetRasterNoDataValue(IntPtr hBand, out int pbSuccess);
        [DllImport(Lib)] internal static extern int GDALSetRasterNoDataValue(IntPtr hBand, double dfValue);
        [DllImport(Lib)] internal static extern void GDALComputeRasterMinMax(IntPtr hBand, int bApproxOK, [Out] double[] adfMinMax);
        [DllImport(Lib)] internal static extern int GDALRasterIO(IntPtr hBand, int eRWFlag, int nXOff, int nYOff, int nXSize, int nYSize, IntPtr pData, int nBufXSize, int nBufYSize, int eBufType, int nPixelSpace, int nLineSpace);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDataTypeName(int eDataType);
        [DllImport(Lib)] internal static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Lib)] internal static extern void CPLErrorReset();

        [DllImport(Lib)] internal static extern IntPtr GDALWarpAppOptionsNew(IntPtr papszArgv, IntPtr psOptionsForBinary);
        [DllImport(Lib)] internal static extern void GDALWarpAppOptionsFree(IntPtr psOptions);
        [DllImport(Lib)] internal static extern void GDALWarpAppOptionsSetProgress(IntPtr psOptions, Gdal.GDALProgressFuncDelegate pfnProgress, IntPtr pProgressData);
        [DllImport(Lib)] internal static extern IntPtr GDALWarp(byte[] pszDest, IntPtr hDstDS, int nSrcCount, IntPtr[] pahSrcDS, IntPtr psOptions, out int pbUsageError);
        [DllImport(Lib)] internal static extern IntPtr GDALTranslateOptionsNew(IntPtr papszArgv, IntPtr psOptionsForBinary);
        [DllImport(Lib)] internal static extern void GDALTranslateOptionsFree(IntPtr psOptions);
        [DllImport(Lib)] internal static extern void GDALTranslateOptionsSetProgress(IntPtr psOptions, Gdal.GDALProgressFuncDelegate pfnProgress, IntPtr pProgressData);
        [DllImport(Lib)] internal static extern IntPtr GDALTranslate(byte[] pszDestFilename, IntPtr hSrcDataset, IntPtr psOptions, out int pbUsageError);
        [DllImport(Lib)] internal static extern IntPtr GDALBuildVRTOptionsNew(IntPtr papszArgv, IntPtr psOptionsForBinary);
        [DllImport(Lib)] internal static extern void GDALBuildVRTOptionsFree(IntPtr psOptions);
        [DllImport(Lib)] internal static extern void GDALBuildVRTOptionsSetProgress(IntPtr psOptions, Gdal.GDALProgressFuncDelegate pfnProgress, IntPtr pProgressData);
        [DllImport(Lib)] internal static extern IntPtr GDALBuildVRT(byte[] pszDest, int nSrcCount, IntPtr pahSrcDS, IntPtr papszSrcDSNames, IntPtr psOptions, out int pbUsageError);

        private const int CE_Failure = 3;

        // GDAL takes and gives file names and strings as UTF-8.
        internal static byte[] Utf8(string value)
        {
            if (value == null) { return null; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Array.Resize(ref bytes, bytes.Length + 1);
            return bytes;
        }

        internal static string FromUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) { return null; }
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0) { length++; }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        // The binding reports a failed call as an ApplicationException carrying GDAL's last error.
        internal static Exception LastError(string what)
        {
            string msg = FromUtf8(CPLGetLastErrorMsg());
            return new ApplicationException(string.IsNullOrEmpty(msg) ? what + " failed" : msg);
        }

        internal static void Check(int err, string what)
        {
            if (err >= CE_Failure) { throw LastError(what); }
        }

        internal static IntPtr NotNull(IntPtr handle, string what)
        {
            if (handle == IntPtr.Zero) { throw LastError(what); }
            return handle;
        }
    }

    // A NULL-terminated char** list of UTF-8 strings, freed on Dispose.
    internal sealed class NativeStringList : IDisposable
    {
        private readonly List<IntPtr> m_Strings = new List<IntPtr>();
        private IntPtr m_Array;

        public NativeStringList(string[] values)
        {
            if (values == null) { return; }
            m_Array = Marshal.AllocHGlobal(IntPtr.Size * (values.Length + 1));
            for (int i = 0; i < values.Length; i++)
            {
                byte[] bytes = GdalNative.Utf8(values[i] ?? string.Empty);
                IntPtr p = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, p, bytes.Length);
                m_Strings.Add(p);
                Marshal.WriteIntPtr(m_Array, i * IntPtr.Size, p);
            }
            Marshal.WriteIntPtr(m_Array, values.Length * IntPtr.Size, IntPtr.Zero);
        }

        public IntPtr Handle { get { return m_Array; } }

        public void Dispose()
        {
            foreach (IntPtr p in m_Strings) { Marshal.FreeHGlobal(p); }
            m_Strings.Clear();
            if (m_Array != IntPtr.Zero) { Marshal.FreeHGlobal(m_Array); m_Array = IntPtr.Zero; }
        }
    }
}
