namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// Combo item.
    /// </summary>
    /// <remarks>
    /// Item added to a combo box on the visualization property panel.
    /// </remarks>
    internal class BaseComboItem
    {
        #region Private Variables

        /// <summary>
        /// Holds the option's numeric value; the combo box shows the display name through ToString.
        /// </summary>
        private readonly int m_value;
        private readonly string m_displayName;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to create a combo box item.
        /// </summary>
        /// <param name="value">Value corresponding to the item.</param>
        /// <param name="displayName">Display name.</param>
        public BaseComboItem(int value, string displayName)
        {
            m_value = value;
            m_displayName = displayName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Value.
        /// </summary>
        public int Value
        {
            get { return m_value; }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return m_displayName;
        }

        #endregion
    }

    #endregion
}
