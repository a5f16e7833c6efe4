namespace PelbeRex.Core
{
    /// <summary>
    /// Provides meta data about a pipeline data sheet.
    /// </summary>
    internal class PipelineDataSheetMetaData
    {
        /// <summary>
        /// The collection is created once here and never replaced, so callers that hold the
        /// reference from Properties always see later additions.
        /// </summary>
        private readonly MetaDataPropertyCollection m_Properties = new MetaDataPropertyCollection();
        private readonly string m_DataSheetName;
        /// <summary>
        /// Only mutable field of the class; it can be assigned after construction through the
        /// DataSheetMetaData setter, so it may be null until then.
        /// </summary>
        private DataSheetMetaData m_DataSheetMetaData;
        private readonly PipelineDataSheetType m_DataSheetType;
        private readonly bool m_SpatialMultiProcessing;
        private readonly bool m_AllowParentRef;

        /// <summary>
        /// Gets the data sheet name.
        /// </summary>
        public string DataSheetName
        {
            get
            {
                return m_DataSheetName;
            }
        }

        /// <summary>
        /// Gets or sets the data sheet meta data.
        /// </summary>
        public DataSheetMetaData DataSheetMetaData
        {
            get
            {
                return m_DataSheetMetaData;
            }
            set
            {
                m_DataSheetMetaData = value;
            }
        }

        /// <summary>
        /// Gets the data sheet type.
        /// </summary>
        public PipelineDataSheetType DataSheetType
        {
            get
            {
                return m_DataSheetType;
            }
        }

        /// <summary>
        /// True if multi-processing (using spatial splitting) is enabled; 
        /// otherwise false.
        /// </summary>
        public bool SpatialMultiProcessing
        {
            get
            {
                return m_SpatialMultiProcessing;
            }
        }

        /// <summary>
        /// True indicates the parent reference ID field is allowed to be 
        /// Null for the data sheet; otherwise false.
        /// </summary>
        public bool AllowParentRef
        {
            get
            {
                return m_AllowParentRef;
            }
        }

        /// <summary>
        /// Collection of <see cref="MetaDataProperty"/> objects.
        /// </summary>
        public MetaDataPropertyCollection Properties
        {
            get
            {
                return m_Properties;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PipelineDataSheetMetaData class.
        /// </summary>
        /// <param name="dataFeedName">Data sheet name.</param>
        /// <param name="dataFeedType">Data sheet type.</param>
        /// <param name="spatialMultiProcessing">If true then the data sheet
        /// supports multi-processing (using spatial splitting).</param>
        /// <param name="allowParentRef">True indicates the parent reference 
        /// ID field is allowed to be Null for the data sheet.</param>
        public PipelineDataSheetMetaData(
            string dataFeedName, 
            PipelineDataSheetType dataFeedType,
            bool spatialMultiProcessing,
            bool allowParentRef)
        {
            // Stored unchanged; this value becomes the key in PipelineDataSheetMetaDataCollection,
            // so it must be unique within one transformer's collection.
            m_DataSheetName = dataFeedName;
            m_DataSheetType = dataFeedType;
            m_SpatialMultiProcessing = spatialMultiProcessing;
            // Captured once at construction; there is no setter, so changing it requires a new
            // instance.
            m_AllowParentRef = allowParentRef;
        }
    }
}
