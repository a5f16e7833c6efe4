using System.Drawing;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Legend and lookup entry for one keyed colour.
    /// </summary>
    internal class RasterColorKeyed
    {
        public int Key;
        public Color Color;
        public int ColorArgb;
        public string HighValueString;
        public string LegendText;
        public bool IsUserColorMap;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">Value represented by key</param>
        /// <param name="color">Color value</param>
        /// <param name="highValueString">String value of high end of range</param>
        /// <param name="legendText">String to use when constructing legend</param>
        /// <param name="isUserColorMap">Flag indicating if id is part of a user-defined color map</param>
        public RasterColorKeyed(int key, Color color, string highValueString, string legendText, bool isUserColorMap)
        {
            this.Key = key;
            this.Color = color;
            // ColorArgb is computed only here. Assigning Color later leaves ColorArgb unchanged,
            // and lookups use ColorArgb.
            this.ColorArgb = color.ToArgb();
            this.HighValueString = highValueString;
            this.LegendText = legendText;
            this.IsUserColorMap = isUserColorMap;
        }
    }
}
