namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the spatial unit for the size of the raster cells
    /// </summary>
    public enum RasterCellSizeUnit
    {
        /// <summary>
        /// Cell size unit is undefined (the unit code was not
        /// present in the original raster file)
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Undetermined (the unit code is present in the raster
        /// file but is currently unsupported). In this case the
        /// <see cref="Raster.CellSizeUnitCodeOriginal"/> property 
        /// returns the unit code from the original raster file.
        /// </summary>
        Undetermined = 1,

        /// <summary>
        /// Meter spatial unit
        /// </summary>
        Meter = 2,

        /// <summary>
        /// Meters spatial unit
        /// </summary>
        Meters = 3,

        /// <summary>
        /// Metre spatial unit
        /// </summary>
        Metre = 4,

        /// <summary>
        /// Foot spatial unit
        /// </summary>
        Foot = 5,

        /// <summary>
        /// US Foot spatial unit
        /// </summary>
        Foot_US = 6,

        /// <summary>
        /// US survey foot spatial unit
        /// </summary>
        US_survey_foot = 7
    }
}
