// Stand-in: GdalConfiguration, the set-up class that comes with GDAL's C# packages. Here GDAL is
// the system's libgdal, which finds its own data files, so set-up is driver registration.
namespace OSGeo.GDAL
{
    public static class GdalConfiguration
    {
        private static volatile bool s_ConfiguredGdal;
        private static volatile bool s_ConfiguredOgr;

        public static void ConfigureGdal()
        {
            if (s_ConfiguredGdal) { return; }
            Gdal.AllRegister();
            s_ConfiguredGdal = true;
        }

        public static void ConfigureOgr()
        {
            if (s_ConfiguredOgr) { return; }
            GdalNative.OGRRegisterAll();
            s_ConfiguredOgr = true;
        }
    }
}
