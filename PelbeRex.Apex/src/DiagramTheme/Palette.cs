/*
 * Shared static drawing defaults: a regular 9-point Segoe UI font and two opaque RGB colors.
 */
using System;
using System.Drawing;

namespace DiagramTheme
{
    internal static class Palette
    {
        #region Fields

        public static readonly Font DefaultFont = new Font("Segoe UI", 9, FontStyle.Regular);

        /// <summary>
        /// Each channel is 245, which makes an opaque light gray; unlike DefaultFont, neither color
        /// field is readonly.
        /// </summary>
        internal static Color SurfaceColor = Color.FromArgb(Convert.ToInt32(Convert.ToByte(245)), Convert.ToInt32(Convert.ToByte(245)), Convert.ToInt32(Convert.ToByte(245)));

        internal static Color HighlightColor = Color.FromArgb(194, 224, 255);

        #endregion
    }
}
