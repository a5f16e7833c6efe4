namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the type of compression to use when creating
    /// or saving a geo TIFF raster file
    /// </summary>
    public enum GeoTiffCompressionType
    {
        /// <summary>
        /// Lempel-Ziv-Welch compression. This is 
        /// the default setting.
        /// </summary>
        LZW,

        /// <summary>
        /// Zlib compression
        /// </summary>
        DEFLATE,

        /// <summary>
        /// No compression
        /// </summary>
        None
    }
}
