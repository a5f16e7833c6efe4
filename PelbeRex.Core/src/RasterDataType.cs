namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the raster data type enumeration
    /// </summary>
    public enum RasterDataType
    {
        /// <summary>
        /// Specifies the raster contains integer data
        /// </summary>
        DTInteger = 0,

        /// <summary>
        /// Specifies the raster contains double data
        /// </summary>
        DTDouble = 1,

        /// <summary>
        /// Specifies the raster contains float data
        /// </summary>
        DTFloat = 2
    }
}
