using System.Collections.Generic;
using System.Drawing;

namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// This class defines a color palette for use when rendering reports and visualizations.
    /// </summary>
    internal class ChartColorPalette
    {
        #region Private Variables

        /// <summary>
        /// Minus one means nothing handed out yet, so the first call returns entry 0.
        /// </summary>
        private int m_index = -1;
        private int m_lastIndex = -1;

        private readonly List<Color> m_colors = new List<Color>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Rests the current color by pointing to the first palette entry.
        /// </summary>
        public void Reset()
        {
            m_index = -1;
            m_lastIndex = -1;
        }

        /// <summary>
        /// Adds the specified color to the palette.
        /// </summary>
        /// <param name="clr">Color to add.</param>
        public void AddColor(Color clr)
        {
            m_colors.Add(clr);
        }

        /// <summary>
        /// Gets the next color in the palette.
        /// </summary>
        /// <returns></returns>
        public Color GetNextColor()
        {
            m_lastIndex = m_index;

            // Wraps to the start after the last colour. With an empty palette this indexes entry 0
            // and throws.
            if (m_index == m_colors.Count - 1)
            {
                m_index = 0;
            }
            else
            {
                m_index = m_index + 1;
            }

            return m_colors[m_index];
        }

        /// <summary>
        /// Sets the current color back to the prior entry in the palette.
        /// </summary>
        public void Rewind()
        {
            // Steps back only one call; rewinding twice in a row does not go further back.
            m_index = m_lastIndex;
        }

        #endregion
    }

    #endregion
}
