/*
 * A tree node for one legend entry, holding a fill color, a border color and a user color map
 * flag, plus, for value entries, the value, its display string and a min-max span. One constructor
 * fills the value fields and uses a black border; the other takes only colors, leaving Value,
 * MinValue and MaxValue at 0 and ValueString null. MaxValue and BorderColor can be set after
 * construction; the other fields are fixed.
 */
using System.Drawing;

namespace PelbeRex.Core.Forms
{
    internal class FileVizCriteriaLegendNode : BaseTreeNode
    {
        #region Private members

        private double m_MaxValue;
        private Color m_BorderColor;

        private readonly double m_Value;
        private readonly string m_ValueString;
        private readonly double m_MinValue;
        private readonly Color m_Color;
        private readonly bool m_IsUserColorMap;

        #endregion

        #region Public properties

        public double MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set { m_BorderColor = value; }
        }

        public double Value
        {
            get { return m_Value; }
        }

        public string ValueString
        {
            get { return m_ValueString; }
        }

        public double MinValue
        {
            get { return m_MinValue; }
        }

        public Color Color
        {
            get { return m_Color; }
        }

        public bool IsUserColorMap
        {
            get { return m_IsUserColorMap; }
        }

        #endregion

        #region Constructors

        public FileVizCriteriaLegendNode(string displayName, double value, string valueString, double minValue, double maxValue, Color nodeColor, bool isUserColorMap) : base(displayName)
        {
            m_Value = value;
            m_ValueString = valueString;
            m_MinValue = minValue;
            // MaxValue and BorderColor go through their setters, which only store the value.
            this.MaxValue = maxValue;
            m_Color = nodeColor;
            this.BorderColor = Color.Black;
            m_IsUserColorMap = isUserColorMap;
        }

        /// <summary>
        /// Color-only entry: the display name, both colors and the flag are all it records.
        /// </summary>
        public FileVizCriteriaLegendNode(string displayName, Color nodeColor, Color borderColor, bool isUserColorMap) : base(displayName)
        {
            m_Color = nodeColor;
            this.BorderColor = borderColor;
            m_IsUserColorMap = isUserColorMap;
        }

        #endregion
    }
}
