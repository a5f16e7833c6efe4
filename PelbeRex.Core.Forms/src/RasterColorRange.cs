using System.Drawing;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Colour entry for the value range from MinValue to MaxValue. Both ends are inclusive by
    /// default.
    /// </summary>
    internal class RasterColorRange
    {
        #region Public members

        public Color Color;
        public int ColorArgb;
        public string HighValueString;
        public string LegendText;
        public double MinValue;
        public double MaxValue;
        public bool MinIsInclusive = true;
        public bool MaxIsInclusive = true;
        public bool IsUserColorMap;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="color">Color value</param>
        /// <param name="highValueString">String value of high end of range</param>
        /// <param name="legendText">String to use when constructing legend</param>
        /// <param name="minValue">Minimum value in range</param>
        /// <param name="maxValue">Maximum value in range</param>
        /// <param name="isUserColorMap">Flag indicating if range is part of a user-defined color map</param>
        public RasterColorRange(Color color, string highValueString, string legendText, double minValue, double maxValue, bool isUserColorMap)
        {
            this.Color = color;
            // The ARGB value is cached for per-cell lookups. Changing Color later does not update
            // it.
            this.ColorArgb = color.ToArgb();
            this.HighValueString = highValueString;
            this.LegendText = legendText;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.IsUserColorMap = isUserColorMap;
        }

        #endregion
    }
}
