/*
 * Base for mappers from a raster cell value to an ARGB color, with an entry count and a
 * per-instance no-data value defaulting to -9999.
 */
using System.Drawing;
using PelbeRex.Core;

namespace PelbeRex.Core.Forms
{
    internal abstract class RasterColorizer
    {
        #region Public members

        public string LegendText;

        #endregion

        #region Public abstract methods

        public abstract int Count();

        public abstract int GetColorArgb(double key);

        #endregion

        #region Public constants

        /// <summary>
        /// These are static and writable, so assigning one changes it for every colorizer.
        /// </summary>
        public static int ColorNoDataArgb = Color.LightGray.ToArgb();
        public static int ColorUndefinedArgb = Color.LightBlue.ToArgb();

        #endregion

        #region Public properties

        public double NoDataValue = -9999.0;

        #endregion
    }
}
