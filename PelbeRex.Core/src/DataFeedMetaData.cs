/*
 * Holds the meta-data for one data feed: a scope that starts as Scenario and can be reassigned,
 * the package passed in at construction, and a datasheet meta-data collection that exists from the
 * start.
 */
namespace PelbeRex.Core
{
    //----------------------------------------------------------------------
    // Class for storing meta-data associated with data feeds.
    //----------------------------------------------------------------------

    internal class DataFeedMetaData : MetaDataClass
    {
        #region Private Variables

        private DataScope m_dataScope = DataScope.Scenario;
        private readonly Package m_package;
        /// <summary>
        /// This collection is created with the object and is never replaced, so callers add entries
        /// to the instance returned by the getter.
        /// </summary>
        private readonly DataSheetMetaDataCollection m_dataSheetMetaData = new DataSheetMetaDataCollection();

        #endregion Private Variables

        #region Constructors

        public DataFeedMetaData(Package pkg)
        {
            m_package = pkg;
        }

        #endregion Constructors

        #region Public Properties

        public DataScope DataScope
        {
            get
            {
                return m_dataScope;
            }

            set
            {
                m_dataScope = value;
            }
        }

        public Package Package
        {
            get
            {
                return m_package;
            }
        }

        public DataSheetMetaDataCollection DataSheetMetaData
        {
            get
            {
                return m_dataSheetMetaData;
            }
        }

        #endregion Public Properties
    }
}
