/*
 * Internal file kinds; Other is pinned to 10, leaving a gap after Image.
 */
namespace PelbeRex.Core
{
    internal enum ExternalFileType
    {
        Raster = 0,
        Image = 1,
        Other = 10
    }
}
