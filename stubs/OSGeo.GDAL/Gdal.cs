// Stand-in: OSGeo.GDAL.Gdal over Debian's libgdal (see GdalNative.cs).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    public static class Gdal
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data);

        public static void AllRegister()
        {
            GdalNative.GDALAllRegister();
        }

        public static Dataset Open(string utf8_path, Access eAccess)
        {
            GdalNative.CPLErrorReset();
            IntPtr h = GdalNative.NotNull(GdalNative.GDALOpen(GdalNative.Utf8(utf8_path), (int)eAccess), "GDALOpen");
            return new Dataset(h);
        }

        public static Driver GetDriverByName(string name)
        {
            IntPtr h = GdalNative.GDALGetDriverByName(GdalNative.Utf8(name));
            return h == IntPtr.Zero ? null : new Driver(h);
        }

        public static string GetDataTypeName(DataType eDataType)
        {
            return GdalNative.FromUtf8(GdalNative.GDALGetDataTypeName((int)eDataType));
        }

        /// <summary>
        /// The callback_data argument is ignored here, and the progress callback always gets
        /// IntPtr.Zero as its Data argument. The binding instead hands that string on to the
        /// callback. The same holds for wrapper_GDALTranslate and wrapper_GDALBuildVRT_names.
        /// </summary>
        public static Dataset Warp(string dest, Dataset[] poObjects, GDALWarpAppOptions warpAppOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            IntPtr[] sources = new IntPtr[poObjects.Length];
            for (int i = 0; i < poObjects.Length; i++) { sources[i] = poObjects[i].Handle; }

            using (NativeStringList argv = new NativeStringList(warpAppOptions?.Options))
            {
                IntPtr opts = GdalNative.GDALWarpAppOptionsNew(argv.Handle, IntPtr.Zero);
                try
                {
                    if (callback != null) { GdalNative.GDALWarpAppOptionsSetProgress(opts, callback, IntPtr.Zero); }
                    GdalNative.CPLErrorReset();
                    int usageError;
                    IntPtr h = GdalNative.NotNull(GdalNative.GDALWarp(GdalNative.Utf8(dest), IntPtr.Zero, sources.Length, sources, opts, out usageError), "GDALWarp");
                    GC.KeepAlive(callback);
                    return new Dataset(h);
                }
                finally
                {
                    GdalNative.GDALWarpAppOptionsFree(opts);
                }
            }
        }

        public static Dataset wrapper_GDALTranslate(string dest, Dataset dataset, GDALTranslateOptions translateOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            using (NativeStringList argv = new NativeStringList(translateOptions?.Options))
            {
                IntPtr opts = GdalNative.GDALTranslateOptionsNew(argv.Handle, IntPtr.Zero);
                try
                {
                    if (callback != null) { GdalNative.GDALTranslateOptionsSetProgress(opts, callback, IntPtr.Zero); }
                    GdalNative.CPLErrorReset();
                    int usageError;
                    IntPtr h = GdalNative.NotNull(GdalNative.GDALTranslate(GdalNative.Utf8(dest), dataset.Handle, opts, out usageError), "GDALTranslate");
                    GC.KeepAlive(callback);
                    return new Dataset(h);
                }
                finally
                {
                    GdalNative.GDALTranslateOptionsFree(opts);
                }
            }
        }

        public static Dataset wrapper_GDALBuildVRT_names(string dest, string[] source_filenames, GDALBuildVRTOptions buildVRTOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            using (NativeStringList names = new NativeStringList(source_filenames))
            using (NativeStringList argv = new NativeStringList(buildVRTOptions?.Options))
            {
                IntPtr opts = GdalNative.GDALBuildVRTOptionsNew(argv.Handle, IntPtr.Zero);
                try
                {
                    if (callback != null) { GdalNative.GDALBuildVRTOptionsSetProgress(opts, callback, IntPtr.Zero); }
                    GdalNative.CPLErrorReset();
                    int usageError;
                    IntPtr h = GdalNative.NotNull(GdalNative.GDALBuildVRT(GdalNative.Utf8(dest), source_filenames.Length, IntPtr.Zero, names.Handle, opts, out usageError), "GDALBuildVRT");
                    GC.KeepAlive(callback);
                    return new Dataset(h);
                }
                finally
                {
                    GdalNative.GDALBuildVRTOptionsFree(opts);
                }
            }
        }
    }
}
