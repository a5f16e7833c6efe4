using System;
using System.IO;
using OSGeo.GDAL;

namespace Multiband
{
    /// <summary>
    /// The utility that Spatial.RunMultibandUtility starts: stacks every .tif file in --folder as one
    /// band each into the VRT --vrtfile and writes it as the GeoTIFF --mbfile with the compression
    /// --comptype (NONE, LZW or DEFLATE). GDAL's errors go to standard error.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Returns 0 on success and -1 when any step throws; the caller reads the exit code and
        /// standard error only.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                string folder = GetRequiredArgument(args, "folder");
                string compType = GetRequiredArgument(args, "comptype");
                string vrtFile = GetRequiredArgument(args, "vrtfile");
                string mbFile = GetRequiredArgument(args, "mbfile");

                // Band i of the VRT and of the GeoTIFF is file i of this list. The caller maps files
                // to bands by reading the VRT back, so the order only has to be the same in both; the
                // names are sorted as Windows lists them, since Mono gives directory order.
                string[] fileNames = Directory.GetFiles(folder, "*.tif");
                Array.Sort(fileNames, StringComparer.OrdinalIgnoreCase);

                var vrtOptions = new GDALBuildVRTOptions(new string[] { "-separate" });
                var trOptions = new GDALTranslateOptions(new string[] { "-of", "GTiff", "-co",
                    "COMPRESS=" + compType, "-co", "NUM_THREADS=ALL_CPUS" });

                GdalConfiguration.ConfigureGdal();

                // Disposal closes the datasets, which writes the VRT and completes the GeoTIFF.
                using (Dataset vrt = Gdal.wrapper_GDALBuildVRT_names(vrtFile, fileNames, vrtOptions, null, null))
                using (Gdal.wrapper_GDALTranslate(mbFile, vrt, trOptions, null, null)) { }

                return 0;
            }
            catch (Exception z)
            {
                Console.Error.WriteLine(z.Message);
            }

            return -1;
        }

        // Arguments come as --name=value; the caller quotes the paths, which the runtime unquotes.
        private static string GetRequiredArgument(string[] args, string name)
        {
            string prefix = "--" + name + "=";

            foreach (string a in args)
            {
                if (a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return a.Substring(prefix.Length);
                }
            }

            throw new ArgumentException("The argument is required: --" + name);
        }
    }
}
