/*
 * Holds a data provider's filter string and its transfer type. Both extend what the base meta-data
 * class holds, and both can be set freely.
 */
namespace PelbeRex.Core
{
    //----------------------------------------------------------------------
    // Class for storing meta-data associated with data providers.
    //----------------------------------------------------------------------

    internal class DataProviderMetaData : MetaDataClass
    {
        #region Private Variables

        /// <summary>
        /// The transfer type starts as DataSheet until the setter is used.
        /// </summary>
        private DataTransferType m_transferType = DataTransferType.DataSheet;
        /// <summary>
        /// The filter is null until set, and the setter stores any string as given, including null.
        /// </summary>
        private string m_filter;

        #endregion Private Variables

        #region Public Properties

        public string Filter
        {
            get
            {
                return m_filter;
            }

            set
            {
                m_filter = value;
            }
        }

        public DataTransferType TransferType
        {
            get
            {
                return m_transferType;
            }

            set
            {
                m_transferType = value;
            }
        }

        #endregion Public Properties
    }
}
