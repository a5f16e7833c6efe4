// Stand-in: OSGeo.GDAL utility options. They keep the command-line style arguments; the native
// options object is made from them for each call (see Gdal.cs).
namespace OSGeo.GDAL
{
    public class GDALWarpAppOptions
    {
        internal readonly string[] Options;

        public GDALWarpAppOptions(string[] options)
        {
            Options = options;
        }
    }

    public class GDALTranslateOptions
    {
        internal readonly string[] Options;

        public GDALTranslateOptions(string[] options)
        {
            Options = options;
        }
    }

    public class GDALBuildVRTOptions
    {
        internal readonly string[] Options;

        public GDALBuildVRTOptions(string[] options)
        {
            Options = options;
        }
    }
}
