// Stand-in: OSGeo.GDAL enums (values as in GDAL's C API), only those the code names.
namespace OSGeo.GDAL
{
    public enum Access
    {
        GA_ReadOnly = 0
    }

    public enum DataType
    {
        GDT_Int32 = 5,
        GDT_Float32 = 6,
        GDT_Float64 = 7,
        GDT_CInt32 = 9,
        GDT_CFloat32 = 10,
        GDT_CFloat64 = 11
    }
}
