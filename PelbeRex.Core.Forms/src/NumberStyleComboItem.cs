namespace PelbeRex.Core.Forms
{
    #region Classes

    /// <summary>
    /// A ComboItem for use when displaying format options on the properties panel.
    /// </summary>
    internal class NumberStyleComboItem
    {
        #region Private Variables

        private readonly ChartNumberStyle m_numberStyle;
        private readonly string m_displayName;

        #endregion

        #region Public Properties

        /// <summary>
        /// The ChartNumberStyle associated with this item.
        /// </summary>
        public ChartNumberStyle NumberStyle
        {
            get { return m_numberStyle; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="numberStyle">The ChartNumberStyle associated with this item.</param>
        /// <param name="displayName">String to appear in the combobox.</param>
        public NumberStyleComboItem(ChartNumberStyle numberStyle, string displayName)
        {
            m_numberStyle = numberStyle;
            m_displayName = displayName;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Override to control the string that appears in the combobox.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The combo box shows this text, so it must be the user-facing name.
            return m_displayName;
        }

        #endregion
    }

    #endregion

}
